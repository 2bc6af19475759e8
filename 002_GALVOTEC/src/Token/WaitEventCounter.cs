/*
 * Provides an invisible, non-colliding, stationary token that waits a duration in milliseconds,
 * converted to frames, then signals its EventQueue once and removes itself with Die.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GALVOTEC.Token
{
    class WaitEventCounter : Actuator
    {
        int WaitFrame;
        int PassedFrame;
        public WaitEventCounter(EventQueue queue, int milisecond)
        {
            OrderQueue = queue;
            // For example, 250 ms at 60 FPS gives 15 frames. A duration shorter than one frame
            // gives 0, which signals on the first Rootine.
            WaitFrame = (int)(milisecond / 1000f * Constants.ConstDict["FPS"]);
            PassedFrame = 0;
            SkipCollision = true;
            SkipDraw = true;
            SkipMove = true;
        }

        public override void Rootine()
        {
            // The signal and Die come on call WaitFrame + 1, because the increment and the check
            // happen on separate calls.
            if (PassedFrame == WaitFrame)
            {
                if (OrderQueue != null)
                {
                    EventManager.GoSign(OrderQueue.ID);
                    OrderQueue = null;
                }
                Die();
            }
            else
            {
                PassedFrame++;
            }
        }
    }
}
