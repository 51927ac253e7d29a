// Stand-in for the game client's own classes (EFT.*): quests and their conditions, the player's
// inventory, traders, and the trader screen's views that the plug-in patches. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using EFT.InventoryLogic;
using EFT.Profile;
using EFT.Quests;
using UnityEngine;
using UnityEngine.UI;

namespace EFT
{
    public static class LocalizationExtensions
    {
        /// <summary>The locale's text for the key, or the key itself when the locale lacks it.</summary>
        public static string Localized(this string key) => UI.LocalizationManager.Instance.Strings.TryGetValue(key, out string text) ? text : key;
    }
}

namespace EFT.Profile
{
    public class TraderInfo
    {
        public string Id { get; set; }
        public bool Available { get; set; }
    }
}

namespace EFT.Quests
{
    public enum EQuestStatus
    {
        Locked,
        AvailableForStart,
        Started,
        AvailableForFinish,
        Success,
    }

    public class Condition
    {
        public string id;
        public double value;

        /// <summary>The ids of the quest's conditions that must be done before this one shows.</summary>
        public string[] visibilityConditions = new string[0];
    }

    public class ConditionItem : Condition
    {
        public string[] target;
    }

    public interface IConditionHandoverItem
    {
    }

    public class ConditionHandoverItem : ConditionItem, IConditionHandoverItem
    {
    }

    public class ConditionWeaponAssembly : ConditionHandoverItem
    {
    }

    public class ConditionProgressChecker
    {
        private double _currentValue;

        public event Action<ConditionProgressChecker> OnConditionChanged;

        public double CurrentValue
        {
            get => _currentValue;
            set
            {
                _currentValue = value;
                OnConditionChanged?.Invoke(this);
            }
        }
    }

    public class Quest
    {
        public string Id { get; set; }
        public string TraderId { get; set; }
        public EQuestStatus QuestStatus { get; set; }
        public Dictionary<Condition, ConditionProgressChecker> ProgressCheckers { get; } = new Dictionary<Condition, ConditionProgressChecker>();

        public bool IsConditionDone(Condition condition) => ProgressCheckers.TryGetValue(condition, out ConditionProgressChecker checker) && checker.CurrentValue >= condition.value;

        /// <summary>Throws when a visibility condition is not one of the quest's.</summary>
        public bool CheckVisibilityStatus(Condition condition) =>
            condition.visibilityConditions.All(id => IsConditionDone(ProgressCheckers.Keys.First(other => other.id == id)));
    }

    public class QuestCollection : List<Quest>
    {
        public IEnumerable<Quest> GetQuests(string traderId) => this.Where(quest => quest.TraderId == traderId);
    }

    public class Profile
    {
        public Inventory Inventory { get; set; }
    }

    public class QuestController
    {
        public QuestCollection Quests { get; set; }
        public bool FromServer { get; set; }
        public Profile Profile { get; set; }
        public InventoryController InventoryController { get; set; }
    }

    public static class ConditionsConnectorsManager<T>
    {
        /// <summary>The player's items, anywhere, whose template the condition targets.</summary>
        public static IEnumerable<Item> GetItemsForConditionIEnumerable(Inventory inventory, ConditionItem condition) =>
            inventory.GetPlayerItems(EPlayerItems.All).Where(item => condition.target.Contains(item.TemplateId));
    }
}

namespace EFT.InventoryLogic
{
    [Flags]
    public enum EPlayerItems
    {
        Equipment = 1,
        Pockets = 2,
        Stash = 4,
        SortingTable = 8,
        All = 15,
    }

    public class Item
    {
        public string TemplateId { get; set; }
        public EPlayerItems Area { get; set; }
        public int StackObjectsCount { get; set; } = 1;
    }

    public class Inventory
    {
        public List<Item> Items { get; } = new List<Item>();

        public IEnumerable<Item> GetPlayerItems(EPlayerItems areas) => Items.Where(item => (item.Area & areas) != 0);

        /// <summary>The items whose template the condition targets, each one assembly.</summary>
        public static IEnumerable<Item> GetWeaponAssembly(IEnumerable<Item> items, ConditionWeaponAssembly condition, bool onlyFoundInRaid) =>
            items.Where(item => condition.target.Contains(item.TemplateId));
    }

    public enum CommandStatus
    {
        Begin,
        Succeed,
        Failed,
    }

    public class AddItemEventArgs
    {
        public CommandStatus Status { get; set; }
    }

    public class RemoveItemEventArgs
    {
        public CommandStatus Status { get; set; }
    }

    public class RefreshItemEventArgs
    {
    }

    public class InventoryController
    {
        public Inventory Inventory { get; set; }

        public event Action<AddItemEventArgs> AddItemEvent;
        public event Action<RemoveItemEventArgs> RemoveItemEvent;
        public event Action<RefreshItemEventArgs> RefreshItemEvent;

        public void AddItem(string templateId, EPlayerItems area)
        {
            Inventory.Items.Add(new Item { TemplateId = templateId, Area = area });
            AddItemEvent?.Invoke(new AddItemEventArgs { Status = CommandStatus.Succeed });
        }

        /// <summary>Takes one from a stack of the template, or the whole item; fails when the player has none.</summary>
        public void RemoveItem(string templateId)
        {
            Item item = Inventory.Items.FirstOrDefault(candidate => candidate.TemplateId == templateId);
            if (item != null && item.StackObjectsCount > 1)
            {
                item.StackObjectsCount--;
                RefreshItemEvent?.Invoke(new RefreshItemEventArgs());
                return;
            }

            bool removed = Inventory.Items.Remove(item);
            RemoveItemEvent?.Invoke(new RemoveItemEventArgs { Status = removed ? CommandStatus.Succeed : CommandStatus.Failed });
        }
    }
}

namespace EFT.UI
{
    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        public string Culture { get; set; } = "en";
        public Dictionary<string, string> Strings { get; } = new Dictionary<string, string>();
    }

    public class HoverTooltipArea : MonoBehaviour
    {
        public string Text { get; private set; }

        public void SetMessageText(string text, bool isUnique)
        {
            Text = text;
        }
    }

    public class QuestsListView : MonoBehaviour
    {
        private QuestController _questController;

        /// <summary>Makes a row per quest from the row template, under this view.</summary>
        public void Show(QuestController questController, IEnumerable<Quest> quests, QuestListItem rowTemplate)
        {
            _questController = questController;
            foreach (Quest quest in quests)
            {
                QuestListItem row = Instantiate(rowTemplate.gameObject, transform, false).GetComponent<QuestListItem>();
                row.Init(quest);
                row.UpdateView();
            }
        }
    }

    public class QuestListItem : MonoBehaviour
    {
        public Text _status;
        public GameObject _lockedIcon;

        public Quest Quest { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Init(Quest quest)
        {
            Quest = quest;
        }

        /// <summary>The status line names the quest's status; the lock shows while the quest is locked.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateView()
        {
            _status.text = Quest.QuestStatus.ToString();
            _lockedIcon.SetActive(Quest.QuestStatus == EQuestStatus.Locked);
        }
    }

    public class TraderAvatar : MonoBehaviour
    {
        public GameObject _availableToStartQuestsIcon;

        private TraderInfo _trader;
        private QuestController _questController;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show(TraderInfo trader, QuestController questController)
        {
            _trader = trader;
            _questController = questController;
            UpdateConditionalStatus();
        }

        /// <summary>The checkmark shows while an available trader has a quest to start.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateConditionalStatus()
        {
            _availableToStartQuestsIcon.SetActive(_trader.Available && _questController.Quests.GetQuests(_trader.Id).Any(quest => quest.QuestStatus == EQuestStatus.AvailableForStart));
        }
    }
}
