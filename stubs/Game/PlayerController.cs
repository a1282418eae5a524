// Stand-in for the game's GameNetcodeStuff.PlayerControllerB, CauseOfDeath and DeadBodyInfo (Lethal Company), only what the plug-in calls.
using System.Runtime.CompilerServices;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public enum CauseOfDeath
{
    Unknown, Bludgeoning, Gravity, Blast, Strangulation, Suffocation, Mauling, Gunshots, Crushing, Drowning,
    Abandoned, Electrocution, Kicking, Burning, Stabbing, Fan, Inertia, Snipping, Scratching,
}

// A dead player's body; the plug-in only asks whether something belongs to one.
public partial class DeadBodyInfo : MonoBehaviour
{
}

namespace GameNetcodeStuff
{
    public partial class PlayerControllerB : NetworkBehaviour
    {
        public const int UtilitySlot = 50;
        // Items' colliders sit on layer 6 ("Props"); interactables on 9.
        public const int GrabMask = (1 << 6) | (1 << 9);

        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public GrabbableObject ItemOnlySlot;
        public int currentItemSlot;
        public GrabbableObject currentlyHeldObjectServer;
        public bool isHoldingObject, twoHanded, twoHandedAnimation;
        public float timeSinceSwitchingSlots = 1f;
        public float carryWeight = 1f;
        public float grabDistance = 3f;

        public string playerUsername = "Player";
        public ulong playerClientId;
        public int health = 100;
        public float healthRegenerateTimer;
        public bool isPlayerDead, criticallyInjured;
        public bool isPlayerControlled = true, isHostPlayerObject;
        public bool isInHangarShipRoom, isInElevator;
        public CauseOfDeath causeOfDeath;

        public bool isTypingChat, inTerminalMenu, inSpecialMenu, isGrabbingObjectAnimation, inSpecialInteractAnimation;
        public bool throwingObject, activatingItem, jetpackControls, disablingJetpackControls;
        public QuickMenuManager quickMenuManager;

        public Animator playerBodyAnimator;
        public Camera gameplayCamera;
        public Transform localItemHolder;
        public Image cursorIcon;
        public TextMeshProUGUI cursorTip;
        public GrabbableObject hoveringOverItem;

        private void Awake()
        {
            ItemSlots ??= new GrabbableObject[4];
            playerBodyAnimator = gameObject.GetComponent<Animator>() ?? gameObject.AddComponent<Animator>();
            var cam = new GameObject("PlayerCamera");
            cam.transform.SetParent(transform, false);
            cam.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            gameplayCamera = cam.AddComponent<Camera>();
            localItemHolder = Child("LocalItemHolder", new Vector3(0.2f, 1.2f, 0.4f));
            // The game's cursor icon and hover tip live on the HUD canvas; here on a canvas of the player's own.
            var canvas = new GameObject("PlayerCursorCanvas", typeof(RectTransform));
            canvas.transform.SetParent(transform, false);
            var icon = new GameObject("CursorIcon", typeof(RectTransform));
            icon.transform.SetParent(canvas.transform, false);
            cursorIcon = icon.AddComponent<Image>();
            cursorIcon.enabled = false;
            var tip = new GameObject("CursorTip", typeof(RectTransform));
            tip.transform.SetParent(canvas.transform, false);
            cursorTip = tip.AddComponent<TextMeshProUGUI>();
            cursorTip.text = "";
            quickMenuManager = Object.FindObjectOfType<QuickMenuManager>();
        }

        private Transform Child(string name, Vector3 local)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            go.transform.localPosition = local;
            return go.transform;
        }

        private bool IsLocal => GameNetworkManager.Instance != null && GameNetworkManager.Instance.localPlayerController == this;

        // The held item's left interaction (ItemSecondaryUse, Q) for the local player.
        private void OnEnable() { var a = InputSystem.actions?.FindAction("ItemSecondaryUse", false); if (a != null) a.performed += ItemSecondaryUse_performed; }
        private void OnDisable() { var a = InputSystem.actions?.FindAction("ItemSecondaryUse", false); if (a != null) a.performed -= ItemSecondaryUse_performed; }

        private void ItemSecondaryUse_performed(InputAction.CallbackContext context)
        {
            if (!context.performed || !IsLocal || isPlayerDead || !isPlayerControlled || inTerminalMenu || isTypingChat || inSpecialMenu) return;
            if (currentlyHeldObjectServer != null && !isGrabbingObjectAnimation) currentlyHeldObjectServer.ItemInteractLeftRight(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
            timeSinceSwitchingSlots += Time.deltaTime;
            if (quickMenuManager == null) quickMenuManager = Object.FindObjectOfType<QuickMenuManager>();
            if (!IsLocal || isPlayerDead || !isPlayerControlled) return;
            // The game's own slow healing below 20 health, which also lifts the critical state.
            if (health < 20)
            {
                if (healthRegenerateTimer <= 0f)
                {
                    healthRegenerateTimer = 1f;
                    health++;
                    if (health >= 20) MakeCriticallyInjured(false);
                    if (HUDManager.Instance != null) HUDManager.Instance.UpdateHealthUI(health, false);
                }
                else healthRegenerateTimer -= Time.deltaTime;
            }
            SetHoverTipAndCurrentInteractTrigger();
        }

        /// <summary>Raycasts from the camera for a grabbable in reach and writes the hover tip.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetHoverTipAndCurrentInteractTrigger()
        {
            hoveringOverItem = null;
            if (!isGrabbingObjectAnimation && !inSpecialMenu && !inTerminalMenu && gameplayCamera != null)
            {
                Transform eye = gameplayCamera.transform;
                if (Physics.Raycast(eye.position, eye.forward, out RaycastHit hit, grabDistance, GrabMask, QueryTriggerInteraction.Ignore))
                {
                    var item = hit.collider.gameObject.GetComponent<GrabbableObject>();
                    if (item != null && item.grabbable && !item.isHeld && !item.deactivated)
                        hoveringOverItem = item;
                }
            }
            if (hoveringOverItem != null)
            {
                cursorIcon.enabled = true;
                // The game writes the default key itself; the plug-in's patch puts the bound one.
                cursorTip.text = FirstEmptySlot() < 0 || (hoveringOverItem.itemProperties != null && hoveringOverItem.itemProperties.twoHanded && twoHanded)
                    ? "Inventory full!" : "Grab : [E]";
            }
            else
            {
                cursorIcon.enabled = false;
                cursorTip.text = "";
            }
        }

        public int FirstEmptySlot()
        {
            // This returns the lowest free index whichever slot is selected. With slot 2 selected
            // and slots 0 and 2 empty, it gives 0. The game's own grab takes the selected slot
            // first when that slot is empty.
            for (int i = 0; i < ItemSlots.Length; i++) if (ItemSlots[i] == null) return i;
            return -1;
        }

        public GrabbableObject ItemIn(int slot) => slot == UtilitySlot ? ItemOnlySlot : slot >= 0 && slot < ItemSlots.Length ? ItemSlots[slot] : null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SwitchToItemSlot(int slot, GrabbableObject fillSlotWithItem = null)
        {
            if (fillSlotWithItem != null)
            {
                if (slot == UtilitySlot) ItemOnlySlot = fillSlotWithItem; else ItemSlots[slot] = fillSlotWithItem;
            }
            GrabbableObject next = ItemIn(slot);
            if (currentlyHeldObjectServer != null && currentlyHeldObjectServer != next)
                currentlyHeldObjectServer.PocketItem();
            currentItemSlot = slot;
            if (next != null)
            {
                next.EquipItem();
                currentlyHeldObjectServer = next;
                isHoldingObject = true;
                twoHanded = twoHandedAnimation = next.itemProperties != null && next.itemProperties.twoHanded;
            }
            else
            {
                currentlyHeldObjectServer = null;
                isHoldingObject = twoHanded = twoHandedAnimation = false;
                if (IsLocal && HUDManager.Instance != null) HUDManager.Instance.ClearControlTips();
            }
            if (IsLocal && HUDManager.Instance != null) HUDManager.Instance.RefreshSlots(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SwitchToSlotServerRpc(int slot)
        {
            if (!RpcStage(() => SwitchToSlotServerRpc(slot), toServer: true)) return;
            SwitchToSlotClientRpc(slot);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SwitchToSlotClientRpc(int slot)
        {
            if (!RpcStage(() => SwitchToSlotClientRpc(slot), toServer: false)) return;
            // The owner already switched locally.
            if (!IsLocal && currentItemSlot != slot) SwitchToItemSlot(slot);
        }

        /// <summary>Stand-in helper: puts an item into a slot, held when it is the current slot, pocketed otherwise.</summary>
        public void GrabItem(GrabbableObject item, int slot)
        {
            if (slot == UtilitySlot) ItemOnlySlot = item; else ItemSlots[slot] = item;
            item.playerHeldBy = this;
            item.isHeld = true;
            item.transform.SetParent(localItemHolder, false);
            item.transform.localPosition = Vector3.zero;
            item.EnablePhysics(false);
            item.isInShipRoom = isInHangarShipRoom;
            item.isInElevator = isInElevator;
            var network = item.gameObject.GetComponent<NetworkObject>();
            if (network != null) network.ChangeOwnership(playerClientId);
            if (item.itemProperties != null) carryWeight += Mathf.Clamp(item.itemProperties.weight - 1f, 0f, 10f);
            if (slot == currentItemSlot) SwitchToItemSlot(slot);
            else item.PocketItem();
            if (IsLocal && HUDManager.Instance != null) { HUDManager.Instance.RefreshSlots(this); HUDManager.Instance.UpdateWeightCounter(); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DiscardHeldObject(bool placeObject = false, NetworkObject parentObjectTo = null, Vector3 placePosition = default, bool matchRotationOfParent = true)
        {
            GrabbableObject item = currentlyHeldObjectServer;
            if (item == null) return;
            throwingObject = true;
            Vector3 target = placeObject ? placePosition : transform.position + transform.forward * 0.6f;
            Release(item, placeObject && parentObjectTo != null ? parentObjectTo.transform : null, target);
            if (currentItemSlot == UtilitySlot) ItemOnlySlot = null;
            else if (currentItemSlot >= 0 && currentItemSlot < ItemSlots.Length) ItemSlots[currentItemSlot] = null;
            currentlyHeldObjectServer = null;
            isHoldingObject = twoHanded = twoHandedAnimation = false;
            // The server's confirmation (ThrowObjectClientRpc) arrives at once on the host.
            throwingObject = false;
            if (IsLocal && HUDManager.Instance != null)
            {
                HUDManager.Instance.RefreshSlots(this);
                HUDManager.Instance.UpdateWeightCounter();
                HUDManager.Instance.ClearControlTips();
            }
        }

        private void Release(GrabbableObject item, Transform parent, Vector3 position)
        {
            item.transform.SetParent(parent, true);
            item.transform.position = parent == null ? new Vector3(position.x, transform.position.y, position.z) : position;
            item.EnablePhysics(true);
            item.EnableItemMeshes(true);
            item.isHeld = false;
            item.isInShipRoom = isInHangarShipRoom;
            item.isInElevator = isInElevator;
            item.DiscardItem();
            item.playerHeldBy = null;
            if (item.itemProperties != null) carryWeight = Mathf.Max(1f, carryWeight - Mathf.Clamp(item.itemProperties.weight - 1f, 0f, 10f));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropAllHeldItems(bool itemsFall = true, bool disconnecting = false)
        {
            // itemsFall and disconnecting are ignored here, and every item is put at the player's
            // own position. The game instead lets falling items drop to the floor below.
            for (int i = 0; i < ItemSlots.Length; i++)
            {
                if (ItemSlots[i] != null) Release(ItemSlots[i], null, transform.position);
                ItemSlots[i] = null;
            }
            if (ItemOnlySlot != null) Release(ItemOnlySlot, null, transform.position);
            ItemOnlySlot = null;
            currentlyHeldObjectServer = null;
            isHoldingObject = twoHanded = twoHandedAnimation = false;
            carryWeight = 1f;
            if (IsLocal && HUDManager.Instance != null) { HUDManager.Instance.RefreshSlots(this); HUDManager.Instance.UpdateWeightCounter(); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DamagePlayer(int damageNumber, bool hasDamageSFX = true, bool callRPC = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown,
            int deathAnimation = 0, bool fallDamage = false, Vector3 force = default)
        {
            // Only death and control are checked here. The game's version also returns at once on
            // any client that does not own the player.
            if (isPlayerDead || !isPlayerControlled) return;
            // In this stub any hit that reaches zero kills. The game instead leaves a player who
            // is not critically injured at 5 health when the hit is under 50. So 30 damage at 20
            // health kills here but leaves 5 health in the game.
            if (health - damageNumber <= 0)
            {
                KillPlayer(force, true, causeOfDeath, deathAnimation);
                return;
            }
            health -= damageNumber;
            if (health < 10 && !criticallyInjured) MakeCriticallyInjured(true);
            // hasDamageSFX and callRPC have no effect here. In the game they play the hurt sound
            // and send the hit to the other clients.
            if (IsLocal && HUDManager.Instance != null) HUDManager.Instance.UpdateHealthUI(health, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KillPlayer(Vector3 bodyVelocity, bool spawnBody = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, int deathAnimation = 0, Vector3 positionOffset = default)
        {
            if (isPlayerDead) return;
            isPlayerDead = true;
            isPlayerControlled = false;
            health = 0;
            this.causeOfDeath = causeOfDeath;
            MakeCriticallyInjured(false);
            DropAllHeldItems();
            // The body is a bare object with DeadBodyInfo at the player's spot, and bodyVelocity
            // and deathAnimation go unused. In the game the body is a ragdoll pushed by that
            // velocity.
            if (spawnBody)
            {
                var body = new GameObject(playerUsername + " body");
                body.transform.position = transform.position + positionOffset;
                body.AddComponent<DeadBodyInfo>();
            }
            if (IsLocal && HUDManager.Instance != null) HUDManager.Instance.UpdateHealthUI(0, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MakeCriticallyInjured(bool enable)
        {
            // Only the flag changes in this stub. The game's version also turns the body
            // animator's limp state on or off.
            criticallyInjured = enable;
        }

        /// <summary>Stand-in helper: a player object named <paramref name="name"/>, owned by <paramref name="clientId"/>.</summary>
        public static PlayerControllerB Spawn(string name, ulong clientId)
        {
            var go = new GameObject(name);
            go.AddComponent<NetworkObject>();
            var player = go.AddComponent<PlayerControllerB>();
            player.playerUsername = name;
            player.playerClientId = clientId;
            player.isHostPlayerObject = clientId == 0;
            player.SetOwner(clientId);
            return player;
        }

        private void SetOwner(ulong clientId)
        {
            var network = gameObject.GetComponent<NetworkObject>();
            if (network != null) network.ChangeOwnership(clientId);
        }

        public void SetPosition(Vector3 position) => transform.position = position;

        /// <summary>Stand-in helper: turns the camera toward a point.</summary>
        public void LookAt(Vector3 target)
        {
            Transform eye = gameplayCamera.transform;
            eye.rotation = Quaternion.LookRotation(target - eye.position);
        }

        /// <summary>Stand-in helper: walks into (or out of) the ship room; held items follow, as the game's SetItemInElevator does.</summary>
        public void SetInShip(bool inside)
        {
            isInHangarShipRoom = isInElevator = inside;
            foreach (var item in ItemSlots) if (item != null) item.isInShipRoom = item.isInElevator = inside;
            if (ItemOnlySlot != null) ItemOnlySlot.isInShipRoom = ItemOnlySlot.isInElevator = inside;
        }
    }
}
