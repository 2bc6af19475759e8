/*
 * Six combo states, implicitly numbered 0 to 5 in declaration order.
 */
namespace GALVOTEC.Token
{
    enum Combo
    {
        NONE,

        FIRST,
        SECOND,
        THIRD,

        FIRST_END,
        SECOND_END,
    }
}
