using GalvaRio.CustomInput;

namespace GalvaRio.CustomInput
{
    /// <summary>
    /// Keys are named by string. Down and up report transitions, while hold stays true as long as
    /// the key is pressed.
    /// </summary>
    public interface IKeyInputProcessor
    {
        /// <summary>
        /// 按键按下
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        bool GetKeyDown(string keyName);

        /// <summary>
        /// 按键鼠标弹起
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        bool GetKeyUp(string keyName);

        /// <summary>
        /// 按键(鼠标)持续按下
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        bool GetKeyHold(string keyName);
    }
}
