using System;
using EFT;
using EFT.UI;

namespace TaskTurnInIndicator.Eft
{
    /// <summary>
    /// The tooltip the icons show, in the right language.
    /// </summary>
    internal static class TurnInText
    {
        private const string LocaleKey = "Trading/QuestStatus/HandoverAvailable";

        internal static string Get()
        {
            try
            {
                string text = LocaleKey.Localized();
                // A key that does not resolve comes back empty or as the key itself, and both
                // count as missing.
                if (!string.IsNullOrEmpty(text) && text != LocaleKey)
                {
                    return text;
                }

                // The key did not resolve; fall back to a fixed text per language.
                string culture = LocalizationManager.Instance.Culture;
                // Matches any culture starting with "ru", ignoring case.
                if (!string.IsNullOrEmpty(culture) && culture.StartsWith("ru", StringComparison.OrdinalIgnoreCase))
                {
                    return "Можно передать";
                }
            }
            catch (Exception)
            {
                // No localization service yet.
            }

            // English is used for every other culture, and also when the localization call throws.
            return "Turn-in available";
        }
    }
}
