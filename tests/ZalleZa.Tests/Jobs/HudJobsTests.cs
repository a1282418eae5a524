/*
 * Checks the labels the plug-in adds to the HUD. Each test builds a fresh game with TestGame.New,
 * sets options through Plugin.Cfg and changes what the local player carries or sees. It then steps
 * EngineLoop frames before it reads any text. Shown reads the HUD the way a player sees it: only
 * enabled labels that hold text. Money keeps only the labels with a dollar sign, which also
 * matches the reais prefix R$. Some option changes show at once and some only after the next
 * frame, and each test checks the timing the code keeps.
 */
using System.Linq;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ZalleZa.Tests.Jobs;

// Jobs 11-16: the HUD labels, read as the HUD shows them after the game's frames.
public class HudJobsTests
{
    private static HUDManager Hud => HUDManager.Instance;
    private static PlayerControllerB Me => GameNetworkManager.Instance.localPlayerController;

    // The texts shown (active and enabled) under a HUD object.
    private static string[] Shown(Component under) =>
        under.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.enabled && t.text.Length > 0).Select(t => t.text).ToArray();

    // The money texts under a slot frame (the slot number label of job 6 sits there too).
    private static string[] Money(Component frame) => Shown(frame).Where(t => t.Contains('$')).ToArray();

    /// <summary>
    /// Builds a one-handed "Bottles" scrap with the given value and weight, lying at the origin
    /// unless placed elsewhere. It is not carried until a test grabs it.
    /// </summary>
    private static GrabbableObject Scrap(int value, float weight = 1f, Vector3 at = default) =>
        GrabbableObject.Make<PhysicsProp>(Item.Scrap("Bottles", 1, weight), value, at);

    [Fact]
    public void Job11_SlotValues_ScrapShowsValueUnderItsSlot_ToolsNothing_OffHides()
    {
        TestGame.New();
        Plugin.Cfg.ShowSlotValues.Value = true;
        // Reais are off, so the label must read "$40" and not "R$40".
        Plugin.Cfg.ShowReais.Value = false;
        Me.GrabItem(Scrap(40), 0);
        Me.GrabItem(GrabbableObject.Make<PhysicsProp>(Item.Tool("Flashlight", 2)), 1);
        EngineLoop.Frame();
        Image[] frames = Hud.itemSlotIconFrames;
        Assert.Equal(new[] { "$40" }, Money(frames[0]));
        var label = frames[0].GetComponentsInChildren<TextMeshProUGUI>().Single(t => t.text == "$40");
        // A smaller world y means the label sits below its slot frame, not over it.
        Assert.True(label.rectTransform.position.y < frames[0].rectTransform.position.y);
        // Slot 1 holds a tool, so its frame gets no money label at all.
        Assert.Empty(Money(frames[1]));

        Plugin.Cfg.ShowSlotValues.Value = false;
        // Turning the option off only clears the label once a frame has run.
        EngineLoop.Frame();
        Assert.Empty(Money(frames[0]));
    }

    [Fact]
    public void Job12_WeightInKg_CounterInKg_OffBringsPoundsBack()
    {
        TestGame.New();
        Plugin.Cfg.WeightInKilograms.Value = true;
        Me.GrabItem(Scrap(10, weight: 1.2f), 0);
        EngineLoop.Frame();
        Assert.Equal("10 kg", Hud.weightCounter.text);

        Plugin.Cfg.WeightInKilograms.Value = false;
        // No frame runs between the switch and this read, so the counter is redrawn as soon as the
        // option changes. The two readings agree: 21 lb times 0.4536 is about 9.5, shown as 10.
        Assert.Equal("21 lb", Hud.weightCounter.text);
    }

    [Fact]
    public void Job13_Reais_SlotTotalAndScannerInReais_OffBringsTheScannerBack()
    {
        TestGame.New();
        Plugin.Cfg.ShowSlotValues.Value = Plugin.Cfg.ShowInventoryTotal.Value = true;
        Plugin.Cfg.ShowReais.Value = true;
        Me.GrabItem(Scrap(40), 0);
        // A second scrap worth 40 lies 4 units ahead for the scan to find. The scanner's total
        // still reads only R$40.
        Scrap(40, at: new Vector3(0f, 0f, 4f));
        Hud.PingScan();
        EngineLoop.Frame();
        Assert.Equal(new[] { "R$40" }, Money(Hud.itemSlotIconFrames[0]));
        Assert.Contains("Total R$40", Shown(Hud));
        Assert.Equal(new[] { "Bottles", "Value: R$40" }, Shown(Hud.scanElements[0]));
        Assert.Equal("R$40", Hud.totalValueText.text);

        // Off: the next scan brings the scanner's reais back to dollars.
        Plugin.Cfg.ShowReais.Value = false;
        Hud.PingScan();
        EngineLoop.Frame();
        Assert.Equal(new[] { "Bottles", "Value: $40" }, Shown(Hud.scanElements[0]));
    }

    [Fact]
    public void Job14_InventoryTotal_SlotsAndBag_NothingCarriedHides()
    {
        TestGame.New();
        Plugin.Cfg.ShowInventoryTotal.Value = true;
        Plugin.Cfg.ShowReais.Value = false;
        Me.GrabItem(Scrap(40), 0);
        var bag = GrabbableObject.Make<BeltBagItem>(Item.Tool("Belt bag", 3));
        Me.GrabItem(bag, PlayerControllerB.UtilitySlot);
        // The bag holds a scrap worth 25, and the total counts both the slots and the bag's
        // contents: 40 + 25 = 65.
        bag.TryAddObjectToBag(Scrap(25));
        EngineLoop.Frame();
        Assert.Contains("Total $65", Shown(Hud));

        Me.DropAllHeldItems();
        EngineLoop.Frame();
        // With nothing carried, the total label is gone altogether rather than reading $0.
        Assert.DoesNotContain(Shown(Hud), t => t.StartsWith("Total"));
    }

    [Fact]
    public void Job15_Crosshair_ShownWhilePlaying_HiddenInTerminalMenuAndOnInteractIcon()
    {
        TestGame.New();
        Plugin.Cfg.ShowCrosshair.Value = true;
        EngineLoop.Frame();
        Image icon = Me.cursorIcon;
        // The crosshair mark is the one Image under the cursor icon's parent other than the icon
        // itself, inactive ones included. Single fails if there is none or more than one.
        Image mark = icon.rectTransform.parent.GetComponentsInChildren<Image>(true).Single(i => i != icon);
        // Shows first runs two frames, so every check sees the state after both the game and the
        // plug-in have reacted. The mark counts as shown only if it is active, enabled and has a
        // sprite.
        bool Shows() { EngineLoop.Run(2); return mark.gameObject.activeInHierarchy && mark.enabled && mark.sprite != null; }
        Assert.True(Shows());

        var terminal = Object.FindObjectOfType<Terminal>();
        terminal.BeginUsingTerminal();
        Assert.False(Shows());
        terminal.QuitTerminal();
        Assert.True(Shows());

        Me.quickMenuManager.OpenQuickMenu();
        Assert.False(Shows());
        Me.quickMenuManager.CloseQuickMenu();
        Assert.True(Shows());

        // A scrap 1.5 ahead at height 1.6. Looking at it brings up the interact icon, which must
        // hide the mark.
        GrabbableObject item = Scrap(30, at: new Vector3(0f, 1.6f, 1.5f));
        Me.LookAt(item.transform.position);
        Assert.False(Shows());
    }

    [Fact]
    public void Job16_HealthNumbers_UnderTheBar_HiddenWhenDead()
    {
        TestGame.New();
        Plugin.Cfg.ShowHealthNumbers.Value = true;
        Me.DamagePlayer(25);
        EngineLoop.Frame();
        // 25 damage from a full 100 leaves 75.
        Assert.Contains("75/100", Shown(Hud));
        var label = Hud.GetComponentsInChildren<TextMeshProUGUI>().Single(t => t.text == "75/100");
        // The health label must sit below the red health overlay.
        Assert.True(label.rectTransform.position.y < Hud.selfRedCanvasGroup.transform.position.y);

        Me.DamagePlayer(75);
        EngineLoop.Frame();
        // A further 75 damage brings health to 0, and the dead player's label is gone.
        Assert.DoesNotContain(Shown(Hud), t => t.EndsWith("/100"));
    }
}
