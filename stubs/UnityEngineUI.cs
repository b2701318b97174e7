// Stand-in for Unity's UI (namespaces UnityEngine.UI and UnityEngine.EventSystems, and
// RectTransform): rectangles on a screen of Screen.width by Screen.height, with the pointer's taps
// sent to buttons and toggles. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>anchoredPosition is the local position's x and y.</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = value; } }

        /// <summary>The rectangle on screen; one without a RectTransform parent fills the screen.</summary>
        public Rect screenRect
        {
            get {
                if (!(parent is RectTransform p)) return new Rect(0f, 0f, Screen.width, Screen.height);
                Rect r = p.screenRect;
                var parentSize = new Vector2(r.width, r.height);
                Vector2 size = Vector2.Scale(Vector2.Scale(anchorMax - anchorMin, parentSize) + sizeDelta, localScale);
                Vector2 anchor = new Vector2(r.x, r.y) + Vector2.Scale(anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot), parentSize);
                Vector2 min = anchor + anchoredPosition - Vector2.Scale(size, pivot);
                return new Rect(min.x, min.y, size.x, size.y);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public bool raycastTarget = true;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public abstract class Selectable : MonoBehaviour
    {
        internal abstract void Press();
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        internal override void Press() { onClick.Invoke(); }
    }

    /// <summary>Belongs to its group only while enabled, as in the engine.</summary>
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        ToggleGroup toggleGroup;
        bool on;

        public ToggleGroup group
        {
            get { return toggleGroup; }
            set {
                toggleGroup?.toggles.Remove(this);
                toggleGroup = value;
                if (isActiveAndEnabled) Join();
            }
        }

        public bool isOn
        {
            get { return on; }
            set {
                // In this stub a toggle in a group can go off, through isOn = false or a second
                // tap, leaving none on; in Unity a ToggleGroup whose allowSwitchOff is false, its
                // default, turns such a toggle straight back on.
                if (on == value) return;
                on = value;
                if (on && toggleGroup != null && toggleGroup.toggles.Contains(this))
                    foreach (Toggle other in toggleGroup.toggles.Where(t => t != this).ToArray()) other.isOn = false;
                onValueChanged.Invoke(on);
            }
        }

        void Join()
        {
            if (toggleGroup != null && !toggleGroup.toggles.Contains(this)) toggleGroup.toggles.Add(this);
        }

        void OnEnable() { Join(); }
        void OnDisable() { toggleGroup?.toggles.Remove(this); }
        internal override void Press() { isOn = !isOn; }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal List<Toggle> toggles = new List<Toggle>();

        public IEnumerable<Toggle> ActiveToggles() { return toggles.Where(t => t.isOn).ToArray(); }

        public void SetAllTogglesOff()
        {
            foreach (Toggle t in toggles.ToArray()) t.isOn = false;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public int pointerId;
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    /// <summary>A tap (down, then up on the same one) clicks a Button or flips a Toggle.</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        UI.Selectable pressed;

        void OnEnable() { current = this; }

        /// <summary>The enabled Images and Texts of active objects under the point, top-most first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // This stub tests every enabled raycast-target Graphic itself, counting later objects
            // in the hierarchy as on top, with no Canvas needed; Unity asks the scene's
            // raycasters, such as a Canvas's GraphicRaycaster, and finds nothing without one.
            var drawn = new List<GameObject>();
            foreach (GameObject root in Engine.objects.Where(o => o.transform.parent == null).ToArray()) Collect(root, drawn);
            drawn.Reverse();
            raycastResults.AddRange(drawn.Where(o => o.transform is RectTransform r && r.screenRect.Contains(eventData.position))
                .Select(o => new RaycastResult { gameObject = o }));
        }

        static void Collect(GameObject go, List<GameObject> drawn)
        {
            if (!go.activeInHierarchy) return;
            if (go.components.OfType<UI.Graphic>().Any(g => g.enabled && g.raycastTarget)) drawn.Add(go);
            foreach (Transform child in go.transform.children) Collect(child.gameObject, drawn);
        }

        UI.Selectable Under(Vector2 point)
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = point }, results);
            if (results.Count == 0) return null;
            for (Transform t = results[0].gameObject.transform; t != null; t = t.parent) {
                UI.Selectable s = t.GetComponent<UI.Selectable>();
                if (s != null && s.enabled) return s;
            }
            return null;
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0)) pressed = Under(Input.mousePosition);
            if (Input.GetMouseButtonUp(0)) {
                if (pressed != null && Under(Input.mousePosition) == pressed) pressed.Press();
                pressed = null;
            }
        }
    }
}
