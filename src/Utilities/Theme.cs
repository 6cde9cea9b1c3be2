/*
 * Keeps a fixed list of colour themes and the selected one, and converts reference colours into
 * that theme's colours. Each theme stores a hue shift, saturation and value scales, and an
 * optional fixed accent. Map applies the HSV transform, Tint prefers the accent, and Neon returns
 * the accent or the mapped purple. CurrentIndex is shared static state that only SelectById and
 * Cycle change.
 */
using System;
using UnityEngine;

namespace FAiTP.Utilities;

/// <summary>
/// Цветовая схема панели. Исходный акцент — фиолетовый (0.82, 0.48, 1, 1) (#D17BFF).
/// Каждая тема — сдвиг оттенка и масштаб насыщенности/яркости в HSV относительно
/// исходных цветов; тема может также задать собственный акцент.
/// </summary>
internal sealed class Theme
{
    private static readonly Color NeonRef = new(0.82f, 0.48f, 1f, 1f);

    /// <summary>Порядок цикла <see cref="Cycle"/>; первая — тема по умолчанию.</summary>
    internal static readonly Theme[] All = new[]
    {
        new Theme("violet", "Фиолет", 0),
        new Theme("ice", "Лёд", -55f, satScale: 1f, valScale: 1.06f),
        new Theme("acid", "Кислота", -135f, satScale: 1.15f),
        new Theme("ember", "Огонь", 105f, 1.1f, 1.05f),
        new Theme("graphite", "Графит", 0f, satScale: 0.1f),
        new Theme("darkred", "Красный", 76f, 1.55f, 0.72f),
        new Theme("vanilla", "Ваниль", 0f, satScale: 0.15f, valScale: 0.35f, accent: new Color(0.85f, 0.09f, 0.11f, 1f))
    };

    internal readonly string Id;
    internal readonly string Label;

    private readonly float _hueShift;   // доля полного цикла (0..1)
    private readonly float _satScale;
    private readonly float _valScale;
    private readonly bool _identity;    // исходный фиолетовый — цвета не трогаем

    // Если задан, Neon возвращает его, а Tint подмешивает его к цвету на 90 %.
    private readonly Color? _accentOverride;

    private Theme(string id, string label, float hueShiftDegrees, float satScale = 1f, float valScale = 1f, Color? accent = null)
    {
        Id = id;
        Label = label;
        // Degrees become a fraction of a full turn: -55 becomes about -0.153.
        _hueShift = hueShiftDegrees / 360f;
        _satScale = satScale;
        _valScale = valScale;
        // Identity needs all three values to be neutral. Violet qualifies, but graphite, with no
        // shift and 0.1 saturation, still goes through the HSV transform.
        _identity = hueShiftDegrees == 0f && satScale == 1f && valScale == 1f;
        _accentOverride = accent;
    }

    internal static int CurrentIndex { get; private set; }
    internal static Theme Current => All[CurrentIndex];

    internal static void SelectById(string id)
    {
        for (var candidate = 0; candidate < All.Length; candidate++)
        {
            if (string.Equals(All[candidate].Id, id, StringComparison.OrdinalIgnoreCase))
            {
                CurrentIndex = candidate;
                return;
            }
        }
        // An id that matches no theme, including null, falls back to index 0, the default violet.
        CurrentIndex = 0;
    }

    internal static Theme Cycle()
    {
        // Wraps around: with seven themes, index 6 steps back to 0.
        CurrentIndex = (CurrentIndex + 1) % All.Length;
        return Current;
    }

    /// <summary>Неоновый акцент: заданный темой либо преобразованный исходный.</summary>
    internal Color Neon => _accentOverride ?? Map(NeonRef);

    /// <summary>Применяет преобразование темы к цвету в HSV.</summary>
    internal Color Map(Color reference)
    {
        if (_identity) return reference;
        Color.RGBToHSV(reference, out var hue, out var sat, out var value);
        hue += _hueShift;
        // Keeps hue within 0..1 after the shift. For ember, the reference purple's hue of about
        // 0.776 plus 0.292 gives 1.068, and subtracting the floor leaves 0.068.
        hue -= (float)Math.Floor(hue);
        // Scaled saturation and value are clamped: ice multiplies value 1.0 by 1.06, which clamps
        // back to 1.
        var result = Color.HSVToRGB(hue, Mathf.Clamp01(sat * _satScale), Mathf.Clamp01(value * _valScale));
        result.a = reference.a;
        return result;
    }

    /// <summary>Цвет тонируемой графики: подмешивает акцент темы, если он задан, иначе — <see cref="Map"/>.</summary>
    internal Color Tint(Color reference)
    {
        if (_accentOverride.HasValue)
        {
            // Blends 90 % of the way to the accent: white with the vanilla accent gives about
            // (0.865, 0.181, 0.199). Alpha is restored afterwards because Lerp also blends alpha.
            var tinted = Color.Lerp(reference, _accentOverride.Value, 0.9f);
            tinted.a = reference.a;
            return tinted;
        }
        return Map(reference);
    }

    /// <summary>Акцент темы, если задан, иначе исходный цвет.</summary>
    internal Color AccentOver(Color reference)
        => _accentOverride ?? reference;
}
