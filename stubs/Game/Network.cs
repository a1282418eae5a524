// Stand-in for the game's GameNetworkManager (Lethal Company): the session, the local player and the save file; only what the plug-in calls.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public partial class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;

    public PlayerControllerB localPlayerController;
    public string currentSaveFileName = "LCSaveFile1";
    public bool isHostingGame;

    private void Awake()
    {
        if (Instance == null || Instance == this) Instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        Instance = this;
    }

    /// <summary>Host: starts the session (host or client) on this object's NetworkManager.</summary>
    public void StartSession(bool asHost)
    {
        isHostingGame = asHost;
        var nm = GetComponent<NetworkManager>();
        if (asHost) nm.StartHost();
        else nm.StartClient();
    }

    // The game writes the crew's progress into the save file here and puts it back to a new crew's
    // values when the crew is fired. Nothing in this project reads those values back, so the
    // stand-ins write none: they are the moments the plug-in's points patches write after.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGameValues() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetSavedGameValues() { }
}
