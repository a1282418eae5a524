// Stand-in for the game's HUDManager and QuickMenuManager (Lethal Company), only what the plug-in calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public partial class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;

    /// <summary>
    /// Only the flag changes here. The game's methods also show or hide the menu panel and free or
    /// lock the cursor.
    /// </summary>
    public void OpenQuickMenu() => isMenuOpen = true;
    public void CloseQuickMenu() => isMenuOpen = false;
}

public partial class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance;

    public Image[] itemSlotIconFrames, itemSlotIcons;
    public Image itemOnlySlotIconFrame, itemOnlySlotIcon;
    public TextMeshProUGUI utilitySlotKeyText;
    public TextMeshProUGUI weightCounter;
    public RectTransform[] scanElements;
    public int totalScrapScanned;
    public TextMeshProUGUI totalValueText;
    public CanvasGroup selfRedCanvasGroup;
    public TextMeshProUGUI tipsPanelHeader, tipsPanelBody;
    public TextMeshProUGUI[] controlTipLines;
    public TextMeshProUGUI chatText;

    /// <summary>Which node each scan element shows this scan.</summary>
    public Dictionary<RectTransform, ScanNodeProperties> scanNodes = new Dictionary<RectTransform, ScanNodeProperties>();
    public List<ScanNodeProperties> nodesOnScreen = new List<ScanNodeProperties>();
    private static readonly HashSet<string> SeenTips = new HashSet<string>();

    /// <summary>Stand-in helper: the HUD object the game's scene holds.</summary>
    public static HUDManager CreateForScene() => new GameObject("Systems/UI/Canvas (HUDManager)", typeof(RectTransform)).AddComponent<HUDManager>();

    private void Awake()
    {
        Instance = this;
        RectTransform canvas = Ui("IngamePlayerHUD", transform);
        canvas.gameObject.AddComponent<Canvas>();
        RectTransform inventory = Ui("Inventory", canvas);
        itemSlotIconFrames = new Image[4];
        itemSlotIcons = new Image[4];
        for (int i = 0; i < 4; i++)
        {
            RectTransform frame = Ui("Slot" + i, inventory);
            frame.anchoredPosition = new Vector2(-90f + 60f * i, 30f);
            frame.sizeDelta = new Vector2(50f, 50f);
            itemSlotIconFrames[i] = frame.gameObject.AddComponent<Image>();
            RectTransform icon = Ui("Icon", frame);
            itemSlotIcons[i] = icon.gameObject.AddComponent<Image>();
            itemSlotIcons[i].enabled = false;
        }
        RectTransform utility = Ui("UtilitySlot", inventory);
        utility.anchoredPosition = new Vector2(180f, 30f);
        utility.sizeDelta = new Vector2(50f, 50f);
        itemOnlySlotIconFrame = utility.gameObject.AddComponent<Image>();
        itemOnlySlotIcon = Ui("Icon", utility).gameObject.AddComponent<Image>();
        itemOnlySlotIcon.enabled = false;
        RectTransform key = Ui("UtilitySlotKey", inventory);
        key.anchoredPosition = utility.anchoredPosition + new Vector2(0f, 34f);
        utilitySlotKeyText = Text(key, "");

        weightCounter = Text(Ui("WeightCounter", canvas), "0 lb");
        RectTransform health = Ui("SelfRed", canvas);
        health.sizeDelta = new Vector2(80f, 20f);
        selfRedCanvasGroup = health.gameObject.AddComponent<CanvasGroup>();
        selfRedCanvasGroup.alpha = 0f;

        RectTransform scan = Ui("ScanInfo", canvas);
        scanElements = new RectTransform[13];
        for (int i = 0; i < scanElements.Length; i++)
        {
            RectTransform element = scanElements[i] = Ui("ScanElement" + i, scan);
            Text(Ui("Header", element), "");
            Text(Ui("SubText", element), "");
            element.gameObject.SetActive(false);
        }
        totalValueText = Text(Ui("TotalValue", scan), "$0");

        RectTransform tips = Ui("TipsPanel", canvas);
        tipsPanelHeader = Text(Ui("Header", tips), "");
        tipsPanelBody = Text(Ui("Body", tips), "");
        RectTransform control = Ui("ControlTips", canvas);
        controlTipLines = new TextMeshProUGUI[4];
        for (int i = 0; i < controlTipLines.Length; i++) controlTipLines[i] = Text(Ui("Line" + i, control), "");
        chatText = Text(Ui("ChatText", canvas), "");
        chatText.font = ScriptableObject.CreateInstance<TMP_FontAsset>();
    }

    private static RectTransform Ui(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    private static TextMeshProUGUI Text(RectTransform at, string text)
    {
        var tmp = at.gameObject.AddComponent<TextMeshProUGUI>();
        tmp.text = text;
        return tmp;
    }

    private static PlayerControllerB Local => GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;

    private void Start() => SetUtilitySlotKeyText();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        // The scanner writes each shown node's texts every frame.
        foreach (var pair in scanNodes)
        {
            if (pair.Key == null || pair.Value == null) continue;
            var texts = pair.Key.gameObject.GetComponentsInChildren<TextMeshProUGUI>(true);
            if (texts[0].text != pair.Value.headerText) texts[0].text = pair.Value.headerText;
            if (texts[1].text != pair.Value.subText) texts[1].text = pair.Value.subText;
        }
    }

    /// <summary>The key text of the utility slot, from the binding of the action that opens it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetUtilitySlotKeyText()
    {
        if (utilitySlotKeyText == null) return;
        InputAction action = InputSystem.actions != null ? InputSystem.actions.FindAction("SwitchToUtilitySlot", false) : null;
        string key = action != null && action.bindings.Count > 0 ? action.GetBindingDisplayString(0) : "";
        utilitySlotKeyText.text = "[" + key.ToUpperInvariant() + "]";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateWeightCounter()
    {
        PlayerControllerB me = Local;
        if (me == null || weightCounter == null) return;
        weightCounter.text = $"{Mathf.RoundToInt(Mathf.Clamp(me.carryWeight - 1f, 0f, 100f) * 105f)} lb";
    }

    /// <summary>Slot icons of the local player's items.</summary>
    public void RefreshSlots(PlayerControllerB player)
    {
        for (int i = 0; i < itemSlotIcons.Length; i++)
        {
            GrabbableObject item = i < player.ItemSlots.Length ? player.ItemSlots[i] : null;
            itemSlotIcons[i].enabled = item != null;
            itemSlotIcons[i].sprite = item != null && item.itemProperties != null ? item.itemProperties.itemIcon : null;
        }
        itemOnlySlotIcon.enabled = player.ItemOnlySlot != null;
        itemOnlySlotIcon.sprite = player.ItemOnlySlot != null && player.ItemOnlySlot.itemProperties != null ? player.ItemOnlySlot.itemProperties.itemIcon : null;
    }

    /// <summary>Puts a node in range on scan element i; scrap adds its value to the scanned total.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AttemptScanNode(ScanNodeProperties node, int i, PlayerControllerB playerScript)
    {
        if (node == null || playerScript == null || i < 0 || i >= scanElements.Length || nodesOnScreen.Contains(node)) return;
        float distance = Vector3.Distance(playerScript.transform.position, node.transform.position);
        // Only distance is checked. The game also requires the node to be on screen and, where the
        // node asks for it, in line of sight of the player.
        if (distance < node.minRange || distance > node.maxRange) return;
        nodesOnScreen.Add(node);
        RectTransform element = scanElements[i];
        scanNodes[element] = node;
        element.gameObject.SetActive(true);
        var texts = element.gameObject.GetComponentsInChildren<TextMeshProUGUI>(true);
        texts[0].text = node.headerText;
        texts[1].text = node.subText;
        if (node.nodeType == 2)
        {
            totalScrapScanned += node.scrapValue;
            totalValueText.text = $"${totalScrapScanned}";
        }
    }

    /// <summary>Stand-in helper: the scan button; clears the last scan and scans every active node around the local player.</summary>
    public void PingScan()
    {
        PlayerControllerB me = Local;
        ClearScan();
        if (me == null) return;
        int i = 0;
        foreach (var node in Object.FindObjectsOfType<ScanNodeProperties>())
        {
            if (i >= scanElements.Length) break;
            // Carried items are not scanned.
            GrabbableObject owner = node.gameObject.GetComponentInParent<GrabbableObject>();
            if (owner != null && owner.isHeld) continue;
            int before = nodesOnScreen.Count;
            AttemptScanNode(node, i, me);
            if (nodesOnScreen.Count > before) i++;
        }
    }

    public void ClearScan()
    {
        foreach (var element in scanElements) element.gameObject.SetActive(false);
        scanNodes.Clear();
        nodesOnScreen.Clear();
        totalScrapScanned = 0;
        totalValueText.text = "$0";
    }

    /// <summary>The red vignette grows as health falls.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHealthUI(int health, bool hurtPlayer = true)
    {
        // hurtPlayer is ignored here. In the game it plays the HUD's hurt effect.
        if (selfRedCanvasGroup != null) selfRedCanvasGroup.alpha = health >= 100 ? 0f : Mathf.Clamp01((100 - health) / 100f);
    }

    /// <summary>
    /// isWarning is ignored in this stub. The once-per-key memory is a static set that lasts only
    /// for this process, whereas the game keeps seen tips in its save data so they stay hidden
    /// across sessions.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
    {
        // A saved tip shows once per key.
        if (useSave && !SeenTips.Add(prefsKey)) return;
        tipsPanelHeader.text = headerText;
        tipsPanelBody.text = bodyText;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeControlTip(int toolTipNumber, string changeTo, bool clearAllOther = false)
    {
        if (clearAllOther) foreach (var line in controlTipLines) line.text = "";
        if (toolTipNumber >= 0 && toolTipNumber < controlTipLines.Length) controlTipLines[toolTipNumber].text = changeTo;
    }

    /// <summary>The held item's tool tips, one per line, after an optional first line.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeControlTipMultiple(string[] allLines, bool holdingItem = false, Item itemProperties = null)
    {
        foreach (var line in controlTipLines) line.text = "";
        int at = 0;
        // The game writes the default drop key itself; the plug-in's patch puts the bound one.
        if (holdingItem && itemProperties != null) controlTipLines[at++].text = "Drop " + itemProperties.itemName + " : [G]";
        if (allLines == null) return;
        for (int i = 0; i < allLines.Length && at < controlTipLines.Length; i++) controlTipLines[at++].text = allLines[i];
    }

    public void ClearControlTips()
    {
        foreach (var line in controlTipLines) line.text = "";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ForceChangeText(TextMeshProUGUI textToChange, string changeTextTo)
    {
        if (textToChange != null) textToChange.text = changeTextTo;
    }
}
