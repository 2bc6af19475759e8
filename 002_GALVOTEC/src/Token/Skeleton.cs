/*
 * Defines a foot-soldier enemy that moves in discrete steps. It wanders within a territory around
 * its spawn point and switches to stepping toward the player once the player comes close. Each
 * Rootine, unless stunned, CheckPlayerInRange updates mIsInRange, then WalkAround or WalkToPlayer
 * advances mTimer. When the timer reaches that mode's interval, a one-shot WALK animation starts
 * and relV is held until the animation ends; after that, relV is zeroed, STAY resumes and the
 * timer restarts from 0. Being hit also resets the timer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GALVOTEC.Token
{
    class Skeleton : Enemy
    {
        /// <summary>
        /// The spawn point that the wander territory is measured from. Construct resets it, so
        /// after Resurrection it is wherever the skeleton died.
        /// </summary>
        private Vector2 mDefaultPos;
        private int mTimer;
        /// <summary>
        /// True while chasing. Each change resets mTimer and stops horizontal motion, so switching
        /// modes cancels a step under way.
        /// </summary>
        private bool mIsInRange;

        public Skeleton(float x, float y, bool right)
        {
            Texture = GALVOTEC.Resource.ImgManager.Texture[GALVOTEC.Resource.ImgName.skeleton];
            Construct(x, y, right);
        }

        public Skeleton(float x, float y, bool right, bool resurrection)
        {
            // This is assigned before Construct so the R_NORMAL constants are chosen.
            IsResurrectionable = resurrection;
            Texture = GALVOTEC.Resource.ImgManager.Texture[GALVOTEC.Resource.ImgName.enemy_skeletonR];
            Construct(x, y, right);
        }

        private void Construct(float x, float y, bool right)
        {
            Pos = new Vector2(x, y);
            Size = new Vector2(48, 86);
            IsUnderGravity = true;
            IsSolid = true;
            Turn(right);

            if (IsResurrectionable)
            {
                MaxLife = (int)Constants.ConstDict["R_NORMAL_LIFE"];
                TouchDamage = (int)Constants.ConstDict["R_NORMAL_TOUCH_DAMAGE"];
            }
            else
            {
                MaxLife = (int)Constants.ConstDict["NORMAL_LIFE"];
                TouchDamage = (int)Constants.ConstDict["NORMAL_TOUCH_DAMAGE"];
            }

            CurrentLife = MaxLife;

            AnimeCont = GALVOTEC.Token.AnimeLibrary.ContainerList["skeleton"];

            SetAnime("STAY", -1);

            mDefaultPos = Pos;
            mTimer = 0;
            mIsInRange = false;

            TackleResist = false;
        }

        public override void Rootine()
        {
            base.Rootine();
            // Stun returns before the range check, so mode changes wait until the stun is over.
            if (StunTime > 0f) { return; }

            CheckPlayerInRange();

            if (mIsInRange)
                WalkToPlayer();
            else
                WalkAround();
        }

        // プレイヤーが射程圏内にいるかを確かめる
        private void CheckPlayerInRange()
        {
            // Hysteresis: chasing starts within NORMAL_SENSING_Y but gives up only at
            // NORMAL_FOLLOWING_Y. Both transitions reset the timer and stop a step under way.
            if (mIsInRange)
            {
                // 諦め
                if (Math.Abs((TokenManager.Player.Pos - Pos).X) >= Constants.ConstDict["NORMAL_SENSING_X"] ||
                Math.Abs((TokenManager.Player.Pos - Pos).Y) >= Constants.ConstDict["NORMAL_FOLLOWING_Y"])
                {
                    // The X threshold is the same for starting and giving up; only the vertical
                    // test uses the wider FOLLOWING limit.
                    mTimer = 0;
                    relV = 0;
                    mIsInRange = false;
                }

            }
            else
            {
                // 射程圏内なら
                if (Math.Abs((TokenManager.Player.Pos - Pos).X) < Constants.ConstDict["NORMAL_SENSING_X"] &&
                Math.Abs((TokenManager.Player.Pos - Pos).Y) < Constants.ConstDict["NORMAL_SENSING_Y"])
                {
                    mTimer = 0;
                    relV = 0;
                    mIsInRange = true;
                }
            }
        }

        //敵の徘徊
        private void WalkAround()
        {
            // Without Follow the method returns before mTimer++, so the timer stays put until
            // Follow is set.
            if (this.Follow == null) { return; }

            if (mTimer >= (int)Constants.ConstDict["NORMAL_WALK_INTERVAL"])
            {
                // The equality holds only on the first frame of a step, so the animation and
                // footstep sound start once per step.
                if (mTimer == (int)Constants.ConstDict["NORMAL_WALK_INTERVAL"])
                {
                    SetAnime("WALK", 1);
                    SoundCue = SoundManager.PlaySE("enemy_normal_walk");
                }

                float direction = (this.IsFacingRight) ? 1 : -1;
                relV = direction * Constants.ConstDict["NORMAL_WALK_SPEED"];

                //ウォークモーションが終わってたら
                if (this.CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
                {
                    // The step ends when WALK reports -1. Reaching the territory edge then turns
                    // the skeleton around. For example, with NORMAL_WALK_TERRITORY 100 and a spawn
                    // X of 500, ending at X 610 turns it left.
                    mTimer = 0;
                    relV = 0;
                    SetAnime("STAY", -1);

                    //徘徊の範囲外だったら折り返す
                    if ((this.Pos - mDefaultPos).X >= Constants.ConstDict["NORMAL_WALK_TERRITORY"])
                        Turn(false);
                    else if ((this.Pos - mDefaultPos).X <= -Constants.ConstDict["NORMAL_WALK_TERRITORY"])
                        Turn(true);
                    // Returning skips mTimer++, so the next wait counts up from 0.
                    return;
                }
            }
            mTimer++;
        }

        //敵のプレイヤーへの接近
        private void WalkToPlayer()
        {
            if (this.Follow == null) { return; }

            if (mTimer >= (int)Constants.ConstDict["NORMAL_TRACE_INTERVAL"])
            {
                if (mTimer == (int)Constants.ConstDict["NORMAL_TRACE_INTERVAL"])
                {
                    SoundCue = SoundManager.PlaySE("enemy_normal_walk");
                    // The facing toward the player is chosen only when a step starts, so a player
                    // who crosses over mid-step is chased only from the next step.
                    Turn((TokenManager.Player.Pos - Pos).X > 0);
                    SetAnime("WALK", 1);
                }

                //ウォークモーションが終わってたら
                else if (this.CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
                {
                    // Because of the else-if, the end-of-animation check does not run on the frame
                    // the step begins.
                    mTimer = 0;
                    relV = 0;
                    SetAnime("STAY", -1);
                    return;
                }
                float direction = (this.IsFacingRight) ? 1 : -1;
                // Chasing uses the same NORMAL_WALK_SPEED as wandering; only the wait between
                // steps (NORMAL_TRACE_INTERVAL) differs.
                relV = direction * Constants.ConstDict["NORMAL_WALK_SPEED"];
            }
            mTimer++;
        }

        public override void Turn(bool right)
        {
            base.Turn(right);
            if (right == true)
                TexturePos = new Vector2(-51, -110);
            else
                TexturePos = new Vector2(-49, -110);
        }

        public override void Attacked(int damage)
        {
            base.Attacked(damage);
            // After Enemy.Attacked, zeroing the timer puts a full interval before the next step
            // can start.
            mTimer = 0;
        }

        public override void Die()
        {
            base.Die();

            if (IsResurrectionable)
            {
                ResurrectionDie();
                return;
            }
            RunBoneEffect();
        }

        public override void Resurrection()
        {
            base.Resurrection();

            // リソースを差し替える
            Texture = Resource.ImgManager.Texture[Resource.ImgName.enemy_skeletonR];
            // Construct rebuilds stats, animation and the territory centre at the current position
            // and facing.
            Construct(Pos.X, Pos.Y, IsFacingRight);
        }
    }
}
