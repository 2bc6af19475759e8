/*
 * A hanging enemy run by a per-frame state machine. It swings like a pendulum until the player
 * comes within CAGE_SENSOR, then straightens to Angle 0 and drops under gravity to chase in short
 * hops. When the player is below and close ahead it tilts into a timed swipe. After Die it falls,
 * lands and plays a fallen animation before being marked dead. Every change of Angle goes through
 * Rotate, which turns the angle step into V, and setting State resets mTimer so each state counts
 * its frames from zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    class Cage : Enemy
    {
        enum CageState { Swing, TakeArm, Chase, Attack, Dying, Fallen }
        private CageState mState;
        /// <summary>
        /// Swing's phase and Attack's 20- and 40-frame marks depend on this reset of mTimer.
        /// </summary>
        private CageState State
        { get { return mState; }
            set { mState = value; mTimer = 0; }
        }
        int mTimer;
        /// <summary>
        /// Degrees per frame; Rotate adds it to Angle, which is also in degrees.
        /// </summary>
        float mRotSpeed;
        Vector2 DefaultPos;

        public Cage(float x, float y, bool right)
        {
            Pos = new Vector2(x, y);
            Turn(right);
            DefaultPos = Pos;
            Size = new Vector2(50, 88);
            MaxLife = (int)Constants.ConstDict["CAGE_LIFE"];
            CurrentLife = MaxLife;
            TouchDamage = (int)Constants.ConstDict["CAGE_TOUCH_DAMAGE"];
            Texture = ImgManager.Texture[ImgName.enemy_cage];
            AnimeCont = AnimeLibrary.ContainerList["enemy_cage"];
            SetAnime("STAY", -1);
            TackleResist = false;
            IsSolid = false;

            // Angle starts at the swing limit, where Swing's speed formula gives zero at mTimer 0.
            this.Angle = Constants.ConstDict["CAGE_SWING_MAX"];
        }

        public override void Rootine()
        {
            base.Rootine();

            // While stunned the cage stays still and mTimer does not advance, so the current state
            // resumes where it stopped.
            if (StunTime > 0)
            {
                V = new Vector2(0, 0);
                return;
            }

            switch (State)
            {
                case CageState.Swing:
                    Swing();
                    break;
                case CageState.TakeArm:
                    TakeArm();
                    break;
                case CageState.Chase:
                    Chase();
                    break;
                case CageState.Attack:
                    Attack(); 
                    break;
                case CageState.Dying:
                    Dying();
                    break;
                case CageState.Fallen:
                    Fallen();
                    break;
                default:
                    break;
            }
        }
        void Swing()
        {
            // cos(x + π/2) equals −sin x with x = OMEGA·mTimer/FPS. For positive constants the
            // speed is 0 at mTimer 0 and negative for the first half period, so Angle falls from
            // CAGE_SWING_MAX. It is positive for the second half period.
            mRotSpeed = Constants.ConstDict["CAGE_SWING_OMEGA"] *
                            Constants.ConstDict["CAGE_SWING_MAX"] * (float)Math.PI / 180 *
                            (float)Math.Cos(Constants.ConstDict["CAGE_SWING_OMEGA"] * mTimer / Constants.ConstDict["FPS"] + Math.PI / 2);
            Rotate(mRotSpeed);

            mTimer++;
            // One period is 2π·FPS/OMEGA frames; e.g. OMEGA π and FPS 60 give 120 frames, after
            // which the phase restarts and the swing sound plays.
            if (Constants.ConstDict["CAGE_SWING_OMEGA"] * mTimer / Constants.ConstDict["FPS"] >= Math.PI * 2)
            {
                mTimer = 0;
                SoundManager.PlaySE("enemy_cage_swing");
            }

            if (PlayerSensor())
            {
                State = CageState.TakeArm;
                SetAnime("TAKEARM", 1);
                // Clears the last swing step that Rotate left in V.
                V = new Vector2(0, 0);
            }
        }
        void TakeArm()
        {
            if (Angle != 0)
            {
                // Turns 1 degree per frame toward zero and snaps to exactly 0 once within 1
                // degree, so the equality tests on Angle can succeed.
                int sign = Angle < 0 ? 1 : -1;
                Rotate(sign);
                if (Math.Abs(Angle) < 1)
                {
                    Angle = 0;
                    V = new Vector2(0, 0);
                }
            }
            // Gravity is switched on only when the angle is upright and the one-shot TAKEARM
            // animation has finished (CalcFrameNum returns -1).
            if (Angle == 0 && CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                State = CageState.Chase;
                SetAnime("CHASE", -1);
                V = new Vector2(0, 0);
                IsUnderGravity = true;
            }
        }
        public void Chase()
        {
            // Straightens first in the same 1-degree steps; the return skips chasing until Angle
            // is exactly 0.
            if (Angle != 0)
            {
                int sign = Angle < 0 ? 1 : -1;
                Rotate(sign);
                if (Math.Abs(Angle) < 1)
                {
                    Angle = 0;
                    V = new Vector2(0, 0);
                }
                return;
            }
            else
            {
                if (CheckAttackRange())
                {
                    State = CageState.Attack;
                    SetAnime("ATTACK", 1);
                    V = new Vector2(0, 0);
                    // Gravity is off for the swipe, so the cage moves only by what Attack's
                    // rotations put in V.
                    IsUnderGravity = false;
                    return;
                }
                V = CalcChaseVec();
            }
        }
        public void Attack()
        {
            // Frames 0-19 tilt back 2 degrees a frame against the facing side (40 degrees in all),
            // frames 20-40 hold, and from frame 41 it swings forward 4 degrees a frame until the
            // animation ends.
            if (mTimer < 20)
            {
                int sign = IsFacingRight ? -1 : 1;
                Rotate(sign * 2f);
            }
            else if (mTimer > 40)
            {
                int sign = IsFacingRight ? 1 : -1;
                Rotate(sign * 4f);
            }
            if (mTimer == 20)
            {
                // Clears the last wind-up step that Rotate left in V, so the hold is still.
                V = new Vector2(0, 0);
            }
            if(mTimer == 40)
            {
                SoundManager.PlaySE("enemy_cage_attack");
            }
            // When the ATTACK animation ends the hit box is removed and the cage returns to Chase
            // with gravity.
            if(CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                AttackList.Clear();
                State = CageState.Chase;
                SetAnime("CHASE", -1);
                V = new Vector2(0, 0);
                IsUnderGravity = true;
            }
            else if (mTimer >= 40)
            {
                // From frame 40 the hit box is rebuilt every frame so it follows Angle; Abs keeps
                // X on the facing side and Y on the positive side of Pos.
                AttackList.Clear();

                int sign = IsFacingRight ? 1 : -1;
                // Offset of a box at distance √(70²+49²) ≈ 85.4 and angle atan(0.7) ≈ 35°, turned
                // by Angle: cos(Angle + 35°) for X and sin(Angle + 35°) for Y. Angle is converted
                // to radians, as in Rotate.
                AttackList.AddLast(new Attack(sign * 
                    (float)Math.Abs(Math.Sqrt(70 * 70 + 49 * 49) * Math.Cos(Math.PI * Angle / 180 + Math.Atan(0.7))), 
                    (float)Math.Abs(Math.Sqrt(70 * 70 + 49 * 49) * Math.Sin(Math.PI * Angle / 180 + Math.Atan(0.7))),
                    74, 74, (int)Constants.ConstDict["CAGE_ATTACK_DAMAGE"], this));
            }

            mTimer++;
        }
        bool CheckAttackRange()
        {
            // True only while falling faster than 1, with the player more than 100 below and 30 to
            // 80 pixels ahead on the facing side; e.g. facing right, a player 50 to the right and
            // 150 below qualifies.
            if (V.Y > 1 && (TokenManager.Player.Pos - Pos).Y > 100)
            {
                if(!IsFacingRight && (Pos - TokenManager.Player.Pos).X > 30 && (Pos - TokenManager.Player.Pos).X < 80
                    ||
                    IsFacingRight && (Pos - TokenManager.Player.Pos).X < -30 && (Pos - TokenManager.Player.Pos).X > -80)
                {
                    return true;
                }
            }
            return false;
        }
        Vector2 CalcChaseVec()
        {
            // Faces the player, then moves toward them when they are more than 150 away on the
            // facing side and away otherwise, so it tends to hold about 150 pixels of distance.
            Turn((TokenManager.Player.Pos - Pos).X > 0);
            // Starts from the current V, so unless a hop is chosen below, the motion under gravity
            // continues unchanged.
            Vector2 vec = V;
            float bound = 100; //アタック発動範囲
            float thresold = 100; //壁すり判定
            float speedthresold = 150;
            float horizonal_speed_max = 5;
            int horizonal_sighn = 0;
            if (IsFacingRight)
            {
                horizonal_sighn = (TokenManager.Player.Pos - Pos).X > speedthresold ? 1 : -1;
            }
            else
            {
                horizonal_sighn = (Pos - TokenManager.Player.Pos).X > speedthresold ? -1 : 1;
            }
            float horizonal_speed = 1, vertical_speed = -5;
            // A hop (V.Y -5) is issued only while falling faster than 3. Here the player must be
            // more than bound below and Pos.X less than 100 right of them. Speed grows with the
            // extra drop, so 150 below gives 1 + 50·0.04 = 3, capped at 5.
            if ((TokenManager.Player.Pos - Pos).Y > bound)
            {
                if ((Pos - TokenManager.Player.Pos).X < thresold && V.Y > 3/*壁表面で上昇中でない*/)
                {
                    horizonal_speed =
                        Math.Min(horizonal_speed_max, horizonal_speed + Math.Abs((TokenManager.Player.Pos - Pos).Y - bound) * 0.04f);
                    vec = new Vector2(horizonal_sighn * horizonal_speed, vertical_speed);
                }
            }
            else if(V.Y > 3)
            {
                // Otherwise speed grows with the gap between Pos.X and a point 150 right of the
                // player; e.g. a gap of 50 gives 1 + 2 = 3.
                horizonal_speed =
                    Math.Min(horizonal_speed_max, horizonal_speed + Math.Abs(TokenManager.Player.Pos.X + speedthresold - Pos.X) * 0.04f);
                vec = new Vector2(horizonal_sighn * horizonal_speed, vertical_speed);
            }

            return vec;
        }
        void Rotate(float rot_speed)
        {
            // Takes the point Size.Y from Pos along the hanging direction, before and after the
            // turn, and stores their difference in V. With Size.Y 88, turning from 0 to 90 degrees
            // moves that point from (0, 88) to (-88, 0), so V = (-88, -88).
            Vector2 prepos = Pos + this.Size.Y * new Vector2(-(float)Math.Sin(Math.PI * Angle / 180), (float)Math.Cos(Math.PI * Angle / 180));
            Angle += rot_speed;
            Vector2 laterpos = Pos + this.Size.Y * new Vector2(-(float)Math.Sin(Math.PI * Angle / 180), (float)Math.Cos(Math.PI * Angle / 180));
            V = laterpos - prepos;
        }
        void Dying()
        {
            // Waits until Follow is set after the upward hop from Die, then plays the one-shot
            // fall animation.
            if(Follow != null)
            {
                State = CageState.Fallen;
                SetAnime("FALLEN", 1);
                SoundManager.PlaySE("enemy_cage_fall");
            }
        }
        void Fallen()
        {
            // IsDead is set only once FALLEN has finished playing.
            if(CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                IsDead = true;
            }
        }
        bool PlayerSensor()
        {
            if ((TokenManager.Player.Pos - Pos).Length() < Constants.ConstDict["CAGE_SENSOR"])
            {
                return true;
            }
            return false;
        }

        public override void Turn(bool right)
        {
            base.Turn(right);
            if (right)
            {
                this.TexturePos = new Vector2(-148, -178);
            }
            else
            {
                this.TexturePos = new Vector2(-152, -178);
            }
        }

        public override void Die()
        {
            // After base.Die, IsDead is cleared so the token stays in play as a harmless solid
            // body with full life. It is made non-defeatable and has gravity, and the upward V of
            // 6 starts the fall that Dying waits on.
            base.Die();
            State = CageState.Dying;
            SetAnime("DIE", -1);
            IsDead = false;
            TouchDamage = 0;
            IsSolid = true;
            IsUnderGravity = true;
            IsDefeatable = false;
            CurrentLife = MaxLife;
            V = new Vector2(0, -6);
        }
    }
}
