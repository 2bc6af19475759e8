/*
 * Provides a one-shot full-screen fade token. The constructor takes the EventQueue to signal, the
 * duration in milliseconds and the direction. Rootine counts frames up to WaitFrame, then signals
 * the queue and calls Die. Between constructor and end, Draw tiles the fade texture with an alpha
 * taken from the progress fraction.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GALVOTEC.Token
{
    class Fade : Actuator
    {
        int WaitFrame;
        int PassedFrame;
        bool IsFadeIn;

        public Fade(EventQueue queue, int milisecond, bool isfadein)
        {
            OrderQueue = queue;
            // For example, 1000 ms at 30 FPS gives 30 frames; the fractional part is dropped.
            WaitFrame = (int)(milisecond / 1000f * Constants.ConstDict["FPS"]);
            PassedFrame = 0;
            IsFadeIn = isfadein;
            Size = new Vector2(
                Resource.ImgManager.Texture[Resource.ImgName.fade].Width,
                Resource.ImgManager.Texture[Resource.ImgName.fade].Height
                );
            SkipCollision = true;
            SkipMove = true;
        }

        public override void Draw(SpriteBatch in_batch)
        {
            //画面全域をカバーするタイル数
            int height_tile_num = (int)Math.Ceiling(Constants.ConstDict["SCREEN_HEIGHT"] / Size.Y);
            int width_tile_num = (int)Math.Ceiling(Constants.ConstDict["SCREEN_WIDTH"] / Size.X);
            //タイルで画面を黒に染める
            Color color = Color.White;
            // A fade-in runs alpha from 255 down to 0 and a fade-out runs it from 0 up to 255. For
            // example, with WaitFrame 30 and PassedFrame 10, a fade-in gives 170 and a fade-out
            // gives 85.
            color.A = IsFadeIn ? (byte)(255f - 255f * PassedFrame / WaitFrame) : (byte)(255f * PassedFrame / WaitFrame);
            for (int h = 0; h < height_tile_num; h++)
            {
                for (int w = 0; w < width_tile_num; w++)
                {
                    in_batch.Draw(Resource.ImgManager.Texture[Resource.ImgName.fade],
                        new Vector2(Size.X * w, Size.Y * h), null, color, 0, new Vector2(0, 0), 1f,
                        SpriteEffects.None, 0f);
                }
            }
        }

        public override void Rootine()
        {
            // The end check comes before the increment, so the signal and Die happen on call
            // WaitFrame + 1, after the frame drawn with full progress.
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
