/*
 * Collects the castle list from server reply lines fed in one at a time. Begin clears the pending
 * list and opens a 3-second window. TryParseLine takes a header that sets Target and starts
 * capture, bullet lines that become CastleEntry objects kept unique by plot, and an end line that
 * commits. FinalizeIfExpired commits whatever is pending once the window lapses, and Visible shows
 * the pending entries while they are arriving. IsDirty is raised on each change and is left for
 * the panel to clear.
 */
using FAiTP.Utilities;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace FAiTP.Services;

/// <summary>
/// Разбирает ответ сервера со списком замков: заголовок с целью, строки «• …» по одному
/// замку и завершающую строку. <see cref="DuskCard"/> — карточка одного замка,
/// <see cref="Target"/> — номер выбранного сервером замка.
/// </summary>
internal static class DuskCastleService
{
    /// <summary>
    /// Seconds of real time allowed for the first reply line after Begin.
    /// </summary>
    private const float BASE_WINDOW = 3f;
    /// <summary>
    /// Each accepted line moves the deadline to now plus this many seconds, so a long list keeps
    /// the window open while lines keep arriving.
    /// </summary>
    private const float EXTEND_EACH = 1.5f;

    /// <summary>
    /// The target group allows a minus sign, so "target=-1" is accepted as no target.
    /// </summary>
    private static readonly Regex _headerRx = new(@"^Dusk castles \(target=(-?\d+)\):\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex _endRx = new(@"^Dusk castles end \((\d+)\):\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// The lazy match strips each rich-text tag separately, for example a color tag around a name,
    /// before any matching.
    /// </summary>
    private static readonly Regex _tagsRx = new(@"<.*?>", RegexOptions.Compiled);
    /// <summary>
    /// _committed holds the last finished list; _pending holds the one being built during the
    /// current window.
    /// </summary>
    private static readonly List<CastleEntry> _committed = new();
    private static readonly List<CastleEntry> _pending = new();

    /// <summary>
    /// Measured in Time.realtimeSinceStartup, so game time scale or pause does not stretch the
    /// window.
    /// </summary>
    private static float _responseDeadline;
    /// <summary>
    /// True only between a header and Commit or Cancel; bullet lines outside that span are
    /// rejected.
    /// </summary>
    private static bool _capturing;

    /// <summary>Ждём ответ клиента на запрос замков.</summary>
    public static bool Awaiting { get; private set; }

    /// <summary>Список изменился — панель перерисуется.</summary>
    public static bool IsDirty { get; set; }

    /// <summary>Что сейчас выводится: предыдущий список до получения нового.</summary>
    public static IReadOnlyList<CastleEntry> Visible => Awaiting && _pending.Count > 0 ? _pending : _committed;

    /// <summary>Номер выбранного сервером замка, -1 без цели.</summary>
    public static int Target { get; private set; } = -1;

    public static void Begin()
    {
        _pending.Clear();
        _capturing = false;
        _responseDeadline = Time.realtimeSinceStartup + BASE_WINDOW;
        Awaiting = true;
        IsDirty = true;
    }

    public static bool TryParseLine(string raw)
    {
        // Once the deadline passes, lines are rejected even if FinalizeIfExpired has not run yet.
        if (!Awaiting || Time.realtimeSinceStartup > _responseDeadline) return false;
        if (string.IsNullOrWhiteSpace(raw)) return false;

        string text = Normalize(_tagsRx.Replace(raw, string.Empty));
        if (string.IsNullOrWhiteSpace(text)) return false;

        var header = _headerRx.Match(text);
        if (header.Success)
        {
            _capturing = true;
            // The regex guarantees an optional minus followed by digits, so only a digit run
            // beyond the int range can make int.Parse throw (OverflowException).
            Target = int.Parse(header.Groups[1].Value);
            _responseDeadline = Time.realtimeSinceStartup + EXTEND_EACH;
            IsDirty = true;
            return true;
        }

        // An end line commits whatever is pending, even when no header arrived in this window.
        if (_endRx.IsMatch(text)) { Commit(); return true; }

        if (!_capturing) return false;
        // Non-bullet lines return false but leave capture on, so other chat between entries does
        // not end the list.
        if (!text.StartsWith("•", StringComparison.Ordinal)) return false;

        // Substring(1) drops the single bullet character before the fields are split.
        CastleEntry entry = ParseEntry(text.Substring(1).Trim());
        if (entry is null) return false;
        // The first entry for a plot wins; a duplicate line is dropped but still extends the
        // window and returns true.
        if (!_pending.Exists(e => e.Plot == entry.Plot)) _pending.Add(entry);
        _responseDeadline = Time.realtimeSinceStartup + EXTEND_EACH;
        IsDirty = true;
        return true;
    }

    /// <summary>«N | Владелец | Регион | клеток | sel | own» — поля разделены вертикальной чертой.</summary>
    private static CastleEntry ParseEntry(string body)
    {
        string[] parts = body.Split('|');
        // Fewer than four fields, or a non-numeric plot, yields null and the line is rejected.
        if (parts.Length < 4 || !int.TryParse(parts[0].Trim(), out int plot)) return null;
        // An unparsable cell count leaves Cells at 0 instead of rejecting the entry.
        int.TryParse(parts[3].Trim(), out int cells);
        return new CastleEntry
        {
            Plot = plot,
            Owner = parts[1].Trim(),
            Region = parts[2].Trim(),
            Cells = cells,
            Selected = parts.Length > 4 && parts[4].Trim() == "1",
            Own = parts.Length <= 5 || parts[5].Trim() == "1"
        };
    }

    /// <summary>Таймаут после последней строки: сервер мог не ответить (хост без замков).</summary>
    public static void FinalizeIfExpired()
    {
        // If no reply arrived, this commits an empty pending list, so the committed list empties
        // while Target keeps its previous value.
        if (Awaiting && Time.realtimeSinceStartup >= _responseDeadline) Commit();
    }

    public static void Cancel()
    {
        // Leaves the committed list and Target alone and does not raise IsDirty.
        Awaiting = false;
        _capturing = false;
        _pending.Clear();
    }

    /// <summary>Сбрасывает список и цель.</summary>
    public static void Reset()
    {
        Cancel();
        _committed.Clear();
        IsDirty = false;
        Target = -1;
    }

    private static void Commit()
    {
        _committed.Clear();
        _committed.AddRange(_pending);
        _pending.Clear();
        _capturing = false;
        Awaiting = false;
        IsDirty = true;
        // Logged on both paths into Commit: the end line and the timeout.
        Core.Log.LogInfo($"[FAiTP][UI] Castles loaded: {_committed.Count}, target={Target}.");
    }

    /// <summary>
    /// Collapses every whitespace run into one space so the single-space regex patterns match.
    /// </summary>
    private static string Normalize(string value) => Regex.Replace(value, @"\s+", " ").Trim();

    internal sealed class CastleEntry
    {
        public int Plot;
        public string Owner = string.Empty;
        public string Region = string.Empty;
        public int Cells;
        public bool Selected;
        public bool Own;

        /// <summary>
        /// Plot 7 in region "North" gives "{PlotWord} 7 · North"; with an empty region only the
        /// word and number remain.
        /// </summary>
        public string Title => Region.Length > 0
            ? $"{L10n.PlotWord} {Plot} · {Region}"
            : $"{L10n.PlotWord} {Plot}";

        public string Details
        {
            get
            {
                string owner = string.IsNullOrWhiteSpace(Owner) ? "?" : Owner;
                string cells = $"{Cells} {L10n.CellsShort}";
                // Castles that are not Own get the clan suffix appended after the cell count.
                string own = Own ? string.Empty : L10n.ClanSuffix;
                return $"{owner} · {cells}{own}";
            }
        }
    }
}
