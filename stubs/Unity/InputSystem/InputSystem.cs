// Stand-in for Unity's Input System (UnityEngine.InputSystem), only what the plug-in and the game stand-ins call; keys are pressed by PressKey.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine.InputSystem;

public enum InputActionType { Value, Button, PassThrough }
public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }
public enum InputActionChange
{
    ActionEnabled, ActionDisabled, ActionMapEnabled, ActionMapDisabled, ActionStarted, ActionPerformed,
    ActionCanceled, BoundControlsAboutToChange, BoundControlsChanged
}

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
    /// Stand-in only: presses and releases a key such as "&lt;Keyboard&gt;/c". Every enabled action with a plain
    /// binding whose effective path is that key (case-insensitive) gets started, performed and canceled.
    /// Returns how many actions fired.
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
    [Flags]
    public enum DisplayStringOptions
    {
        DontUseShortDisplayNames = 1, DontOmitDevice = 2, DontIncludeInteractions = 4, IgnoreBindingOverrides = 8
    }

    public string name { get; set; }
    public string path { get; set; }
    public string overridePath { get; set; }
    public string interactions { get; set; }
    public string groups { get; set; }
    public string action { get; set; }
    public bool isComposite { get; set; }
    public bool isPartOfComposite { get; set; }
    public string effectivePath => overridePath ?? path;

    public InputBinding(string path, string action = null, string groups = null)
        : this() { this.path = path; this.action = action; this.groups = groups; }
}

public partial class InputAction
{
    private readonly List<InputBinding> _bindings = new List<InputBinding>();
    private int _pressFrame = -10;

    public string name { get; }
    public InputActionType type { get; }
    public InputActionMap actionMap { get; internal set; }
    public IReadOnlyList<InputBinding> bindings => _bindings;
    public bool enabled { get; private set; }
    public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

    public event Action<CallbackContext> started;
    public event Action<CallbackContext> performed;
    public event Action<CallbackContext> canceled;

    public InputAction(string name = null, InputActionType type = default, string binding = null,
        string interactions = null, string processors = null, string expectedControlType = null)
    {
        this.name = name;
        this.type = type;
        if (binding != null) AddBinding(binding, interactions);
    }

    public InputAction AddBinding(string path, string interactions = null, string processors = null, string groups = null)
    {
        _bindings.Add(new InputBinding(path, name, groups) { interactions = interactions });
        return this;
    }

    /// <summary>As the real API: <c>AddCompositeBinding("2DVector").With("Up", "&lt;Keyboard&gt;/w")...</c></summary>
    public CompositeSyntax AddCompositeBinding(string composite, string interactions = null, string processors = null)
    {
        _bindings.Add(new InputBinding(composite, name) { isComposite = true, name = composite });
        return new CompositeSyntax(this);
    }

    public partial struct CompositeSyntax
    {
        private readonly InputAction _action;
        internal CompositeSyntax(InputAction action) => _action = action;
        public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
        {
            _action._bindings.Add(new InputBinding(binding, _action.name, groups) { name = name, isPartOfComposite = true });
            return this;
        }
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
        phase = InputActionPhase.Waiting;
        InputSystem.EnabledActions.Add(this);
    }

    public void Disable()
    {
        if (!enabled) return;
        enabled = false;
        phase = InputActionPhase.Disabled;
        InputSystem.EnabledActions.Remove(this);
    }

    internal void Press()
    {
        _pressFrame = Time.frameCount;
        Fire(InputActionPhase.Started, started);
        Fire(InputActionPhase.Performed, performed);
        Fire(InputActionPhase.Canceled, canceled);
        phase = InputActionPhase.Waiting;
    }

    private void Fire(InputActionPhase p, Action<CallbackContext> handlers)
    {
        phase = p;
        handlers?.Invoke(new CallbackContext(this, p));
    }

    // A press between frames belongs to the next frame (EngineLoop.Frame moves frameCount first).
    public bool WasPressedThisFrame() => enabled && Time.frameCount == _pressFrame + 1;
    public bool IsPressed() => false; // a PressKey press is released at once

    public partial struct CallbackContext
    {
        public InputAction action { get; }
        public InputActionPhase phase { get; }
        public bool started => phase == InputActionPhase.Started;
        public bool performed => phase == InputActionPhase.Performed;
        public bool canceled => phase == InputActionPhase.Canceled;
        internal CallbackContext(InputAction action, InputActionPhase phase) { this.action = action; this.phase = phase; }
        public bool ReadValueAsButton() => phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
        public TValue ReadValue<TValue>() where TValue : struct
            => typeof(TValue) == typeof(float) ? (TValue)(object)(ReadValueAsButton() ? 1f : 0f) : default;
    }
}

public partial class InputActionMap
{
    private readonly List<InputAction> _actions = new List<InputAction>();
    public string name { get; }
    public InputActionAsset asset { get; internal set; }
    public IReadOnlyList<InputAction> actions => _actions;
    public bool enabled => _actions.Count > 0 && _actions.All(a => a.enabled);

    public InputActionMap(string name = null) => this.name = name;

    public InputAction AddAction(string name, InputActionType type = default, string binding = null,
        string interactions = null, string processors = null, string groups = null, string expectedControlLayout = null)
    {
        var action = new InputAction(name, type, binding, interactions, processors, expectedControlLayout) { actionMap = this };
        _actions.Add(action);
        if (asset != null && asset.enabled) action.Enable();
        return action;
    }

    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        var found = _actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
        if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'");
        return found;
    }

    public void Enable() { foreach (var a in _actions) a.Enable(); }
    public void Disable() { foreach (var a in _actions) a.Disable(); }
}

public partial class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
{
    private readonly List<InputActionMap> _maps = new List<InputActionMap>();
    private bool _enabled;
    public IReadOnlyList<InputActionMap> actionMaps => _maps;
    public bool enabled => _enabled;

    public InputActionMap AddActionMap(string name) => AddActionMap(new InputActionMap(name));

    public InputActionMap AddActionMap(InputActionMap map)
    {
        map.asset = this;
        _maps.Add(map);
        if (_enabled) map.Enable();
        return map;
    }

    public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
    {
        var found = _maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
        if (found == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}'");
        return found;
    }

    /// <summary>By action name, or "Map/Action".</summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        InputAction found = null;
        int slash = actionNameOrId?.IndexOf('/') ?? -1;
        if (slash >= 0)
            found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
        else if (actionNameOrId != null)
            found = _maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
        if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'");
        return found;
    }

    public void Enable() { _enabled = true; foreach (var m in _maps) m.Enable(); }
    public void Disable() { _enabled = false; foreach (var m in _maps) m.Disable(); }
    public IEnumerator<InputAction> GetEnumerator() => _maps.SelectMany(m => m.actions).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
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

    public static void RemoveAllBindingOverrides(this IEnumerable<InputAction> actions)
    {
        foreach (var action in actions)
            for (int i = 0; i < action.bindings.Count; i++) action.SetOverride(i, null);
        InputSystem.RaiseChange(actions, InputActionChange.BoundControlsChanged);
    }

    /// <summary>"&lt;Keyboard&gt;/e" -> "E", "&lt;Keyboard&gt;/1" -> "1", "&lt;Mouse&gt;/leftButton" -> "LMB"; a composite joins its parts with "/".</summary>
    public static string GetBindingDisplayString(this InputAction action, int bindingIndex,
        InputBinding.DisplayStringOptions options = default)
    {
        var bindings = action.bindings;
        var b = bindings[bindingIndex];
        if (b.isComposite)
        {
            var parts = new List<string>();
            for (int i = bindingIndex + 1; i < bindings.Count && bindings[i].isPartOfComposite; i++)
                parts.Add(action.GetBindingDisplayString(i, options));
            return string.Join("/", parts);
        }
        bool ignoreOverrides = (options & InputBinding.DisplayStringOptions.IgnoreBindingOverrides) != 0;
        return ControlDisplayName(ignoreOverrides ? b.path : b.effectivePath,
            (options & InputBinding.DisplayStringOptions.DontUseShortDisplayNames) == 0);
    }

    private static readonly Dictionary<string, string> ShortMouse = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    { ["leftButton"] = "LMB", ["rightButton"] = "RMB", ["middleButton"] = "MMB" };

    internal static string ControlDisplayName(string path, bool shortNames)
    {
        if (string.IsNullOrEmpty(path)) return "";
        int slash = path.LastIndexOf('/');
        if (slash < 0 || !path.StartsWith("<")) return "";
        string device = path.Substring(1, Math.Max(0, path.IndexOf('>') - 1));
        string control = path.Substring(slash + 1);
        if (control.Length == 0) return "";
        if (device.Equals("Mouse", StringComparison.OrdinalIgnoreCase) && shortNames && ShortMouse.TryGetValue(control, out var s))
            return s;
        if (control.Length == 1) return control.ToUpperInvariant();
        // camelCase control names become words: "leftShift" -> "Left Shift", "numpad1" -> "Numpad 1".
        var sb = new StringBuilder();
        for (int i = 0; i < control.Length; i++)
        {
            char c = control[i];
            if (i > 0 && (char.IsUpper(c) || (char.IsDigit(c) && !char.IsDigit(control[i - 1])))) sb.Append(' ');
            sb.Append(i == 0 ? char.ToUpper(c, CultureInfo.InvariantCulture) : c);
        }
        return sb.ToString();
    }
}
