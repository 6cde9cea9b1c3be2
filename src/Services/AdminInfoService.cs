/*
 * Sends chat commands that ask for admin status and a player's teleport limit, then matches the
 * replies in incoming system lines. Each request sets a flag and a five-second real-time deadline.
 * TryParseLine clears the flag when a matching reply arrives, and FinalizeIfExpired clears it when
 * the deadline passes. Every change sets IsDirty, which readers clear through its public setter.
 */
using System.Text.RegularExpressions;
using FAiTP.Utilities;
using UnityEngine;

namespace FAiTP.Services;

/// <summary>
/// Источник админских данных панели: право админа и лимит телепортов игрока.
/// Запросы — .tt whoami (админ да/нет) и .tt get maxteleports [player] (лимит);
/// ответы приходят системными строками в <see cref="TryParseLine"/>.
/// <see cref="IsDirty"/> сигнализирует о перерисовке; <see cref="FinalizeIfExpired"/>
/// снимает ожидание, если ответ не пришёл вовремя.
/// </summary>
internal static class AdminInfoService
{
    public static bool IsDirty { get; set; }
    public static bool IsAdmin { get; private set; }

    public static int LimitValue { get; private set; }
    public static string LimitPlayer { get; private set; } = string.Empty;

    public static bool LimitPending { get; private set; }

    private const float RESPONSE_WINDOW = 5f;

    private static bool _awaitingAdmin;
    private static float _adminDeadline;
    private static float _limitDeadline;

    private static readonly Regex _adminRx = new(@"^Admin:\s*(yes|no)\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex _limitRx = new(@"^Максимум телепортов для (.+?):\s*(-?\d+)\s*\.?$",
        RegexOptions.Compiled);
    private static readonly Regex _tagsRx = new("<.*?>", RegexOptions.Compiled);

    public static void RequestAdminStatus()
    {
        CommandSender.Send(".tt whoami");
        // Sending again while already waiting only moves the deadline. Without a request id, the
        // first matching line is taken as the answer.
        _adminDeadline = Time.realtimeSinceStartup + RESPONSE_WINDOW;
        _awaitingAdmin = true;
        IsDirty = true;
    }

    public static void RequestLimit(string playerName)
    {
        var target = (playerName ?? string.Empty).Trim();
        if (target.Length == 0)
        {
            return;
        }
        CommandSender.Send(".tt get maxteleports " + target);
        _limitDeadline = Time.realtimeSinceStartup + RESPONSE_WINDOW;
        LimitPending = true;
        IsDirty = true;
    }

    public static bool TryParseLine(string raw)
    {
        // Unless a reply is awaited, every line is ignored, so unrelated chat is never matched.
        if ((!_awaitingAdmin && !LimitPending) || string.IsNullOrWhiteSpace(raw))
        {
            return false;
        }

        // Tags are stripped and whitespace collapsed first: "<color=red>Admin:   yes</color>"
        // becomes "Admin: yes".
        var msg = Normalize(_tagsRx.Replace(raw, string.Empty));
        if (msg.Length == 0)
        {
            return false;
        }

        if (_awaitingAdmin)
        {
            var am = _adminRx.Match(msg);
            if (am.Success)
            {
                IsAdmin = am.Groups[1].Value.Equals("yes", System.StringComparison.OrdinalIgnoreCase);
                _awaitingAdmin = false;
                IsDirty = true;
                Core.Log.LogInfo($"[FAiTP][UI] Admin status: {(IsAdmin ? "yes" : "no")}.");
                return true;
            }
        }

        if (LimitPending)
        {
            var lm = _limitRx.Match(msg);
            if (lm.Success)
            {
                if (int.TryParse(lm.Groups[2].Value, out var value))
                {
                    // The name comes from the reply, not from the request. Example: "Максимум
                    // телепортов для Player1: 12." gives Player1 and 12. Only this Russian wording
                    // matches, and negative numbers are accepted.
                    LimitPlayer = lm.Groups[1].Value.Trim();
                    LimitValue = value;
                    LimitPending = false;
                    IsDirty = true;
                    Core.Log.LogInfo($"[FAiTP][UI] Limit for {LimitPlayer}: {LimitValue}.");
                    return true;
                }
                // A number that overflows int, such as 99999999999, still ends the wait and
                // consumes the line, but keeps the previous player and value.
                LimitPending = false;
                IsDirty = true;
                return true;
            }
        }

        return false;
    }

    /// <summary>Снимает ожидание ответов по истечении таймаута.</summary>
    public static void FinalizeIfExpired()
    {
        // Must be called regularly: nothing else clears an unanswered request. Real time is used,
        // so a paused or scaled game clock does not stretch the wait.
        var now = Time.realtimeSinceStartup;
        if (_awaitingAdmin && now >= _adminDeadline)
        {
            _awaitingAdmin = false;
            IsDirty = true;
        }
        if (LimitPending && now >= _limitDeadline)
        {
            LimitPending = false;
            IsDirty = true;
        }
    }

    public static void Reset()
    {
        _awaitingAdmin = false;
        LimitPending = false;
        IsAdmin = false;
        LimitPlayer = string.Empty;
        LimitValue = 0;
        // IsDirty is cleared as well, so a reset does not request a redraw on its own.
        IsDirty = false;
    }

    private static string Normalize(string value)
        => Regex.Replace(value, @"\s+", " ").Trim();
}
