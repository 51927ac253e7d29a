/*
 * Entry point loaded by BepInEx. Awake binds the three settings and relays any change in this
 * plugin's config as the static SettingsChanged event that the icon components listen to. Unless
 * the master switch is off, it then enables the four Harmony patches. Enabled is read only here,
 * which is why changing it needs a restart, while the two display switches are read on each
 * refresh.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using SPT.Reflection.Patching;
using TaskTurnInIndicator.UI;

namespace TaskTurnInIndicator
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInProcess("EscapeFromTarkov.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.hj.taskturninindicator";
        public const string PluginName = "Task Turn in Indicator";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// Set first thing in Awake; the logging helpers check it for null, so anything logged
        /// before then is silently dropped.
        /// </summary>
        internal static ManualLogSource Log;

        private const string GENERAL_SECTION = "1. General";

        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<bool> ShowOnTaskRows;
        public static ConfigEntry<bool> ShowOnTraderPortraits;

        /// <summary>
        /// Invoked every time any of our settings changes.
        /// </summary>
        public static event System.Action SettingsChanged;

        private void Awake()
        {
            Log = Logger;

            Enabled = Config.Bind(
                GENERAL_SECTION, "Enabled", true,
                "Master switch. Takes effect after a restart; when off, the game is left completely untouched.");
            ShowOnTaskRows = Config.Bind(
                GENERAL_SECTION, "Show on Trader Task Rows", true,
                "Shows the turn-in icon on rows in Trading > trader > Tasks.");
            ShowOnTraderPortraits = Config.Bind(
                GENERAL_SECTION, "Show on Trader Portraits", true,
                "Shows the turn-in icon on trader portraits, under the new-task checkmark.");

            // Any change to any entry in this config raises SettingsChanged without saying which
            // entry changed; listeners simply refresh.
            Config.SettingChanged += (sender, args) =>
            {
                SettingsChanged?.Invoke();
            };

            // Returning here leaves every patch off, though the config entries and the relay above
            // are already set up.
            if (!Enabled.Value)
            {
                Log.LogInfo("[TaskTurnInIndicator] Switched off in the config");
                return;
            }

            // Each part enables on its own, so a change of the inspected method
            // in a later SPT version costs only that part.
            TryEnable("task row setup", () => new Patches.QuestListItemInitPatch().Enable());
            TryEnable("task row refresh", () => new Patches.QuestListItemUpdateViewPatch().Enable());
            TryEnable("trader portrait setup", () => new Patches.TraderAvatarShowPatch().Enable());
            TryEnable("trader portrait refresh", () => new Patches.TraderAvatarUpdateStatusPatch().Enable());

            Log.LogInfo($"{PluginName} is ready (SPT 4.1)");
        }

        /// <summary>
        /// One patch failing to enable must not take the rest down with it.
        /// </summary>
        private void TryEnable(string what, System.Action enable)
        {
            // Each patch is enabled inside its own try, so a failure keeps the patches before and
            // after it in place and logs only the exception message.
            try
            {
                enable();
            }
            catch (System.Exception ex)
            {
                Log.LogWarning($"[TaskTurnInIndicator] '{what}' patch failed, that part is off: {ex.Message}");
            }
        }
    }
}
