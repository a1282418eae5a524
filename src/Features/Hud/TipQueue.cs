/*
 * Spaces on-screen tips at least MinSecondsOnScreen apart, keeping one pending entry per source in
 * request order. Show either displays a tip at once or stores it, and the HUDManager.Update
 * postfix takes the oldest pending tip once the last shown one has had its time. All state is
 * static and tied to one HUDManager instance; seeing a different instance clears the queue and the
 * timing.
 */
using System;
using System.Collections.Generic;
using ZalleZa.Core;
using HarmonyLib;
using UnityEngine;

namespace ZalleZa.Features.Hud;

// Fila de avisos na tela com tempo mínimo entre eles: `DisplayTip` do jogo troca o texto de imediato,
// então avisos seguidos sumiam antes de dar pra ler. Guarda no máximo um aviso por fonte (o mais
// recente substitui o anterior) e preserva a ordem em que foram pedidos.
[HarmonyPatch(typeof(HUDManager), nameof(HUDManager.Update))]
internal static class TipQueue
{
    /// <summary>
    /// Measured with Time.unscaledTime, so pausing or changing the time scale does not stretch it.
    /// </summary>
    public const float MinSecondsOnScreen = 5f;

    /// <summary>
    /// Source is fixed while Header and Body can change, so a newer request from the same source
    /// replaces the text but keeps its place in line.
    /// </summary>
    private sealed class Tip
    {
        public Tip(string source, string header, string body)
        {
            Source = source;
            Header = header;
            Body = body;
        }

        public string Source { get; }
        public string Header { get; set; }
        public string Body { get; set; }
    }

    private static readonly List<Tip> Pending = [];
    private static HUDManager? _hud;
    /// <summary>
    /// Negative infinity lets the very first tip pass the elapsed-time check at once.
    /// </summary>
    private static float _lastShownAt = float.NegativeInfinity;
    private static string? _lastShownSource;

    public static void Show(string source, string header, string body)
    {
        try
        {
            HUDManager hud = HUDManager.Instance;
            ResetIfNewHud(hud);

            // A pending tip from the same source is updated in place and nothing is shown now.
            for (int i = 0; i < Pending.Count; i++)
            {
                if (Pending[i].Source == source)
                {
                    Pending[i].Header = header;
                    Pending[i].Body = body;
                    return;
                }
            }

            float now = Time.unscaledTime;
            // Example: source A shown at 10 s. At 12 s another A request shows at once and
            // restarts the timer, while B is queued. At 16 s a request shows at once only if the
            // queue is empty; otherwise it waits behind older tips.
            bool canShowNow = now - _lastShownAt >= MinSecondsOnScreen
                ? Pending.Count == 0
                : _lastShownSource == source; // mesma fonte que ainda está no ar: substitui
            // Without a HUD the tip waits in the queue for the Update postfix.
            if (hud != null && canShowNow)
            {
                Display(hud, source, header, body, now);
            }
            else
            {
                Pending.Add(new Tip(source, header, body));
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Falha ao mostrar um aviso na tela: " + e);
        }
    }

    // Já tem aviso dessa mesma fonte na fila ou ainda no ar.
    public static bool IsQueuedOrOnScreen(string source)
    {
        for (int i = 0; i < Pending.Count; i++)
        {
            if (Pending[i].Source == source)
            {
                return true;
            }
        }

        // Only counts a shown tip during its minimum time, even if the game still displays it
        // afterwards.
        return _lastShownSource == source
            && Time.unscaledTime - _lastShownAt < MinSecondsOnScreen;
    }

    [HarmonyPostfix]
    private static void UpdatePostfix(HUDManager __instance)
    {
        try
        {
            ResetIfNewHud(__instance);
            if (Pending.Count == 0)
            {
                return;
            }

            float now = Time.unscaledTime;
            // Display resets the timer, so at most one tip leaves the queue per interval.
            if (now - _lastShownAt < MinSecondsOnScreen)
            {
                return;
            }

            Tip tip = Pending[0];
            Pending.RemoveAt(0);
            Display(__instance, tip.Source, tip.Header, tip.Body, now);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Falha ao mostrar um aviso da fila: " + e);
        }
    }

    private static void ResetIfNewHud(HUDManager? hud)
    {
        if (hud == null || ReferenceEquals(hud, _hud))
        {
            return;
        }
        // The first HUD is only recorded, so tips queued before any HUD existed survive.
        if (!ReferenceEquals(_hud, null))
        {
            Pending.Clear();
            _lastShownAt = float.NegativeInfinity;
            _lastShownSource = null;
        }
        _hud = hud;
    }

    private static void Display(HUDManager hud, string source, string header, string body, float now)
    {
        hud.DisplayTip(header, body, false, false, "LC_Tip1");
        // The time and source recorded here drive the checks in Show, IsQueuedOrOnScreen and
        // UpdatePostfix.
        _lastShownAt = now;
        _lastShownSource = source;
    }
}
