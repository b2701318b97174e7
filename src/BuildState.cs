/*
 * Turns taps and holds into block edits, using a row of material buttons built from the world's
 * brush textures. Start must run before any selection, since it creates the buttons and the marker
 * that SelectMaterial scales and moves. Each frame, Update runs the down, hold and release
 * handlers in that order, and they share the hold timer and the create-on-release flag. A short
 * tap off the UI places a cube of the selected material, or erases with material 0. A hold longer
 * than one second removes cubes under the pointer instead. Every raycast goes from the main camera
 * through the mouse position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class BuildState : State {
	public GameObject materialSelectButtonPrefab;
	public GameObject selectionPrefab;
	public WorldScript worldScript;

	public GameObject crossHair;

	private const float SPACING = 320f;
	private const float SELECTEDICONSCALE = 1.2f;
	private const float HOLD_PRESS_TIME_FOR_REMOVAL = 1f;
	private const float ICON_YPOS = 60;
	private const int ERASER_MATERIAL_ID = 0;
	private const int DEFAULT_MATERIAL = 1;

	private int selectedMaterialID;
	private GameObject selectedMaterialMarker;
	private GameObject[] materialSelectButtons;
	private float totalTimeTouchPressed;
	private bool shouldCreateBlockWhenReleased;
	private int materialCount;

	// Use this for initialization
	void Start () {
		// Overwritten by SelectMaterial(DEFAULT_MATERIAL) at the end of Start once the buttons
		// exist.
		selectedMaterialID = ERASER_MATERIAL_ID;
		totalTimeTouchPressed = 0f;
		shouldCreateBlockWhenReleased = false;
		Texture2D[] materialBrushes = worldScript.GetBrushes();
		// Cached so that GetMaterialButtonPosition can center the row without the array.
		materialCount = materialBrushes.Length;
		materialSelectButtons = new GameObject[materialBrushes.Length];
		for (int i=0;i<materialBrushes.Length;i++)
		{
			GameObject newMaterialSelectButton = GameObject.Instantiate (materialSelectButtonPrefab);

			RectTransform rectTransform = newMaterialSelectButton.GetComponent<RectTransform> ();
			rectTransform.SetParent (GetComponent<RectTransform> (), false);
			rectTransform.anchorMin = new Vector2 (0.5f, 0f);
			rectTransform.anchorMax = new Vector2 (0.5f, 0f);
			rectTransform.pivot = new Vector2 (0.5f, 0.5f); // always, for positioning icons
			rectTransform.anchoredPosition = GetMaterialButtonPosition (i);
			// Copied per iteration because the lambda would otherwise capture the shared loop
			// variable and every button would select the last index.
			int materialIndex = i;
			newMaterialSelectButton.GetComponent<Button>().onClick.AddListener(() => { SelectMaterial(materialIndex); });

			GameObject imageView = rectTransform.GetChild (0).gameObject;
			Image image = imageView.GetComponent<Image> ();
			// Each button's first child holds the Image, and the sprite spans the whole brush
			// texture.
			image.sprite = Sprite.Create (materialBrushes [i], new Rect (0, 0, materialBrushes [i].width, materialBrushes [i].height), Vector2.zero);
			materialSelectButtons [i] = newMaterialSelectButton;
		}

		// Created after the buttons, so SelectMaterial can copy a button's placement onto it.
		selectedMaterialMarker = GameObject.Instantiate (selectionPrefab);
		selectedMaterialMarker.GetComponent<RectTransform> ().SetParent (GetComponent<RectTransform> (), false);
		// With fewer than two brushes no button has index 1, so nothing is enlarged and the marker
		// stays where it was created.
		SelectMaterial (DEFAULT_MATERIAL);
	}

	/// <summary>
	/// Centers the row on the anchor, with the outer icons at ±SPACING·(n−1)/n. With 4 materials
	/// half is 2, so material 0 gets (0−2+0.5)·320/2 = −240 and material 3 gets +240, 160 apart.
	/// </summary>
	private Vector2 GetMaterialButtonPosition(int material)
	{
		float halfMaterialCount = materialCount / 2f;

		Vector2 position = new Vector2 ();
		position.x = (material - halfMaterialCount + 0.5f) * SPACING / halfMaterialCount;
		position.y = ICON_YPOS;
		return position;
	}

	private void SelectMaterial(int material)
	{
		selectedMaterialID = material;
		RectTransform selectedRectTransform = null;
		// Every button is reset to scale 1, so only the chosen one stays enlarged to 1.2.
		for (int i=0;i<materialSelectButtons.Length;i++)
		{
			float scale = 1f;
			if (i == material) {
				scale = SELECTEDICONSCALE;
				selectedRectTransform = materialSelectButtons [i].GetComponent<RectTransform> ();
			}
			RectTransform rect = materialSelectButtons [i].GetComponent<RectTransform> ();
			rect.localScale = new Vector3(scale, scale, scale);
		}

		if (selectedRectTransform != null) {
			RectTransform selectedMarkerRect = selectedMaterialMarker.GetComponent<RectTransform> ();
			// The marker takes the button's anchors, pivot and position, so it lands on the same
			// spot in the same layout.
			selectedMarkerRect.anchorMin = selectedRectTransform.anchorMin;
			selectedMarkerRect.anchorMax = selectedRectTransform.anchorMax;
			selectedMarkerRect.pivot = selectedRectTransform.pivot;
			selectedMarkerRect.anchoredPosition = selectedRectTransform.anchoredPosition;
		}
	}

	/// <summary>
	/// Returns true when any UI raycaster reports a hit at the mouse position, even a
	/// non-interactive graphic.
	/// </summary>
	public bool IsMouseOverGUI()
	{
		//https://forum.unity3d.com/threads/is-pointer-over-any-ui-element.297200/

		PointerEventData eventData = new PointerEventData(EventSystem.current);
		eventData.pointerId = -1; //HACK
		eventData.position = Input.mousePosition;

		List<RaycastResult> raycastResults = new List<RaycastResult>();
		EventSystem.current.RaycastAll(eventData, raycastResults);
		return raycastResults.Count > 0;
	}

	private void RemoveCubeUnderCrossHair()
	{
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay (GetCrossHairPosition ());
		// Only hits carrying a BlockMeshScript are removed, so the ground or other colliders are
		// ignored.
		if (Physics.Raycast(ray, out hit)) {
			GameObject gameObject = hit.collider.gameObject;
			Debug.Log (">" + gameObject);
			BlockMeshScript cube = gameObject.GetComponent<BlockMeshScript> ();
			if(cube != null) {
				worldScript.RemoveCube (cube);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Down runs first so the timer reset is seen by the hold check in the same frame.
		HandleDownTouch ();
		HandleHoldTouch ();
		HandleReleaseTouch ();
	}

	private void HandleDownTouch ()
	{
		// Every press restarts the hold timer, also one that starts on a button and slides off it.
		if (Input.GetMouseButtonDown (0)) {
			totalTimeTouchPressed = 0f;
		}

		// Only presses that start off the UI arm block creation, and they also hide the crosshair.
		if (Input.GetMouseButtonDown (0) && !IsMouseOverGUI()) {
			shouldCreateBlockWhenReleased = true;

			if (crossHair.activeSelf) {
				crossHair.SetActive (false);
			}
		}

		// WorldScript sets isChanged false only in Awake, so after the first add, remove or clear
		// the crosshair is hidden every frame.
		if (crossHair.activeSelf && worldScript.IsChanged()) {
			crossHair.SetActive (false);
		}
	}

	private void HandleHoldTouch ()
	{
		 // we don't care as much about having exact measurements so just use deltaTime instead Time.realtimeSinceStartup;
		totalTimeTouchPressed += Time.deltaTime; 

		// The timer also keeps counting while nothing is pressed, but removal needs the button
		// held. After the first second, a further cube goes every half second: the timer is reset
		// to 0.5 and climbs back past 1.
		if (Input.GetMouseButton (0) && !IsMouseOverGUI() && totalTimeTouchPressed > HOLD_PRESS_TIME_FOR_REMOVAL) {
			RemoveCubeUnderCrossHair ();
			// do not create a block when touch is released
			shouldCreateBlockWhenReleased = false;
			// ensure subsequent gestures are not classified as hold&press
			totalTimeTouchPressed = HOLD_PRESS_TIME_FOR_REMOVAL / 2f;
		}
	}

	private void HandleReleaseTouch ()
	{
		// The flag is set by an off-UI press and cleared by a hold removal, so a release that ends
		// a hold places nothing.
		if (Input.GetMouseButtonUp (0) && shouldCreateBlockWhenReleased && !IsMouseOverGUI()) {
			if (selectedMaterialID == ERASER_MATERIAL_ID) {
				RemoveCubeUnderCrossHair ();
				return;
			}

			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay (GetCrossHairPosition ());
			if (Physics.Raycast(ray, out hit)) {
				GameObject gameObject = hit.collider.gameObject;
				Vector3 pos = Vector3.zero;
				// A hit on a placed cube puts the new one a unit along the hit face normal, next
				// to that face.
				if (gameObject.GetComponent<CubeInfo> () != null) {
					pos = gameObject.transform.localPosition;
					pos += hit.normal * WorldScript.UNITSIZE;
				} else {
					if (gameObject.CompareTag ("Ground")) {
                        // Snaps the hit to the grid in the parent's space. For example, x 0.123 /
                        // 0.05 = 2.46 rounds to 2, giving 0.1, and y is half a unit so the cube
                        // rests on the ground.
                        Vector3 localPoint = gameObject.transform.parent.InverseTransformPoint(hit.point);
                        float x = Mathf.Round(localPoint.x / WorldScript.UNITSIZE) * WorldScript.UNITSIZE;
                        float z = Mathf.Round(localPoint.z / WorldScript.UNITSIZE) * WorldScript.UNITSIZE;
						pos = new Vector3(x,WorldScript.UNITSIZE/2f, z);
					} else {
						// Hits on anything other than a cube or the ground place nothing.
						return;
					}
				}

				CreateCube (pos, selectedMaterialID);
			}
		}
	}

	public void CreateCube(Vector3 pos, int materialID)
	{
		worldScript.AddCube (pos, materialID);
	}

	private Vector2 GetCrossHairPosition()
	{
		return Input.mousePosition;
	}
}
