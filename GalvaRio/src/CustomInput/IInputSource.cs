namespace GalvaRio.CustomInput
{
    /// <summary>
    /// T is limited to InputReaction, so a source binds only reactions of its matching kind.
    /// </summary>
    public interface IInputSource<T> where T : InputReaction
    {
        /// <summary>
        /// 绑定回调对象，使当前输入将发送事件到回调对象
        /// </summary>
        /// <param name="reaction">回调对象实例</param>
        void BindReaction(T reaction);

        /// <summary>
        /// 解除绑定回调对象
        /// </summary>
        /// <param name="reaction">回调对象实例</param>
        void UnbindReaction(T reaction);
    }
}
