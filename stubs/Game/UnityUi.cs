// Stand-in for Unity's textures and sprites, uGUI (Graphic, Image, Button, GraphicRaycaster), the EventSystem
// raycast, the Input System mouse, UnityAction and TextMeshPro's text: state and hit testing, no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Decoded images land in the flat pixel array of a Texture2D that sprites wrap, and RaycastAll
    /// walks the transform tree of each canvas that has a GraphicRaycaster, highest sortingOrder
    /// first, to list the graphics under the pointer.
    /// </summary>
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Texture2D : Object
    {
        private Color[] _pixels;
        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => Resize(width, height);

        internal void Resize(int w, int h)
        {
            width = w;
            height = h;
            _pixels = new Color[w * h];
        }

        public void SetPixels(Color[] colors) => Array.Copy(colors, _pixels, _pixels.Length);
        public Color GetPixel(int x, int y) => _pixels[y * width + x];
        /// <summary>
        /// Apply does nothing in this stub, while Unity uploads the pixels to the GPU here.
        /// </summary>
        public void Apply(bool updateMipmaps) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Vector4 border { get; private set; }

        /// <summary>
        /// This stub ignores the rect and the pivot, while Unity cuts the sprite from that rect of
        /// the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border) => new() { texture = texture, border = border };
    }

    public static class ImageConversion
    {
        // Decoding is handed to StbImageSharp; Unity's rows run bottom-up, so the image is flipped.
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            try
            {
                ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                tex.Resize(image.Width, image.Height);
                var pixels = new Color[image.Width * image.Height];
                for (int i = 0; i < pixels.Length; i++)
                {
                    int x = i % image.Width, y = image.Height - 1 - i / image.Width, at = i * 4;
                    pixels[y * image.Width + x] = new Color(image.Data[at] / 255f, image.Data[at + 1] / 255f,
                        image.Data[at + 2] / 255f, image.Data[at + 3] / 255f);
                }
                tex.SetPixels(pixels);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor;
        public float fadeDuration;
    }

    public class Selectable : Behaviour
    {
        public enum Transition { None, ColorTint }
        public Transition transition { get; set; } = Transition.ColorTint;
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get; set; }
    }

    public class Button : Selectable { }

    public class GraphicRaycaster : Behaviour { }
}

namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; internal set; }

        /// <summary>Active raycast-target graphics under a canvas with a GraphicRaycaster that hold the point, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, Il2CppSystem.Collections.Generic.List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (Canvas canvas in Canvas.s_All.Where(c => c != null && c.GetComponent<GraphicRaycaster>() != null
                         && c.gameObject.activeInHierarchy).OrderByDescending(c => c.sortingOrder))
            {
                var drawn = new List<GameObject>();
                Collect(canvas.transform, eventData.position, drawn);
                drawn.Reverse(); // later siblings draw on top
                raycastResults.AddRange(drawn.Select(go => new RaycastResult { gameObject = go }));
            }
        }

        private static void Collect(Transform t, Vector2 point, List<GameObject> hits)
        {
            if (!t.gameObject.activeSelf) return;
            Graphic graphic = t.GetComponent<Graphic>();
            if (graphic != null && graphic.raycastTarget && t is RectTransform rect && rect.ScreenRect().Contains(point))
                hits.Add(t.gameObject);
            foreach (Transform child in t.children) Collect(child, point, hits);
        }
    }
}

namespace UnityEngine.InputSystem
{
    public sealed class ButtonControl
    {
        public bool isPressed => Input.held;
    }

    public sealed class Mouse
    {
        /// <summary>
        /// In this stub the mouse is never null, while the Input System gives a null Mouse.current
        /// when no mouse is attached.
        /// </summary>
        public static Mouse current { get; } = new();
        public ButtonControl leftButton { get; } = new();
    }
}

namespace UnityEngine.Events
{
    /// <summary>
    /// In this stub UnityAction is a class that an Action converts to implicitly, while Unity's
    /// UnityAction is a delegate type.
    /// </summary>
    public sealed class UnityAction
    {
        private readonly Action _action;
        private UnityAction(Action action) => _action = action;
        public static implicit operator UnityAction(Action action) => new(action);
        public void Invoke() => _action();
    }
}

namespace Il2CppSystem.Collections.Generic
{
    // Il2Cpp's managed list, as the interop layer exposes it.
    public class List<T> : System.Collections.Generic.List<T> { }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, BottomLeft }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = string.Empty;
        public float fontSize { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; }
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
    }
}
