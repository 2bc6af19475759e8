/*
 * Runs a ground troll through a state machine. It patrols within TROLL_WALK_RANGE of its start
 * point until the player comes within sensor range. From then on, WalkToPlayer picks an action
 * from the player's relative position and movement: walking, backing away, a melee attack, or one
 * to three beats that each send out a TrollWave. Attacks end in Wait, which always returns to
 * WalkToPlayer, so the troll never patrols again. The State setter zeroes mTimer and Rootine
 * increments mTimer after each handler, so a newly entered state first runs with mTimer 1; the
 * mTimer == 1 checks depend on that.
 */
using System;
using Microsoft.Xna.Framework;

using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    class Troll : Enemy
    {
        // 状態
        private enum TrollState
        {
            WalkAround, // 徘徊
            WalkToPlayer, // 主人公へ歩く
            Attack, // 攻撃
            PreBeat, // バンバン攻撃前
            Beat, // バンバン攻撃
            Dying, // 死亡
            Wait // 攻撃後の待機
        }
        /// <summary>
        /// Assigning State zeroes mTimer; the increment at the end of Rootine then brings it to 1
        /// before the new state first runs.
        /// </summary>
        private TrollState State
        {
            get { return mState; }
            set
            {
                mState = value;
                mTimer = 0;
            }
        }
        private TrollState mState; // 状態

        private int mTimer; // タイマー
        /// <summary>
        /// Remaining beats in a beat sequence; WalkToPlayer sets it to 1, 2 or 3 before entering
        /// PreBeat.
        /// </summary>
        private int mBeatNum; // バンバン回数
        /// <summary>
        /// Counts frames spent facing away from the player; it is reset only once the troll faces
        /// the player again.
        /// </summary>
        private int mCount; // 振り返りカウント

        private Vector2 mDefaultPos;//徘徊の基準位置

        public Troll(float x, float y, bool right)
        {
            // 初期化
            Pos            = new Vector2(x, y);
            Turn(right);
            Size           = new Vector2(82, 136);

            MaxLife        = (int)Constants.ConstDict["TROLL_LIFE"];
            CurrentLife    = MaxLife;
            TouchDamage    = (int)Constants.ConstDict["TROLL_TOUCH_DAMAGE"];
            Texture        = ImgManager.Texture[ImgName.enemy_troll];
            AnimeCont      = AnimeLibrary.ContainerList["enemy_troll"];
            SetAnime("STAY", -1);
            // Gravity and solidity are on, and the walking states act only while Follow is
            // non-null.
            IsUnderGravity = true;
            IsSolid        = true;

            mDefaultPos = Pos;
        }

        // turnの上書き
        public override void Turn(bool right)
        {
            // 親クラスの処理
            base.Turn(right);

            if (right)
                TexturePos = new Vector2(-155, -299);
            else
                TexturePos = new Vector2(-145, -299);
        }

        // 死亡処理
        public override void Die()
        {
            // The death animation plays before removal: IsDead is cleared here and set again only
            // when the one-shot DIE animation ends in Rootine. Refilling life keeps Enemy.Rootine
            // from calling Die every frame.
            base.Die ();

            // 死んだことにならないようにする
            IsDead = false;

            // 接触ダメージをなくす
            TouchDamage = 0;

            IsDefeatable = false;
            // HPを復活させる(ゾンビになって復活するため)
            CurrentLife = MaxLife;

            SetAnime("DIE", 1);
            V = new Vector2(0, 0);
            State = TrollState.Dying;

            SoundManager.PlaySE("enemy_troll_cry");
        }

        // 更新処理
        public override void Rootine()
        {
            // アクターの更新処理
            base.Rootine();

            // Returning before the switch also skips mTimer++, so every state timer pauses while
            // stunned.
            if (StunTime > 0) return;

            switch (State)
            {
            case TrollState.WalkAround:
                WalkAround();
                break;
            case TrollState.WalkToPlayer:
                WalkToPlayer();
                break;
            case TrollState.Attack:
                Attack();
                break;
            case TrollState.PreBeat:
                PreBeat();
                break;
            case TrollState.Beat:
                Beat();
                break;
            case TrollState.Dying:
                if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)//死亡モーションの終了を検知し
                {
                    IsDead = true;//死んだことにする
                }
                break;
            case TrollState.Wait:
                Wait();
                break;
            }

            // Runs after the handler, including one that has just changed State.
            mTimer++;
        }

        // 徘徊処理
        private void WalkAround()
        {
            // Does nothing while Follow is null.
            if (Follow == null) return;

            // 徘徊範囲を越えて徘徊し続けないようにする
            if ((Pos - mDefaultPos).Length() > Constants.ConstDict["TROLL_WALK_RANGE"] )
            {
                // 向きが間違っていたら
                if (((Pos - mDefaultPos).X > 0 && IsFacingRight) || ((Pos - mDefaultPos).X < 0 && !IsFacingRight))
                {
                    // Out of range by full distance and still heading away from the start point:
                    // the troll turns, stops and zeroes mTimer. It then resumes walking only after
                    // TROLL_TURN_DELAY ms in frames, for example 500 ms at 60 FPS is 30 frames.
                    Turn(!IsFacingRight);
                    relV = 0;
                    mTimer = 0;
                    SetAnime("STAY", -1);
                }
                else if (mTimer > (Constants.ConstDict["TROLL_TURN_DELAY"] / 1000) * Constants.ConstDict["FPS"])
                {
                    int dir = IsFacingRight ? 1 : -1;
                    relV = dir * Constants.ConstDict["TROLL_WALK_SPEED"];
                    SetAnime("WALK", -1);
                }
            }
            else
            {
                // 軌道を歩かせる
                int dir = IsFacingRight ? 1 : -1;
                // Within range the troll just keeps walking in its facing direction, so turning
                // happens only at the range edge.
                relV = dir * Constants.ConstDict["TROLL_WALK_SPEED"];
                SetAnime("WALK", -1);
            }

            // 主人公が近づいたら
            if (PlayerSensor())
            {
                // Once the player is sensed, the troll stops and switches to WalkToPlayer for
                // good.
                relV = 0;
                State = TrollState.WalkToPlayer;
            }
        }

        //プレイヤーのセンサー処理
        private bool PlayerSensor()
        {
            //プレイヤーがサーチ内に居たらtrue
            if ((TokenManager.Player.Pos - Pos).Length() < Constants.ConstDict["TROLL_SENSOR"])//トロルからプレイヤーまでの長さを算出
                return true;
            else
                return false;
        }

        // 主人公へ歩く処理
        private void WalkToPlayer()
        {
            if (Follow == null) return;

            // 主人公のいる方向と自分の向きが違う
            if (((TokenManager.Player.Pos - Pos).X > 0 && !IsFacingRight) || ((TokenManager.Player.Pos - Pos).X < 0 && IsFacingRight))
            {
                // Facing away from the player: the troll stands still, and mCount
                // (post-incremented) must exceed TROLL_TURN_DELAY in frames before it turns
                // around.
                relV = 0;
                SetAnime("STAY", -1);

                // 振り返るまでの時間が過ぎた
                if (mCount++ > (Constants.ConstDict["TROLL_TURN_DELAY"] / 1000) * Constants.ConstDict["FPS"])
                {
                    // 前を向く
                    Turn(!IsFacingRight);
                }
            }
            else
            {
                mCount = 0;

                // プレイヤーが遠く離れている場合
                if (Math.Abs((TokenManager.Player.Pos - Pos).X) > 250)
                {
                    // A horizontal gap over 250 px is checked before height and always leads to
                    // three beats.
                    mBeatNum = 3;
                    State = TrollState.PreBeat;
                }
                // プレイヤーとの高さの差があり、上にいる場合
                else if ((Pos - TokenManager.Player.Pos).Y > 120)
                {
                    // プレイヤーとの距離がわずかな場合
                    if (Math.Abs((TokenManager.Player.Pos - Pos).X) < 120)//XのみでやっているのはYで高さを図っているため。
                    {
                        // The player is more than 120 px above and within 120 px horizontally: the
                        // troll walks backward, opposite to its facing, with BACK.
                        int dir = IsFacingRight ? -1 : 1;
                        relV = dir * Constants.ConstDict["TROLL_WALK_SPEED"];
                        SetAnime("BACK", -1);
                    }
                    else
                    {
                        // プレイヤーが歩いてきている場合以外
                        if (((TokenManager.Player.V.X >= 0) && IsFacingRight) || ((TokenManager.Player.V.X < 0) && !IsFacingRight))
                        {
                            // Random.Next(99) returns 0–98, so the troll walks forward in 70 of 99
                            // cases and otherwise queues two beats. A new Random is created on
                            // each call.
                            Random rng = new Random();
                            if (rng.Next(99) < 70)
                            {
                                int dir = IsFacingRight ? 1 : -1;
                                relV = dir * Constants.ConstDict["TROLL_WALK_SPEED"];
                                SetAnime("WALK", -1);
                            }
                            else
                            {
                                mBeatNum = 2;
                                State = TrollState.PreBeat;
                            }
                        }
                        else
                        {
                            // Reached when the player, higher up and farther than 120 px, moves
                            // against the troll's facing.
                            State = TrollState.Attack;
                        }
                    }
                }
                // プレイヤーとの高さが同じくらいの場合
                else if ((Pos - TokenManager.Player.Pos).Y > -40)
                {
                    // プレイヤーとの距離がわずかな場合
                    if (Math.Abs((TokenManager.Player.Pos - Pos).X) < 120)
                    {
                        // Covers a height difference above -40 and up to 120 (troll Y minus player
                        // Y). Within 120 px horizontally this gives a melee attack.
                        State = TrollState.Attack;
                    }
                    else
                    {
                        // プレイヤーが歩いてきている場合以外
                        if ((TokenManager.Player.V.X > 0 && IsFacingRight) || (TokenManager.Player.V.X < 0 && !IsFacingRight))
                        {
                            // When the player's horizontal velocity has the same sign as the
                            // facing, one beat is queued; otherwise the troll walks forward.
                            mBeatNum = 1;
                            State = TrollState.PreBeat;
                        }
                        else
                        {
                            int dir = IsFacingRight ? 1 : -1;
                            relV = dir * Constants.ConstDict["TROLL_WALK_SPEED"];
                            SetAnime("WALK", -1);
                        }
                    }
                }
                // プレイヤーとの高さの差があり、下にいる場合
                else
                {
                    // The troll is at least 40 px higher than the player, so it backs away.
                    int dir = IsFacingRight ? -1 : 1;
                    relV = dir * Constants.ConstDict["TROLL_WALK_SPEED"];
                    SetAnime("BACK", -1);
                }
            }
        }

        // 攻撃処理
        private void Attack()
        {
            // 攻撃前処理
            if (mTimer == 1)
            {
                // On the first frame the troll stops and plays PRE_ATTACK. When that ends, an
                // empty AttackList means the hitbox has not been spawned yet, so ATTACK starts
                // with a facing-specific box. When ATTACK ends, the list is non-empty, so it is
                // cleared and the troll moves to Wait.
                relV = 0;
                SetAnime("PRE_ATTACK", 1);
            }
            else if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                if (AttackList.Count == 0)
                {
                    // 効果音を再生
                    SoundManager.PlaySE("enemy_troll_attack");

                    SetAnime("ATTACK", 1);
                    if (IsFacingRight) AttackList.AddLast(new Attack(61, -52, 151, 69, (int)Constants.ConstDict["TROLL_ATTACK_DAMAGE"], this));
                    else AttackList.AddLast(new Attack(-61, -52, 86, 72, (int)Constants.ConstDict["TROLL_ATTACK_DAMAGE"], this));
                }
                else
                {
                    AttackList.Clear();
                    State = TrollState.Wait;
                }
            }
        }

        // バンバン攻撃用処理
        private void PreBeat()
        {
            if (mTimer == 1)
            {
                relV = 0;

                // PRE_BEAT starts on the first frame of PreBeat; when it ends, a shockwave is
                // emitted and the troll moves to Beat.
                SetAnime("PRE_BEAT", 1);
            }
            else if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                State = TrollState.Beat;

                // 効果音を再生
                SoundManager.PlaySE("enemy_troll_beat");

                // The wave starts at Pos, travels in the troll's facing direction and is given the
                // fixed argument 6.
                TokenManager.WeaponList.AddLast(new TrollWave(Pos, 6, IsFacingRight));//衝撃波を出す
            }
        }

        // バンバン攻撃用処理
        private void Beat()
        {
            // Each Beat entry uses up one beat. For example, mBeatNum 3 runs three PreBeat/Beat
            // rounds and sends three waves before Wait.
            if (mTimer == 1)
            {
                mBeatNum--;
                SetAnime("BEAT", -1);
            }
            else if (mTimer / Constants.ConstDict["FPS"] * 1000 > Constants.ConstDict["TROLL_BEAT_WAITTIME"])
            {
                if (mBeatNum > 0) State = TrollState.PreBeat;
                else State = TrollState.Wait;
            }
        }

        // 攻撃後の待機処理
        private void Wait()
        {
            // TROLL_WAIT ms converted to frames; after it the troll re-evaluates the player in
            // WalkToPlayer.
            if (mTimer > (Constants.ConstDict["TROLL_WAIT"] / 1000) * Constants.ConstDict["FPS"])
            {
                State = TrollState.WalkToPlayer;
            }
        }
    }
}
