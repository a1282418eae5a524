/*
 * Drives the plug-in's key features the way a player does. InputSystem.PressKey makes the presses,
 * and IngamePlayerSettings calls save, load, rebind and reset the keys. EngineLoop frames or
 * seconds let time pass. The slot and drop actions come from HotFixesInputs, and their bindings
 * outlive each test. So every test that reads slot keys first clears the overrides with
 * DefaultSlotKeys. Slot labels are read from a child label under each HUD slot frame. Emote keys
 * and prompts are read from the game's own input actions and prompt texts.
 */
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using ZalleZa.Features;

namespace ZalleZa.Tests.Jobs;

/// Jobs 5-10 (keys): each goes through key presses, the game's settings calls and frames.
public class KeysJobsTests
{
    private static PlayerControllerB Me => StartOfRound.Instance.localPlayerController;

    // The plug-in's own actions live for the whole process: every test starts from their default keys.
    private static void DefaultSlotKeys()
    {
        // Without this, Job6's rebinding of Slot 1 to X would carry into every later test.
        foreach (InputAction action in HotFixesInputs.Instance.Asset) action.RemoveAllBindingOverrides();
    }

    private static GrabbableObject Give(Item item, int slot, int value = 0)
    {
        // Spawns the item at the player's position and puts it straight into the given slot. The
        // value defaults to 0, as tools have.
        var made = GrabbableObject.Make<PhysicsProp>(item, value, Me.transform.position);
        Me.GrabItem(made, slot);
        return made;
    }

    private static string SlotLabel(int slot)
    {
        Transform label = HUDManager.Instance.itemSlotIconFrames[slot].rectTransform.Find("QuadenexSlotKey");
        // Null means no label is shown: either none was made, or it is hidden, as with a
        // controller or with the option off.
        return label != null && label.gameObject.activeSelf ? label.GetComponent<TextMeshProUGUI>().text : null;
    }

    [Fact]
    public void Job5_NumberKeysSelectSlots()
    {
        TestGame.New();
        DefaultSlotKeys();
        Plugin.Cfg.SlotHotkeysEnabled.Value = true;
        // Sets a cooldown of 0.1 s between switches. Each 0.2 s run below outlasts it.
        Plugin.Cfg.SlotSwitchCooldownSeconds.Value = 0.1f;
        var tool = Give(Item.Tool("Flashlight", 1), 1);

        InputSystem.PressKey("<Keyboard>/2");
        // The switch happens within the key press itself, with no frame needed.
        Assert.Equal(1, Me.currentItemSlot);
        Assert.Same(tool, Me.currentlyHeldObjectServer);

        // Inside the interval the press waits, and is applied once the interval is up.
        InputSystem.PressKey("<Keyboard>/3");
        Assert.Equal(1, Me.currentItemSlot);
        EngineLoop.RunSeconds(0.2f);
        Assert.Equal(2, Me.currentItemSlot);

        // Waits out the cooldown first, so the next press would switch if nothing else blocked it.
        EngineLoop.RunSeconds(0.2f);
        Me.isTypingChat = true;
        InputSystem.PressKey("<Keyboard>/1");
        EngineLoop.RunSeconds(0.2f);
        // While chat is being typed, the number key is ignored, not queued: even after the wait,
        // the slot stays 2.
        Assert.Equal(2, Me.currentItemSlot);
        Me.isTypingChat = false;

        // Two-handed scrap in the current slot 2. Holding it blocks switching slots with the keys.
        Give(Item.Scrap("Cash register", 2, twoHanded: true), 2);
        InputSystem.PressKey("<Keyboard>/1");
        EngineLoop.RunSeconds(0.2f);
        Assert.Equal(2, Me.currentItemSlot);

        // After the drop, the slot is still 2, so the last press can only fail because the option
        // is off.
        Me.DiscardHeldObject();
        Plugin.Cfg.SlotHotkeysEnabled.Value = false;
        InputSystem.PressKey("<Keyboard>/1");
        EngineLoop.RunSeconds(0.2f);
        Assert.Equal(2, Me.currentItemSlot);
    }

    [Fact]
    public void Job6_SlotNumbersOnTheHud()
    {
        TestGame.New();
        DefaultSlotKeys();
        Plugin.Cfg.SlotHotkeysEnabled.Value = true;
        Plugin.Cfg.ShowSlotNumbers.Value = true;
        // Saving the settings is what draws the labels. With the default keys they read [1] to
        // [4].
        IngamePlayerSettings.Instance.SaveChangedSettings();
        for (int i = 0; i < 4; i++) Assert.Equal($"[{i + 1}]", SlotLabel(i));

        // The player rebinds Slot 1 in the plug-in's keybinds; applying the settings redraws the HUD.
        HotFixesInputs.Instance.Slot1.ApplyBindingOverride(0, "<Keyboard>/x");
        IngamePlayerSettings.Instance.SaveChangedSettings();
        // Only the rebound slot changes. Its label shows the new key's display name in brackets.
        Assert.Equal("[X]", SlotLabel(0));
        Assert.Equal("[2]", SlotLabel(1));

        StartOfRound.Instance.localPlayerUsingController = true;
        EngineLoop.Frame();
        // With a controller in use the labels hide. They come back, still showing the rebinding,
        // once the keyboard is back.
        Assert.Null(SlotLabel(0));
        StartOfRound.Instance.localPlayerUsingController = false;
        EngineLoop.Frame();
        Assert.Equal("[X]", SlotLabel(0));

        Plugin.Cfg.ShowSlotNumbers.Value = false;
        // No frame runs: turning the option off hides all four labels at once.
        for (int i = 0; i < 4; i++) Assert.Null(SlotLabel(i));
    }

    [Fact]
    public void Job7_DropScrapKey()
    {
        TestGame.New();
        Plugin.Cfg.DropScrapEnabled.Value = true;
        // Selling at the counter is also on, but the player is not at the desk, so C drops items
        // instead.
        Plugin.Cfg.SellAllAtCounterEnabled.Value = true;
        var first = Give(Item.Scrap("Bottles", 3), 0, 40);
        var tool = Give(Item.Tool("Shovel", 4), 1);
        Give(Item.Scrap("Gold bar", 5), 2, 90);
        Me.SwitchToItemSlot(2);
        // 0.3 s lets the switch to slot 2 finish before the key is pressed.
        EngineLoop.RunSeconds(0.3f);

        InputSystem.PressKey("<Keyboard>/c");
        EngineLoop.Frame();
        // One item at a time: the held one first, slot 0 still carried.
        Assert.Null(Me.ItemSlots[2]);
        Assert.Same(first, Me.ItemSlots[0]);

        // After 1.5 s, the scrap in slot 0 has also been dropped into the world with no parent.
        // The shovel is a tool and stays.
        EngineLoop.RunSeconds(1.5f);
        Assert.Null(Me.ItemSlots[0]);
        Assert.Null(first.transform.parent);
        Assert.Same(tool, Me.ItemSlots[1]);
        // Dropping does not move the selected slot.
        Assert.Equal(2, Me.currentItemSlot);

        Plugin.Cfg.DropScrapEnabled.Value = false;
        var again = Give(Item.Scrap("Bottles", 3), 0, 40);
        InputSystem.PressKey("<Keyboard>/c");
        EngineLoop.RunSeconds(1f);
        // With the option off, C drops nothing.
        Assert.Same(again, Me.ItemSlots[0]);
    }

    [Fact]
    public void Job8_SellAllAtTheCounter()
    {
        TestGame.New();
        Plugin.Cfg.DropScrapEnabled.Value = true;
        Plugin.Cfg.SellAllAtCounterEnabled.Value = true;
        var desk = Object.FindObjectOfType<DepositItemsDesk>();
        // Standing at the desk's spot turns the same C key into placing carried scrap on the
        // counter.
        Me.SetPosition(desk.StandingSpot);
        var a = Give(Item.Scrap("Bottles", 3), 0, 40);
        var b = Give(Item.Scrap("Gold bar", 5), 1, 90);
        EngineLoop.RunSeconds(0.3f);

        InputSystem.PressKey("<Keyboard>/c");
        EngineLoop.RunSeconds(1.5f);
        // Items reach the counter in slot order, a before b.
        Assert.Equal(new[] { a, b }, desk.itemsOnCounter);
    }

    [Fact]
    public void Job9_EmotesMoveTo5And6()
    {
        TestGame.New();
        Plugin.Cfg.MoveEmotesEnabled.Value = true;
        var settings = IngamePlayerSettings.Instance;
        InputAction emote1 = InputSystem.actions.FindAction("Emote1"), emote2 = InputSystem.actions.FindAction("Emote2");
        // Loading the settings is what moves Emote1 and Emote2 to 5 and 6.
        settings.LoadSettingsFromPrefs();
        Assert.Equal("5", emote1.GetBindingDisplayString(0));
        Assert.Equal("6", emote2.GetBindingDisplayString(0));

        // The player's own key for Emote1 stays after the next load.
        settings.Rebind("Emote1", "<Keyboard>/x");
        settings.SaveChangedSettings();
        settings.LoadSettingsFromPrefs();
        Assert.Equal("X", emote1.GetBindingDisplayString(0));

        settings.Rebind("Emote2", "<Keyboard>/y");
        // Discarding drops the pending Y for Emote2 but keeps the saved X for Emote1.
        settings.DiscardChangedSettings();
        Assert.Equal("X", settings.keybindOptions["Emote1"]);
        Assert.Equal("6", settings.keybindOptions["Emote2"]);

        // Resetting all keybinds brings back the plug-in's 5 and 6, not the player's X.
        settings.ResetAllKeybinds();
        Assert.Equal("5", settings.keybindOptions["Emote1"]);
        Assert.Equal("6", settings.keybindOptions["Emote2"]);
    }

    [Fact]
    public void Job10_PromptsShowYourKeys()
    {
        TestGame.New();
        Plugin.Cfg.KeyPromptsEnabled.Value = true;
        var settings = IngamePlayerSettings.Instance;
        settings.Rebind("Interact", "<Keyboard>/f");
        settings.Rebind("Discard", "<Keyboard>/h");
        settings.SaveChangedSettings();
        Vector3 eye = Me.gameplayCamera.transform.position;
        // A scrap 1.5 ahead of the camera, then looked at, so the cursor tip offers to grab it.
        GrabbableObject.Make<PhysicsProp>(Item.Scrap("Bottles", 3), 40, eye + new Vector3(0f, 0f, 1.5f));
        Me.LookAt(eye + new Vector3(0f, 0f, 1.5f));
        EngineLoop.Frame();
        // The prompt shows the rebound Interact key F, not the default.
        Assert.Equal("Grab : [F]", Me.cursorTip.text);

        Give(Item.Scrap("Gold bar", 5), 0, 90);
        // Holding the gold bar puts the drop prompt, with the rebound Discard key H, in the first
        // control tip line.
        Assert.Equal("Drop Gold bar : [H]", HUDManager.Instance.controlTipLines[0].text);

        StartOfRound.Instance.localPlayerUsingController = true;
        EngineLoop.Frame();
        // After switching to a controller and running one frame, the tip no longer shows the
        // keyboard's F.
        Assert.Equal("Grab : [E]", Me.cursorTip.text);
    }
}
