/*
 * Animates a float between offValue and onValue to switch something on or off, leaving subclasses
 * to render each value through UpdateValue. Switch starts a per-frame coroutine that moves the
 * value toward its target with GetNextValue. The coroutine flips isOn once a threshold range is
 * reached and snaps to the target inside a small dead zone. When the object is inactive or an
 * immediate switch is requested, the value jumps straight to the target. ResetOnEnableDisable
 * decides whether the value resets to defaultStatus on every enable and disable or only once at
 * Start.
 */
using UnityEngine;
using System.Collections;

namespace GalvaRio.ExComponent
{
    public abstract class SimpleSwitchAnimationBase : MonoBehaviour
    {
        #region 变量

        /// <summary>
        /// 仅当当前动画obj隐藏时启效
        /// true - 切换obj时重置value状态到defaultStatus指定的状态
        /// false - 切换obj时恢复隐藏前的value状态
        /// </summary>
        [SerializeField] protected bool ResetOnEnableDisable = true;
        /// <summary>
        /// Handle of the running switch coroutine, null when idle; Switch stops it before starting
        /// another, so two runs never fight over currentValue.
        /// </summary>
        private Coroutine runningCoroutine;

        /// <summary>
        /// 当为Ture时变更value显示关闭动画
        /// 当为false时则变更value显示开启动画
        /// </summary>
        public bool isOn { get; private set; }

        /// <summary>
        /// 是否正在进行动画播放中
        /// </summary>
        public bool isDoingAnim => !gameObject.activeInHierarchy ? false : (runningCoroutine != null);

        /// <summary>
        /// 当前动画value
        /// </summary>
        protected float currentValue { get; private set; }

        /// <summary>
        /// 用于设置动画的值用于表现动画的效果
        /// </summary>
        /// <param name="value"></param>
        protected abstract void UpdateValue(float value);

        /// <summary>
        /// 当动画开启时所设置的value
        /// </summary>
        protected virtual float onValue => 1f;

        /// <summary>
        /// 当动画关闭时所设置的value
        /// </summary>
        protected virtual float offValue => 0f;

        /// <summary>
        /// value改变的速度
        /// </summary>
        protected virtual float valueSpeed => 12f;

        /// <summary>
        /// 开启状态改变时value的阈值
        /// 如thresholdStatusOn及thresholdStatusOff都为1则播放到主要动画时改变状态
        /// 假如开启状态是onValue = 1, offValue = 0 时的thresholdStatusOn = 0.5f, 则value到0.5时将改为开启状态
        /// </summary>
        protected virtual float thresholdStatusOn => 1f;

        /// <summary>
        /// 见：thresholdStatusOn
        /// </summary>
        protected virtual float thresholdStatusOff => 1f;

        /// <summary>
        /// 预设状态
        /// </summary>
        protected virtual bool defaultStatus => false;

        /// <summary>
        /// value到达一定误差时将变更到指定value(一般用于不可见对象)
        /// </summary>
        private float valueDeadZone => Mathf.Abs(onValue - offValue) * 0.02f;

        #endregion

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
            // When resets happen on enable and disable, OnEnable has already set the value;
            // otherwise the only reset happens here, and later disables keep the value.
            if (!ResetOnEnableDisable)
                ResetValue();
        }

        protected virtual void OnEnable()
        {
            if (ResetOnEnableDisable)
                ResetValue();
        }

        protected virtual void OnDisable()
        {
            // Deactivating the GameObject stops its coroutines, so the stale handle is dropped,
            // keeping isDoingAnim and the next Switch in step.
            runningCoroutine = null;
            if (ResetOnEnableDisable)
                ResetValue();
        }

        protected virtual void SetOnOffStatus(bool status)
        {
            isOn = status;
        }

        protected void ResetValue()
        {
            SetOnOffStatus(defaultStatus);
            currentValue = defaultStatus ? onValue : offValue;
            UpdateValue(currentValue);
        }

        /// <summary>
        /// 切换显示
        /// </summary>
        /// <param name="statusOnOff">true - 准备显示动画关闭     false - 准备显示动画开启</param>
        /// <param name="immediate">true - 即时切换</param>
        public void Switch(bool statusOnOff, bool immediate = false)
        {
            if (runningCoroutine != null)
                StopCoroutine(runningCoroutine);

            // StartCoroutine can't run on an inactive GameObject, so inactive objects always take
            // the immediate path.
            if (gameObject.activeInHierarchy && !immediate)
                runningCoroutine = StartCoroutine(Switch_Coroutine(statusOnOff));
            else
            {
                Switch_Immediately(statusOnOff);
                runningCoroutine = null;
            }
        }

        private IEnumerator Switch_Coroutine(bool statusOnOff)
        {
            var targetValue = statusOnOff ? onValue : offValue;
            // The target and threshold are read before Switch_Begin runs.
            var targetThreshold = (statusOnOff == true ? thresholdStatusOn : thresholdStatusOff);
            var thresholdReached = false;

            Switch_Begin(statusOnOff);

            // The first step happens one frame after Switch is called.
            yield return null;

            // With the defaults, the dead zone is |1 - 0| * 0.02 = 0.02. At 60 fps the Lerp closes
            // 12 * 1/60 = 20% of the gap per frame, so going from 0 to 1 takes 18 steps (0.8^18 ≈
            // 0.018) before the snap.
            while (Mathf.Abs(currentValue - targetValue) > valueDeadZone)
            {
                currentValue = GetNextValue(currentValue, targetValue);

                UpdateValue(currentValue);

                if (!thresholdReached)
                {
                    // isOn flips the first time the value lies between the target and the
                    // threshold. With the default thresholds of 1, switching on (target 1) needs
                    // the value to be exactly 1, which usually only the snap below gives.
                    // Switching off (target 0) accepts any value in 0..1, so isOn turns false on
                    // the first step.
                    if (currentValue >= Mathf.Min(targetValue, targetThreshold) &&
                        currentValue <= Mathf.Max(targetValue, targetThreshold))
                    {
                        thresholdReached = true;
                        SetOnOffStatus(statusOnOff);
                    }
                }
                yield return null;
            }

            // Snaps across the leftover dead-zone gap and sets isOn if the threshold range was
            // never hit.
            if (currentValue != targetValue)
            {
                currentValue = targetValue;
                UpdateValue(currentValue);

                if (!thresholdReached)
                {
                    thresholdReached = true;
                    SetOnOffStatus(statusOnOff);
                }
            }

            runningCoroutine = null;
        }

        /// <summary>
        /// 开始播放动画时，子类可以通过此方法重设置动画相关参数如动画最终value等
        /// </summary>
        /// <param name="statusOnOff"></param>
        protected virtual void Switch_Begin(bool statusOnOff)
        { }

        /// <summary>
        /// 即时切换动画
        /// </summary>
        /// <param name="statusOnOff"></param>
        private void Switch_Immediately(bool statusOnOff)
        {
            currentValue = statusOnOff ? onValue : offValue;
            UpdateValue(currentValue);
            SetOnOffStatus(statusOnOff);
        }

        /// <summary>
        /// 根据速度计算动画的value是用逐渐逼近targetValue
        /// 子类可以重写此方法实现其他过渡放方式
        /// </summary>
        /// <param name="currentValue"></param>
        /// <param name="targetValue"></param>
        /// <returns></returns>
        protected virtual float GetNextValue(float currentValue, float targetValue)
        {
            // Mathf.Lerp clamps its factor to 1, so a long frame (a smoothDeltaTime of 1/12 s or
            // more at speed 12) lands right on the target.
            return Mathf.Lerp(currentValue, targetValue, valueSpeed * Time.smoothDeltaTime);
        }
    }
}
