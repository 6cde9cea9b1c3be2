/*
 * Supplies every user-visible string of the panel in Russian or English, chosen each time a string
 * is read rather than once. Each member checks IsRu and returns one of two literals, so a language
 * setting applied later takes effect on the next read, with no cache to clear. The formatting
 * helpers take the numbers to show and place them in the word order of the chosen language.
 */
using System;

namespace FAiTP.Utilities;

/// <summary>
/// Локализация UI и примечаний. Язык берётся из настройки двух букв
/// (<see cref="Plugin"/>.LanguageSetting): "ru" — русский, остальное — английский.
/// Свойства (не константы), потому что настройка задаётся позже через конфиг.
/// </summary>
internal static class L10n
{
    /// <summary>
    /// Compares the setting with "ru" ignoring case, so "RU" also selects Russian. Any other value,
    /// including an empty string or null, gives false and therefore English.
    /// </summary>
    internal static bool IsRu
        => string.Equals(Plugin.LanguageSetting, "ru", StringComparison.OrdinalIgnoreCase);

    internal static string TabSetPoint => IsRu ? "+ Точка" : "+ Point";
    internal static string TabPrivate => IsRu ? "Приватные" : "Private";
    internal static string TabPublic => IsRu ? "Публичные" : "Public";
    internal static string TabPlayers => IsRu ? "Игроки" : "Players";
    internal static string TabWaypoints => IsRu ? "Вейпоинты" : "Waypoints";
    internal static string CategoryWaypoints => IsRu ? "Вейпоинты" : "Waypoints";
    internal static string TabCastle => IsRu ? "Замки" : "Castles";
    internal static string PlotWord => IsRu ? "Участок" : "Plot";
    internal static string CellsShort => IsRu ? "св. клеток" : "free cells";
    internal static string ClanSuffix => IsRu ? " · клан" : " · clan";
    internal static string CastleEmpty => IsRu ? "Замков нет" : "No castles";

    /// <summary>Подсказка на вкладке замков — нажать на замок.</summary>
    internal static string CastleHint => IsRu
        ? "Нажмите на замок — существа полетят туда"
        : "Click a castle to send creatures there";
    /// <summary>Подсказка при выборе конкретного участка.</summary>
    internal static string CastleSelectedHint(int plot) => IsRu
        ? $"Выбран участок {plot}. Нажмите его ещё раз, чтобы снять выбор."
        : $"Plot {plot} selected. Click it again to clear.";

    internal static string TabAdmin => IsRu ? "Админ" : "Admin";
    internal static string AdminPointPlaceholder => IsRu ? "Имя новой точки" : "New point name";
    internal static string AdminPlayerPlaceholder => IsRu ? "Ник игрока" : "Player name";
    internal static string AdminLimitPlaceholder => IsRu ? "Лимит" : "Limit";
    internal static string AdminApplyBtn => IsRu ? "Установить" : "Apply";
    internal static string AdminHintIdle => IsRu
        ? "Сверху — публичные точки, снизу — лимит игрока. Клик по ростеру → ник."
        : "Top — public points, bottom — player limit. Roster click fills the name.";
    internal static string AdminLimitLoading => IsRu ? "Запрос лимита…" : "Fetching limit…";
    /// <summary>
    /// Example: AdminLimitFor("Player1", 3) gives "Limit for Player1: 3" in English and "Лимит
    /// Player1: 3" in Russian.
    /// </summary>
    internal static string AdminLimitFor(string player, int value) => IsRu
        ? $"Лимит {player}: {value}"
        : $"Limit for {player}: {value}";
    internal static string AdminNeedPlayerAndLimit => IsRu
        ? "Укажите ник игрока и число."
        : "Enter a player name and a number.";
    internal static string AdminNeedPointName => IsRu
        ? "Введите название новой точки."
        : "Enter the new point name.";
    internal static string AdminNoPoints => IsRu ? "Публичных точек нет" : "No public points";
    internal static string Delete => IsRu ? "Удалить" : "Delete";

    internal static string NewPointPrefix => IsRu ? "Точка-" : "Point-";

    internal static string SetPointPrompt => IsRu
        ? "Введите название точки:"
        : "Enter a point name:";
    internal static string SetPointPlaceholder => IsRu ? "Например: Мой сад" : "e.g. My garden";
    internal static string CreatePointBtn => IsRu ? "Создать" : "Create";
    internal static string CancelBtn => IsRu ? "Отмена" : "Cancel";
    internal static string SetPointHint => IsRu
        ? "Пробелы заменяются на «-». Пустое имя → авто Точка-N."
        : "Spaces become '-'. Empty name -> auto Point-N.";

    internal static string RosterHint => IsRu
        ? "Нажмите на игрока, чтобы отправить запрос"
        : "Click a player to send a request";
    internal static string EnterPlayerName => IsRu ? "Введите имя игрока" : "Enter player name";
    internal static string PlayerNameLabel => IsRu ? "Имя игрока" : "Player name";
    internal static string RequestBtn => IsRu ? "Запросить" : "Request";
    internal static string AcceptFormBtn => IsRu ? "Принять" : "Accept";
    /// <summary>
    /// The command words .tt tpr and .tt tpa are identical in both languages; only the surrounding
    /// labels are translated, so the text a player types works with either language.
    /// </summary>
    internal static string PlayerHint => IsRu
        ? "Телепорт: .tt tpr [name]. Принять: .tt tpa [name]."
        : "Teleport: .tt tpr [name]. Accept: .tt tpa [name].";

    internal static string PlayersOnline => IsRu ? "Игроки онлайн" : "Players online";
    internal static string BackBtn => IsRu ? "< Назад" : "< Back";
    internal static string NextBtn => IsRu ? "Вперёд >" : "Next >";
    internal static string EnterNameFirst => IsRu
        ? "Сначала введите имя игрока."
        : "Enter a player name first.";

    /// <summary>
    /// The "FAiTP - " prefix is fixed; only the word after it depends on IsRu.
    /// </summary>
    internal static string TitlePlayers => $"FAiTP - {(IsRu ? "Игроки" : "Players")}";
    internal static string NoPlayers => IsRu ? "Нет других игроков онлайн" : "No other players online";
    internal static string LoadingSuffix => IsRu ? " (загрузка)" : " (loading)";

    /// <summary>
    /// Example: PageRange("Public", 1, 10, 23) yields "Public 1-10 of 23", and Russian uses "из" in
    /// place of "of". The numbers are inserted as given, so the caller decides whether they are
    /// 1-based and whether last is capped at total.
    /// </summary>
    internal static string PageRange(string category, int first, int last, int total)
        => IsRu ? $"{category} {first}-{last} из {total}" : $"{category} {first}-{last} of {total}";

    internal static string LoadingLabel(string category)
        => IsRu ? "Загрузка: " + category : "Loading: " + category;

    /// <summary>
    /// The category goes inside parentheses, as in "No teleports (Public)". Because concatenation
    /// treats null as empty, a null category leaves "()".
    /// </summary>
    internal static string NoTeleports(string category)
        => IsRu ? "Нет телепортов (" + category + ")" : "No teleports (" + category + ")";

    internal static string PlayersRange(int first, int last, int total)
        => IsRu ? $"Игроки {first}-{last} из {total}" : $"Players {first}-{last} of {total}";

    /// <summary>
    /// Example: PageN(2, 5) gives "Page 2/5" or "Стр. 2/5". Nothing keeps current within 1..max.
    /// </summary>
    internal static string PageN(int current, int max)
        => IsRu ? $"Стр. {current}/{max}" : $"Page {current}/{max}";

    internal static string PopupTitle => IsRu ? "Запрос телепорта" : "Teleport request";
    internal static string AcceptBtn => IsRu ? "Принять" : "Accept";
    internal static string DenyBtn => IsRu ? "Отклонить" : "Deny";

    /// <summary>
    /// The text depends on both state and language: true gives "Pinned" or "Закреплено", and false
    /// gives the action word "Pin" or "Закрепить".
    /// </summary>
    internal static string PinLabel(bool pinned)
        => pinned ? (IsRu ? "Закреплено" : "Pinned") : (IsRu ? "Закрепить" : "Pin");
    /// <summary>
    /// Example: QueueMore(3) gives "+3 more in queue". Zero or negative counts are formatted as
    /// they are, as in "+0".
    /// </summary>
    internal static string QueueMore(int hidden)
        => IsRu ? $"+{hidden} ещё в очереди" : $"+{hidden} more in queue";

    /// <summary>
    /// Timer(7) is "7s" in English and "7 с", with a space, in Russian.
    /// </summary>
    internal static string Timer(int remaining)
        => IsRu ? $"{remaining} с" : $"{remaining}s";
}
