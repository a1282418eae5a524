// Stand-in for loading the game's scenes (Lethal Company's main menu and SampleSceneRelay): lays out the objects they hold; stand-in only API.
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public static class GameScene
{
    /// <summary>
    /// The main menu (NetworkManager + GameNetworkManager, IngamePlayerSettings; one frame runs so their Start
    /// runs before a session), the session started as host or client, then the game's scene: StartOfRound,
    /// RoundManager, TimeOfDay, HUDManager, Terminal, DepositItemsDesk, QuickMenuManager, ShipBuildModeManager and
    /// the local player. Everything else (Start of the scene's objects) runs with the next frame.
    /// </summary>
    public static void Load(bool asHost = true)
    {
        var network = new GameObject("NetworkManager");
        network.AddComponent<NetworkManager>();
        var game = network.AddComponent<GameNetworkManager>();
        Object.DontDestroyOnLoad(network);
        if (IngamePlayerSettings.Instance == null) Object.DontDestroyOnLoad(new GameObject("IngamePlayerSettings").AddComponent<IngamePlayerSettings>().gameObject);
        EngineLoop.Frame(0f);
        game.StartSession(asHost);

        Networked<StartOfRound>("StartOfRound", asHost);
        Networked<RoundManager>("RoundManager", asHost);
        Networked<TimeOfDay>("TimeOfDay", asHost);
        HUDManager.CreateForScene();
        new GameObject("QuickMenu").AddComponent<QuickMenuManager>();
        new GameObject("ShipBuildModeManager").AddComponent<ShipBuildModeManager>();
        Networked<Terminal>("Terminal", asHost);
        Networked<DepositItemsDesk>("DepositItemsDesk", asHost).transform.position = new Vector3(0f, 0f, 30f);

        PlayerControllerB local = AddPlayer(asHost ? "Host" : "Player", NetworkManager.Singleton.LocalClientId);
        game.localPlayerController = local;
        StartOfRound.Instance.localPlayerController = local;
    }

    /// <summary>Another player in the crew (a remote client on the host), with the next free client id.</summary>
    public static PlayerControllerB AddPlayer(string name)
    {
        var taken = StartOfRound.Instance.allPlayerScripts.Select(p => p.playerClientId).ToList();
        if (NetworkManager.Singleton != null) taken.Add(NetworkManager.Singleton.LocalClientId);
        ulong id = 0;
        while (taken.Contains(id)) id++;
        var player = AddPlayer(name, id);
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer) NetworkManager.Singleton.ConnectClient(id);
        return player;
    }

    private static PlayerControllerB AddPlayer(string name, ulong clientId)
    {
        var round = StartOfRound.Instance;
        PlayerControllerB player = PlayerControllerB.Spawn(name, clientId);
        round.allPlayerScripts = round.allPlayerScripts.Append(player).ToArray();
        return player;
    }

    private static T Networked<T>(string name, bool spawn) where T : Component
    {
        var go = new GameObject(name);
        var network = go.AddComponent<NetworkObject>();
        T component = go.AddComponent<T>();
        if (spawn) network.Spawn(true);
        return component;
    }
}
