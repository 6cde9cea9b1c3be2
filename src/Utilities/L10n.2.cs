using System;

namespace FAiTP.Utilities;

// UI labels (language read directly from Plugin.LanguageSetting) plus
// parameterized string helpers for the few cases with number/format ordering
// that differs between English and Russian.
internal static class L10n
{
    internal static bool IsRu => string.Equals(Plugin.LanguageSetting, "ru", StringComparison.OrdinalIgnoreCase);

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
    internal static string CastleHint => IsRu ? "Нажмите на замок — существа полетят туда" : "Click a castle to send creatures there";

    internal static string CastleSelectedHint(int plot) =>
        IsRu
            ? $"Выбран участок {plot}. Нажмите его ещё раз, чтобы снять выбор."
            : $"Plot {plot} selected. Click it again to clear.";

    internal static string Delete => IsRu ? "Удалить" : "Delete";

    // SetPointPanel
    internal static string NewPointPrefix => IsRu ? "Точка-" : "Point-";
    internal static string SetPointPrompt => IsRu ? "Введите название точки:" : "Enter a point name:";
    internal static string SetPointPlaceholder => IsRu ? "Например: Мой сад" : "e.g. My garden";
    internal static string CreatePointBtn => IsRu ? "Создать" : "Create";
    internal static string CancelBtn => IsRu ? "Отмена" : "Cancel";
    internal static string SetPointHint => IsRu ? "Пробелы заменяются на «-». Пустое имя → авто Точка-N." : "Spaces become '-'. Empty name -> auto Point-N.";

    // PlayerPanel
    internal static string RosterHint => IsRu ? "Нажмите на игрока, чтобы отправить запрос" : "Click a player to send a request";
    internal static string EnterPlayerName => IsRu ? "Введите имя игрока" : "Enter player name";
    internal static string PlayerNameLabel => IsRu ? "Имя игрока" : "Player name";
    internal static string RequestBtn => IsRu ? "Запросить" : "Request";
    internal static string AcceptFormBtn => IsRu ? "Принять" : "Accept";
    internal static string PlayerHint => IsRu ? "Телепорт: .tt tpr [name]. Принять: .tt tpa [name]." : "Teleport: .tt tpr [name]. Accept: .tt tpa [name].";
    internal static string PlayersOnline => IsRu ? "Игроки онлайн" : "Players online";
    internal static string BackBtn => IsRu ? "< Назад" : "< Back";
    internal static string NextBtn => IsRu ? "Вперёд >" : "Next >";
    internal static string EnterNameFirst => IsRu ? "Сначала введите имя игрока." : "Enter a player name first.";
    internal static string TitlePlayers => "FAiTP - " + (IsRu ? "Игроки" : "Players");
    internal static string NoPlayers => IsRu ? "Нет других игроков онлайн" : "No other players online";
    internal static string LoadingSuffix => IsRu ? " (загрузка)" : " (loading)";

    internal static string PageRange(string category, int first, int last, int total) =>
        IsRu ? $"{category} {first}-{last} из {total}" : $"{category} {first}-{last} of {total}";

    internal static string LoadingLabel(string category) =>
        IsRu ? "Загрузка: " + category : "Loading: " + category;

    internal static string NoTeleports(string category) =>
        IsRu ? "Нет телепортов (" + category + ")" : "No teleports (" + category + ")";

    internal static string PlayersRange(int first, int last, int total) =>
        IsRu ? $"Игроки {first}-{last} из {total}" : $"Players {first}-{last} of {total}";

    // TPRPopup
    internal static string PageN(int current, int max) =>
        IsRu ? $"Стр. {current}/{max}" : $"Page {current}/{max}";

    internal static string PopupTitle => IsRu ? "Запрос телепорта" : "Teleport request";
    internal static string AcceptBtn => IsRu ? "Принять" : "Accept";
    internal static string DenyBtn => IsRu ? "Отклонить" : "Deny";

    internal static string PinLabel(bool pinned) =>
        pinned
            ? (IsRu ? "Закреплено" : "Pinned")
            : (IsRu ? "Закрепить" : "Pin");

    internal static string QueueMore(int hidden) =>
        IsRu ? $"+{hidden} ещё в очереди" : $"+{hidden} more in queue";

    internal static string Timer(int remaining) =>
        IsRu ? $"{remaining} с" : $"{remaining}s";
}
