/*
 * Adds a second badge to each trader portrait, cloned from the game's new-task checkmark. It is
 * shown when the trader is available and any of their started quests has a possible turn-in. The
 * Show postfix binds the component to a trader and controller. The UpdateConditionalStatus postfix
 * calls Refresh directly, while setting changes and inventory add, remove and refresh events only
 * set _refreshPending, which Update turns into at most one check per frame. Subscriptions are
 * dropped on rebind and on destroy, so a reused portrait follows only the current controller's
 * inventory.
 */
using EFT.InventoryLogic;
using EFT.Profile;
using EFT.Quests;
using EFT.UI;
using TaskTurnInIndicator.Eft;
using TaskTurnInIndicator.Logging;
using UnityEngine;
using UnityEngine.UI;

namespace TaskTurnInIndicator.UI
{
    /// <summary>
    /// Puts the turn-in icon on a trader portrait, under the new-task checkmark.
    /// </summary>
    internal sealed class TraderAvatarTurnIn : MonoBehaviour
    {
        private TraderInfo _trader;
        private QuestController _controller;
        /// <summary>
        /// Kept so Unsubscribe detaches from the same inventory controller that Subscribe attached
        /// to, even after a rebind to another controller.
        /// </summary>
        private InventoryController _inventory;

        private GameObject _icon;

        // Inventory events only mark the icon; it is checked at most once per frame.
        private bool _refreshPending;

        internal static TraderAvatarTurnIn For(TraderAvatar avatar)
        {
            return avatar == null ? null : avatar.GetComponent<TraderAvatarTurnIn>();
        }

        /// <summary>
        /// Called from every Show(); rebinds the portrait to the trader it shows.
        /// </summary>
        internal static void Attach(TraderAvatar avatar, TraderInfo trader, QuestController controller)
        {
            if (avatar == null || trader == null || controller == null)
            {
                return;
            }

            TraderAvatarTurnIn indicator = avatar.GetComponent<TraderAvatarTurnIn>() ?? avatar.gameObject.AddComponent<TraderAvatarTurnIn>();
            indicator.Bind(avatar, trader, controller);
        }

        private void Bind(TraderAvatar avatar, TraderInfo trader, QuestController controller)
        {
            // Must run before the fields are overwritten, while _inventory still points at the
            // previous controller's inventory.
            Unsubscribe();

            _trader = trader;
            _controller = controller;
            _inventory = controller.InventoryController;

            // The icon is built once per portrait; later binds reuse it.
            EnsureIcon(avatar);
            Subscribe();
            Refresh();
        }

        internal void Refresh()
        {
            // Cleared first so a check that returns early is not retried every frame.
            _refreshPending = false;

            if (_icon == null)
            {
                return;
            }

            bool enabled = Plugin.ShowOnTraderPortraits.Value;
            if (enabled)
            {
                // Runs even on inactive portraits, hiding the other mod's badge that shares our
                // icon's parent whenever portrait display is on.
                UiFixesCompat.HideHandInIcon(_icon.transform.parent, UiFixesCompat.PortraitIcon);
            }

            // activeSelf looks only at this GameObject's own flag, not at its parents.
            if (!gameObject.activeSelf)
            {
                // Inactive portraits are checked again once they are shown.
                return;
            }

            bool show = false;
            try
            {
                // Short-circuits, so unavailable traders never reach the quest walk. If the check
                // throws, show stays false and the icon is hidden.
                show = enabled && _trader.Available && HandoverCheck.TraderHasHandover(_controller, _trader.Id);
            }
            catch (System.Exception ex)
            {
                TurnInLog.WarnOnce("avatar-check:" + _trader?.Id,
                    $"Checking turn-ins for trader '{_trader?.Id}' failed: {ex.Message}");
            }

            _icon.SetActive(show);
        }

        /// <summary>
        /// Cloned off the base checkmark, so it inherits the portrait placement and
        /// its children (the hover tooltip) while only the icon itself is changed.
        /// </summary>
        private void EnsureIcon(TraderAvatar avatar)
        {
            GameObject source = avatar._availableToStartQuestsIcon;
            Sprite sprite = TurnInSprite.TraderPortrait;
            if (_icon != null || source == null || sprite == null)
            {
                return;
            }

            // The clone goes under the checkmark's parent and keeps its local layout, because
            // worldPositionStays is false.
            _icon = Instantiate(source, source.transform.parent, false);
            _icon.name = "AvailableToHandoverQuests";
            // Instantiate appends the clone as the parent's last child; this moves it to directly
            // after the checkmark instead.
            _icon.transform.SetSiblingIndex(source.transform.GetSiblingIndex() + 1);

            foreach (Image image in _icon.GetComponentsInChildren<Image>(true))
            {
                if (image.sprite == null || image.type == Image.Type.Sliced)
                {
                    // Sliced images are the frame, not the icon.
                    continue;
                }

                image.sprite = sprite;
                // White keeps the new sprite's own colours, since Image multiplies the sprite by
                // this colour.
                image.color = Color.white;
                image.preserveAspect = true;
            }

            var tooltip = _icon.GetComponent<HoverTooltipArea>();
            if (tooltip != null)
            {
                // The tooltip text is set only once, when the icon is built.
                tooltip.SetMessageText(TurnInText.Get(), true);
            }

            // Starts hidden until Refresh decides.
            _icon.SetActive(false);
        }

        private void Subscribe()
        {
            if (_inventory != null)
            {
                // Inventory changes can create or remove a possible hand-in, so each one schedules
                // a recheck.
                _inventory.AddItemEvent += OnItemAdded;
                _inventory.RemoveItemEvent += OnItemRemoved;
                _inventory.RefreshItemEvent += OnItemRefreshed;
            }

            Plugin.SettingsChanged += MarkDirty;
        }

        private void Unsubscribe()
        {
            if (_inventory != null)
            {
                _inventory.AddItemEvent -= OnItemAdded;
                _inventory.RemoveItemEvent -= OnItemRemoved;
                _inventory.RefreshItemEvent -= OnItemRefreshed;
            }

            Plugin.SettingsChanged -= MarkDirty;
        }

        private void OnItemAdded(AddItemEventArgs args)
        {
            // Only a successful command changed the inventory, so failed ones are ignored.
            if (args.Status == CommandStatus.Succeed)
            {
                MarkDirty();
            }
        }

        private void OnItemRemoved(RemoveItemEventArgs args)
        {
            if (args.Status == CommandStatus.Succeed)
            {
                MarkDirty();
            }
        }

        private void OnItemRefreshed(RefreshItemEventArgs args)
        {
            MarkDirty();
        }

        private void MarkDirty()
        {
            _refreshPending = true;
        }

        /// <summary>
        /// Unity calls Update only while the component is enabled and its object is active, so a
        /// pending check waits until the portrait is shown.
        /// </summary>
        private void Update()
        {
            // One check per frame at most, whatever the number of events.
            if (_refreshPending)
            {
                Refresh();
            }
        }

        private void OnEnable()
        {
            // Once bound, check again on the next frame after being shown.
            _refreshPending = _controller != null;
        }

        private void OnDestroy()
        {
            // Leaves the inventory events and the static SettingsChanged event, which would
            // otherwise keep calling into the destroyed component.
            Unsubscribe();
        }
    }
}
