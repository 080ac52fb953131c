using System;
using UnityEngine;
using UnityEngine.UI;

namespace GalvaRio.UI
{
    /// <summary>
    /// Dropdown that reports its list opening (true) and closing (false), whatever opened or
    /// closed it: Show/Hide, the blocker, picking an item, cancel or disabling.
    /// </summary>
    public class ModifiedDropdownUI : Dropdown
    {
        public event Action<bool> OnDropdownShowEvent;

        private bool listShowing;

        protected override GameObject CreateDropdownList(GameObject template)
        {
            GameObject dropdownList = base.CreateDropdownList(template);
            SetListShowing(true);
            return dropdownList;
        }

        // Hide destroys the blocker at once and the list after its fade, so either ends the showing.
        protected override void DestroyBlocker(GameObject blocker)
        {
            base.DestroyBlocker(blocker);
            SetListShowing(false);
        }

        protected override void DestroyDropdownList(GameObject dropdownList)
        {
            base.DestroyDropdownList(dropdownList);
            SetListShowing(false);
        }

        private void SetListShowing(bool show)
        {
            // Listeners may call Hide again; the flag keeps that from raising a second event.
            if (listShowing == show)
                return;

            listShowing = show;
            OnDropdownShowEvent?.Invoke(show);
        }
    }
}
