/*
 * Moves one window at a time with the mouse. Tick is called every frame for each draggable window;
 * it starts a drag when a left-button down edge lands on the handle and records the cursor's
 * offset from the window's anchored position in the parent's space. It then repositions the window
 * through the caller's clamp until release. The active window, clamp and end callback live in
 * static fields, so while one drag runs every other window's Tick returns early. Cancel and the
 * release path clear that shared state, and the end callback runs only on release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace FAiTP.Utilities
{
    // =========================================================================
    // SHARED WINDOW-DRAG.
    //
    // On the handle's press a raycast CONFIRMS the press actually landed on
    // the handle, the grab offset is remembered, then the window is moved
    // every frame through the caller's clamp.
    // =========================================================================
    internal static class DragService
    {
        private static RectTransform _window;
        private static RectTransform _fallbackSpace;
        /// <summary>
        /// Receives the proposed anchored position and returns the one actually applied.
        /// </summary>
        private static System.Func<Vector2, Vector2> _clamp;
        private static System.Action _ended;
        /// <summary>
        /// Cursor position minus the window's anchored position at press time, both in the drag
        /// space, so the grab point stays under the cursor.
        /// </summary>
        private static Vector2 _grabOffset;
        public static bool Dragging { get; private set; }

        /// <summary>Drive one window's drag. Call once per frame per window.
        /// <paramref name="began"/> fires once on press confirmation.</summary>
        public static void Tick(
            RectTransform window,
            Transform handle,
            System.Func<Vector2, Vector2> clamp,
            System.Action ended,
            RectTransform fallbackSpace,
            System.Action began)
        {
            if (window == null || handle == null) return;
            if (Dragging && _window != window) return; // another window owns the drag
            EventSystem es = EventSystem.current;
            if (es == null) return;

            if (!Dragging)
            {
                if (!Input.GetMouseButtonDown(0)) return;
                // This check accepts any raycast hit under the handle, not only the topmost one.
                if (!PointerOver(es, handle)) return;
                RectTransform space = DragSpace(window, fallbackSpace);
                if (space == null) return;
                _window = window;
                _fallbackSpace = fallbackSpace;
                _clamp = clamp;
                _ended = ended;
                Dragging = true;
                Vector2 lp;
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    space, Input.mousePosition, CanvasCamera(space), out lp))
                    _grabOffset = lp - window.anchoredPosition;
                // Invoked only on the starting frame, after the drag state is set, so began
                // already sees Dragging as true.
                if (began != null) began();
                // A press already released within this same frame goes on to the release below.
                if (Input.GetMouseButton(0)) return;
            }

            // Recomputed each frame because the window can lose or change its parent mid-drag;
            // with no space left, the drag is cancelled without calling ended.
            RectTransform liveSpace = DragSpace(_window, _fallbackSpace);
            if (liveSpace == null) { Cancel(_window); return; }
            if (Input.GetMouseButton(0))
            {
                Vector2 lp;
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    liveSpace, Input.mousePosition, CanvasCamera(liveSpace), out lp))
                    _window.anchoredPosition = _clamp(lp - _grabOffset);
            }
            if (Input.GetMouseButtonUp(0))
            {
                // The callback is copied before Cancel clears _ended, so it runs with Dragging
                // already false.
                System.Action onEnd = _ended;
                Cancel(_window);
                if (onEnd != null) onEnd();
            }
        }

        /// <summary>Is the pointer raycast-covered by this window?</summary>
        public static bool PointerOver(Transform root)
        {
            if (root == null) return false;
            EventSystem es = EventSystem.current;
            return es != null && PointerOver(es, root);
        }

        public static void Cancel(RectTransform window)
        {
            // Calls for a window that does not own the drag are ignored, so one window cannot end
            // another's drag.
            if (Dragging && _window == window)
            {
                Dragging = false;
                _window = null;
                _fallbackSpace = null;
                _clamp = null;
                _ended = null;
            }
        }

        private static RectTransform DragSpace(RectTransform window, RectTransform fallbackSpace)
        {
            // anchoredPosition is relative to the parent, so the parent RectTransform is the
            // natural space; the fallback is used only when there is none.
            Transform parent = window.parent;
            RectTransform parentRect = parent != null
                ? parent.GetComponent<RectTransform>()
                : null;
            if (parentRect != null) return parentRect;
            return fallbackSpace;
        }

        private static Camera CanvasCamera(RectTransform space)
        {
            Canvas canvas = space.GetComponentInParent<Canvas>();
            // Overlay canvases need a null camera for screen-to-local conversion, while other
            // render modes use the canvas's world camera.
            if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
                return canvas.worldCamera;
            return null;
        }

        // Raycast results are the raw Il2CppSystem list.
        private static bool PointerOver(EventSystem es, Transform root)
        {
            PointerEventData ped = new PointerEventData(es);
            ped.position = Input.mousePosition;
            Il2CppSystem.Collections.Generic.List<RaycastResult> results = new Il2CppSystem.Collections.Generic.List<RaycastResult>();
            es.RaycastAll(ped, results);
            for (int i = 0; i < results.Count; i++)
            {
                GameObject go = results[i].gameObject;
                // IsChildOf is also true for root itself, so a hit on the root counts.
                if (go != null && go.transform.IsChildOf(root)) return true;
            }
            return false;
        }
    }
}
