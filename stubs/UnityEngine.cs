// Stand-in for the Unity engine (UnityEngine): objects, components, textures, sprites, colliders, an
// orthographic camera, the mouse, and the frame loop (Engine) that runs the scripts as Unity would.
// Unity is not on this machine and is not rebuilt; only the members that the game calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static T Instantiate<T>(T original) where T : Object => (T) original.Clone(null);

        public static GameObject Instantiate(GameObject original, Transform parent) => (GameObject) original.Clone(parent);

        internal virtual Object Clone(Transform parent) => (Object) MemberwiseClone();

        /// <summary>
        /// Done at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => Engine.destroys.Add(obj);

        private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => !IsNull(obj);

        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponentAttribute : Attribute
    {
        public readonly Type type;

        public RequireComponentAttribute(Type type) { this.type = type; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        /// <summary>
        /// Adds first what T's RequireComponent attributes name and the object lacks.
        /// </summary>
        public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

        private Component AddComponent(Type type)
        {
            foreach (RequireComponentAttribute required in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
                if (!components.Any(required.type.IsInstanceOfType))
                    AddComponent(required.type);

            return Attach((Component) Activator.CreateInstance(type));
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);

            if (activeInHierarchy)
                (component as Behaviour)?.Wake();

            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Only this object's own behaviours get OnDisable, Awake or OnEnable here; Unity also
        /// sends them to the behaviours of active children, whose activeInHierarchy changes with
        /// it.
        /// </summary>
        public void SetActive(bool value)
        {
            if (value == activeSelf)
                return;

            if (!value)
                foreach (Behaviour behaviour in components.OfType<Behaviour>().Where(b => b.enabled).ToList())
                    behaviour.Send("OnDisable");

            activeSelf = value;

            if (value && activeInHierarchy)
                foreach (Behaviour behaviour in components.OfType<Behaviour>().ToList())
                    behaviour.Wake();
        }

        /// <summary>
        /// Copies each component with its public field values; UnityEvent fields start new and
        /// empty, since a copy keeps none of the original's runtime listeners.
        /// </summary>
        internal override Object Clone(Transform parent)
        {
            GameObject clone = new GameObject(name) { activeSelf = false };
            clone.transform.parent = parent;
            clone.transform.localPosition = transform.localPosition;

            // Children are not copied, and copied fields share their references, so a List field
            // is the same list in both objects; Unity's Instantiate copies the whole hierarchy and
            // gives serialized collections their own copies.
            foreach (Component component in components)
            {
                Component copy = (Component) Activator.CreateInstance(component.GetType());

                // Only public fields are copied; Unity also copies private fields marked
                // SerializeField, which here keep a new instance's values.
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                        field.SetValue(copy, field.FieldType == typeof(UnityEvent) ? new UnityEvent() : field.GetValue(component));

                if (component is Behaviour behaviour)
                    ((Behaviour) copy).enabledState = behaviour.enabledState;

                clone.Attach(copy);
            }

            clone.SetActive(activeSelf);
            return clone;
        }

        internal void SendToAll(string message)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
                behaviour.Send(message);
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            Engine.objects.Remove(this);
            components.ForEach(component => component.destroyed = true);
            transform.children.ToList().ForEach(child => child.gameObject.MarkDestroyed());
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    /// <summary>
    /// Positions only: no rotation or scale.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        /// <summary>
        /// Setting it keeps the world position.
        /// </summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
                position = worldPosition;
            }
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        internal bool enabledState = true;
        internal bool awake, started;

        /// <summary>
        /// Set before OnEnable or OnDisable runs, so OnDisable reads false.
        /// </summary>
        public bool enabled
        {
            get => enabledState;
            set
            {
                if (value == enabledState)
                    return;

                enabledState = value;

                if (awake && gameObject.activeInHierarchy)
                    Send(value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => enabledState && gameObject.activeInHierarchy;

        internal void Wake()
        {
            if (!awake)
            {
                awake = true;
                Send("Awake");
            }

            if (enabledState)
                Send("OnEnable");
        }

        /// <summary>
        /// Calls the parameterless method of that name, private ones and base classes' included.
        /// </summary>
        internal void Send(string message)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);

                if (method != null)
                {
                    method.CreateDelegate<Action>(this)();
                    return;
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time) => Engine.invokes.Add((Engine.time + time, this, methodName));
    }

    public enum TextureFormat
    {
        RGBA32
    }

    /// <summary>
    /// Pixels in rows from the bottom.
    /// </summary>
    public class Texture2D : Object
    {
        public int width { get; }
        public int height { get; }
        private Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = false)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        /// <summary>
        /// Samples at u, v in [0, 1], blending the four nearest pixels; edges clamp.
        /// </summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = (int) MathF.Floor(x), y0 = (int) MathF.Floor(y);
            float tx = x - x0, ty = y - y0;

            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        public Color[] GetPixels() => (Color[]) pixels.Clone();

        public void SetPixels(Color[] colors) => pixels = (Color[]) colors.Clone();

        /// <summary>
        /// Empty: pixels set here read straight back without it; in Unity, Apply uploads changed
        /// pixels to the GPU for drawing.
        /// </summary>
        public void Apply() { }

        internal override Object Clone(Transform parent)
        {
            Texture2D clone = (Texture2D) MemberwiseClone();
            clone.pixels = GetPixels();
            return clone;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect, pivot and pixels per unit are ignored; Unity's sprite takes its area, pivot
        /// and world size from them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture };
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool enabled = true;
    }

    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
        public bool enabled = true;
    }

    public class BoxCollider2D : Component
    {
        public Vector2 offset;
        public Vector2 size = new Vector2(1, 1);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed size; Unity reports the actual window or screen size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Input
    {
        /// <summary>
        /// In screen pixels; the start moves the mouse by setting it.
        /// </summary>
        public static Vector3 mousePosition;
    }

    /// <summary>
    /// Orthographic, looking along +z.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        /// <summary>
        /// Takes the first camera on any active object, enabled or not; Unity's main is the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        private float UnitsPerPixel => 2 * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p) => transform.position + new Vector3((p.x - Screen.width / 2f) * UnitsPerPixel, (p.y - Screen.height / 2f) * UnitsPerPixel, p.z);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 d = p - transform.position;
            return new Vector3(d.x / UnitsPerPixel + Screen.width / 2f, d.y / UnitsPerPixel + Screen.height / 2f, d.z);
        }
    }

    /// <summary>
    /// The engine's frame loop, at a fixed step of 1/60 s: Start for new enabled behaviours, the
    /// mouse's messages, Update, the invokes that are due, then the destroys.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(double time, MonoBehaviour target, string method)> invokes = new List<(double, MonoBehaviour, string)>();
        internal static readonly List<Object> destroys = new List<Object>();

        private static int frameCount;
        private static GameObject hovered;
        private static bool mousePressed;

        internal static double time => frameCount * (double) Time.deltaTime;

        /// <summary>
        /// The mouse button goes down in the next frame.
        /// </summary>
        public static void PressMouse() => mousePressed = true;

        public static void Frame()
        {
            frameCount++;
            List<Behaviour> behaviours = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<Behaviour>().ToList();

            foreach (Behaviour behaviour in behaviours.Where(b => !b.started && b.isActiveAndEnabled && !b.destroyed))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }

            // Only 3D BoxColliders are hit, by a box test in x and y; Unity sends mouse messages
            // for objects with any collider, 2D ones included, found by a raycast.
            GameObject hit = HitTest(Input.mousePosition);

            if (!ReferenceEquals(hit, hovered))
            {
                if (hovered)
                    hovered.SendToAll("OnMouseExit");

                hovered = hit;
                hit?.SendToAll("OnMouseEnter");
            }

            if (mousePressed)
                hit?.SendToAll("OnMouseDown");

            mousePressed = false;

            foreach (Behaviour behaviour in behaviours.Where(b => b.started && b.isActiveAndEnabled && !b.destroyed))
                behaviour.Send("Update");

            foreach (var invoke in invokes.Where(i => i.time <= time + 1e-6).ToList())
            {
                invokes.Remove(invoke);

                if (invoke.target)
                    invoke.target.Send(invoke.method);
            }

            // Unity sends OnDisable and OnDestroy to destroyed behaviours and removes a destroyed
            // component from its object; here they are only flagged, and the component stays in
            // the list.
            foreach (Object obj in destroys.ToList())
            {
                obj.destroyed = true;

                if (obj is GameObject gameObject)
                {
                    gameObject.transform.parent = null;
                    gameObject.MarkDestroyed();
                }
            }

            destroys.Clear();
        }

        public static void Run(float seconds)
        {
            for (int frames = (int) Math.Round(seconds / Time.deltaTime); frames > 0; frames--)
                Frame();
        }

        /// <summary>
        /// Clears the scene, the clock, the mouse and the gaze, for a test's new start.
        /// </summary>
        public static void Reset()
        {
            objects.ToList().ForEach(o => o.MarkDestroyed());
            invokes.Clear();
            destroys.Clear();
            frameCount = 0;
            hovered = null;
            mousePressed = false;
            Input.mousePosition = new Vector3();
            Tobii.Gaming.TobiiAPI.SetGazePoint(new Vector2(), false);
        }

        /// <summary>
        /// The enabled BoxCollider on an active object under a screen point, in x and y; of several,
        /// the nearest the camera in z.
        /// </summary>
        public static GameObject HitTest(Vector3 screenPoint)
        {
            Camera camera = Camera.main;

            if (camera == null)
                return null;

            Vector3 p = camera.ScreenToWorldPoint(screenPoint);

            return objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components).OfType<BoxCollider>().Where(c => c.enabled)
                .Select(c => (c.gameObject, center: c.transform.position + c.center, c.size))
                .Where(c => Math.Abs(p.x - c.center.x) <= c.size.x / 2 && Math.Abs(p.y - c.center.y) <= c.size.y / 2)
                .OrderBy(c => c.center.z).Select(c => c.gameObject).FirstOrDefault();
        }
    }
}
