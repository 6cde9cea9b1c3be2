/*
 * Joins the mod to the game. CoreBehaviour, added by the plug-in, ticks Core once a frame. When the game's
 * client world appears (the player joined a server), the popup is built on the mod's overlay canvas. While in
 * game, the server's system chat lines go to the popup and then to the reply parsers until one takes the
 * line; the parsers' timeouts and the click routing are ticked after them. When the world goes (back to the
 * menu), the popup, the parsers and the click targets are reset.
 */
using System;
using System.Collections;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP.Utils;
using FAiTP.Services;
using FAiTP.Utilities;
using ProjectM.Network;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace FAiTP;

internal static class Core
{
    private const string ClientWorldName = "Client_0";
    private const int UiLayer = 5;

    private static CoreBehaviour _behaviour;
    private static World _client;
    private static EntityQuery _chatQuery;
    private static Canvas _canvas;

    public static ManualLogSource Log { get; private set; }
    public static EntityManager EntityManager => _client.EntityManager;

    internal static void Initialize(ManualLogSource log, CoreBehaviour behaviour)
    {
        Log = log;
        _behaviour = behaviour;
    }

    public static void StartCoroutine(IEnumerator routine) => _behaviour.StartCoroutine(routine);

    internal static void Tick()
    {
        World world = FindClientWorld();
        if (_client != null && _client != world) Leave();
        if (world == null) return;
        if (_client == null) Join(world);

        ReadServerChat();
        OnlinePlayerListService.FinalizeIfExpired();
        DuskCastleService.FinalizeIfExpired();
        AdminInfoService.FinalizeIfExpired();
        ClickService.Tick();
    }

    private static World FindClientWorld()
    {
        foreach (World world in World.s_AllWorlds)
            if (world.IsCreated && world.Name == ClientWorldName) return world;
        return null;
    }

    private static void Join(World world)
    {
        _client = world;
        _chatQuery = EntityManager.CreateEntityQuery(ComponentType.ReadOnly<ChatMessageServerEvent>());
        // The canvas outlives the session, so it is made once and handed to the popup on every join.
        if (_canvas == null) _canvas = CreateCanvas();
        TeleportRequestPopup.Initialize(_canvas, UiLayer);
        Log.LogInfo("[FAiTP] Joined a server: request popup ready.");
    }

    private static void Leave()
    {
        TeleportRequestPopup.ResetState();
        OnlinePlayerListService.Reset();
        DuskCastleService.Reset();
        AdminInfoService.Reset();
        ClickService.Clear();
        _client = null;
        _chatQuery = null;
        Log.LogInfo("[FAiTP] Left the server: state reset.");
    }

    private static Canvas CreateCanvas()
    {
        var go = new GameObject("FAiTP_Canvas");
        go.layer = UiLayer;
        UnityEngine.Object.DontDestroyOnLoad(go);
        var canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 1000;
        go.AddComponent<GraphicRaycaster>();
        return canvas;
    }

    private static void ReadServerChat()
    {
        NativeArray<Entity> events = _chatQuery.ToEntityArray(Allocator.Temp);
        try
        {
            for (int i = 0; i < events.Length; i++)
            {
                var message = events[i].Read<ChatMessageServerEvent>();
                if (message.MessageType != ServerChatMessageType.System) continue;
                string line = message.MessageText.ToString();
                _ = TeleportRequestPopup.TryHandleMessage(line)
                    || OnlinePlayerListService.TryParseLine(line)
                    || DuskCastleService.TryParseLine(line)
                    || AdminInfoService.TryParseLine(line);
            }
        }
        finally
        {
            events.Dispose();
        }
    }
}

/// <summary>The persistent behaviour that gives Core its frame and runs the popup's coroutine.</summary>
internal sealed class CoreBehaviour : MonoBehaviour
{
    public CoreBehaviour(IntPtr ptr) : base(ptr) { }

    private void Update() => Core.Tick();
}
