/*
 * Defines a stationary enemy that repeatedly charges and then fires an arrow toward the side it
 * faces. Both constructors end in Construct, which takes life and touch damage from Constants,
 * using the R_ keys when IsResurrectionable is set. Rootine counts frames in mTimer: CHARGE starts
 * when the count reaches ARCHER_INTERVAL, and once the count is past it and that one-shot
 * animation has finished, Release spawns an Arrow in TokenManager.WeaponList and the count
 * restarts at 0. Being hit moves the count back to 80% of the interval, and Resurrection swaps the
 * texture and reruns Construct in place.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GALVOTEC.Token
{
    class Archer : Enemy
    {
        /// <summary>
        /// Frame counter for the charge/fire cycle; it is compared against ARCHER_INTERVAL every
        /// frame in Rootine.
        /// </summary>
        private int mTimer;

        /// <summary>
        /// IsResurrectionable is not assigned here, so Construct picks stats by its inherited
        /// value.
        /// </summary>
        public Archer(float x, float y, bool right)
        {
            Texture = GALVOTEC.Resource.ImgManager.Texture[GALVOTEC.Resource.ImgName.archer];
            Construct(x, y, right);
        }

        public Archer(float x, float y, bool right, bool resurrection)
        {
            // This must be set before Construct runs, because Construct reads it to choose between
            // the R_ and plain constants.
            IsResurrectionable = resurrection;
            Texture = GALVOTEC.Resource.ImgManager.Texture[GALVOTEC.Resource.ImgName.enemy_archerR];
            Construct(x, y, right);
        }

        private void Construct(float x, float y, bool right)
        {
            Pos = new Vector2(x, y);
            Size = new Vector2(48, 74);
            IsUnderGravity = true;
            IsSolid = true;
            Turn(right);

            if (IsResurrectionable)
            {
                MaxLife = (int)Constants.ConstDict["R_ARCHER_LIFE"];
                TouchDamage = (int)Constants.ConstDict["R_ARCHER_TOUCH_DAMAGE"];
            }
            else
            {
                MaxLife = (int)Constants.ConstDict["ARCHER_LIFE"];
                TouchDamage = (int)Constants.ConstDict["ARCHER_TOUCH_DAMAGE"];
            }
            CurrentLife = MaxLife;

            AnimeCont = AnimeLibrary.ContainerList["archer"];

            SetAnime("STAY", -1);

            // Starting at 80% shortens the first wait. For example, with ARCHER_INTERVAL 100 the
            // count starts at 80, so the charge begins 20 frames later.
            mTimer = (int)(Constants.ConstDict["ARCHER_INTERVAL"] * 0.8);

            TackleResist = false;
        }

        public override void Rootine()
        {
            base.Rootine();

            // Returning before the increment freezes the cycle while stunned, so it resumes from
            // the same count afterwards.
            if (StunTime > 0f) { return; }

            mTimer++;

            // The equality holds on only one frame per cycle, so CHARGE is started exactly once.
            if (mTimer == (int)Constants.ConstDict["ARCHER_INTERVAL"])
            {
                Charge();
            }
            else if (mTimer > (int)Constants.ConstDict["ARCHER_INTERVAL"] &&
                     this.CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                // This is reached only after the charge began: the count keeps rising while CHARGE
                // plays, and the arrow leaves on the first frame CalcFrameNum reports -1
                // (animation over).
                Release();
                mTimer = 0;
            }
            else if (mTimer < (int)Constants.ConstDict["ARCHER_INTERVAL"])
            {
                // Before the interval, a finished one-shot animation such as RELEASE hands back to
                // looping STAY. The LoopNum -1 test also matches while STAY itself is looping, so
                // STAY is set again on those frames.
                if (this.CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1 || LoopNum == -1)
                {
                    SetAnime("STAY", -1);
                }
            }
        }

        private void Charge()
        {
            SetAnime("CHARGE", 1);
        }

        private void Release()
        {
            SetAnime("RELEASE", 1);
            SoundManager.PlaySE("enemy_archer_shot");
            Vector2 a_pos = new Vector2();

            // The arrow spawns 48 px ahead of Pos on the facing side and 62 px above it. For
            // example, Pos (200, 300) facing left gives (152, 238).
            a_pos.X = (IsFacingRight) ? Pos.X + 48 : Pos.X - 48;
            a_pos.Y = Pos.Y - 62;

            if (IsResurrectionable)
            {
                TokenManager.WeaponList.AddLast(
                    new Arrow(a_pos.X, a_pos.Y, IsFacingRight, (int)Constants.ConstDict["R_ARROW_POWER"]));
            }
            else
            {
                TokenManager.WeaponList.AddLast(
                    new Arrow(a_pos.X, a_pos.Y, IsFacingRight, (int)Constants.ConstDict["ARROW_POWER"]));
            }
        }

        public override void Turn(bool right)
        {
            base.Turn(right);
            // The sprite's draw offset from Pos differs by facing; the Y offset is the same either
            // way.
            if (right == true)
                TexturePos = new Vector2(-58, -170);
            else
                TexturePos = new Vector2(-122, -170);
        }

        /// <summary>
        /// The hit first goes through Enemy.Attacked. Resetting the count to 80% then cancels a
        /// charge in progress, so the next charge waits another 20% of the interval.
        /// </summary>
        public override void Attacked(int damage)
        {
            base.Attacked(damage);

            // ちょっとだけ早める
            mTimer = (int)(Constants.ConstDict["ARCHER_INTERVAL"] * 0.8);
        }

        public override void Die()
        {
            base.Die();

            // A resurrectable archer goes through ResurrectionDie instead of the bone effect.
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
            Texture = Resource.ImgManager.Texture[Resource.ImgName.enemy_archerR];
            // Construct is rerun at the current position and facing, so life, touch damage,
            // animation and the cycle counter are all reset.
            Construct(Pos.X, Pos.Y, IsFacingRight);
        }
    }
}
