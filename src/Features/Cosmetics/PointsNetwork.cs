/*
 * Carries point messages from host to clients as a Netcode named message. Attach subscribes to a
 * NetworkManager's events once per instance. When a client, including the host, starts, the
 * handler is registered and _registered is set. Each new remote connection gets a Sync with the
 * current balance. Stopping the server or client clears _registered and ends the session. On the
 * wire a message is an int length followed by PointsCodec bytes. Receivers accept only messages
 * from the server, check the length, decode the bytes and pass the result to CosmeticPoints.Apply.
 */
using System;
using System.IO;
using ZalleZa.Core.Cosmetics;
using HarmonyLib;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace ZalleZa.Features.Cosmetics;

public static class PointsNetwork
{
    /// <summary>
    /// Sender and receiver must use this exact name.
    /// </summary>
    public const string MessageName = "Quadenex.HotFixes.CosmeticPoints";
    /// <summary>
    /// Delivered reliably and in order, so an older balance cannot arrive after a newer one.
    /// </summary>
    private const NetworkDelivery Delivery = NetworkDelivery.ReliableSequenced;

    /// <summary>
    /// Guards against subscribing twice to the same manager; a different manager gets its own
    /// subscriptions.
    /// </summary>
    private static NetworkManager _subscribedTo;
    private static bool _registered;

    internal static void Attach(NetworkManager nm)
    {
        if (nm == null || ReferenceEquals(nm, _subscribedTo)) return;
        _subscribedTo = nm;
        nm.OnClientStarted += OnClientStarted;
        nm.OnServerStopped += OnStopped;
        nm.OnClientStopped += OnStopped;
        nm.OnClientConnectedCallback += OnClientConnected;
        Plugin.Log.LogInfo("Rede dos pontos de cosmético ligada ao NetworkManager");
    }

    // The message handler is registered once the client has started.
    private static void OnClientStarted()
    {
        try
        {
            NetworkManager nm = NetworkManager.Singleton;
            if (nm == null || nm.CustomMessagingManager == null)
            {
                Plugin.Log.LogWarning("Cliente começou sem o gerenciador de mensagens");
                return;
            }
            nm.CustomMessagingManager.RegisterNamedMessageHandler(MessageName, OnMessage);
            // TryBroadcast refuses to send until this is set.
            _registered = true;
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao preparar a rede dos pontos: {e}");
        }
    }

    /// <summary>
    /// The bool argument is ignored; the server and client stop events both end here.
    /// </summary>
    private static void OnStopped(bool _)
    {
        try
        {
            _registered = false;
            CosmeticPoints.EndSession();
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao desligar a rede dos pontos: {e}");
        }
    }

    // Late joiners get the host's current balance.
    private static void OnClientConnected(ulong clientId)
    {
        try
        {
            NetworkManager nm = NetworkManager.Singleton;
            // The host's own client id is skipped, since the host already holds the State.
            if (nm == null || !nm.IsServer || clientId == NetworkManager.ServerClientId) return;
            if (nm.CustomMessagingManager == null) return;
            // A Sync with delta 0, so the joiner shows no sale tip.
            Send(nm, CosmeticPoints.HostMessage(CosmeticPoints.Value, 0, PointsReason.Sync), clientId);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao mandar o saldo ao jogador {clientId}: {e}");
        }
    }

    // True when the host is the one publishing the value.
    internal static bool TryBroadcast(PointsMessage message)
    {
        NetworkManager nm = NetworkManager.Singleton;
        // Returns false when this is not a listening server, messaging is missing or the handler
        // is not registered yet; SetOnHost then applies the message locally.
        if (nm == null || !nm.IsServer || !nm.IsListening || nm.CustomMessagingManager == null) return false;
        if (!_registered) return false;
        Send(nm, message, null);
        return true;
    }

    private static void Send(NetworkManager nm, PointsMessage message, ulong? clientId)
    {
        byte[] payload = PointsCodec.Encode(message);
        // The buffer fits exactly the payload plus four bytes for the length prefix, and the using
        // block disposes it.
        using (FastBufferWriter writer = new FastBufferWriter(payload.Length + sizeof(int), Allocator.Temp))
        {
            int length = payload.Length;
            writer.WriteValueSafe(length);
            writer.WriteBytesSafe(payload);
            // With a client id the message goes to that client only; otherwise it goes to all.
            if (clientId.HasValue) nm.CustomMessagingManager.SendNamedMessage(MessageName, clientId.Value, writer, Delivery);
            else nm.CustomMessagingManager.SendNamedMessageToAll(MessageName, writer, Delivery);
        }
    }

    private static void OnMessage(ulong sender, FastBufferReader reader)
    {
        try
        {
            // Messages not sent by the server are dropped, so clients cannot set the balance.
            if (sender != NetworkManager.ServerClientId) return;
            CosmeticPoints.Apply(PointsCodec.Decode(ReadPayload(reader)));
        }
        catch (InvalidDataException e)
        {
            Plugin.Log.LogWarning("Mensagem de pontos inválida do host (outra versão do mod?): " + e.Message);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Erro ao tratar a mensagem de pontos: {e}");
        }
    }

    private static byte[] ReadPayload(FastBufferReader reader)
    {
        try
        {
            reader.ReadValueSafe(out int length);
            // The length must fit the bytes that remain: with 3 bytes left, a length of 10 is
            // rejected, and so is any negative length.
            if (length < 0 || length > reader.Length - reader.Position)
                throw new InvalidDataException("Tamanho inválido: " + length);
            byte[] payload = new byte[length];
            // A length of 0 returns an empty array without reading.
            if (length > 0) reader.ReadBytesSafe(ref payload, length);
            return payload;
        }
        catch (OverflowException e)
        {
            // A read past the end becomes an InvalidDataException, which OnMessage logs as a
            // warning.
            throw new InvalidDataException("Mensagem cortada.", e);
        }
    }
}

// The subscription must happen after Singleton is assigned, so it waits for the
// original Start of GameNetworkManager.
[HarmonyPatch(typeof(GameNetworkManager), "Start")]
internal static class PointsNetworkStartPatch
{
    [HarmonyPostfix]
    private static void Postfix(GameNetworkManager __instance)
    {
        try
        {
            // The NetworkManager is expected on the same GameObject as GameNetworkManager.
            NetworkManager nm = __instance.GetComponent<NetworkManager>();
            if (nm == null)
            {
                Plugin.Log.LogError("GameNetworkManager sem NetworkManager: os pontos não vão funcionar em rede");
                return;
            }
            PointsNetwork.Attach(nm);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao ligar a rede dos pontos: {e}");
        }
    }
}
