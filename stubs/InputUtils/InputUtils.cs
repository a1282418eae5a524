// Stand-in for LethalCompanyInputUtils (LethalCompanyInputUtils.Api), only what the plug-in calls.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LethalCompanyInputUtils.Api;

[AttributeUsage(AttributeTargets.Property)]
public partial class InputActionAttribute : Attribute
{
    public string KbmPath { get; }
    public string Name { get; set; }
    public InputActionAttribute(string kbmPath) => KbmPath = kbmPath;
}

/// <summary>
/// A mod's own actions: each public InputAction property marked [InputAction] gets an enabled action with the
/// attribute's default keyboard/mouse path in this instance's own asset.
/// </summary>
public abstract partial class LcInputActions
{
    public InputActionAsset Asset { get; }

    protected LcInputActions()
    {
        Asset = ScriptableObject.CreateInstance<InputActionAsset>();
        Asset.name = GetType().Name;
        InputActionMap map = Asset.AddActionMap(GetType().Name);
        foreach (PropertyInfo prop in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var attr = prop.GetCustomAttribute<InputActionAttribute>();
            if (attr == null || prop.PropertyType != typeof(InputAction) || !prop.CanWrite) continue;
            prop.SetValue(this, map.AddAction(attr.Name ?? prop.Name, InputActionType.Button, attr.KbmPath));
        }
        Asset.Enable();
    }
}
