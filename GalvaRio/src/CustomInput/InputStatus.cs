/*
 * Key or button input phases; empty is first, so it is the default value.
 */
namespace GalvaRio.CustomInput
{
    public enum InputStatus
    {
        empty,
        down,       // 按下
        hold,       // 持续按下
        up          // 弹起
    }
}
