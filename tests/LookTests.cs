/*
 * Checks the look helpers. Theme holds the list of palettes and maps or tints colours with them.
 * ThemeBinder recolours the graphics bound to it when Apply runs, and drops destroyed ones. L10n
 * picks strings by the configured language. UiSkin builds mask and stroke sprites. Each test that
 * builds popup UI starts from Host.Fresh, which selects violet.
 */
using System.Collections;
using System.Reflection;
using FAiTP.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace FAiTP.Tests;

public class ThemeTests
{
    /// <summary>
    /// This is the row background under violet; the test asserts that Fresh's violet row has
    /// exactly this colour.
    /// </summary>
    private static readonly Color RowBg = new(0.10f, 0.06f, 0.18f, 0.86f);

    /// <summary>
    /// Reads ThemeBinder's private static _items by reflection and counts its entries, which is the
    /// number of bound graphics.
    /// </summary>
    private static int Bound => ((ICollection)typeof(ThemeBinder).GetField("_items", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count;

    [Fact]
    public void ColoursComeFromTheThemeAndAThemeChangeRecoloursBoundGraphics()
    {
        Host.Fresh();
        Host.Client.Server(Host.Request("Alice"));
        var row = Host.Client.Find("Row_Alice").GetComponent<Image>();
        var accept = Host.Client.Find("Accept").GetComponent<Image>();
        Color acceptBefore = accept.color;
        Assert.Equal(RowBg, row.color);

        Theme.SelectById("ember");
        ThemeBinder.Apply();
        Assert.Equal(Theme.Current.Map(RowBg), row.color);
        Assert.NotEqual(RowBg, row.color);
        // Accept keeps its colour while the row is recoloured, so Apply changes only graphics that
        // are bound to it.
        Assert.Equal(acceptBefore, accept.color);
    }

    [Fact]
    public void ApplyDropsDestroyedGraphics()
    {
        Host.Fresh();
        Host.Client.Server(Host.Request("Alice"));
        ThemeBinder.Apply();
        int before = Bound;
        Host.Client.Leave();
        ThemeBinder.Apply();
        // Leave destroys the popup, so the next Apply finds fewer live entries and the count
        // drops.
        Assert.True(Bound < before);
    }

    [Fact]
    public void SelectByIdFallsBackToTheFirstAndCycleWraps()
    {
        Theme.SelectById("ICE");
        Assert.Equal(1, Theme.CurrentIndex);
        Theme.SelectById("no-such-theme");
        Assert.Equal(0, Theme.CurrentIndex);
        Theme.SelectById("vanilla");
        // The lookup ignores case ("ICE" gives index 1), an unknown id falls back to index 0, and
        // cycling from "vanilla" wraps round to "violet".
        Assert.Equal("violet", Theme.Cycle().Id);
    }

    [Fact]
    public void MapKeepsVioletAndShiftsTheHueOfOthers()
    {
        var reference = new Color(0.82f, 0.48f, 1f, 0.5f);
        Assert.Equal(reference, Theme.All[0].Map(reference));

        Color ember = Theme.All[3].Map(reference);
        Color.RGBToHSV(reference, out float h0, out _, out _);
        Color.RGBToHSV(ember, out float h1, out _, out _);
        // Worked example: the reference has hue (4 + 0.34/0.52)/6 ≈ 0.776, adding 105/360 ≈ 0.292
        // gives 1.067, and that wraps to 0.067; the test compares to three decimals.
        Assert.Equal((h0 + 105f / 360f) % 1f, h1, 3);
        Assert.Equal(0.5f, ember.a);
    }

    [Fact]
    public void TintBlendsToTheAccentAndKeepsAlpha()
    {
        Color tinted = Theme.All[6].Tint(new Color(1f, 1f, 1f, 0.4f));
        // Theme 6 tints white to about (0.865, 0.181, 0.199) and keeps the 0.4 alpha. For theme 3,
        // Tint and Map give the same colour.
        Assert.Equal(0.865f, tinted.r, 3);
        Assert.Equal(0.181f, tinted.g, 3);
        Assert.Equal(0.199f, tinted.b, 3);
        Assert.Equal(0.4f, tinted.a);
        var reference = new Color(0.2f, 0.4f, 0.6f, 1f);
        Assert.Equal(Theme.All[3].Map(reference), Theme.All[3].Tint(reference));
    }
}

public class L10nTests
{
    [Fact]
    public void TheLanguageIsCaseInsensitiveAndReadOnEveryCall()
    {
        Host.Fresh();
        Host.Set("General", "Language", "RU");
        // Both "RU" and "ru" select Russian. Switching to "de" gives English at the very next
        // call, so the language is read on every call and "de" ends up in English.
        Assert.Equal("+3 ещё в очереди", L10n.QueueMore(3));
        Host.Set("General", "Language", "de");
        Assert.Equal("+3 more in queue", L10n.QueueMore(3));
    }
}

public class UiSkinTests
{
    [Fact]
    public void MasksAreClearAtRoundedCornersAndOpaqueAtEdges()
    {
        Texture2D large = UiSkin.MaskLarge.texture;
        Assert.Equal(0f, large.GetPixel(0, 0).a);
        // On the large mask, corner pixel (0,0) is clear and (0,48) on the left edge is opaque,
        // with 16-pixel slice borders on every side.
        Assert.Equal(1f, large.GetPixel(0, 48).a);
        Assert.Equal(new Vector4(16f, 16f, 16f, 16f), UiSkin.MaskLarge.border);

        Texture2D top = UiSkin.MaskTopLarge.texture;
        Assert.Equal(1f, top.GetPixel(0, 0).a);
        // Rows count from the bottom, so the top-only mask is opaque at the bottom-left and clear
        // at (0,95), near its top.
        Assert.Equal(0f, top.GetPixel(0, 95).a);
    }

    [Fact]
    public void OneStrokeSpritePerSize()
    {
        var a = new GameObject("A").AddComponent<Image>();
        var b = new GameObject("B").AddComponent<Image>();
        UiSkin.ApplyWindowStroke(a, 320, 85);
        UiSkin.ApplyWindowStroke(b, 320, 85);
        Assert.Same(a.sprite, b.sprite);
        UiSkin.ApplyWindowStroke(b, 320, 118);
        Assert.NotSame(a.sprite, b.sprite);
        // Identical sizes share one stroke sprite, a new height builds another, and the stroke is
        // never a raycast target, so it lets clicks through to what lies below.
        Assert.False(b.raycastTarget);
        Object.Destroy(a.gameObject);
        Object.Destroy(b.gameObject);
    }
}
