/*
 * Defines a stationary enemy that repeatedly charges and then throws a Bone projectile forward.
 * Its structure matches the archer's: both constructors end in Construct, which picks life and
 * touch damage from the R_ or plain constants by IsResurrectionable. Rootine advances mTimer,
 * starts CHARGE when it equals BOOMERANG_INTERVAL, and throws once the count is past the interval
 * and the charge animation has finished. Being hit or resurrected puts the count back to 80% of
 * the interval.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GALVOTEC.Token
{
    class Boomerang : Enemy
    {
        /// <summary>
        /// Frame counter for the charge/throw cycle, measured against BOOMERANG_INTERVAL.
        /// </summary>
        private int mTimer;

        public Boomerang(float x, float y, bool right)
        {
            Texture = GALVOTEC.Resource.ImgManager.Texture[GALVOTEC.Resource.ImgName.boomerang];
            Construct(x, y, right);
        }

        public Boomerang(float x, float y, bool right, bool resurrection)
        {
            // This is assigned before Construct so the R_ life and damage constants are the ones
            // read.
            IsResurrectionable = resurrection;
            Texture = GALVOTEC.Resource.ImgManager.Texture[GALVOTEC.Resource.ImgName.enemy_boomerangR];
            Construct(x, y, right);
        }

        private void Construct(float x, float y, bool right)
        {
            Pos = new Vector2(x, y);
            Size = new Vector2(30, 107);
            IsUnderGravity = true;
            IsSolid = true;
            Turn(right);

            if (IsResurrectionable)
            {
                MaxLife = (int)Constants.ConstDict["R_BOOMERANG_LIFE"];
                TouchDamage = (int)Constants.ConstDict["R_BOOMERANG_TOUCH_DAMAGE"];
            }
            else
            {
                MaxLife = (int)Constants.ConstDict["BOOMERANG_LIFE"];
                TouchDamage = (int)Constants.ConstDict["BOOMERANG_TOUCH_DAMAGE"];
            }
            CurrentLife = MaxLife;

            AnimeCont = AnimeLibrary.ContainerList["boomerang"];

            SetAnime("STAY", -1);

            // For example, an interval of 150 starts the count at 120, so the first charge comes
            // 30 frames after spawning.
            mTimer = (int)(Constants.ConstDict["BOOMERANG_INTERVAL"] * 0.8);

            TackleResist = false;
        }

        public override void Rootine()
        {
            base.Rootine();

            // While stunned the counter does not advance, which postpones the next charge by the
            // length of the stun.
            if (StunTime > 0f) { return; }

            mTimer++;

            // Unlike Archer.Rootine, there is no branch here that returns to STAY before the
            // interval, so after a throw whatever SetAnime left running stays until the next
            // charge.
            if (mTimer == (int)Constants.ConstDict["BOOMERANG_INTERVAL"])
            {
                Charge();
            }
            else if (mTimer > (int)Constants.ConstDict["BOOMERANG_INTERVAL"] &&
                     this.CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                // The throw waits for CHARGE to report -1, so the gap between throws is the
                // interval plus the charge animation's length.
                Release();
                mTimer = 0;
            }
        }

        private void Charge()
        {
            SetAnime("CHARGE", 1);
        }

        private void Release()
        {
            SetAnime("RELEASE", 1);
            SoundManager.PlaySE("enemy_boomerang_throw");
            Vector2 a_pos = new Vector2();

            // The bone appears 86 px ahead of Pos and 80 px above it. For example, Pos (400, 500)
            // facing right gives (486, 420).
            a_pos.X = (IsFacingRight) ? Pos.X + 86 : Pos.X - 86;
            a_pos.Y = Pos.Y - 80;
            if (IsResurrectionable)
            {
                // The projectile's power also follows IsResurrectionable, using R_BONE_POWER
                // instead of BONE_POWER.
                TokenManager.WeaponList.AddLast(
                    new Bone(a_pos.X, a_pos.Y, IsFacingRight, (int)Constants.ConstDict["R_BONE_POWER"]));
            }
            else
            {
                TokenManager.WeaponList.AddLast(
                    new Bone(a_pos.X, a_pos.Y, IsFacingRight, (int)Constants.ConstDict["BONE_POWER"]));
            }
        }

        public override void Turn(bool right)
        {
            base.Turn(right);
            if (right == true)
                TexturePos = new Vector2(-94, -150);
            else
                TexturePos = new Vector2(-86, -150);
        }

        /// <summary>
        /// After Enemy.Attacked, the count is reset to 80% of the interval, which cancels a charge
        /// in progress.
        /// </summary>
        public override void Attacked(int damage)
        {
            base.Attacked(damage);

            // ちょっとだけ早める
            mTimer = (int)(Constants.ConstDict["BOOMERANG_INTERVAL"] * 0.8);
        }

        public override void Die()
        {
            base.Die();

            if (IsResurrectionable)
            {
                // Resurrectable enemies take the ResurrectionDie path and skip the bone effect.
                ResurrectionDie();
                return;
            }
            RunBoneEffect();
        }

        public override void Resurrection()
        {
            base.Resurrection();

            // リソースを差し替える
            Texture = Resource.ImgManager.Texture[Resource.ImgName.enemy_boomerangR];
            // The rebuild keeps the current position and facing but restores full life and the 80%
            // count.
            Construct(Pos.X, Pos.Y, IsFacingRight);
        }
    }
}
