// Stand-in for the Unity engine (namespace UnityEngine), which does not run here. It keeps the
// objects of one scene, calls the scripts' message methods and coroutines frame by frame, and
// answers the physics, camera, texture, file and input calls that the scripts make. It draws
// nothing: Camera.Render fills its target with a plain colour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BigGustave;

namespace UnityEngine
{
    /// <summary>The host's side: scenes, the frame loop and the input of each frame.</summary>
    public static class Engine
    {
        public const float Step = 0.02f;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static bool loading;
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static string pendingScene;

        public static bool QuitRequested { get; internal set; }
        public static IReadOnlyList<GameObject> Objects { get { return objects; } }

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// <summary>Starts the program afresh: time 0, no input, the first scene.</summary>
        public static void Start(string firstScene)
        {
            Time.time = 0f;
            QuitRequested = false;
            pendingScene = null;
            Input.SetFrame(false, false, false, Vector3.zero);
            LoadScene(firstScene);
        }

        /// <summary>Ends the current scene at once and builds the named one, as at a start.</summary>
        static void LoadScene(string name)
        {
            foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToArray())
                DestroyNow(go);
            coroutines.Clear();
            destroyQueue.Clear();
            loading = true;
            try { scenes[name](); } finally { loading = false; }
            foreach (GameObject go in objects.Where(o => o.transform.parent == null && o.activeSelf).ToArray())
                Activate(go);
        }

        internal static void RequestScene(string name) { pendingScene = name; }

        /// <summary>Runs one frame with the input that Input.SetFrame gave it, after a scene load that the last frame asked for.</summary>
        public static void Frame()
        {
            if (pendingScene != null) { string name = pendingScene; pendingScene = null; LoadScene(name); }
            Time.time += Step;
            Time.deltaTime = Step;
            foreach (MonoBehaviour b in Running())
                if (!b.started && b.isActiveAndEnabled) { b.started = true; Send(b, "Start"); }
            // Each frame runs FixedUpdate exactly once before Update, with the same 0.02 s step.
            // Unity runs FixedUpdate on its own timestep, zero or more times a frame. LateUpdate
            // is never sent here.
            foreach (string message in new[] { "FixedUpdate", "Update" })
                foreach (MonoBehaviour b in Running())
                    if (b.started && b.isActiveAndEnabled) Send(b, message);
            // A coroutine that yields null gets resumeAt 0. If it was started during this frame's
            // Update, it is resumed again in this same pass, where Unity would wait for the next
            // frame.
            foreach (Coroutine c in coroutines.ToArray())
                if (!(c.wait is WaitForEndOfFrame) && Time.time >= c.resumeAt) Resume(c);
            foreach (Coroutine c in coroutines.ToArray())
                if (c.wait is WaitForEndOfFrame) Resume(c);
            foreach (Object o in destroyQueue.ToArray()) DestroyNow(o);
            destroyQueue.Clear();
        }

        static IEnumerable<MonoBehaviour> Running()
        {
            return objects.ToArray().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
        }

        /// <summary>Calls a message method found by name whatever its access, the most derived one.</summary>
        internal static void Send(MonoBehaviour b, string message)
        {
            if (!b) return;
            MethodInfo method;
            if (!messages.TryGetValue((b.GetType(), message), out method)) {
                for (Type t = b.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(b.GetType(), message)] = method;
            }
            if (method == null) return;
            try {
                if (method.Invoke(b, null) is IEnumerator routine) b.StartCoroutine(routine);
            } catch (TargetInvocationException e) {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        internal static void Resume(Coroutine c)
        {
            if (!coroutines.Contains(c)) return;
            if (!c.owner || !c.owner.gameObject.activeInHierarchy || !c.routine.MoveNext()) {
                coroutines.Remove(c);
                return;
            }
            c.wait = c.routine.Current;
            c.resumeAt = c.wait is WaitForSeconds w ? Time.time + w.seconds : 0f;
        }

        /// <summary>The object has just become active in the hierarchy: Awake, OnEnable, then the children.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray())
                Wake(b);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray()) {
                if (b.awoken && b.enabled) Send(b, "OnDisable");
                coroutines.RemoveAll(c => c.owner == b);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject go) {
                if (go.activeInHierarchy) Deactivate(go);
                Kill(go);
                go.transform.SetParent(null, false);
            } else if (o is Component c) {
                c.gameObject.components.Remove(c);
                o.destroyed = true;
            } else {
                o.destroyed = true;
            }
        }

        static void Kill(GameObject go)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray())
                if (b.awoken) Send(b, "OnDestroy");
            foreach (Transform child in go.transform.children.ToArray()) Kill(child.gameObject);
            coroutines.RemoveAll(c => c.owner.gameObject == go);
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        /// <summary>Copies a GameObject with its children and components; references inside the copied tree point at the copies.</summary>
        internal static GameObject Clone(GameObject original)
        {
            // Unity's Instantiate copies only serialized fields and persistent listeners, and
            // appends "(Clone)" to the root's name. Here every field is copied, private ones
            // included, along with AddListener listeners, and names stay unchanged.
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(original, null, map);
            foreach (Component c in map.Values.OfType<Component>())
                for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        object value = f.GetValue(c);
                        if (value != null && map.TryGetValue(value, out object mapped)) f.SetValue(c, mapped);
                        else if (value is Events.UnityEventBase e) f.SetValue(c, e.Copy());
                    }
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(original.name) { tag = original.tag, activeSelf = original.activeSelf };
            go.components.Clear();
            map[original] = go;
            foreach (Component c in original.components) {
                Component copy = (Component)c.Copy();
                copy.gameObject = go;
                if (copy is Behaviour b) { b.awoken = false; b.started = false; }
                if (copy is Transform t) { go.transform = t; t.children = new List<Transform>(); t.parentTransform = parent; parent?.children.Add(t); }
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in original.transform.children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }
    }

    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        internal Object Copy() { return (Object)MemberwiseClone(); }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b) { return (!a && !b) || ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && !this); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object o)
        {
            if (o) Engine.destroyQueue.Add(o);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) {
                GameObject copy = Engine.Clone(go);
                if (!Engine.loading && copy.activeSelf) Engine.Activate(copy);
                return copy as T;
            }
            // Instantiating a component copies only that component, not its GameObject as Unity
            // does. A copied Mesh shares its arrays with the original, while Unity duplicates the
            // data.
            T clone = (T)original.Copy();
            clone.destroyed = false;
            return clone;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform { get; internal set; }
        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name = "New Game Object", params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.objects.Add(this);
            foreach (Type type in types.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (Engine.loading) return;
            if (!was && activeInHierarchy) Engine.Activate(this);
            else if (was && !activeInHierarchy) Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b && !Engine.loading && activeInHierarchy) Engine.Wake(b);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        public bool CompareTag(string tag) { return this.tag == tag; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool awoken, started;
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour b && awoken && gameObject.activeInHierarchy) Engine.Send(b, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(c);
            Engine.Resume(c);
            return c;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float resumeAt;
    }

    public sealed class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame { }

    /// <summary>Positions are kept without rotation; only a camera turns, by LookAt.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        internal Vector3 forward = new Vector3(0f, 0f, 1f);
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        /// <summary>Local values are kept in both forms of reparenting; the scripts set them right after.</summary>
        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (destroyed || Engine.loading) return;
            if (!was && gameObject.activeInHierarchy) Engine.Activate(gameObject);
            else if (was && !gameObject.activeInHierarchy) Engine.Deactivate(gameObject);
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void DetachChildren()
        {
            foreach (Transform child in children.ToArray()) child.SetParent(null, true);
        }

        public Vector3 lossyScale { get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); } }
        public Vector3 position { get { return parent == null ? localPosition : parent.TransformPoint(localPosition); } }
        public Vector3 TransformPoint(Vector3 p) { return position + Vector3.Scale(lossyScale, p); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 d = p - position, s = lossyScale;
            return new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
        }

        public void LookAt(Vector3 target) { forward = (target - position).normalized; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 Scale(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        /// <summary>
        /// A zero vector divides by zero and gives NaN here, where Unity's normalized returns
        /// Vector3.zero for very small vectors.
        /// </summary>
        public Vector3 normalized { get { return this / (float)Math.Sqrt(x * x + y * y + z * z); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
        public static Vector3 operator /(Vector3 a, float f) { return new Vector3(a.x / f, a.y / f, a.z / f); }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
        public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F3}, {1:F3}, {2:F3})", x, y, z); }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        /// <summary>
        /// Both far edges count as inside here; Unity's Rect.Contains excludes xMax and yMax.
        /// </summary>
        public bool Contains(Vector2 p) { return p.x >= x && p.x <= x + width && p.y >= y && p.y <= y + height; }
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static float Round(float f) { return (float)Math.Round(f); }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1280×720, whatever the display.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    /// <summary>
    /// Only four keys exist, and their numeric values differ from Unity's, where Escape is 27 and
    /// Alpha1 is 49.
    /// </summary>
    public enum KeyCode { None, Alpha1, Alpha2, Escape }

    public static class Input
    {
        static bool down, held, up;
        static KeyCode key;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>The host sets the pointer (button 0) and a key for the next frame.</summary>
        public static void SetFrame(bool down, bool held, bool up, Vector3 position, KeyCode key = KeyCode.None)
        {
            Input.down = down; Input.held = held; Input.up = up; mousePosition = position; Input.key = key;
        }

        /// <summary>
        /// Only button 0 is ever reported, and GetKeyDown is true for at most one key a frame.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
        public static bool GetKeyDown(KeyCode k) { return k == key && k != KeyCode.None; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Application
    {
        /// <summary>The folder named by PERSISTENT_DATA_PATH, else ~/.blockbuilder/persistent.</summary>
        public static string persistentDataPath
        {
            get {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".blockbuilder", "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Quit only raises the flag that the host loop checks, and OpenURL prints the address
        /// instead of opening it.
        /// </summary>
        public static void Quit() { Engine.QuitRequested = true; }
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
    }

    /// <summary>Strings kept in a file in persistentDataPath, one "key\tvalue" a line.</summary>
    public static class PlayerPrefs
    {
        static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Read()
        {
            if (!System.IO.File.Exists(File)) return new Dictionary<string, string>();
            return System.IO.File.ReadAllLines(File).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]);
        }

        public static string GetString(string key)
        {
            return Read().TryGetValue(key, out string value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> all = Read();
            all[key] = value;
            System.IO.File.WriteAllLines(File, all.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>The nearest enabled BoxCollider of an active object that the ray meets, in world space.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float nearest = float.MaxValue;
            // Only unrotated BoxColliders can be hit, and there are no layers, so nothing is
            // skipped as Unity skips its Ignore Raycast layer.
            foreach (BoxCollider box in Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<BoxCollider>()) {
                if (!box.enabled) continue;
                Vector3 c = box.transform.position, h = Vector3.Scale(box.transform.lossyScale, box.size) / 2f;
                float[] o = { ray.origin.x - c.x, ray.origin.y - c.y, ray.origin.z - c.z };
                float[] d = { ray.direction.x, ray.direction.y, ray.direction.z }, e = { h.x, h.y, h.z };
                float enter = 0f, exit = float.MaxValue;
                int axis = -1;
                float side = 0f;
                for (int i = 0; i < 3 && enter <= exit; i++) {
                    if (Math.Abs(d[i]) < 1e-9f) {
                        if (Math.Abs(o[i]) > e[i]) exit = -1f;
                        continue;
                    }
                    float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
                    if (Math.Min(t1, t2) > enter) { enter = Math.Min(t1, t2); axis = i; side = d[i] > 0 ? -1f : 1f; }
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (axis < 0 || enter > exit || enter >= nearest) continue;
                nearest = enter;
                hit.point = ray.origin + ray.direction * enter;
                hit.normal = new Vector3(axis == 0 ? side : 0f, axis == 1 ? side : 0f, axis == 2 ? side : 0f);
                hit.collider = box;
            }
            return hit.collider != null;
        }
    }

    public class Collider : Behaviour { }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    public class Renderer : Behaviour
    {
        public Material material;
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    /// <summary>Keeps the geometry; with no renderer here, the recalculations have nothing to do.</summary>
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public void Optimize() { }
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The rect and the pivot are ignored; the sprite always covers the whole texture.
            return new Sprite { texture = texture, name = texture.name };
        }
    }

    public enum TextureFormat { RGB24 }

    /// <summary>Pixels are kept as 0xRRGGBB, row 0 at the bottom.</summary>
    public class Texture : Object
    {
        internal int[] pixels;
        public int width { get; private set; }
        public int height { get; private set; }

        protected void Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new int[width * height];
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { Resize(width, height); }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// The format and mipChain arguments are ignored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            // A null RenderTexture.active throws here, where Unity reads from the screen.
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    pixels[(destY + y) * width + destX + x] = RenderTexture.active.pixels[((int)source.y + y) * RenderTexture.active.width + (int)source.x + x];
        }

        /// <summary>
        /// Apply does nothing, since EncodeToPNG and ReadPixels work on the pixel array directly.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            PngBuilder png = PngBuilder.Create(width, height, false);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) {
                    int p = pixels[y * width + x];
                    png.SetPixel((byte)(p >> 16), (byte)(p >> 8), (byte)p, x, height - 1 - y);
                }
            return png.Save();
        }

        /// <summary>Takes the image's size; false leaves the texture as it was.</summary>
        public bool LoadImage(byte[] data)
        {
            Png png;
            try { png = Png.Open(data); } catch (Exception) { return false; }
            Resize(png.Width, png.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) {
                    Pixel p = png.GetPixel(x, height - 1 - y);
                    pixels[y * width + x] = (p.R << 16) | (p.G << 8) | p.B;
                }
            return true;
        }
    }

    /// <summary>A pinhole camera at its transform, looking along the transform's forward.</summary>
    public class Camera : Behaviour
    {
        const float FieldOfView = 60f;
        const int BackgroundColor = 0x808080;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get { return Engine.objects.Where(o => o.activeInHierarchy && o.CompareTag("MainCamera")).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
        }

        public Ray ScreenPointToRay(Vector3 point)
        {
            Vector3 forward = transform.forward;
            Vector3 right = Vector3.Cross(new Vector3(0f, 1f, 0f), forward).normalized;
            Vector3 up = Vector3.Cross(forward, right);
            // The field of view is fixed at 60° and the screen size is fixed, where Unity uses the
            // camera's own fieldOfView and the real screen.
            float scale = (float)Math.Tan(FieldOfView * Math.PI / 360.0) / (Screen.height / 2f);
            return new Ray(transform.position, forward + right * ((point.x - Screen.width / 2f) * scale) + up * ((point.y - Screen.height / 2f) * scale));
        }

        /// <summary>Stands in for the renderer: the target is filled with a plain grey.</summary>
        public void Render()
        {
            if (targetTexture != null) Array.Fill(targetTexture.pixels, BackgroundColor);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
    }

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
        internal override UnityEventBase Copy() { var e = (UnityEvent)MemberwiseClone(); e.calls = new List<UnityAction>(calls); return e; }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
        internal override UnityEventBase Copy() { var e = (UnityEvent<T0>)MemberwiseClone(); e.calls = new List<UnityAction<T0>>(calls); return e; }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// An unregistered scene name throws KeyNotFoundException at the start of the next
    /// Engine.Frame, whereas Unity logs an error and keeps the current scene.
    /// </summary>
    public static class SceneManager
    {
        /// <summary>Replaces the current scene once this frame has ended, before the next one runs.</summary>
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
    }
}
