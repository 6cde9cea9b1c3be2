/*
 * Builds the panel's sprites at run time and attaches them, with theme-driven colours, to UI
 * images. Masks, the header gradient and window strokes are drawn pixel by pixel from one
 * signed-distance function and then wrapped by CreateTextureSprite. Masks are built once on first
 * use, and strokes are cached per size. The helpers that colour an image register it with
 * ThemeBinder, so a theme change recolours it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FAiTP.Utilities;

/// <summary>
/// Графический скин панели телепортов. Формы строятся процедурно по SDF
/// скруглённого прямоугольника; иконки берутся из встроенных PNG-ресурсов.
/// </summary>
internal static class UiSkin
{
    private static readonly Color NeonRef = new(0.82f, 0.48f, 1f, 1f);
    /// <summary>
    /// This always goes through Map, so a theme's accent override does not change it; for vanilla
    /// it is a desaturated, darkened purple.
    /// </summary>
    internal static Color Neon => Theme.Current.Map(NeonRef);
    // Базовый цвет шапки до преобразования темы.
    internal static readonly Color HeaderRef = new(0.37f, 0.15f, 0.70f, 1f);
    internal const float CORNER = 16f;            // радиус скругления панели, px
    private const float STROKE_THICKNESS = 4f;    // ширина затухания обводки внутрь, px

    private static Sprite _maskLarge, _maskSmall, _maskTopLarge, _maskBottomLarge, _headerGradient;
    private static readonly Dictionary<long, Sprite> _strokes = new();

    // ---------- shared masks / shell ----------

    /// <summary>16-px rounded panel mask: проверенная форма контейнера.</summary>
    public static Sprite MaskLarge => _maskLarge ??= BuildMask(96, CORNER, CORNER);

    /// <summary>Маска со скруглением 7 px: кнопки и плашки.</summary>
    public static Sprite MaskSmall => _maskSmall ??= BuildMask(32, 7f, 7f);

    /// <summary>Закругление только сверху.</summary>
    public static Sprite MaskTopLarge => _maskTopLarge ??= BuildMask(96, CORNER, 0f);

    /// <summary>Закругление только снизу: полоса по нижнему краю.</summary>
    public static Sprite MaskBottomLarge => _maskBottomLarge ??= BuildMask(96, 0f, CORNER);

    /// <summary>Шапка: вертикальный градиент яркости, скругление только сверху.</summary>
    public static Sprite HeaderGradient => _headerGradient ??= BuildGradient(96, CORNER);

    /// <summary>
    /// Sliced mode uses the 9-slice borders set in CreateTextureSprite, so corners keep their 16 px
    /// radius while the middle stretches to any panel size.
    /// </summary>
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
        // Bind sets the colour now and again on each theme change. The image colour multiplies the
        // grey gradient, so the mapped header colour appears shaded.
        ThemeBinder.Bind(img, () => Theme.Current.Map(HeaderRef));
    }

    public static void ApplyBottomStrip(Image img)
    {
        img.sprite = MaskBottomLarge;
        img.type = Image.Type.Sliced;
    }

    // ---------- neon border ----------

    /// <summary>Неоновая обводка окна размером width×height; спрайт кешируется по размеру.</summary>
    public static void ApplyWindowStroke(Image img, int width, int height)
    {
        // Width fills the upper 32 bits and height the lower 32. The uint cast stops a negative
        // height from sign-extending over the width bits. Example: 800×600 becomes 800·2^32 + 600.
        var key = ((long)width << 32) | (uint)height;
        if (!_strokes.TryGetValue(key, out var sprite))
        {
            sprite = BuildStroke(width, height);
            _strokes[key] = sprite;
        }
        img.sprite = sprite;
        img.type = Image.Type.Simple;   // спрайт построен под точный размер окна
        img.raycastTarget = false;
        // The alpha stays a fixed 0.65, while the neon colour is read again on every theme change.
        ThemeBinder.Bind(img, () => { var n = Neon; return new Color(n.r, n.g, n.b, AccentAlpha); });
    }

    /// <summary>Альфа неоновой обводки окна.</summary>
    private const float AccentAlpha = 0.65f;

    // ---------- accent line ----------

    /// <summary>Тонкая неоновая линия по якорям (x0, y0)–(x1, y1); если задан
    /// <paramref name="after"/>, ставится среди сиблингов сразу за ним.</summary>
    public static void AddAccentLine(Transform parent, Transform after,
        float x0, float y0, float x1, float y1, float alpha = 0.9f)
    {
        var go = new GameObject("NeonAccent");
        go.transform.SetParent(parent, false);
        var line = go.AddComponent<Image>();
        line.raycastTarget = false;
        ThemeBinder.Bind(line, () => { var n = Neon; return new Color(n.r, n.g, n.b, alpha); });
        var rect = go.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(x0, y0);
        rect.anchorMax = new Vector2(x1, y1);
        // Zero offsets make the line fill exactly the area between its anchors, so its thickness
        // comes from the anchor gap: y0 = 0.5 and y1 = 0.502 on a 500 px parent gives 1 px.
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        if (after != null)
        {
            // Later siblings draw on top, so the line appears above after but below any sibling
            // that follows it.
            go.transform.SetSiblingIndex(after.GetSiblingIndex() + 1);
        }
    }

    // ---------- icons ----------

    /// <summary>PNG-иконка из встроенных ресурсов сборки по имени.
    /// null, если ресурса нет или он не загрузился.</summary>
    public static Sprite Icon(string name)
    {
        try
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Icon("star") looks for FAiTP.assets.star.png. A missing resource, a failed decode or
            // any exception returns null.
            using var stream = assembly.GetManifestResourceStream("FAiTP.assets." + name + ".png");
            if (stream == null)
            {
                return null;
            }
            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!ImageConversion.LoadImage(texture, bytes))
            {
                return null;
            }
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            return Sprite.Create(texture,
                new Rect(0f, 0f, texture.width, texture.height),
                new Vector2(0.5f, 0.5f));
        }
        catch
        {
            return null;
        }
    }

    // ---------- procedural builders ----------

    /// <summary>Белая маска size×size со скруглением rTop сверху и rBot снизу.</summary>
    private static Sprite BuildMask(int size, float rTop, float rBot)
    {
        var half = size * 0.5f;
        var pixels = new Color[size * size];
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                var px = x + 0.5f - half;
                var py = y + 0.5f - half;
                var d = RoundedSdf(px, py, half, half, rTop, rBot);
                // Turns distance into one pixel of anti-aliasing: d = 0 on the edge gives alpha
                // 0.5, and d ≤ -0.5 is fully opaque. For size 96 and radius 16, the far corner
                // pixel has d ≈ 5.9 and is clear, while the middle of the left edge has d = -0.5
                // and is opaque.
                var a = Mathf.Clamp01(0.5f - d);
                pixels[y * size + x] = new Color(1f, 1f, 1f, a);
            }
        }
        // The slice border equals the larger radius, so a mask rounded on one side still keeps
        // that side's corners from stretching.
        return CreateTextureSprite(size, size, pixels, Mathf.Max(rTop, rBot));
    }

    private static Sprite BuildGradient(int size, float radius)
    {
        var half = size * 0.5f;
        var pixels = new Color[size * size];
        for (int y = 0; y < size; y++)
        {
            // Texture rows start at the bottom, so brightness falls from 1.0 on the bottom row to
            // about 0.49 on the top row.
            var t = (y + 0.5f) / size;       // t=1 сверху, t=0 снизу
            var v = Mathf.Lerp(1.0f, 0.49f, t);
            var vAlpha = Mathf.Lerp(0.97f, 0.96f, t);
            for (int x = 0; x < size; x++)
            {
                var px = x + 0.5f - half;
                var py = y + 0.5f - half;
                var d = RoundedSdf(px, py, half, half, radius, 0f);
                var a = Mathf.Clamp01(0.5f - d) * vAlpha;
                pixels[y * size + x] = new Color(v, v, v, a);
            }
        }
        return CreateTextureSprite(size, size, pixels, radius);
    }

    private static Sprite BuildStroke(int width, int height)
    {
        var cx = width * 0.5f;
        var cy = height * 0.5f;
        var pixels = new Color[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                var px = x + 0.5f - cx;
                var py = y + 0.5f - cy;
                // Uses the window's own half extents, so the outline fits this exact size. This is
                // why each size gets its own sprite and it is shown unsliced.
                var distance = RoundedSdf(px, py, cx, cy, CORNER, CORNER);
                var outer = Mathf.Clamp01(0.5f - distance);
                // Затухание внутрь от края по smoothstep.
                var t = Mathf.Clamp01(-distance / STROKE_THICKNESS);
                t = t * t * (3f - 2f * t);
                // Alpha is edge coverage times an inward fade. At the edge it is 0.5 × 1 = 0.5; 2
                // px inside, t = 0.5 smooths to 0.5, so alpha is 0.5; from 4 px inward alpha is 0.
                // The result is a ring about 4 px wide.
                var a = outer * (1f - t);
                pixels[y * width + x] = new Color(1f, 1f, 1f, a);
            }
        }
        return CreateTextureSprite(width, height, pixels, 0f);
    }

    private static Sprite CreateTextureSprite(int width, int height, Color[] pixels, float border)
    {
        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.SetPixels(pixels);
        texture.filterMode = FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        // Uploads the pixels without mipmaps; without this call, the SetPixels data would not be
        // shown.
        texture.Apply(false);
        var rect = new Rect(0f, 0f, width, height);
        var pivot = new Vector2(0.5f, 0.5f);
        if (border > 0f)
        {
            // Границы 9-slice по радиусу скругления: углы не растягиваются.
            return Sprite.Create(texture, rect, pivot, 100f, 0, SpriteMeshType.FullRect,
                new Vector4(border, border, border, border));
        }
        return Sprite.Create(texture, rect, pivot);
    }

    /// <summary>Знаковое расстояние от точки до скруглённого прямоугольника с радиусом
    /// rTop для верхней половины и rBot для нижней.</summary>
    private static float RoundedSdf(float px, float py, float halfX, float halfY, float rTop, float rBot)
    {
        // Points with py ≥ 0 use rTop and the rest use rBot. A zero radius gives a square corner.
        var r = py >= 0f ? rTop : rBot;
        var qx = Mathf.Abs(px) - (halfX - r);
        var qy = Mathf.Abs(py) - (halfY - r);
        var outside = Mathf.Sqrt(Mathf.Max(qx, 0f) * Mathf.Max(qx, 0f) +
                                 Mathf.Max(qy, 0f) * Mathf.Max(qy, 0f));
        var inside = Mathf.Min(Mathf.Max(qx, qy), 0f);
        // Negative inside, zero on the edge, positive outside. qx and qy measure how far the point
        // lies past a rectangle shrunk by r, and subtracting r rounds the edge back out by the
        // radius.
        return outside + inside - r;
    }
}
