// Stand-in for the game's GameNetworkManager (Lethal Company): the session, the local player and the save file; only what the plug-in calls.
using System.Linq;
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

    /// <summary>The host writes the crew's progress into the current save file.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGameValues()
    {
        if (!isHostingGame) return;
        var round = StartOfRound.Instance;
        if (round == null || !round.inShipPhase || round.isChallengeFile) return;
        var terminal = FindObjectOfType<Terminal>();
        if (terminal != null) ES3.Save("GroupCredits", terminal.groupCredits, currentSaveFileName);
        ES3.Save("Stats_DaysSpent", round.gameStats_daysSpent, currentSaveFileName);
        int[] unlocked = Enumerable.Range(0, round.unlockablesList.unlockables.Count)
            .Where(i => round.unlockablesList.unlockables[i].hasBeenUnlockedByPlayer).ToArray();
        ES3.Save("UnlockedShipObjects", unlocked, currentSaveFileName);
        if (TimeOfDay.Instance != null)
        {
            ES3.Save("ProfitQuota", TimeOfDay.Instance.profitQuota, currentSaveFileName);
            ES3.Save("QuotaFulfilled", TimeOfDay.Instance.quotaFulfilled, currentSaveFileName);
            ES3.Save("DeadlineTime", (int)TimeOfDay.Instance.timeUntilDeadline, currentSaveFileName);
        }
    }

    /// <summary>Being fired: the save file goes back to a new crew's values.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetSavedGameValues()
    {
        if (!isHostingGame) return;
        ES3.Save("GroupCredits", Terminal.StartingCredits, currentSaveFileName);
        ES3.Save("Stats_DaysSpent", 0, currentSaveFileName);
        ES3.Save("UnlockedShipObjects", new int[0], currentSaveFileName);
        ES3.Save("ProfitQuota", TimeOfDay.StartingQuota, currentSaveFileName);
        ES3.Save("QuotaFulfilled", 0, currentSaveFileName);
    }
}
