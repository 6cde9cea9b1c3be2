/*
 * Stores each theme-dependent graphic with the function that computes its colour, so one pass can
 * recolour all of them after a theme change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FAiTP.Utilities;

/// <summary>
/// Реестр графики, зависящей от темы: при регистрации и при <see cref="Apply"/>
/// цвет каждой графики заново вычисляется через её функцию.
/// </summary>
internal static class ThemeBinder
{
    private static readonly List<(Graphic Graphic, Func<Color> Color)> _items = new();

    /// <summary>Окрашивает графику и запоминает её для перекраски при смене темы.</summary>
    internal static void Bind(Graphic graphic, Func<Color> colorOf)
    {
        if (graphic == null) return;
        graphic.color = colorOf();
        // Duplicates are not checked: binding the same graphic twice keeps both entries, and the
        // earlier one, which is visited last, sets the final colour.
        _items.Add((graphic, colorOf));
    }

    /// <summary>Перекрашивает всю зарегистрированную графику (вкладки, фоны, обводки).</summary>
    internal static void Apply()
    {
        // По индексу в обратном порядке: уничтоженная графика удаляется прямо в проходе.
        for (var index = _items.Count - 1; index >= 0; index--)
        {
            var (graphic, colorOf) = _items[index];
            // A destroyed Unity object compares equal to null, so entries for UI that was torn
            // down are dropped instead of recoloured.
            if (graphic == null) { _items.RemoveAt(index); continue; }
            graphic.color = colorOf();
        }
    }
}
