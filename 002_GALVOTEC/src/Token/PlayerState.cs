/*
 * Four player states, implicitly numbered 0 to 3 in declaration order.
 */
namespace GALVOTEC.Token
{
    enum PlayerState
    {
        All,
        HandOnly,
        FootOnly,
        GotAll,
    }
}
