/*
 * Draws a full-screen translucent overlay that can be faded toward DARK_ALPHA or back to clear,
 * and stays in the scene afterwards. Order converts a duration in milliseconds to frames and
 * records the direction. Each Rootine then raises PassedFrame and sets Alpha linearly; at the end
 * it pins the final alpha and signals the waiting EventQueue once. Draw tiles the fade texture
 * over the screen at that alpha and draws nothing while Alpha is 0.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GALVOTEC.Token
{
    class Dark : Actuator
    {
        /// <summary>
        /// HasOrder is never cleared, so after the first order the end branch in Rootine keeps
        /// reapplying the final alpha every frame.
        /// </summary>
        bool HasOrder;
        int WaitFrame;
        int PassedFrame;
        bool GetDark;
        /// <summary>
        /// Alpha holds a 0-255 value, assigned through byte casts in Rootine, that becomes the
        /// drawn color's alpha channel.
        /// </summary>
        float Alpha;
        public Dark()
        {
            // The token takes the size of the fade texture, which Draw uses as its tile size.
            Size = new Vector2(
                Resource.ImgManager.Texture[Resource.ImgName.fade].Width,
                Resource.ImgManager.Texture[Resource.ImgName.fade].Height
                );
            SkipCollision = true;
            SkipMove = true;
            Depth = 0f;
        }

        public override void Draw(SpriteBatch in_batch)
        {
            if (Alpha == 0f)
            {
                return;
            }

            //画面全域をカバーするタイル数
            int height_tile_num = (int)Math.Ceiling(Constants.ConstDict["SCREEN_HEIGHT"] / Size.Y);
            // Tile counts round up so partial tiles at the edges still get covered. For example,
            // an 800 px wide screen with a 256 px texture gives ceil(3.125) = 4 columns.
            int width_tile_num = (int)Math.Ceiling(Constants.ConstDict["SCREEN_WIDTH"] / Size.X);
            //タイルで画面を黒に染める
            Color color = Color.White;
            // Only the alpha byte of white is changed; the color channels stay at 255.
            color.A = (byte)Alpha;
            for (int h = 0; h < height_tile_num; h++)
            {
                for (int w = 0; w < width_tile_num; w++)
                {
                    in_batch.Draw(Resource.ImgManager.Texture[Resource.ImgName.fade],
                        new Vector2(Size.X * w, Size.Y * h), null, color, 0, new Vector2(0, 0), 1f,
                        SpriteEffects.None, Depth);
                }
            }
        }

        public override void Rootine()
        {
            if (HasOrder)
            {
                if (PassedFrame == WaitFrame)
                {
                    // The final alpha is set here too, for an order shorter than one frame.
                    Alpha = GetDark ? (byte)Constants.ConstDict["DARK_ALPHA"] : 0;
                    // Clearing OrderQueue after GoSign means later frames in this branch do not
                    // signal the event again.
                    if (OrderQueue != null)
                    {
                        EventManager.GoSign(OrderQueue.ID);
                        OrderQueue = null;
                    }
                }
                else
                {
                    PassedFrame++;
                    float maxalpha = Constants.ConstDict["DARK_ALPHA"];
                    // For example, with DARK_ALPHA 200 and WaitFrame 40, after 10 frames darkening
                    // gives 50 and lightening gives 150.
                    Alpha = GetDark ? (byte)(maxalpha * PassedFrame / WaitFrame) :
                        (byte)(maxalpha - maxalpha * PassedFrame / WaitFrame);
                }
            }
        }

        public void Order(EventQueue queue, int milisecond, bool getdark)
        {
            OrderQueue = queue;
            // The result is truncated. For example, 500 ms at 60 FPS gives 30 frames, and 510 ms
            // gives 30.6, which becomes 30.
            WaitFrame = (int)(milisecond / 1000f * Constants.ConstDict["FPS"]);
            // Resetting the counter lets a new order start mid-fade. The ramp then starts again
            // from 0 or from DARK_ALPHA, not from the current alpha.
            PassedFrame = 0;
            GetDark = getdark;
            HasOrder = true;
        }
    }
}
