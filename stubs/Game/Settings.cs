// Stand-in for the game's IngamePlayerSettings and its input action asset (Lethal Company), only what the plug-in calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;

public partial class IngamePlayerSettings : MonoBehaviour
{
    public static IngamePlayerSettings Instance;

    /// <summary>The game's actions and their default keyboard/mouse bindings.</summary>
    private static readonly (string Action, string Path)[] DefaultBindings =
    {
        ("Jump", "<Keyboard>/space"), ("Crouch", "<Keyboard>/ctrl"), ("Sprint", "<Keyboard>/shift"),
        ("Interact", "<Keyboard>/e"), ("ActivateItem", "<Mouse>/leftButton"), ("ItemSecondaryUse", "<Keyboard>/q"),
        ("ItemTertiaryUse", "<Keyboard>/e"), ("Discard", "<Keyboard>/g"), ("InspectItem", "<Keyboard>/z"),
        ("SwitchItem", "<Mouse>/scroll"), ("SwitchToUtilitySlot", "<Keyboard>/tab"), ("PingScan", "<Mouse>/rightButton"),
        ("OpenMenu", "<Keyboard>/escape"), ("Emote1", "<Keyboard>/1"), ("Emote2", "<Keyboard>/2"), ("OpenChat", "<Keyboard>/slash"),
    };

    /// <summary>The saved binding overrides (the game keeps them in its settings file): action name, binding index, path.</summary>
    public List<(string Action, int Index, string Path)> savedKeyBindings = new List<(string, int, string)>();
    /// <summary>What the Controls menu shows for each action, rebuilt by UpdateAllKeybindOptions.</summary>
    public Dictionary<string, string> keybindOptions = new Dictionary<string, string>();

    private void Awake()
    {
        Instance = this;
        if (InputSystem.actions == null) InputSystem.actions = CreateGameActions();
        // The game applies the saved settings as soon as it starts.
        LoadSettingsFromPrefs();
    }

    /// <summary>The game's action asset with its one "Movement" map, enabled.</summary>
    private static InputActionAsset CreateGameActions()
    {
        var asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "InputActions";
        InputActionMap map = asset.AddActionMap("Movement");
        foreach (var (action, path) in DefaultBindings) map.AddAction(action, InputActionType.Button, path);
        asset.Enable();
        return asset;
    }

    private static IEnumerable<InputAction> AllActions()
    {
        if (InputSystem.actions == null) yield break;
        foreach (InputActionMap map in InputSystem.actions.actionMaps)
            foreach (InputAction action in map.actions) yield return action;
    }

    private void ApplySaved()
    {
        foreach (InputAction action in AllActions()) action.RemoveAllBindingOverrides();
        foreach (var (name, index, path) in savedKeyBindings)
        {
            InputAction action = InputSystem.actions.FindAction(name, false);
            if (action != null && index < action.bindings.Count) action.ApplyBindingOverride(index, path);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadSettingsFromPrefs()
    {
        ApplySaved();
        UpdateGameToMatchSettings();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveChangedSettings()
    {
        savedKeyBindings.Clear();
        foreach (InputAction action in AllActions())
            for (int i = 0; i < action.bindings.Count; i++)
                if (!string.IsNullOrEmpty(action.bindings[i].overridePath))
                    savedKeyBindings.Add((action.name, i, action.bindings[i].overridePath));
        UpdateGameToMatchSettings();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DiscardChangedSettings()
    {
        ApplySaved();
        UpdateAllKeybindOptions();
        UpdateGameToMatchSettings();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetAllKeybinds()
    {
        foreach (InputAction action in AllActions()) action.RemoveAllBindingOverrides();
        UpdateAllKeybindOptions();
    }

    /// <summary>Stand-in helper: the player rebinds one action in the Controls menu (not yet saved).</summary>
    public void Rebind(string actionName, string path, int bindingIndex = 0)
    {
        InputSystem.actions.FindAction(actionName, true).ApplyBindingOverride(bindingIndex, path);
        UpdateAllKeybindOptions();
    }

    /// <summary>Refreshes every key shown in the Controls menu.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAllKeybindOptions()
    {
        keybindOptions.Clear();
        foreach (InputAction action in AllActions())
            keybindOptions[action.name] = action.bindings.Count > 0 ? action.GetBindingDisplayString(0) : "";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGameToMatchSettings()
    {
        UpdateAllKeybindOptions();
        if (HUDManager.Instance != null) HUDManager.Instance.SetUtilitySlotKeyText();
    }
}
