/*
 * Two animation kinds with explicit values: Loop is 0 and Swing is 1.
 */
namespace GALVOTEC.Token
{
    enum AnimeType
    {
        Loop = 0,
        Swing = 1,
    }
}
