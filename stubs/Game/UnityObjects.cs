// Stand-in for Unity's object model: GameObject/Component/Transform hierarchy, RectTransform layout,
// MonoBehaviour Update and coroutines, Canvas, time and mouse input. No rendering: a 1920x1080 screen of rects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        /// <summary>
        /// Each component has its own name here, null unless set, whereas in Unity a component's
        /// name is its GameObject's.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Destroys at once, whereas Unity defers the actual destruction until after the current
        /// frame's Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
        }

        // Scenes are not simulated: nothing is unloaded, so there is nothing to keep.
        public static void DontDestroyOnLoad(Object target) { }

        // Like Unity's: a destroyed object compares equal to null.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.destroyed, yNull = y is null || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object obj) => obj != null;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        private bool _active = true;
        public int layer { get; set; }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component
        {
            if (typeof(T) == typeof(RectTransform) || typeof(Graphic).IsAssignableFrom(typeof(T)) || typeof(T) == typeof(Canvas))
                EnsureRectTransform();
            if (typeof(T) == typeof(RectTransform)) return (T)(Component)transform;
            Type type = typeof(T);
            object made = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : Activator.CreateInstance(type, IntPtr.Zero);
            return (T)Attach((Component)made);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            component.Awake();
            return component;
        }

        // Unity swaps the Transform for a RectTransform when a UI component needs one; the place in the tree stays.
        private void EnsureRectTransform()
        {
            if (transform is RectTransform) return;
            Transform old = transform;
            var rect = new RectTransform { gameObject = this };
            rect.children.AddRange(old.children);
            foreach (Transform child in rect.children) child.parentTransform = rect;
            rect.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rect;
            components[0] = rect;
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
            transform.SetParent(null, false);
            foreach (Component c in components) c.destroyed = true;
            destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            // Searches inactive parents too, whereas Unity's GetComponentInParent without
            // includeInactive skips inactive objects.
            for (Transform t = transform; t != null; t = t.parent)
                if (t.GetComponent<T>() is T found) return found;
            return default;
        }

        internal virtual void Awake() { }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        private static readonly List<MonoBehaviour> s_Live = new();
        private readonly List<IEnumerator> _coroutines = new();

        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) { }

        internal override void Awake() => s_Live.Add(this);

        internal void RunCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) _coroutines.Add(routine);
        }

        // One frame as Unity orders it: every Update, then the coroutines waiting on `yield return null`.
        internal static void RunFrame()
        {
            s_Live.RemoveAll(b => b.destroyed);
            // Only Update is called, so Start, LateUpdate, OnEnable and the like never run, unlike
            // in Unity.
            foreach (MonoBehaviour b in s_Live.ToArray().Where(b => b.gameObject.activeInHierarchy))
            {
                // Like Unity, an exception ends only this Update call.
                try { b.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null); }
                catch (TargetInvocationException ex) { Console.Error.WriteLine("Update failed: " + ex.InnerException); }
            }
            // Coroutines of an inactive object pause here and resume when it is active again,
            // whereas Unity stops them when the object is deactivated.
            foreach (MonoBehaviour b in s_Live.ToArray().Where(b => b.gameObject.activeInHierarchy))
                foreach (IEnumerator routine in b._coroutines.ToArray())
                {
                    bool more;
                    // Whatever is yielded is ignored, so a WaitForSeconds or a nested coroutine
                    // resumes on the next frame, where Unity would wait for it.
                    try { more = routine.MoveNext(); }
                    catch (Exception ex) { Console.Error.WriteLine("Coroutine failed: " + ex); more = false; }
                    if (!more) b._coroutines.Remove(routine);
                }
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new();

        public Transform parent => parentTransform;
        public int childCount => children.Count;

        /// <summary>
        /// worldPositionStays is ignored, whereas Unity, given true, adjusts the local position so
        /// that the world position stays.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public int GetSiblingIndex() => parentTransform?.children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(Math.Clamp(index, 0, parentTransform.children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public bool IsChildOf(Transform ancestor)
        {
            for (Transform t = this; t != null; t = t.parent)
                if (t == ancestor) return true;
            return false;
        }
    }

    public sealed class RectTransform : Transform
    {
        public static readonly Rect Screen = new(0f, 0f, 1920f, 1080f);

        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 shift = value - offsetMin;
                sizeDelta -= shift;
                anchoredPosition += Vector2.Scale(shift, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 shift = value - offsetMax;
                sizeDelta += shift;
                anchoredPosition += Vector2.Scale(shift, pivot);
            }
        }

        /// <summary>The rect in this transform's own space, whose origin is the pivot.</summary>
        public Rect rect
        {
            get
            {
                Rect screen = ScreenRect();
                return new Rect(-pivot.x * screen.width, -pivot.y * screen.height, screen.width, screen.height);
            }
        }

        /// <summary>Where the rect lies on screen (origin bottom-left); a root rect lays out against the whole screen.</summary>
        internal Rect ScreenRect()
        {
            Rect p = parent is RectTransform parentRect ? parentRect.ScreenRect() : Screen;
            Vector2 parentSize = new(p.width, p.height);
            Vector2 size = Vector2.Scale(anchorMax - anchorMin, parentSize) + sizeDelta;
            Vector2 pivotAt = new Vector2(p.x, p.y) + Vector2.Scale(anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot), parentSize) + anchoredPosition;
            Vector2 min = pivotAt - Vector2.Scale(size, pivot);
            return new Rect(min.x, min.y, size.x, size.y);
        }

        internal Vector2 ScreenPivot()
        {
            Rect r = ScreenRect();
            return new Vector2(r.x, r.y) + Vector2.Scale(new Vector2(r.width, r.height), pivot);
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Ignores the camera and any scale or rotation, only offsets from the screen pivot and
            // always returns true, whereas Unity maps through the transform and can return false.
            localPoint = screenPoint - rect.ScreenPivot();
            return true;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Behaviour { }

    public sealed class Canvas : Behaviour
    {
        internal static readonly List<Canvas> s_All = new();
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }

        // A root canvas covers the screen.
        internal override void Awake()
        {
            var rect = (RectTransform)transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            s_All.Add(this);
        }
    }

    public static class Time
    {
        public static float realtimeSinceStartup { get; internal set; }
    }

    public static class Input
    {
        internal static bool held, down, up;
        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// Only the left button, 0, is simulated, and other buttons always read false.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
    }
}
