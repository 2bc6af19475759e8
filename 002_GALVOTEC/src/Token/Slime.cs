/*
 * Holds a slime enemy and two Actuators that spawn enemies on a timer. The slime moves through
 * Appear, Fall, Land, Stay, Walk and Disappear. Touching the player slows them and removes the
 * slime. SetState resets the timer and physics flags, resizes the hitbox and starts that state's
 * animation. The one-shot states move on when CalcFrameNum returns -1. Each generator counts
 * frames from 80 percent of its interval, so its first spawn arrives early.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    class Slime : Enemy
    {
        enum SlimeState
        {
            Appear,
            Fall,
            Land,
            Stay,
            Walk,
            Disappear
        }

        private SlimeState State;

        private int mTimer = 0;
        /// <summary>
        /// mRemainTimer adds up frames spent in Stay and is never reset, so it limits the slime's
        /// total waiting time across all visits.
        /// </summary>
        private int mRemainTimer = 0;

        public Slime(float in_x, float in_y, bool in_right)
        {
            Pos = new Vector2(in_x, in_y);
            Texture = ImgManager.Texture[ImgName.slime];
            Turn(in_right);

            AnimeCont = AnimeLibrary.ContainerList["slime"];
            
            MaxLife = 60000;
            CurrentLife = MaxLife;
            
            TouchDamage = (int)Constants.ConstDict["SLIME_TOUCH_DAMAGE"];
            SetState(SlimeState.Appear);            
        }

        public override void Rootine()
        {
            base.Rootine();
            
            if (StunTime > 0)
            {
                return;
            }
            
            if(Collision(TokenManager.Player))
            {
                SoundManager.PlaySE("enemy_slime_attach");
                TokenManager.Player.Slow();
                
                Die();
                return;
            }

            // Losing Follow in any state after Appear forces Fall. While airborne, SetState runs
            // again every frame, resetting mTimer and the hitbox each time.
            if(State != SlimeState.Appear && Follow == null)
            {
                SetState(SlimeState.Fall);
            }

            switch(State)
            {
                case SlimeState.Appear:
                    Appear();
                    break;

                case SlimeState.Fall:
                   Fall();
                    break;

                case SlimeState.Land:
                    Land();
                    break;

                case SlimeState.Stay:
                    Stay();
                    break;

                case SlimeState.Walk:
                    WalkToPlayer();
                    break;

                case SlimeState.Disappear:
                    Disappear();
                    break;
            }
        }

        /// <summary>
        /// A hit forces Stay before the damage is applied. StunTime is then set to SLIME_STUNTIME
        /// divided by 1000, which replaces any value the base call may have set.
        /// </summary>
        public override void Attacked(int damage)
        {
            SetState(SlimeState.Stay);
            base.Attacked(damage);
            StunTime = Constants.ConstDict["SLIME_STUNTIME"] / 1000;
        }


        private void SetState(SlimeState state)
        {
            State = state;
            mTimer = 0;
            IsUnderGravity = true;
            IsSolid = true;
            // relV is cleared only when grounded, so every state change stops ground movement.
            if (Follow != null)
            {
                relV = 0;
            }

            switch (State)
            {
                case SlimeState.Appear:
                    // The slime has no gravity and is not solid while its one-shot APPEAR
                    // animation plays, so it hangs in place.
                    IsUnderGravity = false;
                    IsSolid = false;
                    TexturePos = new Vector2(-50, -50);
                    Size = new Vector2(30, 50);
                    SetAnime("APPEAR", 1);
                    break;

                case SlimeState.Fall:
                    TexturePos = new Vector2(-50, -77);
                    Size = new Vector2(26, 62);
                    SetAnime("FALL", -1);
                    break;

                case SlimeState.Land:
                    TexturePos = new Vector2(-50, -100);
                    Size = new Vector2(45, 30);
                    SetAnime("LAND", 1);
                    break;

                case SlimeState.Stay:
                    TexturePos = new Vector2(-50, -100);
                    // No animation is set here. Stay itself sets STAY every frame.
                    Size = new Vector2(82, 20);
                    break;

                case SlimeState.Walk:
                    TexturePos = new Vector2(-50, -100);
                    Size = new Vector2(75, 35);
                    SetAnime("WALK", 1);
                    break;

                case SlimeState.Disappear:
                    IsUnderGravity = false;
                    IsSolid = false;
                    TexturePos = new Vector2(-50, -100);
                    Size = new Vector2(0, 0);
                    SetAnime("DISAPPEAR", 1);
                    break;
            }
        }

        private void Appear()
        {
            // -1 from CalcFrameNum is treated as the end of the one-shot animation started with
            // loop count 1.
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                IsUnderGravity = true;
                IsSolid = true;
                SetState(SlimeState.Fall);
            }
        }

        private void Fall()
        {
            if(Follow != null)
            {
                SetState(SlimeState.Land);
            }
        }

        private void Land()
        {
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                SetState(SlimeState.Stay);
            }
        }

        private void Stay()
        {
            SetAnime("STAY", -1);
            mRemainTimer++;

            // This is a post-increment equality test. With SLIME_WALK_INTERVAL 2000 and FPS 60,
            // the target is 120, reached on the 121st Stay frame after SetState reset mTimer to 0.
            if (mTimer++ == (int)(Constants.ConstDict["SLIME_WALK_INTERVAL"] / 1000 * Constants.ConstDict["FPS"]))
            {
                if ((TokenManager.Player.Pos - Pos).X > 0)
                {
                    Turn(true);
                }
                else
                {
                    Turn(false);
                }
                SetState(SlimeState.Walk);
                SoundManager.PlaySE("enemy_slime_walk");
            }
        }

        private void WalkToPlayer()
        {
            if (Follow != null)
            {
                // The slime moves only while grounded. A walk lasts one WALK animation cycle.
                float mvRight = IsFacingRight ? 1 : -1;
                relV = mvRight * Constants.ConstDict["SLIME_WALK_SPEED"];
            }

            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                // mRemainTimer is compared directly with SLIME_REMAIN_TIME, with no FPS
                // conversion.
                if (mRemainTimer >= (int)Constants.ConstDict["SLIME_REMAIN_TIME"])
                {
                    SetState(SlimeState.Disappear);
                }
                else
                {
                    SetState(SlimeState.Stay);
                }
            }
        }

        private void Disappear()
        {
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                Die();
            }
        }
    }

    class IronBallGenerator : Actuator
    {
        int mTimer;
        bool mRight;

        public IronBallGenerator(float x, float y, bool right)
        {
            Pos = new Vector2(x, y);
            // The counter starts at 80 percent of the target. With IRONBALL_INTERVAL 5000 at FPS
            // 60, the target is 300 and the start is 240, so the first ball appears on the 61st
            // frame and each later one 300 frames apart.
            mTimer = (int)(Constants.ConstDict["IRONBALL_INTERVAL"] / 1000 * 0.8 * Constants.ConstDict["FPS"]);
            mRight = right;
        }

        public override void Rootine()
        {
            base.Rootine();

            // The check uses equality, so the counter must hit the target exactly, and it is reset
            // to 0 after each spawn.
            if(mTimer++ == (int)(Constants.ConstDict["IRONBALL_INTERVAL"] / 1000 * Constants.ConstDict["FPS"]))
            {
                TokenManager.EnemyList.AddLast(new IronBall(Pos.X, Pos.Y, mRight));
                mTimer = 0;
            }
        }
    }

    class SlimeGenerator : Actuator
    {
        int mTimer;
        bool mRight;

        public SlimeGenerator(float x, float y, bool right)
        {
            // Slimes spawn 50 pixels below the given y. The same 80-percent start as the iron-ball
            // generator applies.
            Pos = new Vector2(x, y + 50);
            mTimer = (int)(Constants.ConstDict["SLIME_INTERVAL"] / 1000 * 0.8 * Constants.ConstDict["FPS"]);
            mRight = right;
        }

        public override void Rootine()
        {
            base.Rootine();

            if (mTimer++ == (int)(Constants.ConstDict["SLIME_INTERVAL"] / 1000 * Constants.ConstDict["FPS"]))
            {
                TokenManager.EnemyList.AddLast(new Slime(Pos.X, Pos.Y, mRight));
                mTimer = 0;
            }
        }
    }
}
