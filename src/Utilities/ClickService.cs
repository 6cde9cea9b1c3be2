/*
 * Routes left-mouse clicks to registered UI rectangles without Unity's button callbacks. Tick runs
 * once per frame: it detects press and release edges, and HitTest resolves the topmost raycast hit
 * up its parent chain to a registered Target. A handler runs only when the release lands on the
 * same target that took the press. Hover is resampled at most every 0.08 seconds, and Paint then
 * recolors each changed target's Graphic from a cached base color, which Rebase and
 * ResetBaseColors refresh when owners recolor. All state is static and shared by every registered
 * button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FAiTP.Utilities
{
    // =========================================================================
    // Direct-coordinate click routing for registered BUTTONS. MINIMAL BY
    // DESIGN: just a mouse-button EDGE test -> reuse the EventSystem's own
    // raycast -> press-and-release handling -> call a plain handler.
    // =========================================================================
    internal static class ClickService
    {
        /// <summary>
        /// One registered button; Hovered and Pressed hold the state last painted, so Paint can
        /// skip targets whose state has not changed.
        /// </summary>
        private sealed class Target
        {
            public RectTransform Rect;
            public Graphic Visual; // tinted on press/hover when set
            public string Name;
            public Action Handler;
            /// <summary>
            /// BaseColor is meaningful only while BaseValid is true; Paint fills it lazily from the
            /// Graphic's current color.
            /// </summary>
            public Color BaseColor;
            public bool BaseValid;
            public bool Hovered;
            public bool Pressed;
        }

        private static readonly List<Target> _targets = new List<Target>();
        /// <summary>
        /// Target that took the last down edge; while it is set, no new press can begin until an up
        /// edge clears it.
        /// </summary>
        private static Target _pressed;
        private static Target _hover;
        /// <summary>
        /// Real-time threshold for the next hover raycast and repaint.
        /// </summary>
        private static float _nextHoverCheck;

        public static void Register(RectTransform rect, Graphic visual, string name, Action handler)
        {
            if (rect == null) return;
            // Removing first keeps at most one Target per rect, so registering the same rect again
            // replaces its handler, visual and name.
            Unregister(rect);
            Target t = new Target
            {
                Rect = rect,
                Visual = visual,
                Name = name,
                Handler = handler
            };
            _targets.Add(t);

            // Visible feedback comes from ClickService's own visual state
            // (below), never from Unity's automatic button transitions.
            Button b = rect.GetComponent<Button>();
            if (b != null)
                b.transition = Selectable.Transition.None;
        }

        public static void Unregister(RectTransform rect)
        {
            // Walks backwards so RemoveAt does not skip the element shifted into the removed
            // index.
            for (int i = _targets.Count - 1; i >= 0; i--)
                if (_targets[i].Rect == rect)
                    _targets.RemoveAt(i);
        }

        public static void Clear()
        {
            _targets.Clear();
            _pressed = null;
            _hover = null;
        }

        /// <summary>
        /// When an owner recolors its Graphics, re-cache that EXACT Graphic's
        /// normal color so hover/press feedback chains off the NEW color
        /// instead of the stale one.</summary>
        public static void Rebase(Graphic visual)
        {
            if (visual == null) return;
            for (int i = 0; i < _targets.Count; i++)
                if (_targets[i].Visual == visual)
                {
                    // Updates every target sharing this Graphic; the new base shows on that
                    // target's next state change in Paint.
                    _targets[i].BaseColor = visual.color;
                    _targets[i].BaseValid = true;
                }
        }

        public static void Tick()
        {
            // Button mechanics are deliberately EDGE-based: press begins only
            // on the down edge, the action fires only on the up edge while the
            // same button is still under the cursor.
            if (_pressed != null && Input.GetMouseButtonUp(0))
            {
                // The press is consumed before the hit test, so a release away from the button
                // simply drops it without invoking anything.
                Target release = _pressed;
                _pressed = null;
                if (HitTest() == release)
                    Invoke(release);
            }
            // Runs after the release block, so a release and a new down edge in the same frame are
            // both handled in that order.
            if (_pressed == null && Input.GetMouseButtonDown(0))
            {
                _pressed = HitTest();
                // A press already released within this same frame is released here as well.
                if (_pressed != null && !Input.GetMouseButton(0))
                {
                    Target release = _pressed;
                    _pressed = null;
                    Invoke(release);
                }
            }

            float now = Time.realtimeSinceStartup;
            if (now < _nextHoverCheck) return;
            // Limits raycasting and painting to about 12 checks a second, so press and hover tints
            // can appear up to 0.08 seconds after the input.
            _nextHoverCheck = now + 0.08f;
            _hover = HitTest();
            Paint();
        }

        private static Target HitTest()
        {
            EventSystem es = EventSystem.current;
            if (es == null) return null;
            PointerEventData ped = new PointerEventData(es);
            ped.position = Input.mousePosition;
            Il2CppSystem.Collections.Generic.List<RaycastResult> results = new Il2CppSystem.Collections.Generic.List<RaycastResult>();
            es.RaycastAll(ped, results);
            // Only results[0], the topmost hit, counts, so a button covered by another raycast
            // target never reports as hit.
            if (results.Count == 0) return null;
            GameObject go = results[0].gameObject;
            if (go == null) return null;
            // Climbs from the hit object toward the root so a click on a child label or icon
            // resolves to its registered ancestor; the nearest registered ancestor wins.
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                RectTransform rt = t.GetComponent<RectTransform>();
                if (rt == null) continue;
                Target tg = Find(rt);
                if (tg == null) continue;
                Button b = tg.Rect.GetComponent<Button>();
                // A non-interactable Button hides the hit entirely instead of letting an outer
                // registered ancestor take it.
                if (b != null && !b.interactable) return null;
                return tg;
            }
            return null;
        }

        private static Target Find(RectTransform rect)
        {
            for (int i = 0; i < _targets.Count; i++)
                if (_targets[i].Rect == rect) return _targets[i];
            return null;
        }

        private static void Invoke(Target t)
        {
            // A throwing handler is logged with the target's name and does not escape Tick.
            try { t.Handler(); }
            catch (Exception ex) { Core.Log.LogError("[FAiTP][UI] Button '" + t.Name + "' handler failed: " + ex); }
        }

        /// <summary>Drop cached normal colors so the next paint recaches
        /// from the controls' current color.</summary>
        public static void ResetBaseColors()
        {
            for (int i = 0; i < _targets.Count; i++)
                _targets[i].BaseValid = false;
        }

        private static void Paint()
        {
            for (int i = _targets.Count - 1; i >= 0; i--)
            {
                Target t = _targets[i];
                // Destroyed Unity objects compare equal to null, so their targets are pruned here
                // during painting.
                if (t.Rect == null) { _targets.RemoveAt(i); continue; }
                if (t.Visual == null) continue;
                bool nowPressed = _pressed == t;
                bool nowHover = _hover == t;
                // Only state transitions repaint, so a color the owner sets while the state is
                // steady is left alone.
                if (nowPressed == t.Pressed && nowHover == t.Hovered) continue;
                t.Pressed = nowPressed;
                t.Hovered = nowHover;
                if (!t.BaseValid)
                {
                    t.BaseColor = t.Visual.color;
                    t.BaseValid = true;
                }
                // Pressed scales each channel by 0.65 and takes priority over hover; for example,
                // base (0.4, 0.6, 1.0) becomes (0.26, 0.39, 0.65).
                Color b = t.BaseColor;
                // Pressed darkens the cached color; hover lifts it toward the
                // palette neon.
                if (nowPressed)
                    t.Visual.color = new Color(b.r * 0.65f, b.g * 0.65f, b.b * 0.65f, b.a);
                else if (nowHover)
                {
                    // Hover moves 22% of the way from base toward neon, then brightens by 5%
                    // capped at 1; a base red of 0.4 and a neon red of 1.0 give 0.4 + 0.6 × 0.22 =
                    // 0.532, then 0.559. Alpha always stays the base alpha.
                    const float lift = 0.22f;
                    float r = b.r + (UiSkin.Neon.r - b.r) * lift;
                    float g = b.g + (UiSkin.Neon.g - b.g) * lift;
                    float bl = b.b + (UiSkin.Neon.b - b.b) * lift;
                    t.Visual.color = new Color(Math.Min(1f, r * 1.05f), Math.Min(1f, g * 1.05f), Math.Min(1f, bl * 1.05f), b.a);
                }
                else
                    t.Visual.color = b;
            }
        }
    }
}
