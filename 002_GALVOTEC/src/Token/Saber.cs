/*
 * Defines a melee enemy that paces forward and back around its spawn point and lunges with a sword
 * when the player is close. Rootine runs the current state's behaviour each frame. Outside Attack,
 * every 31st frame, CheckChangeState chooses the next state from three things in order: distance
 * from DefaultPos, vertical gap to the player, and where the player is horizontally. Attack uses
 * Count for its own timing: it adds a hitbox on the first frame, moves at ATTACK_SPEED until the
 * ATTACK animation ends, then falls back to Behind. A hit taken during Attack also forces Behind.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GALVOTEC.Token
{
    class Saber : Enemy
    {
        public Saber(float x, float y, bool right)
        {
            Texture = GALVOTEC.Resource.ImgManager.Texture[GALVOTEC.Resource.ImgName.saber];
            Construct(x, y, right);
        }

        public Saber(float x, float y, bool right, bool resurrection)
        {
            // This must come before Construct, which chooses the R_ life and damage constants from
            // it.
            IsResurrectionable = resurrection;
            Texture = GALVOTEC.Resource.ImgManager.Texture[GALVOTEC.Resource.ImgName.enemy_saberR];
            Construct(x, y, right);
        }

        private void Construct(float x, float y, bool right)
        {
            Pos = new Vector2(x, y);
            Size = new Vector2(34, 107);
            IsUnderGravity = true;
            IsSolid = true;
            Turn(right);

            if (IsResurrectionable)
            {
                MaxLife = (int)Constants.ConstDict["R_SABER_LIFE"];
                TouchDamage = (int)Constants.ConstDict["R_SABER_TOUCH_DAMAGE"];
            }
            else
            {
                MaxLife = (int)Constants.ConstDict["SABER_LIFE"];
                TouchDamage = (int)Constants.ConstDict["SABER_TOUCH_DAMAGE"];
            }
            CurrentLife = MaxLife;

            AnimeCont = GALVOTEC.Token.AnimeLibrary.ContainerList["saber"];

            SetAnime("STAY", -1);

            // Every rebuild, including Resurrection, restarts the state machine in Ahead.
            State = SaberState.Ahead;

            // The pacing limits in CheckChangeState are measured from this spawn point.
            // Resurrection moves it to wherever the saber died.
            DefaultPos = Pos;

            // These speed fields are static, so every Saber instance assigns and shares the same
            // two values.
            WALK_SPEED = Constants.ConstDict["SABER_WALK_SPEED"];
            ATTACK_SPEED = Constants.ConstDict["SABER_WALK_ATTACK_SPEED"];

            TackleResist = false;
        }

        public override void Rootine()
        {
            base.Rootine();

            // While stunned, neither the state behaviour nor Count advances.
            if (StunTime > 0f) { return; }

            switch(State)
            {
                case SaberState.Ahead:
                    Ahead();
                    break;
                case SaberState.Behind:
                    Behind();
                    break;
                case SaberState.Attack:
                    Attack();
                    break;
            }

            // ステート変更
            if (State != SaberState.Attack && Count == 30)
            {
                // Count runs 0..30 between checks, so the state is reconsidered every 31 frames.
                // In Attack, Count is not reset here and keeps rising, because Attack itself uses
                // it.
                CheckChangeState();
                Count = 0;
            }
            else
            {
                Count++;
            }
        }

        private void Ahead()
        {
            float direction = (this.IsFacingRight) ? 1 : -1;
            // A positive direction times WALK_SPEED moves toward the facing side. AHEAD is
            // requested again on every frame of this state.
            relV = direction * WALK_SPEED;
            SetAnime("AHEAD", -1);
        }

        private void Behind()
        {
            float direction = (this.IsFacingRight) ? 1 : -1;
            // Backing off reverses the sign without turning, so the saber keeps facing the same
            // way while it retreats.
            relV = -direction * WALK_SPEED;
            SetAnime("BACK", -1);
        }

        private void Attack()
        {
            // 最初なら
            if (Count == 0)
            {
                // Count is 0 only on the first Attack frame after CheckChangeState set Count to 0.
                // That makes this block start the animation, sound and hitbox once per lunge.
                SetAnime("ATTACK", 2);
                SoundManager.PlaySE("enemy_saber");
                int a_power = (IsResurrectionable) ?
                    (int)Constants.ConstDict["R_SABER_ATTACK_DAMAGE"] :
                    (int)Constants.ConstDict["SABER_ATTACK_DAMAGE"];
                if (IsFacingRight)
                {
                    // The two facings differ only in the sign of the first Attack argument.
                    AttackList.AddLast(new Attack(7, -40, 151, 60 + 9, a_power, this));
                }
                else
                {
                    AttackList.AddLast(new Attack(-7, -40, 151, 60 + 9, a_power, this));
                }
            }

            // もし固有アニメが終了していたなら
            if (this.CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                // When the two-loop ATTACK animation ends, the saber stops and retreats. Resetting
                // Count means the next state check is 30 frames away.
                relV = 0f;
                State = SaberState.Behind;
                Count = 0;
            }

            // 移動速度を変更
            else
            {
                float direction = (this.IsFacingRight) ? 1 : -1;
                // Until then the saber lunges forward at ATTACK_SPEED instead of its walking
                // speed.
                relV = direction * ATTACK_SPEED;
            }
        }

        /// <summary>
        /// The branches are tried in order and the first match wins. If none matches, for example
        /// when the player is ahead but beyond both attack ranges, the state is left unchanged.
        /// </summary>
        private void CheckChangeState()
        {
            // 1.規定の位置に近づいたかどうか
            // 右向いて、かつ、念のため一定以上前に出ていたなら後ろステートへ
            if ((Pos - DefaultPos).X > Constants.ConstDict["SABER_AHEAD_LIMIT"] && IsFacingRight ||
                (Pos - DefaultPos).X < -Constants.ConstDict["SABER_AHEAD_LIMIT"] && !IsFacingRight)
            {
                // Too far ahead of the spawn point on the facing side sends it back. For example,
                // facing right with DefaultPos.X 100, Pos.X 180 and an AHEAD_LIMIT of 64, the
                // offset 80 is over the limit, so the state becomes Behind.
                State = SaberState.Behind;
            }

            // 左向いて、かつ、念のため一定以上後ろに下がっていたなら前ステートへ
            else if ((Pos - DefaultPos).X < -Constants.ConstDict["SABER_BEHIND_LIMIT"] && IsFacingRight ||
                     (Pos - DefaultPos).X > Constants.ConstDict["SABER_BEHIND_LIMIT"] && !IsFacingRight)
            {
                // Too far behind the spawn point on the side it backs toward sends it forward
                // again.
                State = SaberState.Ahead;
            }

            // 2.プレイヤーとの縦軸が離れていたか
            else if (Math.Abs((TokenManager.Player.Pos - Pos).Y) > Constants.ConstDict["SABER_VERTICAL_RANGE"])
            {
                // If the player is on a different height band, it keeps retreating rather than
                // attacking.
                State = SaberState.Behind;
            }

            // 3.プレイヤーが引き寄せ後攻撃範囲にいるか
            // 右向いていたなら
            else if (IsFacingRight)
            {
                // Facing right, a player to the left is behind it, so it backs off instead of
                // turning.
                if ((TokenManager.Player.Pos - Pos).X < 0)
                {
                    State = SaberState.Behind;
                }
                else if ((TokenManager.Player.Pos - Pos).X < Constants.ConstDict["SABER_ATTACK_RANGE"])
                {
                    State = SaberState.Attack;
                }
                else if ((TokenManager.Player.Pos - Pos).X < Constants.ConstDict["SABER_ATTACK_RANGE2"] &&
                        TokenManager.Player.V.X < 0)
                {
                    // The longer ATTACK_RANGE2 applies only while the player moves toward the
                    // saber (negative V.X when the saber faces right).
                    State = SaberState.Attack;
                }
            }
            // 左向いていたなら
            else
            {
                if ((TokenManager.Player.Pos - Pos).X > 0)
                {
                    State = SaberState.Behind;
                }
                else if ((TokenManager.Player.Pos - Pos).X > -Constants.ConstDict["SABER_ATTACK_RANGE"])
                {
                    State = SaberState.Attack;
                }
                else if ((TokenManager.Player.Pos - Pos).X > -Constants.ConstDict["SABER_ATTACK_RANGE2"] &&
                         TokenManager.Player.V.X > 0)
                {
                    // Mirrored for the left facing: the player must be within range on the left
                    // and moving right.
                    State = SaberState.Attack;
                }
            }
        }

        public override void Turn(bool right)
        {
            base.Turn(right);
            if (right == true)
                TexturePos = new Vector2(-104, -150);
            else
                TexturePos = new Vector2(-96, -150);
        }

        /// <summary>
        /// The state is switched before Enemy.Attacked runs, so a lunge is cut short and the next
        /// state check is a full 30 frames away.
        /// </summary>
        public override void Attacked(int damage)
        {
            //機嫌が悪いならちょっと戻る
            if (State == SaberState.Attack)
            {
                State = SaberState.Behind;
                Count = 0;
            }
            base.Attacked(damage);
        }

        public override void Die()
        {
            base.Die();

            // A resurrectable saber goes through ResurrectionDie; the others play the bone effect.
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
            Texture = Resource.ImgManager.Texture[Resource.ImgName.enemy_saberR];
            // Construct reruns with the current position, so DefaultPos and the pacing zone move
            // to where the saber died.
            Construct(Pos.X, Pos.Y, IsFacingRight);
        }

        /// <summary>
        /// Count is shared between the 31-frame state check and Attack's first-frame test.
        /// </summary>
        private int Count;
        private SaberState State;
        private Vector2 DefaultPos;

        private static float ATTACK_SPEED;
        private static float WALK_SPEED;
        private bool ahead = true;

        enum SaberState
        {
            Ahead,
            Behind,
            Attack,
        }
    }
}
