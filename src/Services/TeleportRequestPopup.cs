/*
 * Recognizes teleport-request chat messages, queues one entry per requesting player, and shows
 * them in a draggable, pinnable popup. Each row has accept and deny buttons that send .tt tpa or
 * .tt tpd with the player's name. TryHandleMessage strips rich-text tags, matches an English or
 * Russian template and passes the result to AddRequest. AddRequest either refreshes an existing
 * entry's expiry or appends a new one, then calls Show and RebuildRows. A single coroutine,
 * started in Initialize, runs every frame while the popup is visible: it updates hover state,
 * handles dragging through DragService, and runs the countdown that drops expired entries and
 * hides the window once the queue is empty. All state is static and shared, the row objects are
 * children of the window, and Initialize must supply a canvas before anything can appear, because
 * Build returns early while _canvas is null.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FAiTP.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FAiTP.Services
{
    /// <summary>
    /// Popup: очередь teleport-запросов с пином (зафиксировать окно),
    /// запоминанием позиции и отдельными кнопками Принять / Отказать на каждом запросе.
    /// В игру уходят только команды .tt tpa / .tt tpd.
    /// </summary>
    internal static class TeleportRequestPopup
    {
        // Цвета задаются темой (Theme.Map / Theme.Tint); ниже — опорные значения.
        private static readonly Color WindowBgRef     = new Color(0.06f, 0.04f, 0.10f, 0.94f);
        /// <summary>
        /// Like WindowBgRef, the reference colors here are never used directly; the properties
        /// below pass them through the current theme each time they are read.
        /// </summary>
        private static readonly Color RowBgRef        = new Color(0.10f, 0.06f, 0.18f, 0.86f);
        private static readonly Color FooterBgRef     = new Color(0.09f, 0.05f, 0.16f, 0.94f);
        /// <summary>
        /// Accept, deny and close colors are assigned to their images directly, without theme
        /// mapping or a ThemeBinder binding.
        /// </summary>
        private static readonly Color AcceptBg        = new Color(0.10f, 0.34f, 0.16f, 0.95f);
        private static readonly Color DenyBg          = new Color(0.42f, 0.10f, 0.24f, 0.95f);
        private static readonly Color PinOnBgRef      = new Color(0.36f, 0.20f, 0.62f, 0.95f);
        private static readonly Color PinOffBgRef     = new Color(0.15f, 0.11f, 0.24f, 0.90f);
        private static readonly Color CloseBg         = new Color(0.48f, 0.10f, 0.30f, 0.95f);
        private static readonly Color CloseText       = new Color(1f, 0.62f, 0.85f, 1f);

        private static readonly Color TextPrimaryRef   = new Color(0.95f, 0.92f, 1f, 1f);
        private static readonly Color TextSecondaryRef = new Color(0.87f, 0.82f, 0.97f, 0.95f);
        private static readonly Color TextMutedRef     = new Color(0.75f, 0.68f, 0.88f, 0.55f);
        private static readonly Color TextOnSemantic   = new Color(0.95f, 0.92f, 1f, 1f);

        /// <summary>
        /// These are expression-bodied properties, so every read calls Theme.Current again; the
        /// lambdas handed to ThemeBinder therefore see the theme in force at the time they run.
        /// </summary>
        private static Color WindowBg   => Theme.Current.Map(WindowBgRef);
        private static Color RowBg      => Theme.Current.Map(RowBgRef);
        private static Color FooterBg   => Theme.Current.Map(FooterBgRef);
        private static Color PinOnBg    => Theme.Current.Map(PinOnBgRef);
        private static Color PinOffBg   => Theme.Current.Map(PinOffBgRef);
        private static Color TextPrimary   => Theme.Current.Tint(TextPrimaryRef);
        private static Color TextSecondary => Theme.Current.Tint(TextSecondaryRef);
        private static Color TextMuted     => Theme.Current.Tint(TextMutedRef);

        // Синтаксис teleport-запроса (EN и RU шаблоны).
        private static readonly Regex _requestRx = new Regex(
            @"^(.+?) has requested to teleport to you, you have (\d+) seconds? to respond",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Unlike the English template, this one has no IgnoreCase option, so its Russian prefix
        /// must match case exactly.
        /// </summary>
        private static readonly Regex _requestRuRx = new Regex(
            @"^Запрос на телепорт от (.+?): у вас (\d+) сек",
            RegexOptions.Compiled);
        /// <summary>
        /// The lazy quantifier removes each tag separately; "&lt;b&gt;Bob&lt;/b&gt;" becomes "Bob"
        /// rather than losing everything between the first "&lt;" and the last "&gt;".
        /// </summary>
        private static readonly Regex _tagsRx = new Regex(@"<.*?>", RegexOptions.Compiled);

        /// <summary>
        /// ClampToScreen and ClampToCanvas use a hard-coded half width of 160, which equals half of
        /// this value.
        /// </summary>
        const float WINDOW_W = 320f;
        const float HEADER_H = 26f;
        const float ROW_H = 30f;
        const float ROW_GAP = 3f;
        const float PAD = 6f;
        const float QUEUE_H = 14f;   // строка «+N ещё в очереди»
        /// <summary>
        /// Hard cap on shown rows; the plugin setting can lower it but never raise it above 6.
        /// </summary>
        const int MAX_VISIBLE_ROWS = 6;
        /// <summary>
        /// Set only by Initialize; while it is null, Build cannot run, so nothing can be shown.
        /// </summary>
        static Canvas _canvas;
        static int _layer;
        /// <summary>
        /// Guards Build against creating a second window; cleared by ResetState and Reset so a
        /// later Initialize can rebuild.
        /// </summary>
        static bool _built;
        /// <summary>
        /// Drives the update loop; the window's own active flag, exposed as IsVisible, is set
        /// alongside it in Show and Hide.
        /// </summary>
        static bool _visible;
        /// <summary>
        /// When true, UpdateDragState skips dragging entirely; persisted by SavePosition together
        /// with the position.
        /// </summary>
        static bool _pinned;
        static bool _dragging;
        /// <summary>
        /// A realtimeSinceStartup timestamp; SuppressesInput stays true until the clock passes it.
        /// </summary>
        static float _suppressUntil;
        static bool _pointerOver;

        static GameObject _window;
        static RectTransform _windowRect;
        static Image _frame;
        static RectTransform _headerRect;
        static GameObject _dragHandle;
        static RectTransform _rowsRoot;        // корень списка строк запросов
        static TextMeshProUGUI _queueLabel;    // «+N ещё»
        static TextMeshProUGUI _pinLabel;
        static Graphic _pinGraphic;

        // Очередь запросов.
        private sealed class PendingRequest
        {
            /// <summary>
            /// Case-insensitive key for the queue and the argument appended to the tpa and tpd
            /// commands.
            /// </summary>
            public string PlayerName;
            /// <summary>
            /// Absolute expiry on the realtimeSinceStartup clock, not a remaining duration.
            /// </summary>
            public float ExpiresAt;
            /// <summary>
            /// Null until RebuildRows first builds the row; destroyed when the entry is removed.
            /// </summary>
            public GameObject RowGo;
            public TextMeshProUGUI NameLabel;
            public TextMeshProUGUI TimerLabel;
        }

        /// <summary>
        /// Kept in arrival order; an entry's index is its row slot, so removing one shifts later
        /// rows up on the next RebuildRows.
        /// </summary>
        private static readonly List<PendingRequest> _pending = new List<PendingRequest>();
        static bool _loopStarted;

        /// <summary>True пока над окном зажата левая кнопка мыши, идёт перетаскивание или сразу после клика —
        /// ввод НЕ должен попасть в игровой HUD. Плюс короткая пауза после клика на запросе —
        /// пока команда летит в чат.</summary>
        internal static bool SuppressesInput
        {
            // Hovering alone does not block input; the left button must also be held. Example:
            // clicking Accept at t=10.0 sets _suppressUntil to 10.6, so this returns true until
            // then.
            get
            {
                if ((_pointerOver && MouseLeftHeld()) || _dragging) return true;
                return Time.realtimeSinceStartup < _suppressUntil;
            }
        }

        /// <summary>
        /// Reports the GameObject's own active flag, so it is false before Build, after Hide and
        /// after ResetState or Reset.
        /// </summary>
        internal static bool IsVisible => _window != null && _window.activeSelf;

        /// <summary>
        /// The stored pin state is read before Build so the pin button is first drawn in the right
        /// state.
        /// </summary>
        internal static void Initialize(Canvas canvas, int layer)
        {
            _canvas = canvas;
            _layer = layer;
            _pinned = Plugin.RequestPopupPinned;
            Build();
            // The loop lives on Core (a persistent MonoBehaviour) instead of a
            // DontDestroyOnLoad carrier object.
            if (!_loopStarted)
            {
                // The flag is never cleared, not even by ResetState or Reset, so repeated
                // Initialize calls never start a second loop.
                _loopStarted = true;
                Core.StartCoroutine(UpdateLoop());
            }
        }

        /// <summary>Сброс очереди и окна при возврате в меню — запросы прошлой сессии неактуальны.</summary>
        internal static void ResetState()
        {
            // Unlike Reset, this also clears the pin flag and cancels any active drag before
            // destroying the window.
            _visible = false;
            _dragging = false;
            _pointerOver = false;
            _pinned = false;
            if (_windowRect != null)
                DragService.Cancel(_windowRect);
            if (_window != null)
                UnityEngine.Object.Destroy(_window);
            _window = null;
            _windowRect = null;
            _headerRect = null;
            _dragHandle = null;
            _rowsRoot = null;
            _queueLabel = null;
            _pinLabel = null;
            _pinGraphic = null;
            _built = false;
            _canvas = null;
            // Rows are children of the destroyed window, so clearing the list is enough to drop
            // them.
            _pending.Clear();
        }

        private static void Build()
        {
            // A second call does nothing until _built is cleared, and nothing happens while no
            // canvas has been given.
            if (_built || _canvas == null) return;
            _built = true;

            _window = new GameObject("STP_RequestPopup");
            _window.layer = _layer;
            UnityEngine.Object.DontDestroyOnLoad(_window);
            _window.transform.SetParent(_canvas.transform, false);
            _windowRect = _window.AddComponent<RectTransform>();
            _windowRect.anchorMin = new Vector2(0.5f, 0.5f);
            _windowRect.anchorMax = new Vector2(0.5f, 0.5f);
            // Pivot at the top centre makes anchoredPosition the window's top edge; both clamp
            // methods depend on this when keeping the full height above the bottom.
            _windowRect.pivot = new Vector2(0.5f, 1f);
            // Height 38 is the placeholder size before any rows exist; ResizeWindow replaces it
            // and ClampToCanvas assumes it.
            _windowRect.sizeDelta = new Vector2(WINDOW_W, 38f);
            // The saved position is clamped into the current canvas, so a value stored at another
            // resolution still lands on screen.
            _windowRect.anchoredPosition = LoadPosition();

            var bg = _window.AddComponent<Image>();
            UiSkin.ApplyLarge(bg);
            ThemeBinder.Bind(bg, () => WindowBg);

            BuildHeader();
            BuildRowsRoot();

            // The stroke is added after the header and rows, so it is a later sibling and is drawn
            // over them.
            _frame = MakeChild("WindowStroke", _window.transform).AddComponent<Image>();
            Stretch(_frame.gameObject, 0, 0, 0, 0);
            UiSkin.ApplyWindowStroke(_frame, (int)WINDOW_W, 38);

            // Built hidden; only Show activates it, when the first request arrives.
            _window.SetActive(false);
        }

        /// <summary>Хедер: заголовок · [pin] [x].</summary>
        private static void BuildHeader()
        {
            // The header is stretched first and then re-anchored as a full-width strip HEADER_H
            // tall, pinned to the top edge.
            var header = MakeChild("Header", _window.transform);
            var headerImage = header.AddComponent<Image>();
            UiSkin.ApplyHeader(headerImage);
            Stretch(header, 0, 0, 0, 0);
            header.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 1f);
            header.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 1f);
            header.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
            header.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, HEADER_H);
            header.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            _headerRect = header.GetComponent<RectTransform>();

            // This drag handle, not the whole window, is passed to DragService.Tick, so drags
            // start only from the header area.
            _dragHandle = MakeChild("DragHandle", header.transform);
            var bg = _dragHandle.AddComponent<Image>();
            // Alpha 0.01 keeps the handle visually invisible while it still has an Image covering
            // the header.
            bg.color = new Color(0f, 0f, 0f, 0.01f);
            FillParent(_dragHandle);

            var titleGo = MakeChild("Title", header.transform);
            var title = titleGo.AddComponent<TextMeshProUGUI>();
            title.text = L10n.PopupTitle;
            title.fontSize = 12f;
            title.alignment = TextAlignmentOptions.Left;
            title.enableWordWrapping = false;
            // With raycasting off, the title does not sit on top of the drag handle for pointer
            // hits.
            title.raycastTarget = false;
            ThemeBinder.Bind(title, () => TextPrimary);
            Frac(titleGo, 0.03f, 0.1f, 0.6f, 0.9f, pl: 2f);

            // Pin button
            var pinGo = MakeChild("PinBtn", header.transform);
            _pinGraphic = pinGo.AddComponent<Image>();
            UiSkin.ApplySmall((Image)_pinGraphic);
            // The lambda reads _pinned each time it is evaluated, so the themed color follows
            // toggles without rebinding.
            ThemeBinder.Bind(_pinGraphic, () => _pinned ? PinOnBg : PinOffBg);
            // Anchors are fractions of the header: the pin spans 72–90% of the width and the close
            // button 91–99%, each inset 2 px.
            Frac(pinGo, 0.72f, 0.12f, 0.90f, 0.88f, pl: 2f, pr: 2f, pb: 2f, pt: 2f);

            var pinTxtGo = MakeChild("PinTxt", pinGo.transform);
            _pinLabel = pinTxtGo.AddComponent<TextMeshProUGUI>();
            ThemeBinder.Bind(_pinLabel, () => _pinned ? TextPrimary : TextMuted);
            _pinLabel.fontSize = 9f;
            _pinLabel.alignment = TextAlignmentOptions.Center;
            _pinLabel.enableWordWrapping = false;
            FillParent(pinTxtGo);

            var pinBtn = pinGo.AddComponent<Button>();
            StyleButton(pinBtn, _pinGraphic);
            // Clicks are routed through ClickService under a fixed identifier rather than through
            // the Button's onClick.
            ClickService.Register(pinGo.GetComponent<RectTransform>(), _pinGraphic, "PopupPin", OnPinClicked);

            // Close button (X)
            var closeGo = MakeChild("CloseBtn", header.transform);
            var closeImg = closeGo.AddComponent<Image>();
            UiSkin.ApplySmall(closeImg);
            closeImg.color = CloseBg;
            // The close button keeps the fixed CloseBg color, not a theme-mapped one.
            Frac(closeGo, 0.91f, 0.12f, 0.99f, 0.88f, pl: 2f, pr: 2f, pb: 2f, pt: 2f);

            var closeTxtGo = MakeChild("CloseTxt", closeGo.transform);
            var closeTxt = closeTxtGo.AddComponent<TextMeshProUGUI>();
            closeTxt.text = "x";
            closeTxt.fontSize = 9f;
            closeTxt.alignment = TextAlignmentOptions.Center;
            closeTxt.color = CloseText;
            FillParent(closeTxtGo);

            var closeBtn = closeGo.AddComponent<Button>();
            StyleButton(closeBtn, closeImg);
            ClickService.Register(closeGo.GetComponent<RectTransform>(), closeImg,
                "PopupClose", OnCloseClicked);

            // Gives the pin label its first text and colors, since nothing else sets the label
            // until a toggle.
            RefreshPinVisual();
            // The accent line is added last, so it draws above the header's other children.
            UiSkin.AddAccentLine(header.transform, null, 0f, 0f, 1f, 0.14f, 0.95f);
        }

        /// <summary>Область списка строк — между хедером и футером «+N ещё».</summary>
        private static void BuildRowsRoot()
        {
            // Offsets leave 20 px at the bottom for the footer and 32 px at the top, which is
            // HEADER_H plus PAD.
            _rowsRoot = MakeChild("Rows", _window.transform).GetComponent<RectTransform>();
            _rowsRoot.anchorMin = new Vector2(0f, 0f);
            _rowsRoot.anchorMax = new Vector2(1f, 1f);
            _rowsRoot.offsetMin = new Vector2(PAD, 20f);
            _rowsRoot.offsetMax = new Vector2(-PAD, -32f);

            // Футер с «+N ещё в очереди».
            var footer = MakeChild("Footer", _window.transform);
            // The footer is anchored to the bottom edge at a fixed 20 px height, independent of
            // the window's current height.
            var footerBg = footer.AddComponent<Image>();
            UiSkin.ApplyBottomStrip(footerBg);
            ThemeBinder.Bind(footerBg, () => FooterBg);
            var fr = footer.GetComponent<RectTransform>();
            fr.anchorMin = new Vector2(0f, 0f);
            fr.anchorMax = new Vector2(1f, 0f);
            fr.pivot = new Vector2(0.5f, 0f);
            fr.sizeDelta = new Vector2(0f, 20f);
            fr.anchoredPosition = Vector2.zero;
            // Акцент-линия сверху футера — симметрия с хедер-акцентом.
            UiSkin.AddAccentLine(footer.transform, null, 0f, 0.9f, 1f, 1f, 0.85f);

            // The queue label stays empty until UpdateCountdown finds more entries than visible
            // rows.
            var qGo = MakeChild("QueueTxt", footer.transform);
            _queueLabel = qGo.AddComponent<TextMeshProUGUI>();
            _queueLabel.fontSize = 10f;
            _queueLabel.alignment = TextAlignmentOptions.Left;
            _queueLabel.enableWordWrapping = false;
            _queueLabel.raycastTarget = false;
            ThemeBinder.Bind(_queueLabel, () => TextPrimary);
            var qr = qGo.GetComponent<RectTransform>();
            qr.anchorMin = new Vector2(0f, 0f);
            qr.anchorMax = new Vector2(1f, 1f);
            qr.offsetMin = new Vector2(PAD, 0f);
            qr.offsetMax = new Vector2(-PAD, 0f);
        }

        /// <summary>Создаёт строку запроса с именем, таймером и кнопками.</summary>
        private static GameObject BuildRow(int index, PendingRequest req)
        {
            // The object name includes the player name only for identification; lookups go through
            // PendingRequest, not object names.
            var row = MakeChild("Row_" + req.PlayerName, _rowsRoot);
            var rowBg = row.AddComponent<Image>();
            UiSkin.ApplySmall(rowBg);
            ThemeBinder.Bind(rowBg, () => RowBg);
            // Rows stack downward from the top of _rowsRoot; index 2 gives y = -2 × (30 + 3) =
            // -66.
            float y = -index * (ROW_H + ROW_GAP);
            var rr = row.GetComponent<RectTransform>();
            rr.anchorMin = new Vector2(0f, 1f);
            rr.anchorMax = new Vector2(1f, 1f);
            rr.pivot = new Vector2(0.5f, 1f);
            rr.sizeDelta = new Vector2(0f, ROW_H);
            rr.anchoredPosition = new Vector2(0f, y);

            // Имя
            var nameGo = MakeChild("Name", row.transform);
            req.NameLabel = nameGo.AddComponent<TextMeshProUGUI>();
            req.NameLabel.fontSize = 11f;
            req.NameLabel.alignment = TextAlignmentOptions.Left;
            req.NameLabel.enableWordWrapping = false;
            ThemeBinder.Bind(req.NameLabel, () => TextPrimary);
            req.NameLabel.text = req.PlayerName;
            Frac(nameGo, 0.03f, 0.05f, 0.50f, 0.95f, pl: 2f);

            // Таймер
            var timerGo = MakeChild("Timer", row.transform);
            // The timer shares the name's left column but occupies only its lower 45%, under the
            // name.
            req.TimerLabel = timerGo.AddComponent<TextMeshProUGUI>();
            req.TimerLabel.fontSize = 8f;
            req.TimerLabel.alignment = TextAlignmentOptions.BottomLeft;
            req.TimerLabel.enableWordWrapping = false;
            ThemeBinder.Bind(req.TimerLabel, () => TextMuted);
            // The text is filled in by UpdateCountdown on the next tick, not here.
            Frac(timerGo, 0.03f, 0.02f, 0.50f, 0.45f);

            // Accept button
            var acceptGo = MakeChild("Accept", row.transform);
            // Accept spans 54–76% of the row and Deny 77–98%, leaving the left half for the name
            // and timer.
            var acceptImg = acceptGo.AddComponent<Image>();
            UiSkin.ApplySmall(acceptImg);
            acceptImg.color = AcceptBg;
            Frac(acceptGo, 0.54f, 0.1f, 0.76f, 0.9f, pl: 2f, pr: 1f, pb: 2f, pt: 2f);

            var acceptTxtGo = MakeChild("AcceptTxt", acceptGo.transform);
            var acceptTxt = acceptTxtGo.AddComponent<TextMeshProUGUI>();
            acceptTxt.text = L10n.AcceptBtn;
            acceptTxt.fontSize = 10f;
            acceptTxt.alignment = TextAlignmentOptions.Center;
            acceptTxt.color = TextOnSemantic;
            FillParent(acceptTxtGo);

            // Each handler is bound to the name string, not an index, so it still targets the
            // right entry after other rows shift.
            string capturedAccept = req.PlayerName;
            var acceptBtn = acceptGo.AddComponent<Button>();
            StyleButton(acceptBtn, acceptImg);
            // As with the header buttons, the click goes through ClickService with the row's own
            // RectTransform and image.
            ClickService.Register(acceptGo.GetComponent<RectTransform>(), acceptImg,
                "PopupAccept", () => OnAccept(capturedAccept));

            // Deny button
            var denyGo = MakeChild("Deny", row.transform);
            var denyImg = denyGo.AddComponent<Image>();
            UiSkin.ApplySmall(denyImg);
            denyImg.color = DenyBg;
            Frac(denyGo, 0.77f, 0.1f, 0.98f, 0.9f, pl: 1f, pr: 2f, pb: 2f, pt: 2f);

            var denyTxtGo = MakeChild("DenyTxt", denyGo.transform);
            var denyTxt = denyTxtGo.AddComponent<TextMeshProUGUI>();
            denyTxt.text = L10n.DenyBtn;
            denyTxt.fontSize = 10f;
            denyTxt.alignment = TextAlignmentOptions.Center;
            denyTxt.color = TextOnSemantic;
            FillParent(denyTxtGo);

            string capturedDeny = req.PlayerName;
            var denyBtn = denyGo.AddComponent<Button>();
            StyleButton(denyBtn, denyImg);
            ClickService.Register(denyGo.GetComponent<RectTransform>(), denyImg,
                "PopupDeny", () => OnDeny(capturedDeny));

            // Storing the row on the request lets RebuildRows skip rebuilding it and lets removal
            // destroy it.
            req.RowGo = row;
            return row;
        }

        /// <summary>Перестраивает список строк и размер окна по содержимому очереди.</summary>
        private static void RebuildRows()
        {
            // Example: with 8 pending entries and a limit of 6, rows 0–5 are shown and rows 6–7
            // exist but stay inactive.
            int visible = Math.Min(_pending.Count, MaxVisibleRows());
            for (int i = 0; i < _pending.Count; i++)
            {
                var req = _pending[i];
                // Rows are built lazily, only for entries that have none, so an existing row keeps
                // its labels and handlers.
                if (req.RowGo == null)
                    BuildRow(i, req);
                // Positions are recomputed every time because removals shift indices; a row built
                // at slot 3 moves to slot 2 when an earlier entry leaves.
                req.RowGo.GetComponent<RectTransform>().anchoredPosition =
                    new Vector2(0f, -i * (ROW_H + ROW_GAP));
                req.RowGo.SetActive(i < visible);
            }
            // The window height tracks the visible-row count, so a resize follows every structural
            // change.
            ResizeWindow();
        }

        /// <summary>Высота окна — по числу видимых строк.</summary>
        private static void ResizeWindow()
        {
            if (_windowRect == null) return;
            float rows = Math.Min(_pending.Count, MaxVisibleRows());
            // Example: 2 visible rows give 26 + 2 × 33 + 12 + 14 = 118; zero rows would give 52.
            int height = (int)(HEADER_H + rows * (ROW_H + ROW_GAP) + PAD * 2f + QUEUE_H);
            _windowRect.sizeDelta = new Vector2(WINDOW_W, height);
            if (_frame != null)
                UiSkin.ApplyWindowStroke(_frame, (int)WINDOW_W, height);
        }
        private static int MaxVisibleRows()
        {
            // Settings of 0 or below fall back to 6, and anything above 6 is capped; for example 3
            // → 3, 0 → 6, 10 → 6.
            var v = Plugin.RequestPopupMaxRows;
            if (v < 1) v = MAX_VISIBLE_ROWS;
            return Math.Min(v, MAX_VISIBLE_ROWS);
        }

        /// <summary>
        /// Runs on Core for the life of the game, yielding once per frame; while hidden it only
        /// checks the flag and yields.
        /// </summary>
        private static IEnumerator UpdateLoop()
        {
            while (true)
            {
                if (_visible && _window != null)
                {
                    // An exception is logged as a warning and the loop continues on the next frame
                    // instead of ending the coroutine.
                    try
                    {
                        UpdatePointerOver();
                        UpdateDragState();
                        UpdateCountdown();
                    }
                    catch (Exception ex)
                    {
                        Core.Log.LogWarning("[FAiTP] Popup update error: " + ex.Message);
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Feeds _pointerOver, which SuppressesInput combines with the mouse button state.
        /// </summary>
        private static void UpdatePointerOver()
        {
            if (_window == null)
            {
                _pointerOver = false;
                return;
            }
            // Hover is decided by DragService against the whole window transform, not just the
            // header.
            _pointerOver = DragService.PointerOver(_window.transform);
        }

        /// <summary>
        /// Pinning stops every drag tick here, so the window cannot be moved while pinned.
        /// </summary>
        private static void UpdateDragState()
        {
            // Пин = игрок отключил перетаскивание (позиция не меняется случайно).
            if (_pinned || _dragHandle == null || _windowRect == null || _canvas == null) return;
            // The canvas RectTransform is both the clamp bounds and the space handed to
            // DragService for the drag.
            var canvasRect = _canvas.GetComponent<RectTransform>();
            if (canvasRect == null) return;
            // The clamp lambda captures this frame's canvas rect, so a resized canvas is picked up
            // on the next tick.
            DragService.Tick(_windowRect, _dragHandle.transform,
                pos => ClampToScreen(canvasRect, pos),
                OnDragFinished, canvasRect, OnDragStarted);
        }

        private static void OnDragStarted()
        {
            Core.Log.LogInfo("[FAiTP][UI] Popup drag started.");
            _dragging = true;
            // Suppression starts right away and is extended again when the drag finishes.
            _suppressUntil = Time.realtimeSinceStartup + 0.35f;
            if (_window != null)
                _window.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Saving only at drag end writes the position once per drag, not once per frame.
        /// </summary>
        private static void OnDragFinished()
        {
            Core.Log.LogInfo("[FAiTP][UI] Popup drag ended.");
            _dragging = false;
            // Короткая пауза глушит input, чтобы HUD игрока не обработал отпускание кнопки.
            _suppressUntil = Time.realtimeSinceStartup + 0.25f;
            // The pin state is written along with the new position.
            SavePosition();
        }

        /// <summary>
        /// Normal and selected are white, so the transition tint leaves the graphic's own color as
        /// is; hover and press multiply it brighter or darker over 0.06 s.
        /// </summary>
        private static void StyleButton(Button button, Graphic target)
        {
            button.targetGraphic = target;
            var colors = button.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1.3f, 1.3f, 1.3f, 1f);
            colors.pressedColor = new Color(0.65f, 0.65f, 0.65f, 1f);
            colors.selectedColor = Color.white;
            colors.fadeDuration = 0.06f;
            button.colors = colors;
        }

        /// <summary>
        /// Wraps an action so an exception is logged with the button's name instead of propagating.
        /// </summary>
        private static UnityEngine.Events.UnityAction Safe(string name, Action action)
        {
            return new Action(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Core.Log.LogError("[FAiTP][UI] Button '" + name + "' handler failed: " + ex);
                }
            });
        }

        /// <summary>Левая кнопка мыши зажата — через новый Input System.</summary>
        private static bool MouseLeftHeld()
        {
            // Any exception from the Input System, or a missing mouse, counts as not pressed.
            try
            {
                var mouse = UnityEngine.InputSystem.Mouse.current;
                return mouse != null && mouse.leftButton.isPressed;
            }
            catch { return false; }
        }

        /// <summary>Тикает таймер и убирает истёкшие запросы из очереди.</summary>
        private static void UpdateCountdown()
        {
            // Using realtimeSinceStartup, the same clock as ExpiresAt, keeps the countdown
            // independent of game time scale.
            float now = Time.realtimeSinceStartup;

            // Убираем истёкшие запросы.
            bool removedAny = false;
            // Iterating backwards keeps the indices of unvisited entries valid while RemoveAt
            // shifts later ones.
            for (int i = _pending.Count - 1; i >= 0; i--)
            {
                // An entry expires exactly when now reaches ExpiresAt.
                if (now < _pending[i].ExpiresAt) continue;

                var req = _pending[i];
                _pending.RemoveAt(i);
                if (req.RowGo != null)
                    UnityEngine.Object.Destroy(req.RowGo);
                removedAny = true;
            }

            // The empty check runs even when nothing expired, so a queue that is already empty
            // also hides the window.
            if (_pending.Count == 0)
            {
                Hide("all requests expired");
                return;
            }

            // Rows shift only after removals, so RebuildRows is skipped on ordinary ticks.
            if (removedAny)
                RebuildRows();

            // Обновляем подписи таймеров.
            for (int i = 0; i < _pending.Count; i++)
            {
                var req = _pending[i];
                if (req.TimerLabel == null) continue;
                // Rounded up so the label reaches 0 only at expiry; 12.3 s left shows 13.
                int left = Mathf.Max(0, Mathf.CeilToInt(req.ExpiresAt - now));
                req.TimerLabel.SetText(L10n.Timer(left), true);
            }

            if (_queueLabel != null)
            {
                // Example: 8 pending with a limit of 6 gives 2 for the "+N" label; 6 or fewer
                // clears it.
                int remaining = _pending.Count - MaxVisibleRows();
                _queueLabel.text = remaining > 0 ? L10n.QueueMore(remaining) : string.Empty;
            }
        }

        /// <summary>
        /// Uses the current window height, so a taller window cannot be dragged down past the
        /// bottom edge.
        /// </summary>
        private static Vector2 ClampToScreen(RectTransform parent, Vector2 pos)
        {
            var rect = parent.rect;
            // Keeps the whole 320 px width inside the canvas; with a rect spanning -960..960, x is
            // limited to -800..800.
            float halfW = 160f;
            float height = _windowRect.sizeDelta.y;
            pos.x = Mathf.Clamp(pos.x, rect.xMin + halfW, rect.xMax - halfW);
            // Опорная точка окна — его верх: вся высота остаётся над нижним краем.
            pos.y = Mathf.Clamp(pos.y, rect.yMin + height, rect.yMax);
            // Because the pivot is the top edge, y ranges from bottom plus height up to the top of
            // the canvas.
            return pos;
        }

        /// <summary>
        /// Парсит системное сообщение «X has requested to teleport to you».
        /// Поддерживает EN (и базовый RU) шаблоны. Возвращает true, если сообщение распознано.
        /// </summary>
        internal static bool TryHandleMessage(string raw)
        {
            // When disabled, every message is reported as unrecognized and nothing is queued.
            if (!Plugin.RequestPopupEnabled) return false;
            if (string.IsNullOrWhiteSpace(raw)) return false;

            // Tags such as color markup are removed and the text trimmed, so the ^-anchored
            // templates see plain text starting at the name.
            string clean = _tagsRx.Replace(raw, string.Empty).Trim();
            // The English template, which ignores case, is tried first; the Russian one is tried
            // only if it fails. Group 1 is the lazily matched name and group 2 the seconds.
            var match = _requestRx.Match(clean);
            if (!match.Success)
                match = _requestRuRx.Match(clean);
            if (!match.Success) return false;

            string playerName = match.Groups[1].Value.Trim();
            // Digit strings too long for int fail TryParse and fall back to 30 seconds.
            if (!int.TryParse(match.Groups[2].Value, out int seconds))
                seconds = 30;
            // A name that is empty after trimming is rejected, and the message counts as
            // unrecognized.
            if (string.IsNullOrWhiteSpace(playerName)) return false;

            // Returns true even when the name was already queued, since AddRequest then only
            // refreshes it.
            AddRequest(playerName, seconds);
            return true;
        }

        /// <summary>Добавляет запрос в очередь (или обновляет таймер, если запрос от того же игрока).</summary>
        private static void AddRequest(string playerName, int seconds)
        {
            // The duration is clamped to 5–600 s; a message saying 3 gives now + 5, and one saying
            // 1000 gives now + 600.
            float expires = Time.realtimeSinceStartup + Mathf.Clamp(seconds, 5, 600);

            // Names compare case-insensitively, so "Bob" and "BOB" share one entry; a repeat
            // changes the expiry only if it differs by more than one second, and no row is added
            // or rebuilt.
            var existing = _pending.Find(r =>
                r.PlayerName.Equals(playerName, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                // Обновляем таймер существующего запроса.
                if (Mathf.Abs(existing.ExpiresAt - expires) > 1f)
                    existing.ExpiresAt = expires;
                // This reopens a window that was closed with the close button, showing the rows it
                // already had.
                Show();
                return;
            }

            // The row is not built here; RebuildRows creates it right after Show.
            var req = new PendingRequest { PlayerName = playerName, ExpiresAt = expires };
            _pending.Add(req);

            // Show comes first so the window exists and is active before rows are attached and
            // sized.
            Show();
            RebuildRows();
            Core.Log.LogInfo("[FAiTP][UI] Popup shown for '" + playerName + "' (" + seconds + "s).");
        }

        private static void Show()
        {
            // After ResetState or Reset the canvas is null, so this Build does nothing and the
            // next check returns early.
            if (_window == null)
                Build();
            if (_window == null) return;

            // Moving to last sibling draws the popup above the other UI on the same canvas.
            _window.transform.SetAsLastSibling();
            _window.SetActive(true);
            _visible = true;
        }

        private static void Hide(string reason = "hidden")
        {
            // Logs only on a visible-to-hidden transition, so repeated hides stay silent.
            if (_visible)
                Core.Log.LogInfo("[FAiTP][UI] Popup hidden (" + reason + ").");
            // The queue is kept; hidden entries keep their absolute expiry and are removed on the
            // first tick after the window is shown again.
            _visible = false;
            _dragging = false;
            _pointerOver = false;
            if (_windowRect != null)
                DragService.Cancel(_windowRect);
            if (_window != null)
                _window.SetActive(false);
        }

        /// <summary>
        /// If the entry is gone, for example it expired or was already clicked, no command is sent.
        /// </summary>
        private static void OnAccept(string playerName)
        {
            Core.Log.LogInfo("[FAiTP][UI] Popup Accept clicked: " + playerName + ".");
            if (!RemoveByName(playerName)) return;

            // The 0.6 s window keeps the click from also reaching the game HUD while the command
            // is sent.
            _suppressUntil = Time.realtimeSinceStartup + 0.6f;
            // The name is appended as matched from the message, with tags removed and spaces
            // trimmed.
            CommandSender.Send(".tt tpa " + playerName);
            Core.Log.LogInfo("[FAiTP] Accepted teleport request from: " + playerName);
        }

        /// <summary>
        /// Mirrors OnAccept, sending tpd instead of tpa.
        /// </summary>
        private static void OnDeny(string playerName)
        {
            Core.Log.LogInfo("[FAiTP][UI] Popup Deny clicked: " + playerName + ".");
            if (!RemoveByName(playerName)) return;

            _suppressUntil = Time.realtimeSinceStartup + 0.6f;
            CommandSender.Send(".tt tpd " + playerName);
            Core.Log.LogInfo("[FAiTP] Denied teleport request from: " + playerName);
        }

        /// <summary>Удаляет запрос по имени игрока. Возвращает true если нашёл.</summary>
        private static bool RemoveByName(string playerName)
        {
            // Uses the same case-insensitive comparison as AddRequest, so every spelling of a name
            // finds the single entry.
            int idx = _pending.FindIndex(r =>
                r.PlayerName.Equals(playerName, StringComparison.OrdinalIgnoreCase));
            if (idx < 0) return false;

            var req = _pending[idx];
            _pending.RemoveAt(idx);
            if (req.RowGo != null)
                UnityEngine.Object.Destroy(req.RowGo);

            // Removing the last entry hides the window; otherwise the remaining rows shift up and
            // the window shrinks.
            if (_pending.Count == 0)
                Hide("queue empty");
            else
                RebuildRows();

            return true;
        }

        /// <summary>
        /// The pin change is persisted at once, together with the current position.
        /// </summary>
        private static void OnPinClicked()
        {
            // The log prints the state being switched to, computed before the toggle.
            Core.Log.LogInfo("[FAiTP][UI] Popup pin toggled: " + (!_pinned) + ".");
            _pinned = !_pinned;
            // Сразу выходим из драга, чтобы закреплённое окно не продолжало перетаскиваться.
            _dragging = false;
            // Cancelling in DragService ends an active drag, so a drag cannot continue once the
            // window is pinned.
            if (_windowRect != null)
                DragService.Cancel(_windowRect);
            RefreshPinVisual();
            SavePosition();
        }

        private static void OnCloseClicked()
        {
            Hide("closed via X");
        }

        /// <summary>
        /// Sets colors directly as well, so the new pin state is visible before any theme rebinding
        /// happens.
        /// </summary>
        private static void RefreshPinVisual()
        {
            if (_pinLabel != null)
            {
                _pinLabel.text = L10n.PinLabel(_pinned);
                _pinLabel.color = _pinned ? TextPrimary : TextMuted;
            }
            if (_pinGraphic != null)
            {
                _pinGraphic.color = _pinned ? PinOnBg : PinOffBg;
                // Called after the color change on the pin graphic.
                ClickService.Rebase(_pinGraphic);
            }
        }

        private static Vector2 LoadPosition()
        {
            // Reads the stored coordinates and clamps them into the canvas.
            return ClampToCanvas(new Vector2(Plugin.RequestPopupX, Plugin.RequestPopupY));
        }
        
        private static Vector2 ClampToCanvas(Vector2 pos)
        {
            // Without a canvas there are no bounds, so the position is returned unchanged.
            if (_canvas == null) return pos;
            var rect = ((RectTransform)_canvas.transform).rect;
            float halfW = 160f;
            // Uses the initial 38 px height, because this runs from Build before any rows set the
            // real height.
            float height = 38f;
            pos.x = Mathf.Clamp(pos.x, rect.xMin + halfW, rect.xMax - halfW);
            pos.y = Mathf.Clamp(pos.y, rect.yMin + height, rect.yMax);
            return pos;
        }

        private static void SavePosition()
        {
            // Without a window, the stored position is re-saved in its clamped form, so only the
            // pin flag really changes.
            var pos = _windowRect != null ? _windowRect.anchoredPosition : LoadPosition();
            Plugin.SaveRequestPopupState(pos.x, pos.y, _pinned);
        }

        /// <summary>
        /// Like ResetState, this clears the queue and destroys the window, but it keeps _pinned and
        /// does not call DragService.Cancel.
        /// </summary>
        internal static void Reset()
        {
            _pending.Clear();
            _visible = false;
            _dragging = false;
            _pointerOver = false;
            _built = false;
            _canvas = null;

            if (_window != null)
                UnityEngine.Object.Destroy(_window);
            _window = null;
            _windowRect = null;
            _headerRect = null;
            _dragHandle = null;
            _rowsRoot = null;
            _queueLabel = null;
            _pinLabel = null;
            _pinGraphic = null;
        }

        /// <summary>
        /// Every child gets the popup's layer and a RectTransform, and is parented without keeping
        /// world position, so the layout helpers can set anchors right away.
        /// </summary>
        private static GameObject MakeChild(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.layer = _layer;
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Right and top are insets and are negated into offsetMax; Stretch(go, 0, 0, 0, 0) fills
        /// the parent.
        /// </summary>
        private static void Stretch(GameObject go, float left, float right, float bottom, float top)
        {
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(left, bottom);
            rt.offsetMax = new Vector2(-right, -top);
        }

        /// <summary>
        /// Anchors are fractions of the parent and the padding values are pixel insets; for example
        /// x0 = 0.72 with pl = 2 starts 2 px right of 72% of the width.
        /// </summary>
        private static void Frac(GameObject go,
                                  float x0, float y0, float x1, float y1,
                                  float pl = 0f, float pr = 0f, float pb = 0f, float pt = 0f)
        {
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(x0, y0);
            rt.anchorMax = new Vector2(x1, y1);
            rt.offsetMin = new Vector2(pl, pb);
            rt.offsetMax = new Vector2(-pr, -pt);
        }

        /// <summary>
        /// Equivalent to Stretch with all insets zero.
        /// </summary>
        private static void FillParent(GameObject go)
        {
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }
    }
}
