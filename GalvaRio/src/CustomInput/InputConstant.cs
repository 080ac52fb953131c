/*
 * Shared names and numbers for the input system: action names, the default sorting layer name, the
 * key click time limit, the axis id range and the rule for naming an axis.
 */
using UnityEngine;

namespace GalvaRio.CustomInput
{
    public static class InputConstant
    {
        public const string Name_DefaultSortingLayer = "Default";

        #region 定义的Action名称
        public const string Key_Confirm_UnityDefault = "Fire1";
        public const string Key_Confirm = "Confirm";
        public const string Key_Back = "Back";
        public const string Key_Grab = "Grab";
        #endregion

        #region 定义的Key触发Action事件的时间阈值
        public const float Key_Input_ClickTime = 0.35f;
        public const bool Key_Input_ClickTime_Unlimit = true;
        #endregion
        public const int Axis_Count_Min = 1;
        public const int Axis_Count_Max = 28;
        /// <summary>
        /// For example, id 3 gives "InputAxis_3", the name AxisInputDevice passes to Input.GetAxis.
        /// </summary>
        public static string Axis_Name_ID(int i) { return "InputAxis_" + i; }
    }
}
