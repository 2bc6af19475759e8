/*
 * Names seven gamepad buttons with fixed integer values from 0 to 6.
 */
namespace GALVOTEC.Input
{
    /// <summary>
    /// ボタンの名前
    /// </summary>
    public enum PadButton
    {
        A = 0,
        B = 1,
        X = 2,
        Y = 3,
        LeftShoulder = 4,
        RightShoulder = 5,
        Start = 6
    }
}
