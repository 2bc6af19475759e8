/*
 * Drives a hanging cage enemy through a state machine: it swings on a sine-shaped schedule, and
 * when the player comes within sensor range it straightens, throws a CageBombBomb and drops under
 * gravity. After that it climbs back toward its start height and throws again at a fixed interval.
 * Every movement goes through Rotate, which turns an angle change into a velocity by tracking a
 * point Size.Y away from Pos. Assigning State resets mTimer, so each state counts frames from
 * zero. Death is turned into a falling animation instead of immediate removal.
 */
using System;
using Microsoft.Xna.Framework;

using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    class CageBomb : Enemy
    {
        // 状態
        private enum CageState
        {
            Swing, // かごを振り回す
            TakeArm, // ブラブラさせてから腕を取る
            Throw, // 投げる
            PostThrow, // かご投げたあと
            Stay, // 追従する
            Dying, // 死亡
            Fallen, // 倒れる
        }
        /// <summary>
        /// Any assignment, even to the current state, zeroes mTimer, so each handler's timer
        /// measures frames since it was entered.
        /// </summary>
        private CageState State
        {
            get { return mState; }
            set
            {
                mState = value;
                mTimer = 0;
            }
        }
        private CageState mState; // 状態

        private int mTimer; // タイマー
        private float mRotSpeed; // 回転速度
        /// <summary>
        /// Captured once in the constructor; Stay pulls the enemy back up toward this point after
        /// it has dropped under gravity.
        /// </summary>
        private Vector2 DefaultPos;

        // コンストラクタ
        public CageBomb(float x, float y, bool right)
        {
            // 初期化
            Pos            = new Vector2(x, y);
            Turn(right);
            DefaultPos     = Pos;
            Size           = new Vector2(50, 88);
            MaxLife        = (int)Constants.ConstDict["CAGE_BOMB_LIFE"];
            CurrentLife    = MaxLife;
            TouchDamage    = (int)Constants.ConstDict["CAGE_BOMB_TOUCH_DAMAGE"];
            Texture        = ImgManager.Texture[ImgName.enemy_cage_bomb];
            AnimeCont      = AnimeLibrary.ContainerList["enemy_cage_bomb"];
            // The second SetAnime argument is the loop count: -1 is used for looping poses and 1
            // for one-shot animations whose end is detected by CalcFrameNum returning -1.
            SetAnime("STAY", -1);
            TackleResist   = false;
            IsSolid = false;//この敵はすり抜ける
            // Starting at the maximum swing angle puts the cage at one extreme, so Swing's
            // sine-shaped speed moves it smoothly from there.
            Angle = Constants.ConstDict["CAGE_SWING_MAX"];
        }

        // 更新処理
        public override void Rootine()
        {
            // アクターの更新処理
            base.Rootine();

            // While stunned the state machine is frozen and velocity is zeroed, so no state makes
            // progress and mTimer does not advance.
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
            case CageState.Throw:
                Throw();
                break;
            case CageState.PostThrow:
                PostThrow();
                break;
            case CageState.Stay:
                Stay();
                break;
            case CageState.Dying:
                Dying();
                break;
            case CageState.Fallen:
                Fallen();
                break;
            }
        }

        // かごを振り回す
        private void Swing()
        {
            // cos(x + π/2) equals -sin(x), so the per-frame angle step is a negative sine of the
            // phase CAGE_SWING_OMEGA·mTimer/FPS, scaled by omega, CAGE_SWING_MAX and π/180.
            // Because Angle starts at CAGE_SWING_MAX, the first steps swing it back toward zero.
            mRotSpeed = (float)Math.Cos(Constants.ConstDict["CAGE_SWING_OMEGA"] * mTimer / Constants.ConstDict["FPS"] + Math.PI / 2) *
                        Constants.ConstDict["CAGE_SWING_OMEGA"] * Constants.ConstDict["CAGE_SWING_MAX"] * (float)Math.PI / 180;
            Rotate(mRotSpeed);
            mTimer++;

            // One full cycle lasts 2π·FPS/CAGE_SWING_OMEGA frames; for example, omega π at 60 FPS
            // gives 120 frames. mTimer is then zeroed directly rather than through State, so the
            // swing continues and the swing sound plays once per cycle.
            if (Constants.ConstDict["CAGE_SWING_OMEGA"] * mTimer / Constants.ConstDict["FPS"] >= 2 * Math.PI)
            {
                mTimer= 0;
                SoundManager.PlaySE("enemy_cage_swing");
            }

            // プレイヤーが近くにいたら
            if(PlayerSensor())
            {
                State = CageState.TakeArm;
                SetAnime("TAKEARM", 1);
                V = new Vector2(0, 0);
            }
        }

        // 腕を取る
        private void TakeArm()
        {
            if (Angle != 0)
            {
                // Straightens by one degree per frame toward zero. Once the remainder is under one
                // degree it snaps to exactly 0 and clears the V that Rotate just set, so the final
                // partial step causes no jump.
                int dir = Angle < 0 ? 1 : -1;
                Rotate(dir);
                if (Math.Abs(Angle) < 1)
                {
                    Angle = 0;
                    V = new Vector2(0, 0);
                }
            }
            if (Angle == 0)
            {
                // Only after the angle is exactly zero and the one-shot TAKEARM animation has
                // finished does the throw begin.
                if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
                {
                    State = CageState.Throw;
                    SetAnime("THROW", 1);
                }
            }
        }

        // 爆弾を投げる
        private void Throw()
        {
            // For the first 80 frames the cage turns 0.6° per frame toward the facing side, 48° in
            // total. After that it swings back at 2.5° per frame until the THROW animation ends.
            if (mTimer < 80)
            {
                int dir = IsFacingRight ? 1 : -1;
                Rotate(dir * 0.6f);
            }
            else
            {
                int dir = IsFacingRight ? -1 : 1;
                Rotate(dir * 2.5f);
            }

            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                State = CageState.PostThrow;
                SetAnime("POSTTHROW", 1);
                V = new Vector2(0, 0);
                // The bomb starts at the enemy's current position and takes its facing. It is
                // queued on TempEnemyList rather than added directly to an active list.
                TokenManager.TempEnemyList.AddLast(new CageBombBomb(Pos.X, Pos.Y, IsFacingRight));
                SoundManager.PlaySE("enemy_cagebomb_throw");                
            }
            
            mTimer++;
        }

        // かご投げた後
        private void PostThrow()
        {
            // Keeps rotating back at 1.7° per frame while POSTTHROW plays. When the animation
            // ends, gravity is switched on, and from then on the enemy falls between throws.
            int dir = IsFacingRight ? -1 : 1;
            Rotate(dir * 1.7f);

            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                State = CageState.Stay;
                SetAnime("STAY_ARM", -1);
                V = new Vector2(0, 0);
                IsUnderGravity = true;
            }
        }

        // 追従処理
        private void Stay()
        {
            // The same straightening step as in TakeArm. Only once Angle is zero does it start
            // climbing back.
            if (Angle != 0)
            {
                int dir = Angle < 0 ? 1 : -1;
                Rotate(dir);
                if (Math.Abs(Angle) < 1)
                {
                    Angle = 0;
                    V = new Vector2(0, 0);
                }
            }
            else
            {
                // If the enemy is more than 30 px below DefaultPos (Y grows downward), V moves it
                // up 5 px per frame and 1 px sideways toward DefaultPos.X.
                int dir = (Pos - DefaultPos).X > 0 ? -1 : 1;

                // The interval check converts frames to milliseconds with mTimer/FPS·1000. For
                // example, at 60 FPS with a 3000 ms interval, the next throw starts a little after
                // 180 frames in Stay.
                if ((Pos - DefaultPos).Y > 30)
                {
                    V = new Vector2(dir, -5);
                }
            }

            // 発射する
            if (mTimer/Constants.ConstDict["FPS"]*1000 > Constants.ConstDict["CAGE_BOMB_INTERVAL"])
            {
                State = CageState.Throw;
                SetAnime("THROW", 1);
                V = new Vector2(0, 0);
            }
            else
            {
                mTimer++;
            }
        }

        // 回転処理
        private void Rotate(float rot_speed)
        {
            // Finds a point Size.Y (88 px) from Pos at the current angle; at Angle 0 it is (0, 88)
            // relative to Pos.
            Vector2 tip_pos1 = Pos + Size.Y * new Vector2(-(float)Math.Sin(Angle * Math.PI / 180), (float)Math.Cos(Angle * Math.PI / 180));
            Angle += rot_speed;
            Vector2 tip_pos2 = Pos + Size.Y * new Vector2(-(float)Math.Sin(Angle * Math.PI / 180), (float)Math.Cos(Angle * Math.PI / 180));
            // V becomes that point's displacement over the rotation. For example, turning from 0°
            // to 1° moves it from (0, 88) to about (-1.54, 87.99), giving V ≈ (-1.54, -0.01).
            V = tip_pos2 - tip_pos1;
        }

        // 死亡処理
        private void Dying()
        {
            // 着地したら倒れる
            if (Follow != null)
            {
                // Waits until Follow becomes non-null, then switches to the one-shot FALLEN
                // animation.
                State = CageState.Fallen;
                SetAnime("FALLEN", 1);
                SoundManager.PlaySE("enemy_cage_fall");
            }            
        }

        // 倒れるアニメーション処理
        private void Fallen()
        {
            // IsDead is set only after FALLEN has fully played.
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                IsDead = true;
            }
        }

        // プレイヤーの探知
        private bool PlayerSensor()
        {
            //プレイヤーがサーチ内に居たらtrue
            if ((TokenManager.Player.Pos - Pos).Length() < Constants.ConstDict["CAGE_BOMB_SENSOR"])//敵からプレイヤーまでの長さを算出
                return true;
            else
                return false;
        }

        // turnの上書き
        public override void Turn(bool right)
        {
            // 親クラスの処理
            base.Turn(right);

            // Sprite draw offsets differ by 4 px between the two facings.
            if (right)
                TexturePos = new Vector2(-148,-178);
            else
                TexturePos = new Vector2(-152,-178);
        }

        // 死亡処理
        public override void Die()
        {
            // 親クラスの処理
            base.Die();

            // State is set after base.Die, so the DIE pose replaces whatever the base class did.
            // The setter also zeroes mTimer.
            State = CageState.Dying;
            SetAnime("DIE", -1);

            // 死んだことにならないようにする
            IsDead = false;
            
            // 接触ダメージをなくす
            TouchDamage = 0;
            // Turning solid and gravity-bound with an upward V of -6 makes the body pop up and
            // then fall, so Dying can wait for it to land.
            IsSolid = true;
            IsUnderGravity = true;
            IsDefeatable = false;
            // Restoring full life keeps Enemy.Rootine's CurrentLife == 0 check from calling Die
            // again on every later frame.
            CurrentLife = MaxLife;
            V = new Vector2(0, -6);
        }
    }
}
