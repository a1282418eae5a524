/*
 * Holds the cosmetic point balance and the host's settings, and sends every change down one path.
 * The host computes a new value and calls SetOnHost, which wraps it with the current settings and
 * hands it to PointsNetwork. When that broadcast cannot go out, SetOnHost applies the message
 * locally instead. Apply is what the network handler calls for each received message. It updates
 * the shared State, logs any settings change, notifies Changed subscribers, shows a sale tip and
 * rebuilds the terminal store when prices changed. EndSession clears both the settings and State
 * when the network stops.
 */
using System;
using ZalleZa.Core;
using ZalleZa.Core.Cosmetics;
using Unity.Netcode;
using UnityEngine;

namespace ZalleZa.Features.Cosmetics;

// The points are the HOST's: it saves, it decides, it tells everyone.
public static class CosmeticPoints
{
    /// <summary>
    /// The ES3 key under which the host's save file keeps the balance; PointsSavePatches reads and
    /// writes it.
    /// </summary>
    public const string SaveKey = "QuadenexCosmeticPoints";
    /// <summary>
    /// Save file name that SavingAllowed rejects.
    /// </summary>
    private const string ChallengeFile = "LCChallengeFile";

    /// <summary>
    /// Read from State, so on a client this is the last balance received from the host.
    /// </summary>
    public static int Value => State.Points;

    /// <summary>
    /// Arguments are the new total, the delta and the reason; Notify calls each subscriber
    /// separately.
    /// </summary>
    public static event Action<int, int, PointsReason> Changed;

    /// <summary>
    /// Set only by StartHostSession on the host and cleared by EndSession; HostMessage copies both
    /// settings into every message so clients learn them through State.
    /// </summary>
    internal static bool HostEnabled { get; private set; }
    internal static int HostPercent { get; private set; }

    internal static void StartHostSession(bool enabled, int percent)
    {
        HostEnabled = enabled;
        // Clamps to 0–100: 150 becomes 100 and -5 becomes 0.
        HostPercent = percent < 0 ? 0 : percent > 100 ? 100 : percent;
    }

    internal static PointsMessage HostMessage(int points, int delta, PointsReason reason)
        => new PointsMessage(points, delta, reason, HostEnabled, HostPercent);

    public static void SetOnHost(int newValue, int delta, PointsReason reason)
    {
        try
        {
            // Negative totals are stored as 0, while the delta is passed on unchanged.
            if (newValue < 0) newValue = 0;
            PointsMessage message = HostMessage(newValue, delta, reason);
            // When the broadcast goes out, this method does not apply the message itself and
            // leaves that to the message handler; otherwise it applies locally so the balance
            // still changes.
            if (PointsNetwork.TryBroadcast(message)) return;
            Apply(message);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao mudar os pontos de cosmético: {e}");
        }
    }

    internal static void Apply(PointsMessage message)
    {
        // The old settings are read before State.Apply, so the log line appears only on the first
        // message or when the switch or percent changed.
        bool wasKnown = State.Known;
        bool enabled = State.Enabled;
        int percent = State.Percent;
        bool pricesChanged = State.Apply(message);

        if (!wasKnown || enabled != State.Enabled || percent != State.Percent)
            Plugin.Log.LogInfo(
                State.Enabled
                    ? $"Host: pontos de cosmético ligados ({State.Percent}% das vendas)"
                    : "Host: pontos de cosmético desligados, a loja fica como no jogo");

        // Runs for every message, including a Sync with delta 0.
        Notify(message.Points, message.Delta, message.Reason);

        // The store is rebuilt only when State reports that prices changed.
        if (pricesChanged) RebuildStore("host");
    }

    internal static void EndSession()
    {
        // Called from PointsNetwork when a server or client stops; on a host both events can call
        // it.
        HostEnabled = false;
        HostPercent = 0;

        int previous = State.Points;
        bool pricesChanged = State.Reset();
        // Notifies only if there was a balance, e.g. 40 goes to 0 once, and a second call finds 0
        // and stays silent.
        if (previous != 0) Notify(0, 0, PointsReason.Sync);
        if (pricesChanged) RebuildStore("saída da sala");
    }

    private static void RebuildStore(string when)
    {
        try
        {
            // If the scene has no Terminal, there is nothing to rebuild.
            if (UnityEngine.Object.FindObjectOfType<Terminal>() is Terminal terminal)
                TerminalCosmetics.Rebuild(terminal, when);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao refazer os preços da loja ({when}): {e}");
        }
    }

    private static void Notify(int newValue, int delta, PointsReason reason)
    {
        // The host logs at info level and clients at debug level.
        if (IsHost())
            Plugin.Log.LogInfo($"Pontos de cosmético: {newValue} ({reason}, {delta})");
        else
            Plugin.Log.LogDebug($"Pontos de cosmético: {newValue} ({reason}, {delta})");

        // Each delegate is invoked inside its own try, so a throwing handler is logged and the
        // others still run.
        Action<int, int, PointsReason> handlers = Changed;
        if (handlers != null)
            foreach (Action<int, int, PointsReason> handler in handlers.GetInvocationList())
            {
                try { handler(newValue, delta, reason); }
                catch (Exception e) { Plugin.Log.LogError($"Erro ao tratar a mudança de pontos: {e}"); }
            }

        ShowSaleNotice(newValue, delta, reason);
    }

    private static void ShowSaleNotice(int total, int delta, PointsReason reason)
    {
        try
        {
            // Only a Sale with a positive delta shows a tip; Sync, Reset and Purchase messages do
            // not.
            if (reason != PointsReason.Sale || delta <= 0) return;
            // Without a HUD there is nowhere to show the tip.
            if (HUDManager.Instance == null) return;

            Language lang = Plugin.Cfg.Lang;
            Hud.TipQueue.Show(
                "pontos",
                CosmeticTexts.Format(lang, "sale_title"),
                CosmeticTexts.Format(lang, "sale_notice", delta.ToString(), total.ToString()));
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao mostrar o aviso da venda: {e}");
        }
    }

    internal static bool IsHost()
    {
        NetworkManager nm = NetworkManager.Singleton;
        // True on a server, which includes a hosting player.
        return nm != null && nm.IsServer;
    }

    // Only the hosting player's own save, never the challenge file.
    internal static bool SavingAllowed()
    {
        GameNetworkManager net = GameNetworkManager.Instance;
        // Requires this process to be hosting and the save name not to be the challenge file; if
        // StartOfRound does not exist yet, the name check alone decides.
        if (net == null || !net.isHostingGame) return false;
        if (net.currentSaveFileName == ChallengeFile) return false;
        StartOfRound sor = StartOfRound.Instance;
        return sor == null || !sor.isChallengeFile;
    }

    /// <summary>
    /// One shared instance on every peer; Apply, EndSession and Value all go through it.
    /// </summary>
    public static HostCosmeticsState State { get; } = new HostCosmeticsState();
}
