/*
 * Declares this plugin's input actions for the slot keys and the drop key, with their default
 * keyboard bindings, via LethalCompanyInputUtils.
 */
using LethalCompanyInputUtils.Api;
using UnityEngine.InputSystem;

namespace ZalleZa.Features;

/// <summary>
/// This plugin's key bindings: the four inventory slots and dropping scrap.
/// </summary>
public class HotFixesInputs : LcInputActions
{
    /// <summary>
    /// Stays null until Create runs; each Create call replaces the instance.
    /// </summary>
    public static HotFixesInputs Instance { get; private set; }

    public static void Create()
    {
        Instance = new HotFixesInputs();
    }

    [InputAction("<Keyboard>/1", Name = "Slot 1")]
    public InputAction Slot1 { get; set; }

    [InputAction("<Keyboard>/2", Name = "Slot 2")]
    public InputAction Slot2 { get; set; }

    [InputAction("<Keyboard>/3", Name = "Slot 3")]
    public InputAction Slot3 { get; set; }

    [InputAction("<Keyboard>/4", Name = "Slot 4")]
    public InputAction Slot4 { get; set; }

    [InputAction("<Keyboard>/c", Name = "Drop scrap")]
    public InputAction DropAll { get; set; }
}
