// Stand-in for Unity's Input System (UnityEngine.InputSystem), only what the plug-in and the game stand-ins call; keys are pressed by PressKey.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem;

public enum InputActionType { Value, Button }
public enum InputActionChange { BoundControlsChanged = 8 }

public static partial class InputSystem
{
    private static InputActionAsset _actions;
    internal static readonly List<InputAction> EnabledActions = new List<InputAction>();

    /// <summary>The project-wide actions (the game's asset); like the real ones they are enabled when set.</summary>
    public static InputActionAsset actions
    {
        get => _actions;
        set { _actions = value; value?.Enable(); }
    }

    public static event Action<object, InputActionChange> onActionChange;
    internal static void RaiseChange(object target, InputActionChange change) => onActionChange?.Invoke(target, change);

    /// <summary>
    /// Stand-in only: presses a key such as "&lt;Keyboard&gt;/c". Every enabled action with a plain binding
    /// whose effective path is that key (case-insensitive) is performed. Returns how many actions fired.
    /// </summary>
    public static int PressKey(string controlPath)
    {
        var hit = EnabledActions.Where(a => a.bindings.Any(b => !b.isComposite
            && string.Equals(b.effectivePath, controlPath, StringComparison.OrdinalIgnoreCase))).ToList();
        foreach (var action in hit) action.Press();
        return hit.Count;
    }
}

public partial struct InputBinding
{
    // No option is used: display strings follow overrides and use short names.
    [Flags] public enum DisplayStringOptions { }

    public string path { get; set; }
    public string overridePath { get; set; }
    public bool isComposite { get; set; }
    public bool isPartOfComposite { get; set; }
    public string effectivePath => overridePath ?? path;
}

public partial class InputAction
{
    private readonly List<InputBinding> _bindings = new List<InputBinding>();

    public string name { get; }
    public IReadOnlyList<InputBinding> bindings => _bindings;
    public bool enabled { get; private set; }

    public event Action<CallbackContext> performed;

    internal InputAction(string name, string binding)
    {
        this.name = name;
        if (binding != null) _bindings.Add(new InputBinding { path = binding });
    }

    internal void SetOverride(int index, string path)
    {
        if (index < 0 || index >= _bindings.Count) throw new ArgumentOutOfRangeException(nameof(index));
        var b = _bindings[index];
        b.overridePath = path;
        _bindings[index] = b;
    }

    public void Enable()
    {
        if (enabled) return;
        enabled = true;
        InputSystem.EnabledActions.Add(this);
    }

    // A press is performed at once (no hold or release in between).
    internal void Press() => performed?.Invoke(new CallbackContext(true));

    public partial struct CallbackContext
    {
        public bool performed { get; }
        internal CallbackContext(bool performed) => this.performed = performed;
    }
}

public partial class InputActionMap
{
    private readonly List<InputAction> _actions = new List<InputAction>();
    public InputActionAsset asset { get; internal set; }
    public IReadOnlyList<InputAction> actions => _actions;

    public InputAction AddAction(string name, InputActionType type = default, string binding = null)
    {
        var action = new InputAction(name, binding);
        _actions.Add(action);
        if (asset != null && asset.enabled) action.Enable();
        return action;
    }

    public void Enable() { foreach (var a in _actions) a.Enable(); }
}

public partial class InputActionAsset : ScriptableObject
{
    private readonly List<InputActionMap> _maps = new List<InputActionMap>();
    private bool _enabled;
    public IReadOnlyList<InputActionMap> actionMaps => _maps;
    public bool enabled => _enabled;

    public InputActionMap AddActionMap(string name)
    {
        var map = new InputActionMap { asset = this };
        _maps.Add(map);
        if (_enabled) map.Enable();
        return map;
    }

    /// <summary>By action name (case-insensitive), in any map.</summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        // This matches only a plain action name. The real FindAction also accepts "map/action"
        // paths and action IDs.
        var found = _maps.SelectMany(m => m.actions).FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
        if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'");
        return found;
    }

    public void Enable() { _enabled = true; foreach (var m in _maps) m.Enable(); }
    public IEnumerator<InputAction> GetEnumerator() => _maps.SelectMany(m => m.actions).GetEnumerator();
}

/// <summary>Overrides and display strings, extension methods as in the real API.</summary>
public static partial class InputActionRebindingExtensions
{
    public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
    {
        action.SetOverride(bindingIndex, path);
        InputSystem.RaiseChange(action, InputActionChange.BoundControlsChanged);
    }

    public static void RemoveAllBindingOverrides(this InputAction action)
    {
        for (int i = 0; i < action.bindings.Count; i++) action.SetOverride(i, null);
        InputSystem.RaiseChange(action, InputActionChange.BoundControlsChanged);
    }

    /// <summary>"&lt;Keyboard&gt;/e" -> "E", "&lt;Keyboard&gt;/1" -> "1", "&lt;Keyboard&gt;/tab" -> "Tab", "&lt;Mouse&gt;/leftButton" -> "LMB".</summary>
    public static string GetBindingDisplayString(this InputAction action, int bindingIndex,
        InputBinding.DisplayStringOptions options = default)
    {
        string path = action.bindings[bindingIndex].effectivePath;
        if (string.IsNullOrEmpty(path) || !path.StartsWith("<")) return "";
        int slash = path.LastIndexOf('/');
        string device = path.Substring(1, Math.Max(0, path.IndexOf('>') - 1));
        string control = slash < 0 ? "" : path.Substring(slash + 1);
        if (control.Length == 0) return "";
        if (device.Equals("Mouse", StringComparison.OrdinalIgnoreCase) && ShortMouse.TryGetValue(control, out var s)) return s;
        // This only capitalizes the control name, so "<Keyboard>/leftShift" gives "LeftShift". The
        // real method uses the control's display name from its layout, which gives "Left Shift".
        return char.ToUpperInvariant(control[0]) + control.Substring(1);
    }

    private static readonly Dictionary<string, string> ShortMouse = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    { ["leftButton"] = "LMB", ["rightButton"] = "RMB" };
}
