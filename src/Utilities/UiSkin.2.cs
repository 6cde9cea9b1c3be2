using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using UnityEngine.UI;

namespace FAiTP.Utilities;

// Shared visual language for all UI panels: rounded-rectangle masks, a
// vertical gradient for headers, a neon stroke ring and accent lines, all
// tinted through the active theme.
internal static class UiSkin
{
    // Shared neon accent, mapped through the active theme.
    internal static Color Neon => Theme.Current.Map(NeonRef);
    private static readonly Color NeonRef = new Color(0.82f, 0.48f, 1f, 1f);

    // Corner radius of the large masks, the header gradient and the stroke ring.
    internal const float CORNER = 16f;

    private static Sprite _maskLarge;
    private static Sprite _maskSmall;
    private static Sprite _maskTopLarge;
    private static Sprite _maskBottomLarge;

    public static Sprite MaskLarge => _maskLarge ?? (_maskLarge = BuildMask(96, UiSkin.CORNER, UiSkin.CORNER));
    public static Sprite MaskSmall => _maskSmall ?? (_maskSmall = BuildMask(32, 7f, 7f));
    public static Sprite MaskTopLarge => _maskTopLarge ?? (_maskTopLarge = BuildMask(96, UiSkin.CORNER, 0f));
    public static Sprite MaskBottomLarge => _maskBottomLarge ?? (_maskBottomLarge = BuildMask(96, 0, UiSkin.CORNER));

    public static Sprite HeaderGradient => _headerGradient ?? (_headerGradient = BuildGradient(96, CORNER));
    private static Sprite _headerGradient;

    // Header band base fill, mapped through the active theme.
    internal static readonly Color HeaderRef = new Color(0.37f, 0.15f, 0.7f, 1f);

    // Stroke sprites cached per (width, height).
    private static readonly Dictionary<long, Sprite> _strokes = new Dictionary<long, Sprite>();

    public static void ApplyLarge(Image img)
    {
        img.sprite = MaskLarge;
        img.type = Image.Type.Sliced;
    }

    public static void ApplySmall(Image img)
    {
        img.sprite = MaskSmall;
        img.type = Image.Type.Sliced;
    }

    public static void ApplyHeader(Image img)
    {
        img.sprite = HeaderGradient;
        img.type = Image.Type.Sliced;
        ThemeBinder.Bind(img, () => Theme.Current.Map(HeaderRef));
    }

    // Bottom "tray" behind the slot buttons: rounded at the bottom only.
    public static void ApplyBottomStrip(Image img)
    {
        img.sprite = MaskBottomLarge;
        img.type = Image.Type.Sliced;
    }

    // Width of the inner fade of the stroke ring.
    private const float STROKE_THICKNESS = 4f;

    // Non-interactive neon outline ring sized to the window.
    public static void ApplyWindowStroke(Image img, int width, int height)
    {
        long key = (long)width << 32 | (uint)height;
        if (!_strokes.TryGetValue(key, out Sprite stroke))
        {
            stroke = BuildStroke(width, height);
            _strokes[key] = stroke;
        }
        img.sprite = stroke;
        img.type = Image.Type.Simple;
        img.raycastTarget = false;
        ThemeBinder.Bind(img, () =>
        {
            Color neon = Neon;
            return new Color(neon.r, neon.g, neon.b, 0.65f);
        });
    }

    // Thin neon line anchored by normalized coordinates inside the parent,
    // optionally placed right after a given sibling.
    public static void AddAccentLine(Transform parent, Transform after, float x0, float y0, float x1, float y1, float alpha = 0.9f)
    {
        GameObject line = new GameObject("NeonAccent");
        line.transform.SetParent(parent, false);
        Image img = line.AddComponent<Image>();
        img.raycastTarget = false;
        ThemeBinder.Bind(img, () =>
        {
            Color neon = Neon;
            return new Color(neon.r, neon.g, neon.b, alpha);
        });
        RectTransform rect = line.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(x0, y0);
        rect.anchorMax = new Vector2(x1, y1);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        if (after != null)
        {
            line.transform.SetSiblingIndex(after.GetSiblingIndex() + 1);
        }
    }

    // Loads an embedded PNG resource as a sprite; null if it is missing or
    // cannot be decoded.
    public static Sprite Icon(string name)
    {
        try
        {
            Stream stream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("FAiTP.assets." + name + ".png");
            if (stream == null)
            {
                return null;
            }
            byte[] bytes;
            using (stream)
            {
                bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
            }
            Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain: false);
            if (!ImageConversion.LoadImage(tex, new Il2CppStructArray<byte>(bytes)))
            {
                return null;
            }
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
        catch
        {
            return null;
        }
    }

    private static Sprite BuildMask(int size, float rTop, float rBot)
    {
        float halfSize = size * 0.5f;
        Color[] pixels = new Color[size * size];
        for (int row = 0; row < size; row++)
        {
            for (int col = 0; col < size; col++)
            {
                float py = row + 0.5f - halfSize;
                float px = col + 0.5f - halfSize;
                float d = RoundedSdf(px, py, halfSize, halfSize, rTop, rBot);
                float alpha = Mathf.Clamp01(0.5f - d);
                pixels[row * size + col] = new Color(1f, 1f, 1f, alpha);
            }
        }
        return CreateTextureSprite(size, size, pixels, Mathf.Max(rTop, rBot));
    }

    private static Sprite BuildGradient(int size, float radius)
    {
        float halfSize = size * 0.5f;
        Color[] pixels = new Color[size * size];
        for (int row = 0; row < size; row++)
        {
            float vertical = (row + 0.5f) / size;
            float lum = Mathf.Lerp(1f, 0.49f, vertical);
            float alphaGuide = Mathf.Lerp(0.97f, 0.96f, vertical);
            for (int col = 0; col < size; col++)
            {
                float px = col + 0.5f - halfSize;
                float py = row + 0.5f - halfSize;
                float d = RoundedSdf(px, py, halfSize, halfSize, radius, 0f);
                float alpha = Mathf.Clamp01(0.5f - d);
                pixels[row * size + col] = new Color(lum, lum, lum, alphaGuide * alpha);
            }
        }
        return CreateTextureSprite(size, size, pixels, radius);
    }

    private static Sprite BuildStroke(int width, int height)
    {
        float halfW = width * 0.5f;
        float halfH = height * 0.5f;
        Color[] pixels = new Color[width * height];
        for (int row = 0; row < height; row++)
        {
            for (int col = 0; col < width; col++)
            {
                float px = col + 0.5f - halfW;
                float py = row + 0.5f - halfH;
                float d = RoundedSdf(px, py, halfW, halfH, CORNER, CORNER);
                float outer = Mathf.Clamp01(0.5f - d);
                // Smoothstep fade towards the inside, so only a ring at the edge remains.
                float inner = Mathf.Clamp01(-d / STROKE_THICKNESS);
                inner = inner * inner * (3f - 2f * inner);
                float alpha = outer * (1f - inner);
                pixels[row * width + col] = new Color(1f, 1f, 1f, alpha);
            }
        }
        return CreateTextureSprite(width, height, pixels, 0);
    }

    private static Sprite CreateTextureSprite(int width, int height, Color[] pixels, float border)
    {
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, mipChain: false);
        tex.SetPixels(new Il2CppStructArray<Color>(pixels));
        tex.filterMode = FilterMode.Bilinear;
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.Apply(updateMipmaps: false);
        Rect rect = new Rect(0f, 0f, width, height);
        Vector2 pivot = new Vector2(0.5f, 0.5f);
        return border > 0f
            ? Sprite.Create(tex, rect, pivot, 100f, 0, SpriteMeshType.FullRect, new Vector4(border, border, border, border))
            : Sprite.Create(tex, rect, pivot);
    }

    // Rounded rectangle signed distance with separate radii for the top and
    // bottom halves.
    private static float RoundedSdf(float px, float py, float halfX, float halfY, float rTop, float rBot)
    {
        float r = py >= 0f ? rTop : rBot;
        float fromRightVertical = Mathf.Abs(px) - (halfX - r);
        float fromHorizontalSum = Mathf.Abs(py) - (halfY - r);
        float distX = Mathf.Max(fromRightVertical, 0f);
        float distY = Mathf.Max(fromHorizontalSum, 0f);
        float cornerDist = Mathf.Sqrt(distX * distX + distY * distY);
        float seamAlpha = Mathf.Min(Mathf.Max(fromRightVertical, fromHorizontalSum), 0f);
        return cornerDist + seamAlpha - r;
    }
}
