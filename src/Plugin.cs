/*
 * The BepInEx plug-in: binds the mod's settings in its config file and starts Core, which joins the mod to
 * the game each frame. The popup reads its settings through the static properties here, and saves its pin
 * and position back through SaveRequestPopupState, so the next start puts the window where it was left.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;

namespace FAiTP;

[BepInPlugin("FAiTP", "FAiTP", "1.0.0")]
public class Plugin : BasePlugin
{
    private static ConfigEntry<string> _language;
    private static ConfigEntry<bool> _popupEnabled;
    private static ConfigEntry<int> _popupMaxRows;
    private static ConfigEntry<float> _popupX;
    private static ConfigEntry<float> _popupY;
    private static ConfigEntry<bool> _popupPinned;

    internal static string LanguageSetting => _language.Value;
    internal static bool RequestPopupEnabled => _popupEnabled.Value;
    internal static int RequestPopupMaxRows => _popupMaxRows.Value;
    internal static float RequestPopupX => _popupX.Value;
    internal static float RequestPopupY => _popupY.Value;
    internal static bool RequestPopupPinned => _popupPinned.Value;

    public override void Load()
    {
        _language = Config.Bind("General", "Language", "en", "Language of the mod's labels: en or ru.");
        _popupEnabled = Config.Bind("RequestPopup", "Enabled", true, "Show incoming teleport requests in a popup.");
        _popupMaxRows = Config.Bind("RequestPopup", "MaxRows", 6, "Requests shown at once (1-6); the rest wait in the queue.");
        _popupX = Config.Bind("RequestPopup", "X", 0f, "Horizontal position of the popup from the screen's centre.");
        _popupY = Config.Bind("RequestPopup", "Y", 300f, "Vertical position of the popup's top edge from the screen's centre.");
        _popupPinned = Config.Bind("RequestPopup", "Pinned", false, "A pinned popup can't be dragged.");

        Core.Initialize(Log, AddComponent<CoreBehaviour>());
        Log.LogInfo("[FAiTP] Loaded; waiting for the game's client world.");
    }

    /// <summary>Keeps the popup's position and pin in the config file for the next start.</summary>
    internal static void SaveRequestPopupState(float x, float y, bool pinned)
    {
        _popupX.Value = x;
        _popupY.Value = y;
        _popupPinned.Value = pinned;
    }
}
