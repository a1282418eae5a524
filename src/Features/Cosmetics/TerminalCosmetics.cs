using System;
using System.Collections.Generic;
using System.Globalization;
using ZalleZa.Core;
using ZalleZa.Core.Cosmetics;
using HarmonyLib;
using UnityEngine;
using Language = ZalleZa.Core.Language;

namespace ZalleZa.Features.Cosmetics
{
    // Mostra os preços dos cosméticos em pontos na loja do terminal e na compra.
    // Enquanto os preços estão em pontos, os nós de compra de cada cosmético ficam com custo 0 e a compra
    // é recusada quando faltam pontos; o custo original de cada nó volta quando se volta ao dinheiro.
    public static class TerminalCosmetics
    {
        /// <summary>
        /// Reference equality keeps a node that Unity has destroyed as its own key, so
        /// PruneDestroyed can still find and remove it. OriginalCost, Zeroed and the per-pass sets
        /// all share this comparer.
        /// </summary>
        private static readonly ByReference<TerminalNode> NodeComparer = new ByReference<TerminalNode>();

        // número do item (shipUnlockableID) -> preço em pontos, e o nome de cada item -> preço em pontos; refeito
        // a cada "Start" do terminal e no rodízio da cabine.
        private static Dictionary<int, int> _priceById = new Dictionary<int, int>();
        private static Dictionary<string, int> _priceByName = new Dictionary<string, int>(StringComparer.Ordinal);

        // custo original de cada nó de cosmético, guardado pela referência; é o número que se
        // devolve quando se volta ao dinheiro.
        private static readonly Dictionary<TerminalNode, int> OriginalCost = new Dictionary<TerminalNode, int>(NodeComparer);
        /// <summary>
        /// Holds only the nodes this class set to cost 0. RestoreDropped relies on every node of
        /// the current pass being in here.
        /// </summary>
        private static readonly HashSet<TerminalNode> Zeroed = new HashSet<TerminalNode>(NodeComparer);

        private const string ObjectPrefix = "ZalleZa_Cosmetics_";

        /// <summary>
        /// Starts null, so the first summary is always logged.
        /// </summary>
        private static string _lastSummary;
        // Os comandos de saldo são do terminal, então vão com ele.
        private const string PointsCommandMarker = "[quadenexPointsCommand]";
        /// <summary>
        /// Each word becomes its own keyword, unless the terminal already has that word from
        /// somewhere else.
        /// </summary>
        private static readonly string[] PointsWords = { "points", "pontos" };

        private static readonly Dictionary<string, TerminalKeyword> OwnKeywords =
            new Dictionary<string, TerminalKeyword>(StringComparer.Ordinal);
        private static TerminalNode _pointsNode;
        private static TerminalNode _notEnoughNode;

        /// <summary>
        /// Always false while prices are in credits, because UseGamePrices empties this map.
        /// </summary>
        public static bool TryGetPointPrice(int unlockableId, out int price)
        {
            return _priceById.TryGetValue(unlockableId, out price);
        }

        // Quem decide é o CosmeticRules: pelo tipo, por já vir desbloqueado, por estar sempre no estoque
        // e por ter nó de loja.
        private static bool IsCosmetic(UnlockableItem item)
        {
            return CosmeticRules.IsCosmetic(
                item.unlockableType,
                item.alreadyUnlocked,
                item.alwaysInStock,
                item.shopSelectionNode != null);
        }

        /// <summary>
        /// Runs on every terminal Start and decor rotation. With points off it only gives the
        /// credit costs back.
        /// </summary>
        internal static void Rebuild(Terminal terminal, string when)
        {
            if (terminal == null) return;

            if (!CosmeticPoints.State.PricesInPoints)
            {
                UseGamePrices(when);
                return;
            }

            var startOfRound = StartOfRound.Instance;
            if (startOfRound == null || startOfRound.unlockablesList == null) return;

            List<UnlockableItem> unlockables = startOfRound.unlockablesList.unlockables;
            if (unlockables == null) return;

            // Pruned first so nodes destroyed by Unity don't skew the count check in
            // RestoreDropped, and no cost is written back to them.
            PruneDestroyed();

            var nodesByItem = new Dictionary<int, List<TerminalNode>>();
            var moneyNames = new HashSet<string>(StringComparer.Ordinal); // quem custa dinheiro, do lado do jogo

            // os nós do terminal, agrupados pelo desbloqueável que compram
            foreach (TerminalNode node in ReachableNodes(terminal, unlockables))
            {
                int itemId = node.shipUnlockableID;
                // Negative or out-of-range ids buy no unlockable from this list and are skipped.
                if (itemId < 0 || itemId >= unlockables.Count || unlockables[itemId] == null)
                    continue;

                if (!IsCosmetic(unlockables[itemId]))
                {
                    // Remembered so a cosmetic with the same name doesn't take a point price in
                    // the store text.
                    AddName(moneyNames, node.creatureName);
                    continue; // não é cosmético: preço, aviso e saldo ficam como estão, e a compra é a do jogo até o fim
                }

                // A primeira olhada guarda o custo de origem; as outras voltas já encontram o nó zerado.
                if (!OriginalCost.ContainsKey(node))
                    OriginalCost[node] = node.itemCost;
                if (!nodesByItem.TryGetValue(itemId, out List<TerminalNode> list))
                {
                    list = new List<TerminalNode>();
                    nodesByItem[itemId] = list;
                }
                list.Add(node);
            }

            // os desbloqueáveis que não são cosméticos custam dinheiro
            foreach (UnlockableItem item in unlockables)
            {
                // This also covers non-cosmetic unlockables that no reachable node buys.
                if (item != null && !IsCosmetic(item))
                    AddName(moneyNames, item.unlockableName);
            }

            // e os itens e veículos que a loja vende
            if (terminal.buyableItemsList != null)
                foreach (Item item in terminal.buyableItemsList)
                    if (item != null)
                        AddName(moneyNames, item.itemName);
            if (terminal.buyableVehicles != null)
                foreach (BuyableVehicle vehicle in terminal.buyableVehicles)
                    if (vehicle != null)
                        AddName(moneyNames, vehicle.vehicleDisplayName);

            // preço de cada desbloqueável, e o nome de cada um; os dois dicionários são trocados inteiros
            var priceById = new Dictionary<int, int>();
            var priceByName = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (KeyValuePair<int, List<TerminalNode>> found in nodesByItem)
            {
                UnlockableItem item = unlockables[found.Key];
                int price = PointPrice(item, found.Value);
                priceById[found.Key] = price;
                AddPrice(priceByName, moneyNames, item.unlockableName, price);
                foreach (TerminalNode node in found.Value)
                    AddPrice(priceByName, moneyNames, node.creatureName, price);
            }
            // Readers such as ProcessText and LacksPoints only ever see a finished map.
            _priceById = priceById;
            _priceByName = priceByName;

            // These are the nodes zeroed in this pass. Any node zeroed earlier that is missing
            // here gets its credit cost back.
            var zeroedNow = new HashSet<TerminalNode>(NodeComparer);

            // depois de montar o preço de cada um, cada nó de cosmético passa a custar 0 créditos
            foreach (List<TerminalNode> forItem in nodesByItem.Values)
                foreach (TerminalNode node in forItem)
                {
                    // The credit cost becomes 0. LacksPoints does the points check in the
                    // LoadNewNodeIfAffordable prefix instead.
                    node.itemCost = 0;
                    zeroedNow.Add(node);
                    Zeroed.Add(node);
                }

            RestoreDropped(zeroedNow);
            LogSummary($"{priceById.Count} cosméticos custam pontos em vez de dinheiro", when);
        }

        // Volta ao preço do jogo: esvazia os preços em pontos e devolve o custo original de cada nó zerado.
        private static void UseGamePrices(string when)
        {
            PruneDestroyed();

            _priceById = new Dictionary<int, int>();
            _priceByName = new Dictionary<string, int>(StringComparer.Ordinal);
            RestoreDropped(new HashSet<TerminalNode>(NodeComparer));
            LogSummary("cosméticos com o preço do jogo, em créditos", when);
        }

        // Uma linha por resumo, só quando ele muda.
        private static void LogSummary(string summary, string when)
        {
            if (summary == _lastSummary) return;
            _lastSummary = summary;
            Plugin.Log.LogInfo($"Terminal: {summary} ({when})");
        }

        // O preço em pontos é o custo original do nó de loja do item; sem ele, o preço da roupa de piada,
        // e por fim o custo original do primeiro nó que não é de compra.
        private static int PointPrice(UnlockableItem item, List<TerminalNode> nodes)
        {
            TerminalNode shop = item.shopSelectionNode;
            int price;
            if (shop != null && OriginalCost.TryGetValue(shop, out int origin))
            {
                price = origin;
            }
            else if (JokeSuits.TryGetPrice(item, out int suitPrice))
            {
                price = suitPrice;
            }
            else
            {
                // Never empty: a list is created only when a node is added to it.
                TerminalNode page = nodes[0];
                foreach (TerminalNode node in nodes)
                    if (!node.buyUnlockable) { page = node; break; }

                price = OriginalCost.TryGetValue(page, out int original) ? original : 0;
            }
            // Negative costs clamp to 0, e.g. -5 -> 0.
            return price < 0 ? 0 : price;
        }

        // Todos os nós distintos que se alcançam pelas palavras do terminal, pelo rodízio da cabine e pelos
        // nós de loja dos desbloqueáveis, seguindo as opções de cada nó.
        private static List<TerminalNode> ReachableNodes(Terminal terminal, List<UnlockableItem> unlockables)
        {
            // Push checks "seen" before anything is stacked, so each node is visited once and
            // loops in terminalOptions end.
            var seen = new HashSet<TerminalNode>(NodeComparer);
            var pending = new Stack<TerminalNode>();
            var all = new List<TerminalNode>();

            void Push(TerminalNode node)
            {
                if (node == null || !seen.Add(node)) return;
                pending.Push(node);
            }

            TerminalKeyword[] keywords = terminal.terminalNodes != null ? terminal.terminalNodes.allKeywords : null;
            if (keywords != null)
                foreach (TerminalKeyword keyword in keywords)
                    if (keyword != null && keyword.compatibleNouns != null)
                        foreach (CompatibleNoun noun in keyword.compatibleNouns)
                            if (noun != null)
                                Push(noun.result);

            if (terminal.ShipDecorSelection != null)
                foreach (TerminalNode node in terminal.ShipDecorSelection)
                    Push(node);

            foreach (UnlockableItem item in unlockables)
                if (item != null) Push(item.shopSelectionNode);

            while (pending.Count > 0)
            {
                TerminalNode node = pending.Pop();
                all.Add(node);
                if (node.terminalOptions != null)
                    foreach (CompatibleNoun option in node.terminalOptions)
                        if (option != null) Push(option.result);
            }

            return all;
        }

        private static void AddName(HashSet<string> names, string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return;
            names.Add(name.Trim());
        }

        // Nome aparado -> preço; o primeiro vence, e o nome de algo que custa dinheiro fica sem preço em pontos.
        private static void AddPrice(Dictionary<string, int> byName, HashSet<string> moneyNames, string name, int price)
        {
            if (string.IsNullOrWhiteSpace(name)) return;

            // Names are trimmed and compared ordinally, so " Suit" and "Suit" collide.
            string key = name.Trim();
            if (moneyNames.Contains(key))
            {
                Plugin.Log.LogWarning($"O cosmético \"{key}\" tem o nome de algo que custa dinheiro; a linha dele na loja fica sem o preço em pontos");
                return;
            }
            // A name that already has a price keeps its first price.
            if (!byName.ContainsKey(key)) byName[key] = price;
        }

        // Devolve o custo original dos nós zerados que não estão mais em "current".
        private static void RestoreDropped(HashSet<TerminalNode> current)
        {
            // Every node in "current" was just added to Zeroed, so equal counts mean nothing to
            // restore. With an empty set this only skips when Zeroed is empty.
            if (Zeroed.Count == current.Count) return;

            // Collected first, because removing from Zeroed while enumerating it would throw.
            var restored = new List<TerminalNode>();
            foreach (TerminalNode node in Zeroed)
                if (!current.Contains(node)) restored.Add(node);

            foreach (TerminalNode node in restored)
            {
                Zeroed.Remove(node);
                // A node with no recorded original keeps its current cost.
                if (OriginalCost.TryGetValue(node, out int original))
                    node.itemCost = original;
            }
        }

        // Tira das duas coleções os nós que a Unity já destruiu.
        private static void PruneDestroyed()
        {
            var dead = new List<TerminalNode>();
            // "== null" is Unity's check, which is true for destroyed objects. Removal happens
            // after the loop because changing the keys while enumerating would throw.
            foreach (TerminalNode key in OriginalCost.Keys)
                if (key == null) dead.Add(key);
            foreach (TerminalNode node in dead)
            {
                OriginalCost.Remove(node);
                Zeroed.Remove(node);
            }
        }

        /// <summary>
        /// Order matters. Store prices are rewritten first, then the confirmation cost, then the
        /// points command. The marker fill comes last, so it also sees the inserted command text.
        /// </summary>
        internal static string ProcessText(string text, TerminalNode node)
        {
            Language lang = Plugin.Cfg.Lang;
            int wallet = CosmeticPoints.Value;
            bool inPoints = CosmeticPoints.State.PricesInPoints;

            if (text.IndexOf("Price:", StringComparison.Ordinal) >= 0)
            {
                text = StoreText.ShowPointPrices(text, _priceByName, lang);
                if (inPoints && IsStorePage(node))
                    text = StoreText.AddPointsHeader(text, wallet, lang);
            }
            // Only nodes that don't themselves buy the unlockable get the confirmation cost
            // rewritten.
            if (node != null && !node.buyUnlockable &&
                _priceById.TryGetValue(node.shipUnlockableID, out int price))
            {
                text = StoreText.ShowConfirmCost(text, price, lang);
            }
            if (text.IndexOf(PointsCommandMarker, StringComparison.Ordinal) >= 0)
                text = text.Replace(PointsCommandMarker, PointsCommandText(lang, inPoints));
            return StoreText.FillPointsMarker(text, wallet);
        }

        // O comando do saldo e a resposta dele. No modo sem pontos diz que o recurso está desligado;
        // no outro mostra o percentual configurado.
        private static string PointsCommandText(Language lang, bool inPoints)
        {
            if (!inPoints)
                return CosmeticTexts.Format(lang, "points_off");

            // Invariant culture keeps the number's format independent of the player's locale.
            string percent = CosmeticPoints.State.Percent.ToString(CultureInfo.InvariantCulture);
            return CosmeticTexts.Format(lang, "points_command", StoreText.PointsMarker, percent);
        }

        // Página da loja: a que leva a lista de itens ou a de desbloqueáveis.
        private static bool IsStorePage(TerminalNode node)
        {
            if (node == null || string.IsNullOrEmpty(node.displayText)) return false;
            string display = node.displayText;
            return display.IndexOf("[buyableItemsList]", StringComparison.Ordinal) >= 0
                || display.IndexOf("[unlockablesSelectionList]", StringComparison.Ordinal) >= 0;
        }

        // Diz se a compra de um cosmético ainda não desbloqueado deve ser recusada por falta de pontos.
        internal static bool LacksPoints(TerminalNode node, out int price)
        {
            price = 0;
            // On every false return, price is 0.
            if (node == null) return false;

            int itemId = node.shipUnlockableID;
            if (!_priceById.TryGetValue(itemId, out price))
                return false;

            var startOfRound = StartOfRound.Instance;
            if (startOfRound == null || startOfRound.unlockablesList == null ||
                startOfRound.unlockablesList.unlockables == null)
                return false;

            List<UnlockableItem> unlockables = startOfRound.unlockablesList.unlockables;
            if (itemId < 0 || itemId >= unlockables.Count) return false;

            UnlockableItem item = unlockables[itemId];
            // Items already owned, unlocked from the start or in storage need no points, so the
            // game's own purchase goes ahead.
            if (item == null || item.hasBeenUnlockedByPlayer || item.alreadyUnlocked || item.inStorage)
                return false;

            return !PointsRules.CanAfford(CosmeticPoints.Value, price);
        }

        // Um nó só para o aviso, com o texto refeito a cada preço.
        internal static TerminalNode NotEnoughNode(int price)
        {
            // A single node is reused and only its text changes, so repeated refusals create no
            // new assets.
            TerminalNode node = _notEnoughNode;
            if (node == null)
            {
                node = ScriptableObject.CreateInstance<TerminalNode>();
                node.name = ObjectPrefix + "NotEnoughPoints";
                // Keeps Unity's unused-asset cleanup from unloading a node that nothing else
                // references.
                node.hideFlags = HideFlags.DontUnloadUnusedAsset;
                node.clearPreviousText = true;
                node.maxCharactersToType = 25;
                _notEnoughNode = node;
            }
            node.displayText = CosmeticTexts.Format(Plugin.Cfg.Lang, "not_enough",
                price.ToString(CultureInfo.InvariantCulture), CosmeticPoints.Value.ToString(CultureInfo.InvariantCulture)) + "\n\n";
            return node;
        }

        // Acrescenta ao terminal as palavras do comando do saldo; uma palavra que o terminal já tem e não é
        // nossa fica de fora.
        internal static void AddPointsCommands(Terminal terminal)
        {
            if (terminal == null || terminal.terminalNodes == null) return;

            if (_pointsNode == null)
            {
                _pointsNode = ScriptableObject.CreateInstance<TerminalNode>();
                _pointsNode.name = ObjectPrefix + "PointsCommand";
                _pointsNode.hideFlags = HideFlags.DontUnloadUnusedAsset;
                _pointsNode.clearPreviousText = true;
                _pointsNode.maxCharactersToType = 25;
            }
            // Reset to the marker on every call. The real text is built each time it is shown, so
            // language and mode changes appear at once.
            _pointsNode.displayText = PointsCommandMarker + "\n\n";

            // Works on a copy. The array is written back only when a word was actually added.
            var keywords = new List<TerminalKeyword>(terminal.terminalNodes.allKeywords ?? new TerminalKeyword[0]);
            bool added = false;
            foreach (string word in PointsWords)
            {
                // String == is ordinal and case-sensitive.
                TerminalKeyword existing = keywords.Find(k => k != null && k.word == word);
                OwnKeywords.TryGetValue(word, out TerminalKeyword own);

                if (existing != null)
                {
                    // Finding our own keyword again, for example on another Awake, only repoints
                    // it to the current node, so it is not added twice.
                    if (own != null && ReferenceEquals(existing, own))
                        existing.specialKeywordResult = _pointsNode;
                    else
                        Plugin.Log.LogWarning($"O terminal já tem a palavra \"{word}\"; o comando do saldo não vai usá-la");
                    continue;
                }

                if (own == null)
                {
                    own = ScriptableObject.CreateInstance<TerminalKeyword>();
                    own.name = ObjectPrefix + "Keyword_" + word;
                    own.hideFlags = HideFlags.DontUnloadUnusedAsset;
                    own.word = word;
                    own.isVerb = false;
                    own.compatibleNouns = new CompatibleNoun[0];
                    OwnKeywords[word] = own;
                }
                own.specialKeywordResult = _pointsNode;
                keywords.Add(own);
                added = true;
            }

            if (added) terminal.terminalNodes.allKeywords = keywords.ToArray();
        }

        // Igualdade pela referência, sem a comparação da Unity.
        private sealed class ByReference<T> : IEqualityComparer<T> where T : class
        {
            public bool Equals(T x, T y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(T obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
