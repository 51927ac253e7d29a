using UnityEngine;

namespace TaskTurnInIndicator.UI
{
    internal static class UiFixesCompat
    {
        internal const string RowIcon = "AvailableHandInIcon";
        internal const string PortraitIcon = "AvailableHandInQuests";

        /// <summary>
        /// Stops another mod's own 'Available to hand in' icon showing where ours is.
        /// </summary>
        internal static void HideHandInIcon(Transform parent, string name)
        {
            // Find looks only at direct children with that exact name. A null parent or a missing
            // child does nothing.
            Transform icon = parent != null ? parent.Find(name) : null;
            if (icon != null && icon.gameObject.activeSelf)
            {
                icon.gameObject.SetActive(false);
            }
        }
    }
}
