/*
 * Drives a Dropdown's popup list from SelectableWrapper.Click: each confirm opens the list if
 * dropdownShowing is false and closes it otherwise. The flag is set by every Show or Hide made
 * here and cleared when a value is picked. When the Dropdown is a ModifiedDropdownUI, the flag is
 * also copied from its OnDropdownShowEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using GalvaRio.UI;

namespace GalvaRio.CustomInput.Wrapper
{
    [RequireComponent(typeof(Dropdown))]
    public class DropdownWrapper : SelectableWrapper
    {
        public bool dropdownShowing { get; private set; }   // 弹出是否正在显示中

        private Dropdown dropdown => (Dropdown) selectable;

        protected override void Awake()
        {
            base.Awake();

            // Picking an option closes the list and clears the flag; the listener is removed again
            // in OnDestroy.
            dropdown.onValueChanged.AddListener(DropdownValueChanged);

            dropdownShowing = false;

            if (dropdown is ModifiedDropdownUI)
                ((ModifiedDropdownUI)dropdown).OnDropdownShowEvent += DropdownShowChanged;
        }

        private void OnDestroy()
        {
            // The null check covers a Dropdown that was already destroyed before this component.
            if (dropdown != null)
                dropdown.onValueChanged.RemoveListener(DropdownValueChanged);

            if (dropdown is ModifiedDropdownUI)
                ((ModifiedDropdownUI)dropdown).OnDropdownShowEvent -= DropdownShowChanged;
        }

        /// <summary>
        /// Perform a confirm on this selectable
        /// So obj open close list
        /// </summary>
        protected override void PerformConfirm()
        {
            base.PerformConfirm();

            // Toggles from the tracked flag, not from the list's real visibility, so the flag must
            // stay in step with it.
            SetShowDropdownList(!dropdownShowing);
        }

        /// <summary>
        /// 组件Value发生改变了时候隐藏列表
        /// </summary>
        /// <param name="newValue"></param>
        protected void DropdownValueChanged(int newValue)
        {
            dropdown.Hide();
            dropdownShowing = false;
        }

        /// <summary>
        /// 设置弹出列表显示状态
        /// </summary>
        /// <param name="show"></param>
        public void SetShowDropdownList(bool show)
        {
            if (!show)
            {
                dropdown.Hide();
                dropdownShowing = false;
            }
            else
            {
                dropdown.Show();
                dropdownShowing = true;
            }
        }

        private void DropdownShowChanged(bool show) => dropdownShowing = show;
    }
}
