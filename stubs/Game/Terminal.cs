// Stand-in for the game's Terminal and its nodes/keywords (Lethal Company): the store, typed commands and purchases; only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Unity.Netcode;
using UnityEngine;

public partial class TerminalNode : ScriptableObject
{
    public string displayText = "";
    public string creatureName = "";
    public bool clearPreviousText = true, isConfirmationNode, buyUnlockable;
    public int maxCharactersToType = 25, buyItemIndex = -1;
    public int shipUnlockableID = -1, itemCost;
    public CompatibleNoun[] terminalOptions = Array.Empty<CompatibleNoun>();
}

public partial class TerminalKeyword : ScriptableObject
{
    public string word = "";
    public bool isVerb;
    public CompatibleNoun[] compatibleNouns = Array.Empty<CompatibleNoun>();
    public TerminalNode specialKeywordResult;
    public TerminalKeyword defaultVerb;
}

[Serializable]
public partial class CompatibleNoun
{
    public TerminalKeyword noun;
    public TerminalNode result;
}

public partial class TerminalNodesList : ScriptableObject
{
    public List<TerminalNode> specialNodes = new List<TerminalNode>();
    public List<TerminalNode> terminalNodes = new List<TerminalNode>();
    public TerminalKeyword[] allKeywords = Array.Empty<TerminalKeyword>();
}

[Serializable]
public partial class BuyableVehicle
{
    public string vehicleDisplayName = "";
}

public partial class Terminal : NetworkBehaviour
{
    public const int StartingCredits = 60;
    /// <summary>Store prices of the unlockables sold all the time (suits and ship upgrades).</summary>
    public static readonly Dictionary<string, int> UnlockablePrices = new Dictionary<string, int>
    { ["Green suit"] = 60, ["Hazard suit"] = 90, ["Loud horn"] = 100, ["Teleporter"] = 375 };
    /// <summary>Stand-in hook: raised in Awake once the game's own nodes exist, e.g. for LethalLib to add its store entries.</summary>
    public static event Action<Terminal> Awakened;

    public int groupCredits = StartingCredits;
    public TerminalNodesList terminalNodes;
    public Item[] buyableItemsList = Array.Empty<Item>();
    public BuyableVehicle[] buyableVehicles = Array.Empty<BuyableVehicle>();
    public List<TerminalNode> ShipDecorSelection = new List<TerminalNode>();
    public int totalCostOfItems, playerDefinedAmount = 1;
    public TerminalNode currentNode;
    public string currentText = "";
    public TerminalKeyword buyKeyword;
    private TerminalNode _parseError, _notEnoughCredits, _alreadyUnlocked, _cancelled;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        // This stub builds the store's nodes and keywords in code during Awake, while the game's
        // Terminal reads them from the TerminalNodesList asset assigned to it.
        terminalNodes = ScriptableObject.CreateInstance<TerminalNodesList>();
        _parseError = Node("ParseError", "[There was no action supplied with the word.]\n\n");
        _notEnoughCredits = Node("NotEnoughCredits", "You could not afford these items!\nYour balance is [playerCredits]. Total cost of these items is [totalCost].\n\n");
        _alreadyUnlocked = Node("AlreadyUnlocked", "You already have this item!\n\n");
        _cancelled = Node("CancelledOrder", "Cancelled order.\n\n");
        terminalNodes.specialNodes.AddRange(new[] { Node("Welcome", "Welcome to the FORTUNE-9 OS\n\nType \"Help\" for a list of commands.\n\n"), _parseError, _notEnoughCredits, _alreadyUnlocked, _cancelled });

        buyableItemsList = new[] { Item.Tool("Walkie-talkie", 100, 1f, true, 12), Item.Tool("Flashlight", 101, 1.05f, true, 15), Item.Tool("Shovel", 102, 1.08f, false, 30), Item.Tool("Pro-flashlight", 103, 1.05f, true, 25) };

        var store = Node("Store", "Welcome to the Company store. Use words BUY and INFO on any item.\nOrder tools in bulk by typing a number.\n----------------------------\n[buyableItemsList]\n\nSHIP UPGRADES:\n[unlockablesSelectionList]\n\nThe selection of ship decor rotates per-quota. Be sure to check back next week:\n------------------------------\n[ShipDecorSelection]\n\n");
        buyKeyword = Keyword("buy", verb: true);
        var keywords = new List<TerminalKeyword> { Keyword("store", special: store), Keyword("help", special: Node("Help", ">STORE\nTo see the company store's selection of useful items.\n\n")), buyKeyword };
        var confirm = Keyword("confirm");
        var deny = Keyword("deny");
        keywords.Add(confirm);
        keywords.Add(deny);
        terminalNodes.allKeywords = keywords.ToArray();
        for (int i = 0; i < buyableItemsList.Length; i++)
        {
            Item item = buyableItemsList[i];
            var bought = Node("Buy" + item.itemName, $"Ordered [variableAmount] {item.itemName}s. Your new balance is [playerCredits].\n\nOur contractors enjoy fast, free shipping while on the job! Any purchased items will arrive hourly at your approximate location.\n\n");
            bought.buyItemIndex = i;
            bought.itemCost = item.creditsWorth;
            var page = Node("Buy" + item.itemName + "Page", $"You have requested to order {item.itemName}s. Amount: [variableAmount].\nTotal cost of items: [totalCost].\n\nPlease CONFIRM or DENY.\n\n");
            page.buyItemIndex = i;
            page.itemCost = item.creditsWorth;
            page.isConfirmationNode = true;
            page.terminalOptions = new[] { new CompatibleNoun { noun = confirm, result = bought }, new CompatibleNoun { noun = deny, result = _cancelled } };
            AddToStore(item.itemName, page);
        }

        var round = StartOfRound.Instance;
        if (round != null)
            for (int id = 0; id < round.unlockablesList.unlockables.Count; id++)
            {
                UnlockableItem u = round.unlockablesList.unlockables[id];
                if (u == null) continue;
                if (u.shopSelectionNode != null) AddToStore(u.unlockableName, u.shopSelectionNode);
                else if (u.alwaysInStock && UnlockablePrices.TryGetValue(u.unlockableName, out int price)) AddToStore(u.unlockableName, PurchasePage(u.unlockableName, price, id));
            }
        Awakened?.Invoke(this);
    }

    /// <summary>The confirmation page of an unlockable, with its purchase node behind CONFIRM.</summary>
    public static TerminalNode PurchasePage(string name, int price, int unlockableID)
    {
        var bought = Node(name + "Bought", $"Ordered the {name}! Your new balance is [playerCredits].\nPress [B] to rearrange objects in your ship and [V] to confirm.\n\n");
        bought.buyUnlockable = true;
        bought.shipUnlockableID = unlockableID;
        bought.itemCost = price;
        bought.creatureName = name;
        var page = Node(name + "Page", $"You have requested to order the {name}.\nTotal cost of item: [totalCost].\n\nPlease CONFIRM or DENY.\n\n");
        page.isConfirmationNode = true;
        page.shipUnlockableID = unlockableID;
        page.itemCost = price;
        page.creatureName = name;
        page.terminalOptions = new[] { new CompatibleNoun { noun = SharedWord("confirm"), result = bought }, new CompatibleNoun { noun = SharedWord("deny"), result = null } };
        return page;
    }

    /// <summary>Puts a store page under BUY with its own word (the name in lower case).</summary>
    private void AddToStore(string name, TerminalNode page)
    {
        TerminalKeyword noun = terminalNodes.allKeywords.FirstOrDefault(k => k != null && k.word == name.ToLowerInvariant()) ?? Keyword(name.ToLowerInvariant());
        noun.defaultVerb = buyKeyword;
        if (!terminalNodes.allKeywords.Contains(noun)) terminalNodes.allKeywords = terminalNodes.allKeywords.Append(noun).ToArray();
        buyKeyword.compatibleNouns = buyKeyword.compatibleNouns.Append(new CompatibleNoun { noun = noun, result = page }).ToArray();
        terminalNodes.terminalNodes.Add(page);
    }

    private static readonly Dictionary<string, TerminalKeyword> Shared = new Dictionary<string, TerminalKeyword>();
    private static TerminalKeyword SharedWord(string word)
    {
        if (!Shared.TryGetValue(word, out var k) || k == null) Shared[word] = k = Keyword(word);
        return k;
    }

    private static TerminalNode Node(string name, string text)
    {
        var node = ScriptableObject.CreateInstance<TerminalNode>();
        node.name = name;
        node.displayText = text;
        return node;
    }

    private static TerminalKeyword Keyword(string word, bool verb = false, TerminalNode special = null)
    {
        var k = ScriptableObject.CreateInstance<TerminalKeyword>();
        k.name = k.word = word;
        k.isVerb = verb;
        k.specialKeywordResult = special;
        return k;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        RotateShipDecorSelection();
        LoadNewNode(terminalNodes.specialNodes[0]);
    }

    /// <summary>The decorations the store offers this quota: up to four that are not owned yet.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RotateShipDecorSelection()
    {
        ShipDecorSelection.Clear();
        var round = StartOfRound.Instance;
        if (round == null) return;
        var rng = new System.Random(round.randomMapSeed + 65);
        var offer = round.unlockablesList.unlockables
            .Where(u => u != null && u.shopSelectionNode != null && !u.alwaysInStock && !u.hasBeenUnlockedByPlayer && !u.alreadyUnlocked)
            .Select(u => u.shopSelectionNode).OrderBy(_ => rng.Next()).Take(4);
        ShipDecorSelection.AddRange(offer);
    }

    /// <summary>The local player sits at the terminal (its interact trigger) and leaves it.</summary>
    public void BeginUsingTerminal() { var me = GameNetworkManager.Instance?.localPlayerController; if (me != null) me.inTerminalMenu = true; }
    /// <summary>
    /// The syncTerminalInUse argument is ignored, and both methods only set the local player's
    /// inTerminalMenu flag; the game's terminal also tells the other players who is using it.
    /// </summary>
    public void QuitTerminal(bool syncTerminalInUse = true) { var me = GameNetworkManager.Instance?.localPlayerController; if (me != null) me.inTerminalMenu = false; }

    /// <summary>Stand-in helper: types a line into the terminal and submits it, as the player's Enter does.</summary>
    public TerminalNode Submit(string typed)
    {
        TerminalNode node = ParsePlayerSentence(typed) ?? _parseError;
        if (node.buyItemIndex >= 0 || node.shipUnlockableID >= 0) LoadNewNodeIfAffordable(node);
        else LoadNewNode(node);
        return currentNode;
    }

    public TerminalNode ParsePlayerSentence(string typed)
    {
        // Numbers in the typed text are never read into playerDefinedAmount here, so every order
        // is for one item unless playerDefinedAmount is set from outside; in the game, typing "buy
        // shovel 4" orders four.
        string text = string.Join(" ", (typed ?? "").ToLowerInvariant().Split(new[] { ' ', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries));
        if (text.Length == 0) return null;
        if (currentNode != null && currentNode.terminalOptions != null && currentNode.terminalOptions.Length > 0)
        {
            foreach (CompatibleNoun option in currentNode.terminalOptions)
                if (option?.noun != null && Matches(option.noun.word, text)) return option.result ?? _cancelled;
        }
        TerminalKeyword keyword = Find(text);
        int space = text.IndexOf(' ');
        if (keyword == null && space > 0)
        {
            TerminalKeyword verb = Find(text.Substring(0, space));
            string rest = text.Substring(space + 1);
            if (verb != null && verb.isVerb)
                return verb.compatibleNouns.FirstOrDefault(c => c?.noun != null && Matches(c.noun.word, rest))?.result;
            keyword = verb;
        }
        if (keyword == null) return null;
        if (keyword.specialKeywordResult != null) return keyword.specialKeywordResult;
        if (keyword.defaultVerb != null)
            return keyword.defaultVerb.compatibleNouns.FirstOrDefault(c => c != null && c.noun == keyword)?.result;
        return null;
    }

    private TerminalKeyword Find(string text)
    {
        var all = terminalNodes.allKeywords.Where(k => k != null && !string.IsNullOrEmpty(k.word)).ToList();
        return all.FirstOrDefault(k => k.word == text) ?? all.FirstOrDefault(k => Matches(k.word, text));
    }

    // A word is typed in full or by a start of at least three letters.
    private static bool Matches(string word, string typed) => word == typed || (typed.Length >= 3 && word.StartsWith(typed, StringComparison.Ordinal));

    /// <summary>Shows a node: its text through TextPostProcess onto the screen (currentText).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadNewNode(TerminalNode node)
    {
        if (node == null) return;
        // This stub only changes currentNode and currentText; the game's LoadNewNode also writes
        // the text to the terminal screen and plays its sounds.
        currentNode = node;
        string text = TextPostProcess(node.displayText, node);
        currentText = node.clearPreviousText ? text : currentText + text;
    }

    /// <summary>A purchase node: checks the credits and buys (unlockables through StartOfRound's server RPC), then shows the node.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadNewNodeIfAffordable(TerminalNode node)
    {
        if (node == null) return;
        UnlockableItem unlockable = null;
        var list = StartOfRound.Instance != null ? StartOfRound.Instance.unlockablesList.unlockables : null;
        if (node.shipUnlockableID >= 0 && list != null && node.shipUnlockableID < list.Count) unlockable = list[node.shipUnlockableID];
        totalCostOfItems = node.buyItemIndex >= 0 ? ItemPrice(node.buyItemIndex) * playerDefinedAmount : node.itemCost;
        if (unlockable != null && (unlockable.hasBeenUnlockedByPlayer || unlockable.alreadyUnlocked) && !unlockable.inStorage)
        {
            LoadNewNode(_alreadyUnlocked);
            return;
        }
        if (groupCredits < totalCostOfItems)
        {
            LoadNewNode(_notEnoughCredits);
            return;
        }
        // For bought items this branch only lowers groupCredits; nothing is queued for delivery
        // and no new balance is sent to the other players, as the game's terminal does.
        if (!node.isConfirmationNode)
        {
            if (node.buyUnlockable && unlockable != null)
            {
                groupCredits = Mathf.Clamp(groupCredits - totalCostOfItems, 0, 10000000);
                StartOfRound.Instance.BuyShipUnlockableServerRpc(node.shipUnlockableID, groupCredits);
            }
            else if (node.buyItemIndex >= 0)
                groupCredits = Mathf.Clamp(groupCredits - totalCostOfItems, 0, 10000000);
        }
        LoadNewNode(node);
    }

    /// <summary>
    /// The full creditsWorth is always charged here; the game's store lowers an item's price by its
    /// current sale percentage.
    /// </summary>
    private int ItemPrice(int index) => buyableItemsList[index].creditsWorth;

    /// <summary>Fills the text's markers: the store lists with "* Name  //  Price: $N" lines, costs and balances.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string TextPostProcess(string modifiedDisplayText, TerminalNode node)
    {
        string text = modifiedDisplayText ?? "";
        if (text.Contains("[buyableItemsList]"))
        {
            var sb = new StringBuilder();
            for (int i = 0; i < buyableItemsList.Length; i++)
                sb.Append($"\n* {buyableItemsList[i].itemName}  //  Price: ${ItemPrice(i)}");
            text = text.Replace("[buyableItemsList]", sb.ToString());
        }
        if (text.Contains("[unlockablesSelectionList]"))
        {
            var sb = new StringBuilder();
            var list = StartOfRound.Instance != null ? StartOfRound.Instance.unlockablesList.unlockables : new List<UnlockableItem>();
            foreach (CompatibleNoun noun in buyKeyword.compatibleNouns)
            {
                TerminalNode page = noun?.result;
                if (page == null || page.shipUnlockableID < 0 || page.shipUnlockableID >= list.Count) continue;
                UnlockableItem u = list[page.shipUnlockableID];
                if (u == null || !u.alwaysInStock || u.alreadyUnlocked || u.hasBeenUnlockedByPlayer) continue;
                sb.Append($"\n* {u.unlockableName}  //  Price: ${page.itemCost}");
            }
            text = text.Replace("[unlockablesSelectionList]", sb.Length > 0 ? sb.ToString() : "\n[No items in stock!]");
        }
        if (text.Contains("[ShipDecorSelection]"))
        {
            var sb = new StringBuilder();
            foreach (TerminalNode page in ShipDecorSelection)
                if (page != null) sb.Append($"\n* {page.creatureName}  //  Price: ${page.itemCost}");
            text = text.Replace("[ShipDecorSelection]", sb.Length > 0 ? sb.ToString() : "\n[No items available]");
        }
        int cost = node != null ? (node.buyItemIndex >= 0 ? ItemPrice(node.buyItemIndex) * playerDefinedAmount : node.itemCost) : totalCostOfItems;
        if (node == _notEnoughCredits) cost = totalCostOfItems;
        text = text.Replace("[totalCost]", "$" + cost.ToString(CultureInfo.InvariantCulture));
        text = text.Replace("[playerCredits]", "$" + groupCredits.ToString(CultureInfo.InvariantCulture));
        text = text.Replace("[variableAmount]", playerDefinedAmount.ToString(CultureInfo.InvariantCulture));
        return text;
    }
}
