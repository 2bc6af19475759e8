/*
 * Adds a second sprite layer and a hit area made of several rectangles to an enemy. Collision
 * places each CollisionRect at Pos plus its offset and tests it against the other body's box,
 * returning at the first overlap, so a subclass shapes its hit area by refilling the list. Draw
 * lets the base class draw first. It then draws SubTexture, or one cell of SubTextureArray, at
 * SubDepth, choosing the frame from the current animation and tinting it for fade, status and
 * invincibility. Either texture field may be null; when both are, only the base drawing happens.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace GALVOTEC.Token
{
    class Boss : Enemy
    {
        protected Texture2D SubTexture;
        protected Texture2D[,] SubTextureArray;
        protected float SubDepth;
        /// <summary>
        /// Hit boxes with offsets from Pos. Collision returns false while the list is empty, and
        /// the list must exist before Collision runs, since foreach over null throws.
        /// </summary>
        public LinkedList<CollisionRect> CollisionRectList;
        public Boss()
        {
            Angle = 0;
        }
        public override bool Collision(Actor actor)
        {
            foreach (CollisionRect rect in CollisionRectList)
            {
                if (ColRectActor(this.Pos, rect, actor))
                {
                    return true;
                }
            }
            return false;
        }
        private bool ColRectActor(Vector2 basepos, CollisionRect rect, Actor actor)
        {
            // Actor.Pos is taken as the bottom centre, so the actor's box centre is Pos raised by
            // half its height. Boxes overlap when the centre gap on each axis is under half the
            // summed sizes; for example, a 162-wide rect and a 48-wide actor touch when |dx| <
            // 105.
            Vector2 pos = basepos + rect.Pos;
            if (Math.Abs((pos - actor.Pos).X) < (rect.Size + actor.Size).X / 2 && Math.Abs((pos - (actor.Pos - new Vector2(0, actor.Size.Y / 2))).Y) < (rect.Size + actor.Size).Y / 2)
            {
                return true;
            }
            return false;
        }
        public override bool Collision(Attack attack)
        {
            foreach (CollisionRect rect in CollisionRectList)
            {
                // The attack box centre is its owner's Pos plus PosRelative, raised by half the
                // attack's height; it does not depend on rect.
                Vector2 basePos = attack.Owner.Pos + attack.PosRelative - new Vector2(0,attack.Size.Y/2);
                Vector2 pos = this.Pos + rect.Pos;
                if (Math.Abs((pos - basePos).X) < (rect.Size + attack.Size).X / 2 && Math.Abs((pos - basePos).Y) < (rect.Size + attack.Size).Y / 2)
                {
                    return true;
                }
            }
            return false;
        }
        public override void Draw(SpriteBatch in_batch)
        {
            base.Draw(in_batch);
            if (SubTexture == null && SubTextureArray == null) { return; }
            //ドロー準備
            SpriteEffects se = SpriteEffects.None;
            // Top-left of the view in world coordinates; subtracting it turns world positions into
            // screen positions.
            Vector2 drawbase = TokenManager.Camera.Pos - new Vector2(Constants.ConstDict["SCREEN_WIDTH"] / 2, Constants.ConstDict["SCREEN_HEIGHT"] / 2);
            Color iro = Color.White;
            if (HasFadeOrder)
            {
                // Alpha changes linearly with elapsed frames; for example, 30 of 60 frames gives
                // 127 whether fading in or out, because the byte cast truncates 127.5.
                iro.A = (IsFadeIn) ? (byte)(255f * FadePassedFrame / FadeWaitFrame) : (byte)(255 - 255f * FadePassedFrame / FadeWaitFrame);
            }
            // Angle is kept in degrees, and SpriteBatch needs radians.
            float drawangle = (float)(Angle / 180f * Math.PI);
            // Stun gray is applied after slow green, so it wins when both hold; the fade's alpha
            // is kept.
            if (StatusSlow) { iro = new Color(Color.Green, iro.A); }
            if (StunTime > 0) { iro = new Color(Color.Gray, iro.A); }
            if (this.CurrentAnime != null)
            {
                int index = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);
                // CalcFrameNum gives -1 once the animation has run out. A pending anime order is
                // then cleared and the last frame is held.
                if (index == -1)
                {
                    if (HasAnimeOrder)
                    {
                        ResetAnimeOrder();
                    }
                    index = CurrentAnime.LastFrame;
                }
                if (!IsFacingRight)
                {
                    // When the container sets RowNum, facing left uses the frames RowNum * ColNum
                    // further into the sheet; otherwise the right-facing frame is mirrored.
                    if (this.AnimeCont.RowNum != -1)
                    {
                        index += this.AnimeCont.RowNum * this.AnimeCont.ColNum;
                    }
                    else { se = SpriteEffects.FlipHorizontally; }
                }
                if (this.InvincibleTime > 0)
                {
                    // Invincibility replaces any fade alpha with a fixed 150.
                    iro.A = 150;
                }
                Rectangle sourceRect;
                if (this.SubTexture != null)
                {
                    // Frames run row by row; with ColNum 4, index 6 is column 2 of row 1.
                    sourceRect = new Rectangle((index % AnimeCont.ColNum) * AnimeCont.Width, (index / AnimeCont.ColNum) * AnimeCont.Height, AnimeCont.Width, AnimeCont.Height);
                    // The screen position is truncated to whole pixels, and -TexturePos serves as
                    // the rotation and placement origin.
                    in_batch.Draw(SubTexture, new Vector2((int)(Pos - drawbase).X, (int)(Pos - drawbase).Y), sourceRect, iro, drawangle, -this.TexturePos, 1f, se, this.SubDepth);
                }
                else
                {
                    int i = 0;
                    int j = 0;
                    int k = 0;
                    int l = 0;
                    // Fills i, j with the array cell that holds the frame and k, l with the
                    // frame's row and column inside that texture, as used below.
                    CalcTextureArrayIndex(ref i, ref j, ref k, ref l, SubTextureArray, index);
                    sourceRect = new Rectangle(l * AnimeCont.Width, k * AnimeCont.Height, AnimeCont.Width, AnimeCont.Height);
                    in_batch.Draw(SubTextureArray[i, j], new Vector2((int)(Pos - drawbase).X, (int)(Pos - drawbase).Y), sourceRect, iro, drawangle, -this.TexturePos, 1f, se, this.SubDepth);
                }
            }
            else
            {
                if (!IsFacingRight)
                {
                    se = SpriteEffects.FlipHorizontally;
                }
                if (this.InvincibleTime > 0)
                {
                    iro.A = 150;
                }
                // With no animation, the whole SubTexture is drawn as one image.
                in_batch.Draw(SubTexture, new Vector2((int)(Pos - drawbase).X, (int)(Pos - drawbase).Y), null, iro, drawangle, -this.TexturePos, 1f, se, SubDepth);
            }
        }
    }
}
