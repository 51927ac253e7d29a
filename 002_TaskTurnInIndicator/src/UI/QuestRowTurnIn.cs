using System.Collections.Generic;
using EFT.Quests;
using EFT.UI;
using HarmonyLib;
using TaskTurnInIndicator.Eft;
using TaskTurnInIndicator.Logging;
using UnityEngine;
using UnityEngine.UI;

namespace TaskTurnInIndicator.UI
{
    /// <summary>
    /// Adds the turn-in icon to one row of the Trading > trader > Tasks list,
    /// next to its 'Completed' status line.
    /// </summary>
    internal sealed class QuestRowTurnIn : MonoBehaviour
    {
        /// <summary>
        /// Reads the private _questController of the list view that holds the row. The accessor is
        /// built once for all rows.
        /// </summary>
        private static readonly AccessTools.FieldRef<QuestsListView, QuestController> QuestControllerRef =
            AccessTools.FieldRefAccess<QuestsListView, QuestController>("_questController");

        private const float IconSize = 26f;

        private QuestListItem _row;
        private Quest _quest;
        private QuestController _controller;

        private readonly List<ConditionProgressChecker> _checkers = new List<ConditionProgressChecker>();
        private bool _statusTextHidden;

        private Image _icon;
        private HoverTooltipArea _tooltip;

        internal static QuestRowTurnIn For(QuestListItem row)
        {
            return row == null ? null : row.GetComponent<QuestRowTurnIn>();
        }

        /// <summary>
        /// QuestListItem.UpdateView already handles everything that affects a task
        /// row, so the listener only needs the quest, which is stable for the life
        /// of the row. Recycled rows are rebound by calling this again.
        /// </summary>
        internal static void Attach(QuestListItem row, Quest quest)
        {
            if (row == null || quest == null)
            {
                return;
            }

            // includeInactive matters because Init can run while the list's parents are still
            // inactive.
            QuestsListView list = row.GetComponentInParent<QuestsListView>(includeInactive: true);
            QuestController controller = list != null ? QuestControllerRef(list) : null;
            if (controller == null)
            {
                TurnInLog.WarnOnce("row-controller",
                    "A trader task row has no quest controller; its turn-in icon is disabled.");
                return;
            }

            // Reuses the component on recycled rows, so a row never carries two icons.
            QuestRowTurnIn indicator = row.GetComponent<QuestRowTurnIn>() ?? row.gameObject.AddComponent<QuestRowTurnIn>();
            indicator.Bind(row, quest, controller);
        }

        private void Bind(QuestListItem row, Quest quest, QuestController controller)
        {
            // Detaches from the previous quest's checkers before the fields are replaced. It also
            // keeps SettingsChanged from being subscribed twice.
            Unsubscribe();

            _row = row;
            _quest = quest;
            _controller = controller;

            EnsureIcon();
            Subscribe();
            Refresh();
        }

        internal void Refresh()
        {
            // _icon stays null when the sprite or the row's status line is missing. That row then
            // never shows an icon and its status line is never touched.
            if (_icon == null)
            {
                return;
            }

            bool enabled = Plugin.ShowOnTaskRows.Value;
            bool show = false;
            try
            {
                // A throwing check leaves show false, so the icon hides. The warning is logged
                // once per quest id.
                show = enabled && HandoverCheck.CanHandoverAnyItems(_controller, _quest);
            }
            catch (System.Exception ex)
            {
                TurnInLog.WarnOnce("row-check:" + _quest?.Id,
                    $"Checking turn-ins for quest '{_quest?.Id}' failed: {ex.Message}");
            }

            if (show)
            {
                // The text is fetched every time the icon is shown, not once when it is created.
                _tooltip.SetMessageText(TurnInText.Get(), true);
            }

            _icon.gameObject.SetActive(show);

            // The icon carries the same information, so the status line stops
            // saying 'Completed' once it is there.
            if (show != _statusTextHidden)
            {
                _row._status.enabled = !show;
                _statusTextHidden = show;
            }

            // The other mod's icon beside the locked icon is hidden only while the row option is
            // on. When it is off, that icon is left alone.
            if (enabled && _row._lockedIcon != null)
            {
                UiFixesCompat.HideHandInIcon(_row._lockedIcon.transform.parent, UiFixesCompat.RowIcon);
            }
        }

        private void EnsureIcon()
        {
            Sprite sprite = TurnInSprite.TaskRow;
            if (_icon != null || sprite == null || _row._status == null)
            {
                return;
            }

            var iconObject = new GameObject("TurnInIcon",
                typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            RectTransform rect = (RectTransform)iconObject.transform;
            // Status line, not the row: QuestListItem rebuilds its horizontal layout
            // group on every UpdateView, which would squeeze the area text around
            // this icon and move it.
            rect.SetParent(_row._status.transform, false);
            // The icon's right edge sits on the status line's right edge, vertically centred, as a
            // 26 by 26 box.
            rect.anchorMin = new Vector2(1f, 0.5f);
            rect.anchorMax = new Vector2(1f, 0.5f);
            rect.pivot = new Vector2(1f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = new Vector2(IconSize, IconSize);

            _icon = iconObject.GetComponent<Image>();
            _icon.sprite = sprite;
            _icon.preserveAspect = true;
            // Must receive raycasts, or hovering never reaches the tooltip area.
            _icon.raycastTarget = true;

            _tooltip = iconObject.AddComponent<HoverTooltipArea>();

            // Starts hidden. Only Refresh decides whether it shows.
            iconObject.SetActive(false);
        }

        private void Subscribe()
        {
            if (_quest.ProgressCheckers != null)
            {
                foreach (KeyValuePair<Condition, ConditionProgressChecker> pair in _quest.ProgressCheckers)
                {
                    // Only hand-in conditions are listened to. Other quest changes reach the row
                    // through the UpdateView patch.
                    if (pair.Value != null && pair.Key is IConditionHandoverItem)
                    {
                        pair.Value.OnConditionChanged += OnHandoverConditionChanged;
                        _checkers.Add(pair.Value);
                    }
                }
            }

            Plugin.SettingsChanged += Refresh;
        }

        private void Unsubscribe()
        {
            foreach (ConditionProgressChecker checker in _checkers)
            {
                checker.OnConditionChanged -= OnHandoverConditionChanged;
            }

            _checkers.Clear();
            Plugin.SettingsChanged -= Refresh;
        }

        private void OnHandoverConditionChanged(ConditionProgressChecker checker)
        {
            Refresh();
        }

        private void OnEnable()
        {
            // UpdateView runs while the list view is building its rows, i.e. while
            // the whole list is being laid out, so the ancestors can be inactive at
            // that moment. Sync again once the list is actually shown.
            if (_quest != null)
            {
                Refresh();
            }
        }

        private void OnDestroy()
        {
            // The checker events and the static SettingsChanged would otherwise keep calling
            // Refresh on a destroyed row.
            Unsubscribe();
        }
    }
}
