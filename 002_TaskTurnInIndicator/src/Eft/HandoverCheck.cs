/*
 * Answers whether the local player could hand items in for a quest right now. It walks a trader's
 * quests down to each visible item condition and counts matching items in the inventory.
 * TraderHasHandover loops over the quests into CanHandoverAnyItems, which picks the hand-in and
 * weapon-assembly conditions and passes each one to CanHandoverItems. That method works out how
 * many items are still needed and hands off to one of two counting helpers. Each level returns
 * false on missing input instead of throwing, and each loop stops at the first condition that is
 * satisfied.
 */
using System.Collections.Generic;
using EFT.InventoryLogic;
using EFT.Quests;

namespace TaskTurnInIndicator.Eft
{
    /// <summary>
    /// Decides whether the items a quest asks for can be handed in right now.
    /// </summary>
    internal static class HandoverCheck
    {
        /// <summary>
        /// True if at least one of the trader's quests has a turn-in that can be
        /// made right now.
        /// </summary>
        internal static bool TraderHasHandover(QuestController controller, string traderId)
        {
            // With no controller, no quest book or an empty trader id there is nothing to check,
            // so the trader counts as having no turn-in.
            if (controller?.Quests == null || string.IsNullOrEmpty(traderId))
            {
                return false;
            }

            foreach (Quest quest in controller.Quests.GetQuests(traderId))
            {
                // Stops at the first quest with a possible turn-in, so the remaining quests are
                // not checked.
                if (CanHandoverAnyItems(controller, quest))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True if any visible hand-in or weapon-assembly condition of a started
        /// quest can be handed in.
        /// </summary>
        internal static bool CanHandoverAnyItems(QuestController controller, Quest quest)
        {
            // Only started quests qualify, and a controller with FromServer set is always answered
            // with false.
            if (controller == null || controller.FromServer || quest == null || quest.QuestStatus != EQuestStatus.Started || quest.ProgressCheckers == null)
            {
                return false;
            }

            foreach (KeyValuePair<Condition, ConditionProgressChecker> pair in quest.ProgressCheckers)
            {
                Condition condition = pair.Key;
                if (condition == null || !quest.CheckVisibilityStatus(condition))
                {
                    continue;
                }

                // The type test is exact, so subclasses of either condition type are skipped. A
                // hand-in item condition is checked as partial, where one item is enough; a weapon
                // assembly is checked against the full remaining count.
                System.Type conditionType = condition.GetType();
                bool partial = conditionType == typeof(ConditionHandoverItem);
                if (!partial && conditionType != typeof(ConditionWeaponAssembly))
                {
                    continue;
                }

                if (CanHandoverItems(controller, quest, (ConditionItem)condition, partial))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True if the player carries enough items for the condition.
        /// </summary>
        internal static bool CanHandoverItems(QuestController controller, Quest quest, ConditionItem condition, bool partialHandover)
        {
            if (controller == null || controller.FromServer || quest == null || !(condition is IConditionHandoverItem))
            {
                return false;
            }

            if (quest.QuestStatus != EQuestStatus.Started)
            {
                return false;
            }

            // A condition with no checker, or one already done, has nothing left to hand in.
            if (!quest.ProgressCheckers.TryGetValue(condition, out ConditionProgressChecker checker) || checker == null || quest.IsConditionDone(condition))
            {
                return false;
            }

            // A partial hand-in needs just one matching item; otherwise the amount still owed is
            // needed. For example, value 5 with CurrentValue 2 needs 3.
            double required = partialHandover ? 1 : condition.value - checker.CurrentValue;
            Inventory inventory = controller.Profile?.Inventory;
            if (inventory == null)
            {
                return false;
            }

            if (condition is ConditionWeaponAssembly conditionWeaponAssembly)
            {
                return HasEnoughWeaponAssemblies(inventory, conditionWeaponAssembly, required);
            }

            return HasEnoughHandoverItems(inventory, condition, required);
        }

        private static bool HasEnoughHandoverItems(Inventory inventory, ConditionItem condition, double required)
        {
            // Counts whole stacks. With 3 required, stacks of 2 and then 1 bring the count to 0,
            // and the method returns true on the second item.
            foreach (Item item in ConditionsConnectorsManager<Quest>.GetItemsForConditionIEnumerable(inventory, condition))
            {
                required -= item.StackObjectsCount;
                if (required <= 0)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool HasEnoughWeaponAssemblies(Inventory inventory, ConditionWeaponAssembly condition, double required)
        {
            // Only equipment, pockets and stash are searched for assembled weapons.
            IEnumerable<Item> items = inventory.GetPlayerItems(EPlayerItems.Equipment | EPlayerItems.Pockets | EPlayerItems.Stash);
            int count = 0;
            foreach (Item item in Inventory.GetWeaponAssembly(items, condition, false))
            {
                // Each matching assembly counts once, so with 2 required the loop returns on the
                // second match.
                if (++count >= required)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
