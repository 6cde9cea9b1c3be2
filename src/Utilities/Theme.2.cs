using System;
using UnityEngine;

namespace FAiTP.Utilities;

// Named color palette applied across the HUD. Each theme maps reference
// accent colors through a hue shift and saturation/value scales, or
// overrides the accent with a fixed color.
internal sealed class Theme
{
    internal readonly string Id;
    internal readonly string Label;
    private readonly float _hueShift;
    private readonly float _satScale;
    private readonly float _valScale;
    private readonly bool _identity;
    private readonly Color? _accentOverride;

    private Theme(string id, string label, float hueShiftDegrees, float satScale, float valScale, Color? accent = null)
    {
        Id = id;
        Label = label;
        _hueShift = hueShiftDegrees / 360f;
        _satScale = satScale;
        _valScale = valScale;
        _identity = hueShiftDegrees == 0f && satScale == 1f && valScale == 1f;
        _accentOverride = accent;
    }

    internal static int CurrentIndex { get; private set; }
    internal static Theme Current => All[CurrentIndex];

    // Selects by stable Id; unknown/stale ids fall back to the default
    // violet theme instead of throwing.
    internal static void SelectById(string id)
    {
        for (int i = 0; i < All.Length; i++)
        {
            if (string.Equals(All[i].Id, id, StringComparison.OrdinalIgnoreCase))
            {
                CurrentIndex = i;
                return;
            }
        }
        CurrentIndex = 0;
    }

    // Advances to the next palette (wrapping around) and returns it.
    internal static Theme Cycle()
    {
        CurrentIndex = (CurrentIndex + 1) % All.Length;
        return Current;
    }

    internal Color Neon => _accentOverride ?? Map(NeonRef);

    internal Color Map(Color reference)
    {
        if (_identity)
        {
            return reference;
        }
        float h, s, v;
        Color.RGBToHSV(reference, out h, out s, out v);
        h += _hueShift;
        h -= (float)Math.Floor(h); // wrap modulo 1
        Color mapped = Color.HSVToRGB(h, Mathf.Clamp01(s * _satScale), Mathf.Clamp01(v * _valScale));
        mapped.a = reference.a;
        return mapped;
    }

    internal Color Tint(Color reference) =>
        _accentOverride.HasValue
            ? new Color(
                Color.Lerp(reference, _accentOverride.Value, 0.9f).r,
                Color.Lerp(reference, _accentOverride.Value, 0.9f).g,
                Color.Lerp(reference, _accentOverride.Value, 0.9f).b,
                reference.a)
            : Map(reference);

    internal Color AccentOver(Color reference) => _accentOverride ?? reference;

    // Reference color every neon constant maps from (violet).
    private static readonly Color NeonRef = new Color(0.82f, 0.48f, 1f, 1f);

    internal static readonly Theme[] All = new[]
    {
        new Theme("violet", "Фиолет", 0f, 1f, 1f),
        new Theme("ice", "Лёд", -55f, 1.0f, 1.06f),
        new Theme("acid", "Кислота", -135f, 1.15f, 1.0f),
        new Theme("ember", "Огонь", 105f, 1.1f, 1.05f),
        new Theme("graphite", "Графит", 0f, 0.1f, 1.0f),
        new Theme("darkred", "Красный", 76f, 1.55f, 0.72f),
        new Theme("vanilla", "Ваниль", 0f, 0.15f, 0.35f, new Color(0.85f, 0.09f, 0.11f, 1f)),
    };
}
