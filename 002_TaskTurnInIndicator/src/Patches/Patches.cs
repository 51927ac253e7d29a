/*
 * Hooks four game UI methods with Harmony postfixes so the turn-in icons are created when a task
 * row or trader portrait is set up, and recomputed whenever the game refreshes it. The Init and
 * Show postfixes attach or rebind an indicator component; the UpdateView and
 * UpdateConditionalStatus postfixes only refresh one that already exists. Each postfix catches and
 * logs its own exceptions so a failure in the icon logic does not escape into the patched game
 * method.
 */
using System.Reflection;
using EFT.Profile;
using EFT.Quests;
using EFT.UI;
using HarmonyLib;
using SPT.Reflection.Patching;
using TaskTurnInIndicator.Logging;
using TaskTurnInIndicator.UI;

namespace TaskTurnInIndicator.Patches
{
    internal sealed class QuestListItemInitPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod()
        {
            // DeclaredMethod looks only at methods declared on QuestListItem itself, not inherited
            // ones.
            return AccessTools.DeclaredMethod(typeof(QuestListItem), nameof(QuestListItem.Init));
        }

        /// <summary>
        /// Harmony fills __instance and quest by name, so quest has to match the parameter name of
        /// Init.
        /// </summary>
        [PatchPostfix]
        private static void Postfix(QuestListItem __instance, Quest quest)
        {
            try
            {
                QuestRowTurnIn.Attach(__instance, quest);
            }
            catch (System.Exception ex)
            {
                TurnInLog.Error("QuestListItem.Init postfix failed", ex);
            }
        }
    }

    internal sealed class QuestListItemUpdateViewPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod()
        {
            return AccessTools.DeclaredMethod(typeof(QuestListItem), nameof(QuestListItem.UpdateView));
        }

        /// <summary>
        /// Priority.Last runs this after other postfixes on UpdateView, so the status text and the
        /// other mod's hand-in icon end up in the state Refresh sets.
        /// </summary>
        [PatchPostfix]
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(QuestListItem __instance)
        {
            try
            {
                // For returns null for a row that Init never attached to, and that row is then
                // skipped.
                QuestRowTurnIn.For(__instance)?.Refresh();
            }
            catch (System.Exception ex)
            {
                TurnInLog.Error("QuestListItem.UpdateView postfix failed", ex);
            }
        }
    }

    internal sealed class TraderAvatarShowPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod()
        {
            return AccessTools.DeclaredMethod(typeof(TraderAvatar), nameof(TraderAvatar.Show));
        }

        /// <summary>
        /// trader and questController are bound by name from the arguments of Show.
        /// </summary>
        [PatchPostfix]
        private static void Postfix(TraderAvatar __instance, TraderInfo trader, QuestController questController)
        {
            try
            {
                TraderAvatarTurnIn.Attach(__instance, trader, questController);
            }
            catch (System.Exception ex)
            {
                TurnInLog.Error("TraderAvatar.Show postfix failed", ex);
            }
        }
    }

    internal sealed class TraderAvatarUpdateStatusPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod()
        {
            return AccessTools.DeclaredMethod(typeof(TraderAvatar), nameof(TraderAvatar.UpdateConditionalStatus));
        }

        [PatchPostfix]
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(TraderAvatar __instance)
        {
            try
            {
                TraderAvatarTurnIn.For(__instance)?.Refresh();
            }
            catch (System.Exception ex)
            {
                TurnInLog.Error("TraderAvatar.UpdateConditionalStatus postfix failed", ex);
            }
        }
    }
}
