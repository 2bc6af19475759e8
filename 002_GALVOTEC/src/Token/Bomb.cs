/*
 * A ground enemy that patrols around its spawn point, notices the player, jumps, dashes at them
 * and explodes. Each frame Rootine runs the base update and then does one of three things: it
 * keeps tracing, it starts tracing when SearchPlayer succeeds, or it walks its patrol. After that
 * it explodes if the player touches it, if it is stunned, or if its tracing frame count reaches
 * the fuse length. Exploding plays a sound, adds a Blast to the weapon list and calls Die. Nothing
 * in this class sets mIsTracingPlayer back to false, so once the bomb has seen the player it never
 * patrols again.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    class Bomb : Enemy
    {
        Vector2 mDefaultPos;
        
        bool mIsTracingPlayer;
        int TracingFrameCount;

        public Bomb(float x, float y, bool right)
        {
            Pos = new Vector2(x, y);
            Texture = ImgManager.Texture[ImgName.bomb];
            Size = new Vector2(35, 88);
            IsUnderGravity = true;
            IsSolid = true;
            Turn(right);
            
            MaxLife = 60000;
            CurrentLife = MaxLife;
            TouchDamage = (int)Constants.ConstDict["BOMB_TOUCH_DAMAGE"];
            AnimeCont = AnimeLibrary.ContainerList["bomb"];
            SetAnime("STAY", -1);
            // mDefaultPos is the centre of the patrol range, fixed at the spawn position.
            mDefaultPos = Pos;
            mIsTracingPlayer = false;
            TracingFrameCount = 0;
        }

        public override void Rootine()
        {
            base.Rootine();
            
            if (mIsTracingPlayer)
            {
                DashToPlayer();
                TracingFrameCount++;
            }
            else if (SearchPlayer())
            {
                mIsTracingPlayer = true;
                // TracingFrameCount restarts here and then rises once per frame, even while the
                // bomb is still in the air after its jump.
                TracingFrameCount = 0;
                Turn((TokenManager.Player.Pos - Pos).X > 0);
                // Follow is cleared so that the upward V drives a jump. DashToPlayer returns early
                // while Follow is null, so the dash only begins once Follow is set again.
                Follow = null;
                V = new Vector2(0, -10);
                SetAnime("JUMP", 1);
            }
            else
            {
                WalkAround();
            }

            //接触、気絶、タイマーで爆発する
            if (Collision(TokenManager.Player) || StunTime > 0
                || TracingFrameCount == (int)(Constants.ConstDict["BOMB_EXPLODE_TIME"] / 1000 * Constants.ConstDict["FPS"]))
            {
                // Reached on contact, stun or fuse end. The fuse test uses equality on a frame
                // count, for example BOMB_EXPLODE_TIME 3000 at FPS 60 gives (int)(3 * 60) = 180,
                // so the bomb explodes on the 180th frame after it detects the player.
                SoundManager.PlaySE("enemy_bomb_explode");
                TokenManager.WeaponList.AddLast(new Blast(Pos.X, Pos.Y, IsFacingRight));
                Die();
            }
        }

        private void DashToPlayer()
        {
            if (Follow == null)
            {
                return;
            }

            if (SoundCue == null)
            {
                // The walk sound starts only when no cue is held, so it is not restarted every
                // frame.
                SoundCue = SoundManager.PlaySE("enemy_bomb_walk");
            }

            float speed = Constants.ConstDict["BOMB_DASH_SPEED"];
            float accel = Constants.ConstDict["BOMB_DASH_ACCEL"];
            SetAnime("DASH", -1);

            Turn((TokenManager.Player.Pos - Pos).X > 0);
            
            // relV gains accel toward the facing side each frame and is clamped to plus or minus
            // speed. With accel 0.5 and speed 6 it reaches full speed from rest in 12 frames, and
            // after a turn it slows down through zero before it reverses.
            relV += IsFacingRight? accel: -accel;
            if(relV > speed)
            {
                relV = speed;
            }
            if(relV < -speed)
            {
                relV = -speed;
            }
        }
        private void WalkAround()
        {
            if (Follow == null)
            {
                return;
            }

            SetAnime("WALK", -1);
            float mvRight = IsFacingRight ? 1 : -1;
            relV = mvRight * Constants.ConstDict["BOMB_WALK_SPEED"];

            // Only the horizontal offset from mDefaultPos is compared, so the patrol turns back at
            // plus or minus BOMB_WALK_TERRITORY whatever the height.
            if ((Pos - mDefaultPos).X >= Constants.ConstDict["BOMB_WALK_TERRITORY"])
            {
                Turn(false);
            }
            else if ((Pos - mDefaultPos).X <= -Constants.ConstDict["BOMB_WALK_TERRITORY"])
            {
                Turn(true);
            }

        }
        private bool SearchPlayer()
        {
            float range = Constants.ConstDict["BOMB_SENSING_CIRCLE_RANGE"];
            float headRange = Constants.ConstDict["BOMB_SENSING_VERTICAL_RANGE"];
            // Both tests must pass: the straight-line distance is below the circle range and the
            // vertical gap is below headRange. Once this returns true tracing never ends, so the
            // alert sound plays only once.
            if ((TokenManager.Player.Pos - Pos).Length() < range &&
                Math.Abs((TokenManager.Player.Pos - Pos).Y) < headRange)
            {
                //プレイヤーが見えた
                SoundManager.PlaySE("enemy_bomb_realize");
                return true;
            }
            return false;
        }

        public override void Turn(bool right)
        {
            base.Turn(right);
            // Both branches set the same offset, so facing does not change where the texture is
            // drawn.
            if (right)
            {
                TexturePos = new Vector2(-50, -180);
            }
            else
            {
                TexturePos = new Vector2(-50, -180);
            }
        }
    }
}
