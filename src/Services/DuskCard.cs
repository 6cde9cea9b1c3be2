/*
 * Builds one clickable castle row in a list and places it by its index under the given parent. The
 * row has a thin left accent bar, a title line in the upper part and a stats line in the lower
 * part. The constructor creates everything hidden. Update fills the row from a
 * DuskCastleService.CastleEntry, switches the selected look and wires a click that reports the
 * entry's plot number. SetVisible only shows or hides the root, so a row can be reused for any
 * entry.
 */
using FAiTP.Services;
using FAiTP.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FAiTP.Services;

/// <summary>
/// Карточка одного замка в списке: заголовок с номером участка и регионом,
/// строка с владельцем и числом клеток. Выбранный замок подсвечивается акцентом.
/// </summary>
internal sealed class DuskCard
{
    /// <summary>
    /// The card's root object; every other object here is its child, so activating or deactivating
    /// it shows or hides the whole card.
    /// </summary>
    private readonly GameObject _root;
    private readonly Image _background;
    private readonly GameObject _accent;
    private readonly TextMeshProUGUI _titleText;
    private readonly TextMeshProUGUI _statsText;

    /// <summary>
    /// Set only in Update; the theme lambda below reads this field, so the background color it
    /// supplies follows the last Update, not the false value at construction.
    /// </summary>
    private bool _selected;

    public DuskCard(Transform parent, int layer, int index, float cardHeight, float gap)
    {
        _root = new GameObject($"DuskCard_{index}");
        _root.layer = layer;
        _root.transform.SetParent(parent, false);

        _background = _root.AddComponent<Image>();
        UiSkin.ApplySmall(_background);
        // The lambda captures the field rather than its current value, so a theme refresh after
        // Update still picks the selected or normal background.
        ThemeBinder.Bind(_background, () => _selected ? CanvasService.SelectedCardBg : CanvasService.CardBg);
        CanvasService.StyleButton(_root.AddComponent<Button>(), _background);

        RectTransform r = _root.GetComponent<RectTransform>();
        r.anchorMin = new Vector2(0f, 1f);
        r.anchorMax = new Vector2(1f, 1f);
        r.pivot = new Vector2(0.5f, 1f);
        // Cards stack downward from the parent's top edge with a 3 px top margin: index 2,
        // cardHeight 40, gap 4 gives y = -(2 * 44 + 3) = -91.
        r.anchoredPosition = new Vector2(0f, -(index * (cardHeight + gap) + 3f));
        // A zero width with anchors spanning x 0..1 makes the card as wide as its parent.
        r.sizeDelta = new Vector2(0f, cardHeight);

        _accent = new GameObject("Accent");
        _accent.layer = layer;
        _accent.transform.SetParent(_root.transform, false);
        Image accent = _accent.AddComponent<Image>();
        accent.raycastTarget = false;
        ThemeBinder.Bind(accent, () => CanvasService.CardAccent);
        RectTransform ar = _accent.GetComponent<RectTransform>();
        ar.anchorMin = new Vector2(0f, 0f);
        ar.anchorMax = new Vector2(0f, 1f);
        ar.pivot = new Vector2(0f, 0.5f);
        // Anchored to the left edge over the full height, these offsets give a 3 px bar (x 2 to 5)
        // inset 3 px from the top and bottom.
        ar.offsetMin = new Vector2(2f, 3f);
        ar.offsetMax = new Vector2(5f, -3f);

        _titleText = NewText("Title", layer, 11f, 7f, () => CanvasService.CardName);
        RectTransform tr = _titleText.gameObject.GetComponent<RectTransform>();
        // The title covers the upper 56% of the card and the stats the lower half, so the two text
        // areas overlap between 0.44 and 0.5.
        tr.anchorMin = new Vector2(0f, 0.44f);
        tr.anchorMax = new Vector2(1f, 1f);
        tr.offsetMin = new Vector2(10f, 0f);
        tr.offsetMax = new Vector2(-6f, -1f);

        _statsText = NewText("Details", layer, 9f, 7f, () => CanvasService.TextSecondary);
        RectTransform sr = _statsText.gameObject.GetComponent<RectTransform>();
        sr.anchorMin = new Vector2(0f, 0f);
        sr.anchorMax = new Vector2(1f, 0.5f);
        sr.offsetMin = new Vector2(10f, 1f);
        sr.offsetMax = new Vector2(-6f, 0f);

        // Both stay hidden until Update and SetVisible; the accent is shown only for a selected
        // entry.
        _accent.SetActive(false);
        _root.SetActive(false);
    }

    public void Update(DuskCastleService.CastleEntry entry, System.Action<int> onClick)
    {
        _selected = entry.Selected;
        _accent.SetActive(_selected);
        // The color is set directly as well, so the selection shows at once rather than waiting
        // for the theme binding.
        _background.color = _selected ? CanvasService.SelectedCardBg : CanvasService.CardBg;

        // A selected title gets a colored bullet prefix through TextMeshPro rich text; unselected
        // titles get no prefix.
        _titleText.SetText((_selected ? "<color=#D8C9F0>•</color> " : string.Empty) + entry.Title);
        _statsText.SetText(entry.Details);

        // The callback captures this entry, so a click reports the plot from the most recent
        // Update.
        ClickService.Register(_root.GetComponent<RectTransform>(), _background, _root.name, () => onClick(entry.Plot));
    }

    public void SetVisible(bool visible) => _root.SetActive(visible);

    /// <summary>
    /// Auto sizing runs from minSize up to size, so long text shrinks instead of wrapping;
    /// raycastTarget is off so clicks reach the card's button background.
    /// </summary>
    private TextMeshProUGUI NewText(string name, int layer, float size, float minSize, System.Func<Color> tint)
    {
        GameObject go = new GameObject(name + "Txt") { layer = layer };
        go.transform.SetParent(_root.transform, false);
        TextMeshProUGUI tx = go.AddComponent<TextMeshProUGUI>();
        tx.fontSize = size;
        tx.enableAutoSizing = true;
        tx.fontSizeMin = minSize;
        tx.fontSizeMax = size;
        tx.alignment = TextAlignmentOptions.Left;
        tx.enableWordWrapping = false;
        tx.raycastTarget = false;
        ThemeBinder.Bind(tx, tint);
        return tx;
    }
}
