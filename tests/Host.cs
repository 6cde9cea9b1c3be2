// The one stand-in game client of the test run: the plug-in loads once per process, as in the game, so each
// test begins from leave/join with the settings back at their defaults.
using System;
using System.IO;
using FAiTP.Utilities;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FAiTP.Tests;

internal static class Host
{
    public static readonly GameClient Client = new(Path.Combine(Path.GetTempPath(), "faitp-tests-" + Guid.NewGuid().ToString("N")));
    public static readonly string ConfigAtStart;

    static Host()
    {
        Client.LoadPlugin(typeof(Plugin).Assembly);
        ConfigAtStart = ConfigText;
    }

    public static string ConfigText => File.ReadAllText(Client.Plugin.Config.ConfigFilePath);

    public static void Set<T>(string section, string key, T value) => Client.Plugin.Config.Bind(section, key, value, "").Value = value;

    /// <summary>Back to the menu, the settings to their defaults, then into a server again.</summary>
    public static void Fresh()
    {
        Client.Leave();
        Set("General", "Language", "en");
        Set("RequestPopup", "Enabled", true);
        Set("RequestPopup", "MaxRows", 6);
        Plugin.SaveRequestPopupState(0f, 300f, false);
        Theme.SelectById("violet");
        Client.Sent.Clear();
        Client.Lines.Clear();
        Client.Join();
    }

    public static Rect RectOf(string name) => GameClient.ScreenRect(Client.Find(name));

    public static void ClickOn(string name)
    {
        Vector2 centre = RectOf(name).center;
        Client.Click(centre.x, centre.y);
    }

    public static string Request(string name, int seconds = 30) =>
        $"{name} has requested to teleport to you, you have {seconds} seconds to respond";
}
