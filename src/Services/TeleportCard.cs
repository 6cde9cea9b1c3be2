/*
 * Builds one clickable teleport row in a list, stacked by index under a parent. The name fills the
 * left three quarters of the row. The right quarter shows either "category #number" or a delete
 * button. The constructor creates all objects hidden. Update picks the mode from whether onDelete
 * is null, sets the text and registers click areas with ClickService; SetVisible shows or hides
 * the row.
 */
using FAiTP.Services;
using FAiTP.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FAiTP.Services;

/// <summary>
/// Одна карточка телепорта — строка списка: имя, категория + номер либо кнопка удаления.
/// </summary>
internal sealed class TeleportCard
{
    private readonly GameObject _root;
    private readonly TextMeshProUGUI _nameText;
    private readonly TextMeshProUGUI _infoText;
    private readonly Button _button;
    private readonly GameObject _deleteRoot;
    private readonly TextMeshProUGUI _deleteLabel;
    private readonly RectTransform _deleteRect;
    private readonly Image _deleteBg;

    public TeleportCard(Transform parent, int layer, int index, float cardHeight, float gap)
    {
        _root = new GameObject($"TeleportCard_{index}");
        _root.layer = layer;
        _root.transform.SetParent(parent, false);

        Image background = _root.AddComponent<Image>();
        UiSkin.ApplySmall(background);
        // The background color comes from the theme binding, unlike the delete button below, whose
        // color is set once.
        ThemeBinder.Bind(background, () => CanvasService.CardBg);
        _button = _root.AddComponent<Button>();
        CanvasService.StyleButton(_button, background);

        RectTransform r = _root.GetComponent<RectTransform>();
        r.anchorMin = new Vector2(0f, 1f);
        r.anchorMax = new Vector2(1f, 1f);
        r.pivot = new Vector2(0.5f, 1f);
        // Same stacking as the castle cards: index 0 sits 3 px below the top; index 1 with height
        // 30 and gap 4 sits at y = -37.
        r.anchoredPosition = new Vector2(0f, -(index * (cardHeight + gap) + 3f));
        r.sizeDelta = new Vector2(0f, cardHeight);

        GameObject nameGo = new GameObject("NameTxt");
        nameGo.layer = layer;
        nameGo.transform.SetParent(_root.transform, false);
        _nameText = nameGo.AddComponent<TextMeshProUGUI>();
        _nameText.fontSize = 12f;
        _nameText.alignment = TextAlignmentOptions.Left;
        _nameText.enableWordWrapping = false;
        _nameText.raycastTarget = false;
        ThemeBinder.Bind(_nameText, () => CanvasService.CardName);
        RectTransform nr = nameGo.GetComponent<RectTransform>();
        nr.anchorMin = new Vector2(0f, 0f);
        // The name takes 0 to 0.75 of the width, inset 8 px on the left and 2 px top and bottom;
        // the info text takes the remaining quarter.
        nr.anchorMax = new Vector2(0.75f, 1f);
        nr.offsetMin = new Vector2(8f, 2f);
        nr.offsetMax = new Vector2(0f, -2f);

        GameObject infoGo = new GameObject("InfoTxt");
        infoGo.layer = layer;
        infoGo.transform.SetParent(_root.transform, false);
        _infoText = infoGo.AddComponent<TextMeshProUGUI>();
        _infoText.fontSize = 10f;
        _infoText.alignment = TextAlignmentOptions.Right;
        _infoText.enableWordWrapping = false;
        ThemeBinder.Bind(_infoText, () => CanvasService.TextSecondary);
        _infoText.raycastTarget = false;
        RectTransform ir = infoGo.GetComponent<RectTransform>();
        ir.anchorMin = new Vector2(0.75f, 0f);
        ir.anchorMax = new Vector2(1f, 1f);
        ir.offsetMin = new Vector2(0f, 2f);
        ir.offsetMax = new Vector2(-8f, -2f);

        _deleteRoot = new GameObject("DeleteBtn");
        _deleteRoot.layer = layer;
        _deleteRoot.transform.SetParent(_root.transform, false);
        _deleteBg = _deleteRoot.AddComponent<Image>();
        UiSkin.ApplySmall(_deleteBg);
        // Set directly rather than through ThemeBinder, so a theme change does not recolor this
        // button.
        _deleteBg.color = CanvasService.CloseButtonBg;
        CanvasService.StyleButton(_deleteRoot.AddComponent<Button>(), _deleteBg);
        _deleteRect = _deleteRoot.GetComponent<RectTransform>();
        // The button covers 77%–98% of the width and 12%–88% of the height, over the info area
        // that is emptied in delete mode; offsetMax pushes it 2 px right and up.
        _deleteRect.anchorMin = new Vector2(0.77f, 0.12f);
        _deleteRect.anchorMax = new Vector2(0.98f, 0.88f);
        _deleteRect.offsetMin = new Vector2(0f, 0f);
        _deleteRect.offsetMax = new Vector2(2f, 2f);

        GameObject labelGo = new GameObject("DeleteBtn_Label");
        labelGo.layer = layer;
        labelGo.transform.SetParent(_deleteRoot.transform, false);
        _deleteLabel = labelGo.AddComponent<TextMeshProUGUI>();
        _deleteLabel.fontSize = 9f;
        _deleteLabel.alignment = TextAlignmentOptions.Center;
        _deleteLabel.enableWordWrapping = false;
        // Fixed label color, not bound to the theme.
        _deleteLabel.color = new Color(0.95f, 0.92f, 1f, 1f);
        _deleteLabel.raycastTarget = false;
        RectTransform lr = labelGo.GetComponent<RectTransform>();
        lr.anchorMin = Vector2.zero;
        lr.anchorMax = Vector2.one;
        lr.offsetMin = Vector2.zero;
        lr.offsetMax = Vector2.zero;

        // Hidden until an Update with a delete callback turns it on.
        _deleteRoot.SetActive(false);
        _root.SetActive(false);
    }

    public void Update(string teleportName, int teleportNumber, string category, System.Action<string> onClick, System.Action<string> onDelete)
    {
        _nameText.SetText(teleportName);
        // A non-null onDelete selects delete mode: the category text is emptied and the button is
        // shown.
        if (onDelete != null)
        {
            _infoText.SetText(string.Empty);
            _deleteLabel.SetText(L10n.Delete);
            _deleteRoot.SetActive(true);
            // The callback captures the name, so deletion is reported by name, not by number.
            ClickService.Register(_deleteRect, _deleteBg, _deleteRoot.name, () => onDelete(teleportName));
        }
        else
        {
            // Shown only in normal mode; for example "Home #3".
            _infoText.SetText($"{category} #{teleportNumber}");
            _deleteRoot.SetActive(false);
        }

        // The row click is registered in both modes and reports the teleport name from the most
        // recent Update.
        ClickService.Register(_root.GetComponent<RectTransform>(), _root.GetComponent<Image>(), _root.name, () => onClick(teleportName));
    }

    public void SetVisible(bool visible) => _root.SetActive(visible);
}
