using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FAiTP.Utilities;

// Keeps runtime-created graphics synced to the currently active theme.
internal static class ThemeBinder
{
    private static readonly List<(Graphic graphic, Func<Color> colorOf)> _items = new();

    internal static void Bind(Graphic graphic, Func<Color> colorOf)
    {
        if (graphic == null)
        {
            return;
        }
        graphic.color = colorOf();
        _items.Add((graphic, colorOf));
    }

    internal static void Apply()
    {
        for (int i = _items.Count - 1; i >= 0; --i)
        {
            (Graphic graphic, Func<Color> colorOf) = _items[i];
            if (graphic == null)
            {
                _items.RemoveAt(i);
                continue;
            }
            graphic.color = colorOf();
        }
    }
}
