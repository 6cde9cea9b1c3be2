/*
 * Collects the online player list from reply lines fed in one at a time and caches the last
 * accepted list in ServerPlayers. BeginAwaiting opens a 3-second window. A header starts capture,
 * bullet lines add names kept unique regardless of case, and a "no players" line ends capture.
 * FinalizeIfExpired replaces the cache with the pending names, but only if a header arrived in
 * that window. Any other line received while capturing ends capture. _responded lasts for the
 * session and _answered only for the current window.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace FAiTP.Services;

internal static class OnlinePlayerListService
{
    /// <summary>
    /// Both the English and the Russian reply are accepted, compared case-insensitively after tags
    /// are stripped and whitespace is normalized.
    /// </summary>
    private const string NoPlayersReply = "No other players online.";
    private const string NoPlayersReplyRu = "Других игроков онлайн нет.";

    // Окно ожидания первой строки ответа; пока окно открыто, показываем прошлый ответ.
    private const float BASE_WINDOW = 3f;

    // После каждой принятой строки окно продлевается: длинный список может заливаться
    // батчами — тишина внутри одного пакета не должна обрывать приём.
    private const float EXTEND_EACH = 1.5f;

    private static readonly Regex _headerRx = new(
        @"^Online Players \((\d+)\):\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// A bullet may be •, - or *; the lazy capture before the trailing \s* keeps trailing spaces
    /// out of the name.
    /// </summary>
    private static readonly Regex _bulletRx = new(
        @"^[•\-\*]\s*(.+?)\s*$",
        RegexOptions.Compiled);

    private static readonly Regex _tagsRx = new(@"<.*?>", RegexOptions.Compiled);

    /// <summary>
    /// Public and mutable; it holds the last accepted list and is replaced as a whole on finalize.
    /// </summary>
    public static readonly List<string> ServerPlayers = new();
    private static readonly List<string> _pending = new();

    /// <summary>
    /// _responded is cleared only by Reset; _answered is cleared by each BeginAwaiting and decides
    /// whether finalize overwrites the cache.
    /// </summary>
    private static bool _responded;
    private static float _responseDeadline;
    private static bool _capturing;
    private static bool _answered;

    /// <summary>Ждём ответ клиента на запрос списка онлайна.</summary>
    public static bool AwaitingList { get; private set; }

    /// <summary>Хост ответил хоть раз в этой сессии — отличает «сервер молчит» от «список пуст».</summary>
    public static bool HasServerResponse => _responded;

    /// <summary>Список изменился — панель перерисуется.</summary>
    public static bool IsDirty { get; set; }

    /// <summary>
    /// Что сейчас выводится: пока идёт ожидание, — предыдущий принятый список до первой
    /// строки нового.
    /// </summary>
    public static IReadOnlyList<string> VisiblePlayers =>
        AwaitingList && _pending.Count > 0 ? _pending : ServerPlayers;

    public static void BeginAwaiting()
    {
        _pending.Clear();
        _responseDeadline = Time.realtimeSinceStartup + BASE_WINDOW;
        AwaitingList = true;
        _capturing = false;
        _answered = false;
        IsDirty = true;
    }

    public static void FinalizeIfExpired()
    {
        if (!AwaitingList)
            return;

        // Finalization happens only from this poll; TryParseLine merely stops accepting lines
        // after the deadline.
        if (Time.realtimeSinceStartup >= _responseDeadline)
        {
            // Без заголовка ответа в этом окне прошлый принятый список остаётся.
            if (_answered)
            {
                // After a header followed only by the "no players" line, pending is empty, so the
                // cache is cleared to an empty list.
                ServerPlayers.Clear();
                ServerPlayers.AddRange(_pending);
            }
            _pending.Clear();
            _capturing = false;
            AwaitingList = false;
            IsDirty = true;
            Core.Log.LogInfo($"[FAiTP] Finalized online players: count={ServerPlayers.Count}");
        }
    }

    public static bool TryParseLine(string raw)
    {
        // Lines arriving after the deadline are refused even before finalize runs.
        if (!AwaitingList || Time.realtimeSinceStartup > _responseDeadline)
            return false;

        if (string.IsNullOrWhiteSpace(raw))
            return false;

        string normalized = Normalize(StripTags(raw));
        if (string.IsNullOrWhiteSpace(normalized))
            return false;

        Match headerMatch = _headerRx.Match(normalized);
        if (headerMatch.Success)
        {
            _capturing = true;
            _responded = true;
            _answered = true;
            _responseDeadline = Time.realtimeSinceStartup + EXTEND_EACH;
            IsDirty = true;
            return true;
        }

        if (!_capturing)
            return false;

        // This check comes after the _capturing test, so a "no players" line counts only after a
        // header; _answered stays true, so finalize still writes the empty result.
        if (normalized.Equals(NoPlayersReply, StringComparison.OrdinalIgnoreCase)
            || normalized.Equals(NoPlayersReplyRu, StringComparison.OrdinalIgnoreCase))
        {
            _capturing = false;
            _responded = true;
            _responseDeadline = Time.realtimeSinceStartup + EXTEND_EACH;
            IsDirty = true;
            return true;
        }

        Match bulletMatch = _bulletRx.Match(normalized);
        if (bulletMatch.Success)
        {
            string name = bulletMatch.Groups[1].Value.Trim();
            // Names that differ only in case are stored once, with the first spelling received.
            if (!string.IsNullOrWhiteSpace(name)
                && !_pending.Exists(existing => existing.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                _pending.Add(name);
            }

            // A blank or duplicate bullet is still accepted and extends the window.
            _responseDeadline = Time.realtimeSinceStartup + EXTEND_EACH;
            IsDirty = true;
            return true;
        }

        // Any unrecognized line ends capture, so later bullets are ignored until another header
        // arrives.
        _capturing = false;
        return false;
    }

    /// <summary>
    /// Закрывает окно ожидания без перезаписи кэша.
    /// </summary>
    public static void Cancel()
    {
        // Does not raise IsDirty and keeps _answered as it was; BeginAwaiting resets it.
        AwaitingList = false;
        _capturing = false;
        _pending.Clear();
    }

    public static void Reset()
    {
        // Unlike Cancel, this also empties the cache and forgets that the host ever replied.
        AwaitingList = false;
        _capturing = false;
        _pending.Clear();
        ServerPlayers.Clear();
        _responded = false;
        IsDirty = false;
    }

    private static string StripTags(string value)
    {
        return _tagsRx.Replace(value, string.Empty).Trim();
    }

    private static string Normalize(string value)
    {
        return Regex.Replace(value, @"\s+", " ").Trim();
    }
}
