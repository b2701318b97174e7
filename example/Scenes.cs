// The program's two scenes, built in code and wired as the inspector would; the art is blank
// placeholders named for what they show.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vuforia;

/// <summary>
/// Each builder is registered under a scene name, and the Engine runs it while loading. Awake and
/// OnEnable therefore wait until every object in the scene exists and all fields below are wired.
/// </summary>
public static class Scenes
{
    public const string AdScene = "AdScene";

    public static void Register()
    {
        Engine.RegisterScene(AdScene, BuildAdScene);
        // MainScene is registered only under this literal name, so any LoadScene call must use
        // exactly this string.
        Engine.RegisterScene("MainScene", BuildMainScene);
    }

    static void BuildAdScene()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        // The AdScript reads its Text from a child created under the same canvas.
        canvas.AddComponent<AdScript>().text = Ui("Text", canvas.transform, 0, 0, 600, 80, typeof(Text)).GetComponent<Text>();
    }

    static void BuildMainScene()
    {
        // The MainCamera tag makes this Camera.main. From (0, 0.5, -0.5), LookAt(origin) gives
        // forward = (0, -0.707, 0.707).
        var camera = new GameObject("ARCamera", typeof(Camera), typeof(AutoFocusScript)) { tag = "MainCamera" };
        camera.transform.localPosition = new Vector3(0f, 0.5f, -0.5f);
        camera.transform.LookAt(Vector3.zero);

        var imageTarget = new GameObject("ImageTarget", typeof(TrackableBehaviour), typeof(CustomTrackableEventHandler));
        var builder = new GameObject("UserDefinedTargetBuilder", typeof(UserDefinedTargetBuildingBehaviour));
        // The handler is given the image target that World is parented to below.
        builder.AddComponent<SimpleUDTHandler>().imageTarget = imageTarget.GetComponent<TrackableBehaviour>();

        var prefabs = new GameObject("Prefabs");
        // Prefabs is inactive, so Shadow, MaterialButton, Selection and FileIcon never wake
        // themselves; scripts only use them as templates to copy.
        prefabs.SetActive(false);
        var shadow = new GameObject("Shadow", typeof(ShadowInfo), typeof(MeshRenderer));
        // SetParent with false keeps the local position, rotation and scale as set.
        shadow.transform.SetParent(prefabs.transform, false);

        var world = new GameObject("World");
        world.transform.SetParent(imageTarget.transform, false);
        WorldScript worldScript = world.AddComponent<WorldScript>();
        worldScript.originalShadow = shadow;
        // Twelve 16×16 textures are named brush0 to brush11 in index order.
        worldScript.brushes = Enumerable.Range(0, 12).Select(i => new Texture2D(16, 16) { name = "brush" + i }).ToArray();
        worldScript.defaultMaterial = new Material { name = "Default" };
        worldScript.transparentMaterial = new Material { name = "Transparent" };
        var ground = new GameObject("Ground", typeof(BoxCollider)) { tag = "Ground" };
        ground.transform.SetParent(world.transform, false);
        // A size of (1, 0, 1) makes the Ground collider a flat 1×1 square at World's origin with
        // no height, which a downward ray still meets on its top face.
        ground.GetComponent<BoxCollider>().size = new Vector3(1f, 0f, 1f);

        var canvas = new GameObject("Canvas", typeof(RectTransform));
        StateManager stateManager = canvas.AddComponent<StateManager>();
        // The start state is given by the same key that State<FindTargetState> names its screen
        // with below.
        stateManager.startState = StateManager.FindTargetState;
        stateManager.worldScript = worldScript;

        // Each State<T> call adds a screen that fills the canvas and is named by its StateManager
        // constant.
        FindTargetState findTarget = State<FindTargetState>(StateManager.FindTargetState, stateManager);
        findTarget.udtHandler = builder.GetComponent<SimpleUDTHandler>();
        findTarget.buttonImage = Button("Capture", findTarget.transform, 0, -260, 100, 100, findTarget.OnCaptureButtonClick).GetComponent<Image>();
        findTarget.searchIcon = new[] { Art("search0"), Art("search1") };
        findTarget.okIcon = new[] { Art("ok0"), Art("ok1") };

        BuildState build = State<BuildState>(StateManager.BuildState, stateManager);
        build.worldScript = worldScript;
        // The MaterialButton template has no click listener, and a 40×40 Icon child sits on its
        // 48×48 face.
        build.materialSelectButtonPrefab = Button("MaterialButton", prefabs.transform, 0, 0, 48, 48, null).gameObject;
        Ui("Icon", build.materialSelectButtonPrefab.transform, 0, 0, 40, 40, typeof(Image));
        build.selectionPrefab = Ui("Selection", prefabs.transform, 0, 0, 64, 64, typeof(Image));
        build.selectionPrefab.GetComponent<Image>().sprite = Art("selection");
        // With raycastTarget off, as on the crosshair below, the image does not catch taps aimed
        // at what lies beneath it.
        build.selectionPrefab.GetComponent<Image>().raycastTarget = false;
        build.crossHair = Ui("CrossHair", build.transform, 0, 0, 40, 40, typeof(Image));
        build.crossHair.GetComponent<Image>().sprite = Art("crosshair");
        build.crossHair.GetComponent<Image>().raycastTarget = false;

        MenuState menu = State<MenuState>(StateManager.MenuState, stateManager);
        // The five menu buttons are stacked 80 apart, from y = 160 down to y = -160.
        Button("FindTarget", menu.transform, 0, 160, 240, 60, menu.OnFindTargetButton);
        Button("Build", menu.transform, 0, 80, 240, 60, menu.OnBuildButton);
        Button("Files", menu.transform, 0, 0, 240, 60, menu.OnFileButton);
        Button("Snapshot", menu.transform, 0, -80, 240, 60, menu.OnSnapshotButton);
        Button("Exit", menu.transform, 0, -160, 240, 60, menu.OnExitButton);

        SnapshotState snapshot = State<SnapshotState>(StateManager.SnapshotState, stateManager);
        snapshot.world = worldScript;
        Button("Shoot", snapshot.transform, 0, -260, 100, 100, snapshot.OnSnapshot);
        snapshot.gallery = Button("Gallery", snapshot.transform, -520, -260, 160, 80, snapshot.OnGalleryOpen).GetComponent<Image>();
        snapshot.cameraFlash = Ui("CameraFlash", snapshot.transform, 0, 0, 1280, 720, typeof(Image));
        snapshot.cameraFlash.GetComponent<Image>().sprite = Art("flash");
        // The flash covers the whole 1280×720 screen and starts hidden.
        snapshot.cameraFlash.SetActive(false);

        StorageStateScript storage = State<StorageStateScript>(StateManager.StorageState, stateManager);
        storage.worldScript = worldScript;
        Button("Save", storage.transform, -450, -300, 200, 60, storage.OnSaveButton);
        storage.loadButton = Button("Load", storage.transform, -150, -300, 200, 60, storage.OnLoadButton);
        storage.deleteButton = Button("Delete", storage.transform, 150, -300, 200, 60, storage.OnDeleteButton);
        storage.newButton = Button("New", storage.transform, 450, -300, 200, 60, storage.OnNewButton);
        // The ToggleGroup sits on the storage screen itself.
        storage.toggleGroup = storage.gameObject.AddComponent<ToggleGroup>();
        // Content has only a RectTransform: 0 wide, 100 high, and offset 380 left of centre.
        storage.content = (RectTransform)Ui("Content", storage.transform, -380, 0, 0, 100).transform;
        // The FileIcon template is a Toggle with a FileDescription and a 128×80 Thumbnail child.
        storage.fileIcon = Ui("FileIcon", prefabs.transform, 0, 0, 140, 90, typeof(Toggle), typeof(FileDescription));
        Ui("Thumbnail", storage.fileIcon.transform, 0, 0, 128, 80, typeof(Image));
        storage.loadingMessage = Ui("Loading", storage.transform, 0, 250, 400, 60, typeof(Text)).GetComponent<Text>();
        storage.loadingMessage.text = "Loading..";

        ConfirmationDialog dialog = State<ConfirmationDialog>(StateManager.ConfirmState, stateManager);
        dialog.stateManager = stateManager;
        dialog.caption = Ui("Caption", dialog.transform, 0, 100, 600, 80, typeof(Text)).GetComponent<Text>();
        Button("Yes", dialog.transform, -150, -50, 200, 60, dialog.OnConfirmed);
        Button("No", dialog.transform, 150, -50, 200, 60, dialog.OnDenied);
        // The storage screen and the StateManager are given the same dialog.
        storage.confirmationDialog = stateManager.confirmationDialog = dialog;

        // Back, Forward and Menu are children of the canvas, not of any state screen. The
        // StateManager keeps their GameObjects.
        stateManager.backButton = Button("Back", canvas.transform, -570, 320, 120, 60, stateManager.Back).gameObject;
        stateManager.forwardButton = Button("Forward", canvas.transform, -440, 320, 120, 60, stateManager.Forward).gameObject;
        stateManager.menuButton = Button("Menu", canvas.transform, 570, 320, 120, 60, stateManager.ReturnToMenu).gameObject;
        stateManager.markerIndicator = Ui("MarkerIndicator", canvas.transform, 590, 230, 60, 60, typeof(Image), typeof(MarkerIndicatorScript));
        MarkerIndicatorScript indicator = stateManager.markerIndicator.GetComponent<MarkerIndicatorScript>();
        indicator.image = indicator.GetComponent<Image>();
        // The four sprites are kept in this order, and the image starts on index 0,
        // marker-not-found.
        indicator.indicatorStates = new[] { Art("marker-not-found"), Art("marker-detected"), Art("marker-extended"), Art("marker-tracked") };
        indicator.image.sprite = indicator.indicatorStates[0];

        // Last, so that a tap's click comes after the scripts' own Update in that frame.
        new GameObject("EventSystem", typeof(EventSystem));
    }

    /// <summary>A screen: a child of the canvas named as its state, filling it.</summary>
    static T State<T>(string name, StateManager stateManager) where T : MonoBehaviour
    {
        // Zero size, with anchors stretched from (0, 0) to (1, 1), makes the screen exactly the
        // size of its parent.
        GameObject screen = Ui(name, stateManager.transform, 0, 0, 0, 0);
        var rectTransform = (RectTransform)screen.transform;
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = new Vector2(1f, 1f);
        T state = screen.AddComponent<T>();
        // Types deriving from State get the manager here; the caller must wire any other type
        // itself.
        if (state is State s) s.stateManager = stateManager;
        return state;
    }

    static Button Button(string name, Transform parent, float x, float y, float width, float height, UnityAction onClick)
    {
        GameObject go = Ui(name, parent, x, y, width, height, typeof(Image), typeof(Button));
        // Each button's sprite is named after it in lower case: "Capture" gives "capture".
        go.GetComponent<Image>().sprite = Art(name.ToLowerInvariant());
        // A null onClick leaves the button without a listener, as the MaterialButton template is
        // made.
        if (onClick != null) go.GetComponent<Button>().onClick.AddListener(onClick);
        return go.GetComponent<Button>();
    }

    /// <summary>A rectangle centred on its parent's centre, moved by (x, y).</summary>
    static GameObject Ui(string name, Transform parent, float x, float y, float width, float height, params Type[] components)
    {
        // Putting RectTransform first in the list makes the object's transform a RectTransform,
        // which the cast below relies on.
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        var rectTransform = (RectTransform)go.transform;
        rectTransform.SetParent(parent, false);
        rectTransform.anchoredPosition = new Vector2(x, y);
        rectTransform.sizeDelta = new Vector2(width, height);
        return go;
    }

    static Sprite Art(string name)
    {
        // These sprites have only a name and no texture.
        return new Sprite { name = name };
    }
}
