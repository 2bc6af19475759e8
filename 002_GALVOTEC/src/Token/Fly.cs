/*
 * A flying enemy run by a three-state machine in Rootine. In Stay it hovers near its nest; it
 * switches to Track when the player comes within sensing range of the nest. In Track it steers
 * toward the player with a capped turn rate and switches to Return when it strays beyond its
 * territory. In Return it flies straight home and goes back to Stay once it is close enough.
 * AngleToPlayer holds the current heading in degrees. A stun zeroes velocity and freezes both the
 * state and mTimer.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    class Fly : Enemy
    {
        /// <summary>
        /// The setter wraps by one turn only, so 365 becomes 5 and -10 becomes 350. A value of 730
        /// would stay at 370, and exactly 360 is kept as 360.
        /// </summary>
        private float AngleToPlayer
        {
            get
            {
                return mAngleToPlayer;
            }
            set
            {
                mAngleToPlayer = value;
                if (mAngleToPlayer > 360)
                {
                    mAngleToPlayer -= 360;
                }
                if (mAngleToPlayer < 0)
                {
                    mAngleToPlayer += 360;
                }
            }
        }
        private FlyState mState;
        private float mAngleToPlayer;
        private Vector2 mDefaultPos;
        /// <summary>
        /// mTimer counts hover frames and is read only by StayInNest to get the phase of the hover
        /// pattern.
        /// </summary>
        private int mTimer;


        public Fly(float x, float y, bool right)
        {
            Pos = new Vector2(x, y);
            Texture = ImgManager.Texture[ImgName.fly];
            Size = new Vector2(27, 31);
            Turn(right);
            MaxLife = (int)Constants.ConstDict["FLY_LIFE"];
            CurrentLife = MaxLife;
            TouchDamage = (int)Constants.ConstDict["FLY_TOUCH_DAMAGE"];
            AnimeCont = AnimeLibrary.ContainerList["fly"];
            SetAnime("STAY", -1);
            mState = FlyState.Stay;
            mDefaultPos = Pos;
            mTimer = 0;
            Depth = 0.29f;
            TackleResist = false;
        }

        public override void Rootine()
        {
            base.Rootine();

            if (StunTime > 0)
            {
                V = new Vector2(0, 0);
                SetAnime("STUN", -1);
                return;
            }
            // STAY is set every frame whenever the fly is not stunned, so the stun animation ends
            // as soon as the stun ends.
            SetAnime("STAY", -1);

            switch (mState)
            {
                case FlyState.Stay:
                    if (StayInNest())
                    {
                        mState = FlyState.Track;
                    }
                    break;

                case FlyState.Track:
                    if (TrackPlayer())
                    {
                        mState = FlyState.Return;
                    }
                    break;

                case FlyState.Return:
                    if (ReturnToNest())
                    {
                        mState = FlyState.Stay;
                    }
                    // mTimer is cleared on every Return frame, so hovering restarts at phase zero
                    // after the fly gets home.
                    mTimer = 0;
                    break;
            }

            // A V.X of exactly zero counts as moving left, so a motionless fly faces left.
            if (V.X > 0)
            {
                Turn(true);
            }
            else
            {
                Turn(false);
            }
        }

        private bool StayInNest()
        {
            float SenseRange = Constants.ConstDict["FLY_SENSING_RANGE"];
            float span = Constants.ConstDict["FLY_STAY_SPAN"];
            float ampX = Constants.ConstDict["FLY_STAY_AMP_X"];
            float ampY = Constants.ConstDict["FLY_STAY_AMP_Y"];
            // The frame count is converted to milliseconds, for example mTimer 30 at FPS 60 gives
            // 500. FLY_STAY_SPAN is divided by this time.
            float time = ((1000 * mTimer) / Constants.ConstDict["FPS"]);

            // This sets velocity, not position. X follows sin(2πt/span) and Y follows
            // cos(4πt/span), so the path has twice the vertical frequency and traces a
            // figure-eight around the nest.
            V = new Vector2
            (
                (float)(-2 * Math.PI * ampX * Math.Sin(2 * Math.PI * time / span)),
                (float)(2 * 2 * Math.PI * ampY * Math.Cos(2 * 2 * Math.PI * time / span))
            );
            mTimer++;

            // Sensing measures from the nest, not from the fly's current position.
            if ((TokenManager.Player.Pos - mDefaultPos).Length() < SenseRange)
            {
                //プレイヤーが見えた
                if (SoundCue == null)
                {
                    SoundCue = SoundManager.PlaySE("enemy_fly");
                }
                // The initial heading points straight at the player, so tracking starts already
                // aimed.
                AngleToPlayer = CalcAngleToPlayer();
                return true;
            }
            return false;
        }
        private float CalcAngleToPlayer()
        {
            Vector2 toPlayer = TokenManager.Player.Pos - mDefaultPos;
            toPlayer.Normalize();
            // Acos of the normalized X gives 0 to 180. Screen Y grows downward, so a player below
            // is mirrored into 180 to 360. For example, a player straight below gives X 0, which
            // is 90, then Y > 0 makes it 270. The angle is taken from the nest, not from the fly.
            float angle = (float)(Math.Acos(toPlayer.X) * 360.0 / 2.0 / Math.PI);
            if (toPlayer.Y > 0)
            {
                angle = 360 - angle;
            }

            return angle;
        }
        private bool TrackPlayer()
        {
            float sideLength = Constants.ConstDict["FLY_TRACE_TERRITORY"];
            float VelocityProduction = Constants.ConstDict["FLY_TRACE_SPEED"];
            float AngleSpeed = Constants.ConstDict["FLY_TRACE_ANGLE_SPEED"];

            float targetAngle = CalcAngleToPlayer();
            float dif = Math.Abs(targetAngle - AngleToPlayer);
            // dif becomes the shorter arc: heading 350 and target 10 give a raw 340, which folds
            // to 20.
            dif = (dif > 180) ? 360 - dif : dif;
            if (dif < AngleSpeed)
            {
                AngleToPlayer = targetAngle;
            }
            else
            {
                // This picks the turn direction along the shorter arc. With heading 350 and target
                // 10, 350 > 190, so the heading increases and the setter wraps it past 360.
                if (AngleToPlayer > targetAngle)
                {
                    if (AngleToPlayer > targetAngle + 180)
                    {
                        AngleToPlayer += AngleSpeed;
                    }
                    else
                    {
                        AngleToPlayer -= AngleSpeed;
                    }
                }
                else
                {
                    if (targetAngle > AngleToPlayer + 180)
                    {
                        AngleToPlayer -= AngleSpeed;
                    }
                    else
                    {
                        AngleToPlayer += AngleSpeed;
                    }
                }
            }

            // The heading becomes a unit vector with Y negated for screen coordinates, so 90
            // degrees moves straight up. It is then scaled by the trace speed.
            V = new Vector2((float)Math.Cos(2 * Math.PI * AngleToPlayer / 360), (float)-Math.Sin(2 * Math.PI * AngleToPlayer / 360)) * VelocityProduction;

            // Territory is the distance from the nest to the fly itself. Crossing it stops the
            // chase sound and hands over to Return.
            if ((Pos - mDefaultPos).Length() > sideLength)
            {
                //帰巣モードに移行
                StopSoundCue();
                V = new Vector2(0, 0);
                return true;
            }
            return false;
        }
        private bool ReturnToNest()
        {
            float range = Constants.ConstDict["FLY_NEST_RANGE"];
            float velProduction = Constants.ConstDict["FLY_RETURN_SPEED"];

            Vector2 diff = mDefaultPos - Pos;
            diff.Normalize();
            // The return speed is constant and the direction is re-aimed at the nest every frame.
            // Arrival is declared inside FLY_NEST_RANGE.
            V = diff * velProduction;

            if ((mDefaultPos - Pos).Length() < range)
            {
                V = new Vector2(0, 0);
                return true;
            }
            return false;
        }
        
        public override void Turn(bool right)
        {
            base.Turn(right);
            if (right)
            {
                // The horizontal texture offset differs by 12 pixels between facings, while the
                // vertical offset is the same for both.
                TexturePos = new Vector2(-31, -48);
            }
            else
            {
                TexturePos = new Vector2(-19, -48);
            }
        }


        enum FlyState
        {
            Stay,
            Track,
            Return
        }
    }
}
