/*
 * Draws a scrolling, semi-transparent body of water as a grid of texture tiles, and drives its
 * drift, depth changes and in-water sound. Each Rootine call turns a drift angle slightly and sets
 * V to a vector of length 0.2 in that direction. WaterPosMove then adds V to WaterPos, whose
 * setter wraps it inside one tile, so the pattern drifts in a slow circle. Depth is the rectangle
 * height WaterSize.Y. It is set at once by SetDepth, or stepped on each Rootine after
 * SetChangeDepthOrder, which signals its event queue when done. Draw cuts the tiles at the scroll
 * offset so the pattern fills exactly WaterSize above Pos.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    class Water : Token
    {
        /// <summary>
        /// Scroll offset of the tile pattern; the setter keeps X in [0, tile width) and Y in (-tile
        /// height, 0].
        /// </summary>
        private Vector2 mWaterPos = new Vector2();                          // 水のスクロール
        private Vector2 mWaterSize = new Vector2(0, 0);                     // 水のサイズ

        private float mWaterV;                                              // 水の動きに関するパラメータ
        private float mWaterAngle;                                          // 水の動きに関するパラメータ
        private float mWaterRotV;                                           // 水の動きに関するパラメータ

        public Vector2 WaterPos                                             // 水のスクロールプロパティ
        {
            get { return mWaterPos; }
            protected set
            {
                mWaterPos = value;
                // Wrapping keeps the offset inside one tile so Draw's partial first column and
                // last row never exceed a frame; e.g. with width 32, X=40 becomes 8 and X=-3
                // becomes 29.
                while (mWaterPos.X >= AnimeCont.Width)
                    mWaterPos = new Vector2(mWaterPos.X % AnimeCont.Width, mWaterPos.Y);
                while (mWaterPos.X < 0)
                    mWaterPos = new Vector2(mWaterPos.X + AnimeCont.Width, mWaterPos.Y);
                while (mWaterPos.Y <= -AnimeCont.Height)
                    mWaterPos = new Vector2(mWaterPos.X, mWaterPos.Y % AnimeCont.Height);
                while (mWaterPos.Y > 0)
                    mWaterPos = new Vector2(mWaterPos.X, mWaterPos.Y - AnimeCont.Height);
            }
        }
        public float WaterV                                                 // 水の動きに関するパラメータプロパティ
        {
            get { return mWaterV; }
            protected set { mWaterV = value; }
        }
        public float WaterAngle                                             // 水の動きに関するパラメータプロパティ
        {
            get { return mWaterAngle; }
            protected set 
            { 
                mWaterAngle = value;
                // Only the upper bound is wrapped, since Rootine only ever increases the angle, by
                // 0.003 per call.
                if (mWaterAngle > System.Math.PI * 2)
                    mWaterAngle = (float)(mWaterAngle % (System.Math.PI * 2));
            }
        }
        public float WaterRotV                                              // 水の動きに関するパラメータプロパティ
        {
            get { return mWaterRotV; }
            protected set { mWaterRotV = value; }
        }
        public Vector2 WaterSize                                            // 水のサイズプロパティ
        {
            get { return mWaterSize; }
            protected set { mWaterSize = value; }
        }

        /// <summary>
        /// Height starts at 0, so the water draws nothing until SetDepth or a depth order raises
        /// it.
        /// </summary>
        public Water(float x, float y, int width, string id)
        {
            Pos = new Vector2(x, y);
            ID = id;
            WaterSize = new Vector2(width, 0);
            Texture = ImgManager.Texture[ImgName.water];
            Depth = 0.35f;
            AnimeCont = AnimeLibrary.ContainerList["water"];
            SetAnime("STAY", -1);
        }

        /// <summary>
        /// 水の深さを指定する
        /// 0ならアクティブでは無くなる
        /// </summary>
        /// <param name="depth">水の深さ（フレーム回数分）</param>
        public void SetDepth(int depth)
        {
            WaterSize = new Vector2(WaterSize.X, depth);
        }

        /// <summary>
        /// ゆっくりと水の深さを変えたい時にイベントキューをセットで渡しておくと
        /// 指定した値になったときにイベントが終了する
        /// </summary>
        public void SetChangeDepthOrder(EventQueue queue, int add, float speed)
        {
            // add is a relative height change and speed the amount applied per Rootine; queue may
            // be null, in which case nothing is signalled at the end.
            OrderedDepthAdd = add;
            OrderedDepthSpeed = speed;
            OrderQueue = queue;
            HasChangeDepthOrder = true;
        }

        public override void Rootine()
        {
            // Advancing the angle before building V makes the drift direction turn a full circle
            // about every 2094 calls (2π / 0.003).
            WaterAngle += 0.003f;
            V = new Vector2((float)System.Math.Cos(WaterAngle), (float)System.Math.Sin(WaterAngle)) * 0.2f;

            if (HasChangeDepthOrder)
                ChangeDepthRootine();

            // Only the first water in TokenManager.WaterList plays the in-water cue, so several
            // waters give one sound; the null check keeps the running cue instead of restarting it
            // each frame.
            if (TokenManager.Player.IsInWater && TokenManager.WaterList.First.Value == this)
            {
                if (SoundCue == null)
                    SoundCue = SoundManager.PlaySE("player_inwater");
            }
            else
            {
                StopSoundCue();
            }
        }

        private bool HasChangeDepthOrder = false;
        private float OrderedDepthAdd = 0;
        private float OrderedDepthSpeed = 0;
        private void ChangeDepthRootine()
        {
            // The direction comes from the remaining amount; a zero amount counts as negative, so
            // one step lowers the water by speed and the order ends.
            int sign = (OrderedDepthAdd > 0) ? +1 : -1;
            
            WaterSize += new Vector2(0, sign * OrderedDepthSpeed);
            OrderedDepthAdd -= sign * OrderedDepthSpeed;

            // The order ends once the remaining amount reaches or crosses zero, so the last step
            // can overshoot: add 10 at speed 3 runs four steps for +12.
            if (sign * OrderedDepthAdd <= 0)
            {
                OrderedDepthAdd = 0;
                OrderedDepthSpeed = 0;
                HasChangeDepthOrder = false;
                if (OrderQueue != null)
                {
                    // Signals the waiting event queue, then clears it so it is not signalled
                    // twice.
                    EventManager.GoSign(OrderQueue.ID);
                    OrderQueue = null;
                }
            }
        }

        public override void Draw(SpriteBatch in_batch)
        {
            // Zero depth means inactive: nothing is drawn.
            if (WaterSize.Y == 0)
                return;

            // Columns are one partial column as wide as the X scroll, taken from the frame's right
            // side, then xnum full columns, then a partial column of xremainder; e.g. tile 32,
            // width 100, scroll 10 gives 10+32+32+26.
            int waterscrollpos_x = (int)WaterPos.X;
            int xnum = (int)((WaterSize.X - waterscrollpos_x) / AnimeCont.Width);
            int xremainder = (int)WaterSize.X - waterscrollpos_x - AnimeCont.Width * xnum;
            // Rows mirror this: a top row of yremainder taken from the frame's bottom, ynum full
            // rows, then a bottom row of height waterscrollpos_y from the frame's top; e.g. tile
            // 32, depth 50, WaterPos.Y -5 gives 13+32+5.
            int waterscrollpos_y = -(int)WaterPos.Y;
            int ynum = (int)((WaterSize.Y - waterscrollpos_y) / AnimeCont.Height);
            int yremainder = (int)WaterSize.Y - waterscrollpos_y - AnimeCont.Height * ynum;

            Vector2 drawbase = TokenManager.Camera.Drawbase;

            // Absolute tokens ignore the camera and draw in screen coordinates.
            if (Absolute)
                drawbase = new Vector2(0, 0);

            float angle = (float)(Angle / 180 * System.Math.PI);

            Color c = Color.White;
            // Water is translucent at alpha 120 unless a fade is running, which replaces it with a
            // 0–255 ramp from the fade progress.
            c.A = 120;
            if (HasFadeOrder)
                c.A = (IsFadeIn) ? (byte)(255f * FadePassedFrame / FadeWaitFrame)
                                : (byte)(255f - 255f * FadePassedFrame / FadeWaitFrame);

            int framenum = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);

            // A frame number of -1 falls back to the animation's last frame.
            if (framenum == -1)
                framenum = CurrentAnime.LastFrame;

            // Frames sit row by row in the sheet: frame 5 with 4 columns is column 1, row 1.
            Rectangle srcrect = new Rectangle(
                framenum % AnimeCont.ColNum * AnimeCont.Width,
                framenum / AnimeCont.ColNum * AnimeCont.Height,
                AnimeCont.Width,
                AnimeCont.Height
                );

            // Drawing starts at the water's top-left, Pos.Y being its bottom edge.
            Vector2 scroll = Pos + new Vector2(0, -WaterSize.Y);
            for (int i = 0; i < xnum + 2; i++)
            {
                for (int j = 0; j < ynum + 2; j++)
                {
                    int srcx = srcrect.X;
                    int srcy = srcrect.Y;
                    int srcwidth = AnimeCont.Width;
                    int srcheight = AnimeCont.Height;

                    if (i == 0 || i == xnum + 1 || j == 0 || j == ynum + 1)
                    {
                        if (i == 0)
                        {
                            srcx += AnimeCont.Width - waterscrollpos_x;
                            srcwidth = waterscrollpos_x;
                        }
                        if (j == 0)
                        {
                            srcy += AnimeCont.Height - yremainder;
                            srcheight = yremainder;
                        }
                        if (i == xnum + 1)
                        {
                            srcwidth = xremainder;
                        }
                        if (j == ynum + 1)
                        {
                            srcheight = waterscrollpos_y;
                        }

                        in_batch.Draw
                        (
                            Texture,
                            scroll - drawbase,
                            new Rectangle(srcx, srcy, srcwidth, srcheight),
                            c,
                            angle,
                            new Vector2(0.0f, 0.0f),
                            1.0f,
                            SpriteEffects.None,
                            Depth
                        );
                    }
                    else
                    {
                        in_batch.Draw
                        (
                            Texture,
                            scroll - drawbase,
                            srcrect,
                            c,
                            angle,
                            new Vector2(0.0f, 0.0f),
                            1.0f,
                            SpriteEffects.None,
                            Depth
                        );
                    }

                    // Rows advance by their drawn height so the pieces meet without gaps.
                    if (j == 0)
                    {
                        scroll += new Vector2(0, yremainder);
                    }
                    else
                    {
                        scroll += new Vector2(0, AnimeCont.Height);
                    }
                }
                // After each column Y returns to the top and X moves by that column's drawn width.
                scroll = new Vector2(scroll.X, Pos.Y - WaterSize.Y);
                if (i == 0)
                    scroll += new Vector2(waterscrollpos_x, 0);
                else
                    scroll += new Vector2(AnimeCont.Width, 0);
            }
        }

        public void WaterPosMove()
        {
            // Uses V as last set by Rootine; the WaterPos setter wraps the result.
            WaterPos += V;
        }
    }
}
