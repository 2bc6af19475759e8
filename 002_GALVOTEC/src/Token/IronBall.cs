/*
 * A rolling ball hazard that cannot be defeated. It moves at a fixed speed, spins its sprite in
 * the direction of travel, and dies once it leaves the map. While Follow is set, the sign of
 * Follow.Vec.Y picks the direction; when that is zero, the ball reverses if it did not move since
 * the last frame. Against actors other than the player, Collision uses its own box-and-corner test
 * instead of the base one. Draw rotates the texture about its centre by Angle.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    class IronBall : Enemy
    {
        /// <summary>
        /// PrevPos holds last frame's position and is used to detect that the ball is blocked.
        /// </summary>
        Vector2 PrevPos;

        public IronBall(float x, float y, bool right)
        {
            Pos = new Vector2(x, y);
            Turn(right); 
            Size = new Vector2(64,64);
            Texture = ImgManager.Texture[ImgName.ball];
            Angle = 0;
            
            MaxLife = 1;
            CurrentLife = MaxLife;
            
            TouchDamage = (int)Constants.ConstDict["IRONBALL_TOUCH_DAMAGE"];
            
            IsDefeatable = false;
            IsUnderGravity = true;
            IsSolid = true;
            PrevPos = new Vector2(0, 0);
            Depth = 0.38f;
        }

        public override void Rootine()
        {
            base.Rootine();

            if (StunTime > 0)
            {
                return;
            }

            float speed = Constants.ConstDict["IRONBALL_SPEED"];
            float angleSpeed = Constants.ConstDict["IRONBALL_ANGLE_SPEED"];

            // Angle is in degrees and Draw converts it to radians. The spin sign follows facing.
            Angle += IsFacingRight? angleSpeed: -angleSpeed;

            if (Follow != null)
            {
                if (SoundCue == null)
                {
                    SoundCue = SoundManager.PlaySE("enemy_ironball_move");
                }
                if (Follow.Vec.Y > 0)
                {
                    Turn(true);
                }
                else if (Follow.Vec.Y < 0)
                {
                    Turn(false);
                }
                else
                {
                    // The ball reverses only when its position is exactly unchanged. PrevPos
                    // starts at the origin, so the first frame reverses only for a ball spawned
                    // there.
                    if (PrevPos.X == Pos.X && PrevPos.Y == Pos.Y)
                    {
                        Turn(!IsFacingRight);
                    }
                }
                // On ground, speed goes into relV. In the air, V.X is set while V.Y is kept, so
                // gravity still acts.
                relV = IsFacingRight ? speed : -speed;
            }
            else
            {
                StopSoundCue();
                V = new Vector2(IsFacingRight ? speed : -speed, V.Y);
            }

            //画面置から出たlifeをゼロにして弾消滅
            if (Pos.X < -Size.X / 2 || Pos.X > MapLoader.MapSize.X + Size.X / 2 || Pos.Y < 0 || Pos.Y > MapLoader.MapSize.Y + Size.Y)
            {
                // Left and right allow half a ball beyond the map edge, the top limit is Y below
                // 0, and the bottom allows one full ball height below the map.
                Die();
            }
            

            PrevPos = Pos;
        }

        public override bool Collision(Actor actor)
        {
            if (actor == TokenManager.Player)
            {
                return base.Collision(actor);
            }

            // Pos is the bottom centre, so both boxes are moved up by half their height to compare
            // centres.
            Vector2 col_pos = new Vector2(actor.Pos.X, actor.Pos.Y - actor.Size.Y / 2);
            Vector2 pos = new Vector2(Pos.X, Pos.Y - Size.Y / 2);

            // This is an axis-aligned overlap of the two boxes. For a 64x64 ball and a 32x48
            // actor, it hits when |dx| < 48 and |dy| < 56.
            if (Math.Abs((col_pos - pos).X) < (Size + actor.Size).X / 2 &&
                Math.Abs((col_pos - pos).Y) < (Size + actor.Size).Y / 2)
            {
                return true;
            }

            // The four tests check whether any corner of the actor's box lies within the ball's
            // radius, which is half the ball's width.
            if (IsInsideCircle(pos, Size.X / 2, new Vector2(col_pos.X + actor.Size.X / 2, col_pos.Y + actor.Size.Y / 2)))
            {
                return true;
            }
            if (IsInsideCircle(pos, Size.X / 2, new Vector2(col_pos.X + actor.Size.X / 2, col_pos.Y - actor.Size.Y / 2)))
            {
                return true;
            }
            if (IsInsideCircle(pos, Size.X / 2, new Vector2(col_pos.X - actor.Size.X / 2, col_pos.Y + actor.Size.Y / 2)))
            {
                return true;
            }
            if (IsInsideCircle(pos, Size.X / 2, new Vector2(col_pos.X - actor.Size.X / 2, col_pos.Y - actor.Size.Y / 2)))
            {
                return true;
            }

            return false;
        }

        private bool IsInsideCircle(Vector2 center, float r, Vector2 dot)
        {
            // The comparison is strict, so a point exactly on the radius is outside.
            if((center - dot).Length() < r)
            {
                return true;
            }
            return false;
        }

        public override void Draw(SpriteBatch in_batch)
        {
            SpriteEffects _effect = SpriteEffects.None;
            Color _color = Color.White;

            //カメラ座標
            Vector2 _cposition;
            _cposition = TokenManager.Camera.Drawbase;

            // The origin is at the texture centre, so rotation spins about the middle of the ball.
            // The screen position is the hitbox centre minus the camera, truncated to whole
            // pixels.
            Vector2 OriginOfTexture = new Vector2(Texture.Width / 2, Texture.Height / 2);//画像の原点
            Vector2 adjustPos = Pos - new Vector2(0, Size.Y / 2) - _cposition;//画像原点の座標
            float angle = (float)(Angle / 180 * Math.PI);

            in_batch.Draw(Texture, new Vector2((int)adjustPos.X, (int)adjustPos.Y), null, _color, angle,
                OriginOfTexture, 1, _effect, Depth);
        }
    }
}
