// Stand-in for the game client and BepInEx's chainloader: loads the plug-in, runs frames at 60 a second,
// creates the client world on joining a server, delivers the server's system chat lines, sends the mod's
// chat messages to the server (here: prints and records them), and drives the mouse.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using ProjectM.Network;
using TMPro;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class GameClient
{
    public const float FrameTime = 1f / 60f;
    public const string ClientWorldName = "Client_0";

    private readonly string _folder;
    private double _clock;
    private bool _held, _tapped;

    /// <summary>Every log line and every "sent: ..." line, in order.</summary>
    public readonly List<string> Lines = new();
    /// <summary>The chat messages the mod sent to the server.</summary>
    public readonly List<string> Sent = new();
    public Action<string> Output = _ => { };

    /// <param name="folder">The game's folder: the config file lives under BepInEx/config in it.</param>
    public GameClient(string folder)
    {
        _folder = folder;
        ManualLogSource.Written += Print;
        EventSystem.current = new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    public BasePlugin Plugin { get; private set; }
    public World ClientWorld => World.s_AllWorlds.FirstOrDefault(w => w.Name == ClientWorldName);

    /// <summary>Finds the BepInPlugin class in the assembly, gives it its config file and log, and calls Load.</summary>
    public BasePlugin LoadPlugin(Assembly assembly)
    {
        Type type = assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null && typeof(BasePlugin).IsAssignableFrom(t));
        BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
        Plugin = (BasePlugin)Activator.CreateInstance(type);
        Plugin.Config = new ConfigFile(Path.Combine(_folder, "BepInEx", "config", info.GUID + ".cfg"), false);
        Plugin.Log = new ManualLogSource(info.Name);
        Plugin.Load();
        return Plugin;
    }

    public void Join()
    {
        if (ClientWorld == null) new World(ClientWorldName);
        Frame();
    }

    public void Leave()
    {
        ClientWorld?.Dispose();
        Frame();
    }

    /// <summary>The server sends a system chat line; it lives for the next frame.</summary>
    public void Server(string text)
    {
        World world = ClientWorld ?? throw new InvalidOperationException("Not joined to a server.");
        EntityManager em = world.EntityManager;
        Entity e = em.CreateEntity(ComponentType.ReadWrite<ChatMessageServerEvent>());
        em.SetComponentData(e, new ChatMessageServerEvent { MessageText = new FixedString512Bytes(text), MessageType = ServerChatMessageType.System });
        Frame();
    }

    public void Click(float x, float y)
    {
        MoveMouse(x, y);
        Press(true);
        Press(false);
    }

    public void Drag(float x1, float y1, float x2, float y2)
    {
        MoveMouse(x1, y1);
        Press(true);
        for (int step = 1; step <= 10; step++)
            MoveMouse(x1 + (x2 - x1) * step / 10f, y1 + (y2 - y1) * step / 10f);
        Press(false);
    }

    public void MoveMouse(float x, float y)
    {
        Input.mousePosition = new Vector3(x, y, 0f);
        Frame();
    }

    public void Press(bool held)
    {
        _held = held;
        Frame();
    }

    /// <summary>A press and its release inside one long frame: that frame has both edges.</summary>
    public void Tap(float x, float y)
    {
        Input.mousePosition = new Vector3(x, y, 0f);
        _tapped = true;
        Frame();
    }

    public void Wait(float seconds)
    {
        for (int i = (int)Math.Ceiling(seconds / FrameTime - 0.001); i > 0; i--) Frame();
    }

    public void Frame()
    {
        _clock += FrameTime;
        Time.realtimeSinceStartup = (float)_clock;
        Input.down = _tapped || _held && !Input.held;
        Input.up = _tapped || !_held && Input.held;
        Input.held = _held;
        _tapped = false;
        MonoBehaviour.RunFrame();
        World world = ClientWorld;
        if (world == null) return;
        EntityManager em = world.EntityManager;
        NativeArray<Entity> outgoing = em.CreateEntityQuery(ComponentType.ReadOnly<ChatMessageEvent>(), ComponentType.ReadOnly<SendNetworkEventTag>()).ToEntityArray(Allocator.Temp);
        for (int i = 0; i < outgoing.Length; i++)
        {
            em.TryGetComponentData(outgoing[i], out ChatMessageEvent message);
            Sent.Add(message.MessageText.ToString());
            Print("sent: " + message.MessageText);
            em.DestroyEntity(outgoing[i]);
        }
        NativeArray<Entity> incoming = em.CreateEntityQuery(ComponentType.ReadOnly<ChatMessageServerEvent>()).ToEntityArray(Allocator.Temp);
        for (int i = 0; i < incoming.Length; i++) em.DestroyEntity(incoming[i]);
    }

    /// <summary>The first active object of that name, searched depth first from every canvas.</summary>
    public GameObject Find(string name) => Canvases().Select(c => Find(c.transform, name)).FirstOrDefault(go => go != null);

    public static Rect ScreenRect(GameObject go) => ((RectTransform)go.transform).ScreenRect();

    /// <summary>The visible UI: names, screen rects (origin bottom-left), texts and colours.</summary>
    public string DumpUi()
    {
        var text = new StringBuilder();
        foreach (Canvas canvas in Canvases()) Dump(canvas.transform, 0, text);
        return text.ToString();
    }

    private static IEnumerable<Canvas> Canvases() => Canvas.s_All.Where(c => c != null && c.gameObject.activeInHierarchy);

    private static GameObject Find(Transform t, string name)
    {
        if (!t.gameObject.activeSelf) return null;
        if (t.gameObject.name == name) return t.gameObject;
        foreach (Transform child in t.children)
            if (Find(child, name) is GameObject found) return found;
        return null;
    }

    private static void Dump(Transform t, int depth, StringBuilder text)
    {
        if (!t.gameObject.activeSelf) return;
        text.Append(' ', depth * 2).Append(t.gameObject.name);
        if (t is RectTransform rect) text.Append(" [").Append(rect.ScreenRect()).Append(']');
        if (t.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI label) text.Append(" \"").Append(label.text).Append('"');
        if (t.GetComponent<Graphic>() is Graphic graphic) text.Append(' ').Append(graphic.color);
        text.AppendLine();
        foreach (Transform child in t.children) Dump(child, depth + 1, text);
    }

    private void Print(string line)
    {
        Lines.Add(line);
        Output(line);
    }
}
