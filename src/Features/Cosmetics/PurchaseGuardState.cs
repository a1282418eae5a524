/*
 * Reads and writes NetworkBehaviour's private __rpc_exec_stage field through reflection. This
 * tells whether a server RPC body is running in its execute stage on the server, and lets the
 * caller set the stage back to send. The field is looked up once. If the lookup fails, the missing
 * field is logged once and IsHostExecution always returns false.
 */
using HarmonyLib;
using Unity.Netcode;

namespace ZalleZa.Features.Cosmetics;

internal static class PurchaseGuardState
{
    /// <summary>
    /// The stage values this code compares and writes: 0 for send and 1 for execute.
    /// </summary>
    private const int SendStage = 0;
    private const int ExecuteStage = 1;

    private static bool _missingLogged;

    private static readonly System.Reflection.FieldInfo ExecStage =
        AccessTools.Field(typeof(NetworkBehaviour), "__rpc_exec_stage");

    public static bool IsHostExecution(NetworkBehaviour instance)
    {
        if (ExecStage == null)
        {
            if (!_missingLogged)
            {
                _missingLogged = true;
                Plugin.Log.LogError("Campo __rpc_exec_stage não encontrado: a conferência de pontos na compra está desligada.");
            }
            return false;
        }
        NetworkManager nm = NetworkManager.Singleton;
        if (nm == null || !nm.IsServer) return false;
        // The boxed enum is converted to an int before it is compared with ExecuteStage.
        return System.Convert.ToInt32(ExecStage.GetValue(instance)) == ExecuteStage;
    }

    public static void ResetStage(NetworkBehaviour instance)
    {
        if (ExecStage == null) return;
        // Enum.ToObject builds a value of the field's own enum type, which SetValue needs.
        ExecStage.SetValue(instance, System.Enum.ToObject(ExecStage.FieldType, SendStage));
    }
}
