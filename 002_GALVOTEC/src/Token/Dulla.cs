/*
 * Runs the hidden boss as a per-frame state machine. Rootine sends control to one handler per
 * State, and each handler advances Timer and assigns State when its animation or time limit is
 * done. Assigning State resets Timer, sets the animation and starts or stops sounds, so each
 * handler counts Timer from its own start. After the handler, RefreshAttack rebuilds sword
 * hitboxes from a per-frame table that the constructor loads from a text file, and CreateBlock
 * keeps one obstruction block in play. Die does not remove the boss: it refills life, enters Dying
 * and takes away the right-edge plate.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    /// <summary>
    /// 裏ボス、ドゥーラのクラス
    /// </summary>
    class Dulla : Boss
    {
        /// <summary>
        /// This setter is the only place mState is written. Each assignment zeroes Timer, stops the
        /// sound cue unless the new state is Walk, and sets the state's animation. Dying has no
        /// case here, so it keeps whatever animation was playing.
        /// </summary>
        private DullaState State
        {
            get
            {
                return mState;
            }
            set
            {
                mState = value;
                this.Timer = 0;
                // Only a change into Walk skips this, so the charge sound started for Charge ends
                // when Release is assigned.
                if (mState != DullaState.Walk)
                    StopSoundCue();
                switch (mState)
                {
                    case DullaState.Stay:
                        this.SetAnime("STAY", -1);
                        break;
                    case DullaState.Walk:
                        this.SetAnime("WALK", -1);
                        // The cue is kept in SoundCue so that a later state change can stop it.
                        SoundCue = SoundManager.PlaySE("boss_dulla_walk");
                        break;
                    case DullaState.BackStep:
                        this.SetAnime("BACKSTEP", -1);
                        SoundManager.PlaySE("enemy_jack_jump");
                        break;
                    case DullaState.PreStab:
                        this.SetAnime("PRESTAB", 1);
                        break;
                    case DullaState.Stab:
                        this.SetAnime("STAB", 1);
                        break;
                    case DullaState.PreSwingUp:
                        this.SetAnime("PRESWINGUP", 1);
                        break;
                    case DullaState.SwingUpJump:
                        this.SetAnime("SWINGUPJUMP", -1);
                        SoundManager.PlaySE("enemy_jack_jump");
                        break;
                    case DullaState.SwingUp:
                        this.SetAnime("SWINGUP", 1);
                        break;
                    case DullaState.PreWave:
                        this.SetAnime("PREWAVE", -1);
                        break;
                    case DullaState.Wave:
                        this.SetAnime("WAVE", -1);
                        break;
                    case DullaState.Magic:
                        this.SetAnime("PREMAGIC", 1);
                        break;
                    case DullaState.Charge:
                        this.SetAnime("CHARGE", 1);
                        SoundCue = SoundManager.PlaySE("player_charge");
                        break;
                    case DullaState.Release:
                        this.SetAnime("RELEASE", 1);
                        break;
                    case DullaState.PostRelease:
                        this.SetAnime("POSTRELEASE", 1);
                        break;
                    default:
                        break;
                }
            }
        }

        private enum DullaState
        {
            Stay, // 何もしない
            Walk, // プレイヤーを狙って歩く
            BackStep, // バックステップする
            PreStab, // 突きの前隙
            Stab, // 突く
            PreSwingUp, // 振り上げの前隙
            SwingUpJump, // 振り上げ中にジャンプ
            SwingUp, // 振り上げながら着地
            PreWave, // 衝撃波の前隙
            Wave, // 衝撃波
            Magic, // 火の玉
            Charge, // チャージ
            Release, // ため解放
            PostRelease, // ため解放の後隙
            Dying, // 死ぬ
        }

        private enum Range
        {
            Short,
            Middle,
            Long
        }

        /// <summary>
        /// This queue is never read or written.
        /// </summary>
        Queue<Range> RangeQueue = new Queue<Range>(2000);

        /// <summary>
        /// Frames since State was last assigned. Handlers compare Timer * 1000 / FPS, its value in
        /// milliseconds, with their time constants.
        /// </summary>
        private int Timer = 0;

        /// <summary>
        /// Non-null only from the end of the CHARGE animation until Release is set, or until Die
        /// kills it.
        /// </summary>
        private Particle ChargeEffect;

        private DullaState mState;

        /// <summary>
        /// Vertical plates on the left and right map edges, registered with TokenManager by the
        /// constructor. Die removes only the right one.
        /// </summary>
        private Plate LeftPlate;
        private Plate RightPlate;

        /// <summary>
        /// Sword hitboxes keyed by animation frame number, filled once by LoadAttackDefinition.
        /// </summary>
        private Dictionary<int, List<AttackData>> AttackDefinition = new Dictionary<int, List<AttackData>>();

        /// <summary>
        /// Last frame number RefreshAttack acted on. Starting at -1 makes the first valid frame
        /// build the list.
        /// </summary>
        private int PrevFrame = -1;

        public Dulla(float x, float y, bool right)
            : base()
        {
            // Actor----------
            // 当たり判定----
            this.CollisionRectList = new LinkedList<CollisionRect>();
            this.Pos = new Vector2(x, y); // 座標
            this.Size = new Vector2(60f, 200f);
            this.CollisionRectList.AddLast(new CollisionRect(new Vector2(0f, -100f), new Vector2(60f, 200f)));
            this.Turn(right);
            this.TouchDamage = (int)Constants.ConstDict["DULLA_TOUCH_DAMAGE"];
            // ライフ
            this.MaxLife = (int)Constants.ConstDict["DULLA_LIFE"];
            this.CurrentLife = this.MaxLife;
            // 画像----
            this.TextureArray = new Texture2D[2, 7]
            {
                {
                    ImgManager.GetTexture(ImgName.boss_dulla_00),
                    ImgManager.GetTexture(ImgName.boss_dulla_01),
                    ImgManager.GetTexture(ImgName.boss_dulla_02),
                    ImgManager.GetTexture(ImgName.boss_dulla_03),
                    ImgManager.GetTexture(ImgName.boss_dulla_04),
                    ImgManager.GetTexture(ImgName.boss_dulla_05),
                    ImgManager.GetTexture(ImgName.boss_dulla_06)
                },
                {
                    ImgManager.GetTexture(ImgName.boss_dulla_10),
                    ImgManager.GetTexture(ImgName.boss_dulla_11),
                    ImgManager.GetTexture(ImgName.boss_dulla_12),
                    ImgManager.GetTexture(ImgName.boss_dulla_13),
                    ImgManager.GetTexture(ImgName.boss_dulla_14),
                    ImgManager.GetTexture(ImgName.boss_dulla_15),
                    ImgManager.GetTexture(ImgName.boss_dulla_16)
                }
            };
            this.AnimeCont = AnimeLibrary.ContainerList["boss_dulla"];
            this.IsUnderGravity = true; // 重力は効いている
            this.IsSolid = true;
            this.ID = "DULLA"; // イベントで呼びかけるときのID
            // mState is still its default, Stay, so the matching animation is set directly without
            // going through the setter.
            this.SetAnime("STAY", -1); // アニメーションの登録

            // Must run before the first Rootine, because RefreshAttack reads AttackDefinition. A
            // missing or malformed file throws out of this constructor.
            LoadAttackDefinition(); // 攻撃判定の読み込み
            // The right plate runs from the bottom corner up to Y 0 at X = MapSize.X. The left
            // plate runs from (0,0) down to Y = MapSize.Y.
            this.RightPlate = new Plate(new Vector2(MapLoader.MapSize.X, MapLoader.MapSize.Y), new Vector2(MapLoader.MapSize.X, 0f));
            this.LeftPlate = new Plate(new Vector2(0f, 0f), new Vector2(0f, MapLoader.MapSize.Y));
            TokenManager.PlateList.AddLast(RightPlate);
            TokenManager.PlateList.AddLast(LeftPlate);
        }

        public override void Rootine()
        {
            // The base update runs before the state handler, and the hitbox refresh runs after it,
            // so attacks follow whatever animation the handler just set.
            base.Rootine();
            switch (this.State)
            {
                case DullaState.Stay:
                    this.Stay();
                    break;
                case DullaState.Walk:
                    this.WalkToPlayer();
                    break;
                case DullaState.BackStep:
                    this.BackStep();
                    break;
                case DullaState.PreStab:
                    this.PreStab();
                    break;
                case DullaState.Stab:
                    this.Stab();
                    break;
                case DullaState.PreSwingUp:
                    this.PreSwingUp();
                    break;
                case DullaState.SwingUpJump:
                    this.SwingUpJump();
                    break;
                case DullaState.SwingUp:
                    this.SwingUp();
                    break;
                case DullaState.PreWave:
                    this.PreWave();
                    break;
                case DullaState.Wave:
                    this.Wave();
                    break;
                case DullaState.Magic:
                    this.Magic();
                    break;
                case DullaState.Charge:
                    this.Charge();
                    break;
                case DullaState.Release:
                    this.Release();
                    break;
                case DullaState.PostRelease:
                    this.PostRelease();
                    break;
                case DullaState.Dying:
                    this.Dying();
                    break;
                default:
                    break;
            }
            // 攻撃判定（剣）
            RefreshAttack();
            // Runs every frame but only acts outside Stay and when no block exists.
            CreateBlock(); // 妨害ブロックの作成
        }

        public override void Turn(bool right)
        {
            base.Turn(right);
            // The draw offset depends on facing: x is -296 when facing right and -405 when facing
            // left, with the same y.
            if (right) this.TexturePos = new Vector2(-296f, -530f);
            else this.TexturePos = new Vector2(-405f, -530f);
        }

        public override void Attacked(int damage)
        {
            base.Attacked(damage);
            // Zeroed after the base call, so no stun time remains after a hit.
            StunTime = 0f;
        }

        public override void Die()
        {
            // After the base death handling the boss is revived. IsDead is cleared, life is
            // refilled and touch damage is zeroed, so it is no longer marked dead and deals no
            // contact damage while Dying plays.
            base.Die();
            TouchDamage = 0;
            IsDead = false;
            CurrentLife = MaxLife;
            // Queues the event under the same "DULLA" ID that the constructor assigns.
            EventManager.InputQueue("DULLA");
            // Setting Dying zeroes Timer, which Dying uses to schedule its particles.
            State = DullaState.Dying;
            Turn(false);
            // Both the plate-relative speed and the velocity are cleared, so the boss stops in
            // place.
            relV = 0f;
            V = new Vector2(0f, 0f);
            // An Invisible trigger tagged "Right" is added at the map's right edge, and the right
            // edge plate is removed.
            TokenManager.TriggerList.AddLast(new Invisible(MapLoader.MapSize.X, 0f, 0, (int)MapLoader.MapSize.Y - 64, "Right"));
            TokenManager.PlateList.Remove(RightPlate);
            // A charge in progress is cancelled so its effect particle does not stay behind.
            if (ChargeEffect != null) { ChargeEffect.Die(); ChargeEffect = null; }
        }

        #region State

        /// <summary>
        /// No handler leaves Stay. Only StartBatleMode or Die assign a new state from here.
        /// </summary>
        private void Stay()
        {
        }

        private void WalkToPlayer()
        {
            // Turns toward the player first, so the attack chosen below and the walk direction
            // both use the new facing. The & operator evaluates both sides, and the result matches
            // &&.
            if ((this.Pos - TokenManager.Player.Pos).X > 0f & this.IsFacingRight) // プレイヤーの方を向く
            {
                Turn(!this.IsFacingRight);
            }
            else if ((this.Pos - TokenManager.Player.Pos).X < 0f & !this.IsFacingRight) // プレイヤーの方を向く
            {
                Turn(!this.IsFacingRight);
            }
            // This case is checked before any random roll. If Pos.Y exceeds the player's by more
            // than 300 and the horizontal gap is under 300, the swing-up always starts.
            if ((this.Pos - TokenManager.Player.Pos).Y > 300f && Math.Abs((this.Pos - TokenManager.Player.Pos).X) < 300f)
            {
                State = DullaState.PreSwingUp;
            }
            else
            {
                Random rand = new Random();
                // Next is 0..9999, and exactly 100 of those values are multiples of 100, so an
                // attack is chosen on about 1 frame in 100. On every other frame the boss walks.
                int Next = rand.Next(10000);
                if (Next % 100 == 0)
                {
                    // Next is re-rolled to 0..99 for the thresholds below. relV is zeroed, so the
                    // boss stops unless a branch sets it again.
                    Next = rand.Next(100);
                    relV = 0f;
                    // Horizontal distance bands: over 500, over 300 up to 500, and 300 or less.
                    if (Math.Abs((this.Pos - TokenManager.Player.Pos).X) > 500f) // 中距離
                    {
                        int m;
                        // Example: with Pos.Y more than 300 below the player's, m is 30, so Next
                        // 31..99 (69 of 100 rolls) gives Magic and 0..30 gives PreWave. Otherwise
                        // the split is 49 to 51.
                        if ((this.Pos - TokenManager.Player.Pos).Y > 300f) m = 30;
                        else m = 50;
                        if (Next > m) State = DullaState.Magic;
                        else State = DullaState.PreWave;
                    }
                    else if (Math.Abs((this.Pos - TokenManager.Player.Pos).X) > 300f) // 近距離
                    {
                        // Below half life: Next 61..99 charges (39 in 100), 21..60 casts Magic
                        // (40), and 0..20 starts a wave (21).
                        if ((float)CurrentLife / MaxLife < 0.5f) // ライフが体力の半分以下
                        {
                            if (Next > 60) State = DullaState.Charge;
                            else if (Next > 20) State = DullaState.Magic;
                            else State = DullaState.PreWave;
                        }
                        else // ライフが体力の半分より上
                        {
                            // At half life or more: with m = 60, Next 61..99 is Magic, 31..60 is a
                            // wave, and 0..30 keeps walking in the facing direction. With m = 50
                            // each band shifts down by 10.
                            int m;
                            if ((this.Pos - TokenManager.Player.Pos).Y > 300f) m = 50;
                            else m = 60;
                            if (Next > m) State = DullaState.Magic;
                            else if (Next > m - 30) State = DullaState.PreWave;
                            else
                            {
                                int d = this.IsFacingRight ? +1 : -1;
                                if (this.Follow != null) relV = d * Constants.ConstDict["DULLA_WALK_SPEED"];
                            }
                        }
                    }
                    else // 最接近距離
                    {
                        if ((float)CurrentLife / MaxLife < 0.5f) // ライフが体力の半分以下
                        {
                            // Below half life, a player within 120 always triggers a backstep.
                            // Otherwise Next 31..99 picks a wave and 0..30 a stab.
                            if (Math.Abs((TokenManager.Player.Pos - this.Pos).X) < 120f)
                            {
                                // State is set before Follow and V because the setter touches only
                                // Timer, sound and animation. Follow is cleared so BackStep can
                                // detect landing when it becomes non-null again. The X speed
                                // points opposite the facing, away from the player.
                                this.State = DullaState.BackStep;
                                this.Follow = null;
                                int d = this.IsFacingRight ? +1 : -1;
                                this.V = new Vector2(-d * Constants.ConstDict["DULLA_STEP_SPEED_X"], Constants.ConstDict["DULLA_STEP_SPEED_Y"]);
                            }
                            else if (Next > 30) State = DullaState.PreWave;
                            else State = DullaState.PreStab;
                        }
                        else // ライフが体力の半分より上
                        {
                            // At half life or more, a player within 120 backsteps only on Next
                            // 31..99. In every other case 61..99 gives a wave and the rest a stab.
                            if (Math.Abs((TokenManager.Player.Pos - this.Pos).X) < 120f && Next > 30)
                            {
                                this.State = DullaState.BackStep;
                                this.Follow = null;
                                int d = this.IsFacingRight ? +1 : -1;
                                this.V = new Vector2(-d * Constants.ConstDict["DULLA_STEP_SPEED_X"], Constants.ConstDict["DULLA_STEP_SPEED_Y"]);
                            }
                            else if (Next > 60) State = DullaState.PreWave;
                            else State = DullaState.PreStab;
                        }
                    }
                }
                else // 歩く
                {
                    // Walking speed is applied only while standing on a plate (Follow non-null).
                    int d = this.IsFacingRight ? +1 : -1;
                    if (this.Follow != null) relV = d * Constants.ConstDict["DULLA_WALK_SPEED"];
                }
            }
        }

        private void BackStep()
        {
            // Landing sets Follow again and returns to Walk. Until then, once V.Y turns positive,
            // the FALL animation is set.
            if (Follow != null) State = DullaState.Walk;
            else if (V.Y > 0f) SetAnime("FALL", -1);
        }

        private void PreStab()
        {
            // Waits for both conditions: CalcFrameNum returns -1 for the PRESTAB animation, and
            // Timer in milliseconds passes DULLA_PRESTAB_TIME. For example, at FPS 60, Timer 30 is
            // 500 ms.
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1 && Timer * 1000 / Constants.ConstDict["FPS"] > Constants.ConstDict["DULLA_PRESTAB_TIME"])
            {
                State = DullaState.Stab;
                SoundManager.PlaySE("boss_dulla_attack");
            }
            Timer++;
        }

        private void Stab()
        {
            // Uses the same two-part wait as PreStab with DULLA_STAB_TIME, then returns to Walk.
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1 && Timer * 1000 / Constants.ConstDict["FPS"] > Constants.ConstDict["DULLA_STAB_TIME"]) State = DullaState.Walk;
            Timer++;
        }

        private void PreSwingUp()
        {
            // Uses the same two-part wait with DULLA_PRESWING_TIME, then jumps off the plate.
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1 && Timer * 1000 / Constants.ConstDict["FPS"] > Constants.ConstDict["DULLA_PRESWING_TIME"])
            {
                State = DullaState.SwingUpJump;
                Follow = null;
                // The direction to the player is scaled so that |X| is 9, then Y gets 2 more
                // upward speed and is capped at -15. Example: diff (300, -400) normalizes to (0.6,
                // -0.8), scales to (9, -12) and becomes (9, -14). A steeper (100, -400) scales to
                // about (9, -36) and is capped at (9, -15).
                Vector2 diff = TokenManager.Player.Pos - Pos;
                diff.Normalize();
                diff *= 9f / Math.Abs(diff.X);
                diff.Y -= 2f;
                if (diff.Y < -15) diff.Y = -15f;
                V = diff;
            }
            Timer++;
        }

        private void SwingUpJump()
        {
            if (CheckSwingUpStart())
            {
                State = DullaState.SwingUp;
                SoundManager.PlaySE("boss_dulla_attack");
            }
        }

        private bool CheckSwingUpStart()
        {
            // The swing starts as soon as the player is within 400 px or the jump begins to fall,
            // whichever comes first.
            if ((TokenManager.Player.Pos - Pos).Length() < 400f || V.Y > 0f) return true;
            else return false;
        }

        private void SwingUp()
        {
            // When the one-shot SWINGUP animation ends, FALL is set with -1. After that the
            // LoopNum check keeps this branch from running again.
            if (LoopNum != -1 && CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                SetAnime("FALL", -1);
            }
            // Landing returns to Walk. The setter already sets WALK, so the next call sets the
            // same animation.
            if (this.Follow != null)
            {
                State = DullaState.Walk;
                SetAnime("WALK", -1);
            }
        }

        private void PreWave()
        {
            // The jump happens only from a plate after DULLA_PREWAVE_TIME. X speed is 8 per 400 px
            // of horizontal distance, so a player 600 px to the left gives vx -12, with a fixed
            // -15 in Y. WAVEJUMP is set directly, not through State, so Timer is not reset.
            if (this.Follow != null && Timer * 1000 / Constants.ConstDict["FPS"] > Constants.ConstDict["DULLA_PREWAVE_TIME"])
            {
                this.SetAnime("WAVEJUMP", -1);
                SoundManager.PlaySE("enemy_jack_jump");
                this.Follow = null;
                float vx = 8f * (TokenManager.Player.Pos.X - Pos.X) / 400f;
                this.V = new Vector2(vx, -15f);
            }
            // Once the jump starts to fall (V.Y > 0), Wave takes over, and V is replaced by a
            // straight drop at 3 with no X speed.
            if (CheckWaveStart())
            {
                State = DullaState.Wave;
                this.V = new Vector2(0f, 3f);
            }
            Timer++;
        }

        private bool CheckWaveStart()
        {
            if (this.V.Y > 0f) return true;
            else return false;
        }

        private void Wave()
        {
            if (this.Follow != null)
            {
                // Timer counts only after landing. The setter leaves it at 0, so the first landed
                // frame does nothing but increment it. The second frame spawns two DullaWave
                // weapons, one in each direction, at Pos. The post-wave pause then lasts until
                // DULLA_POSTWAVE_TIME.
                if (Timer == 1)
                {
                    SoundManager.PlaySE("boss_dulla_kabuto");
                    TokenManager.WeaponList.AddLast(new DullaWave(Pos, Constants.ConstDict["DULLA_WAVE_SPEED"], true));
                    TokenManager.WeaponList.AddLast(new DullaWave(Pos, Constants.ConstDict["DULLA_WAVE_SPEED"], false));
                    SetAnime("POSTWAVE", -1);
                }
                else if (Timer * 1000 / Constants.ConstDict["FPS"] > Constants.ConstDict["DULLA_POSTWAVE_TIME"])
                    State = DullaState.Walk;
                Timer++;
            }
        }

        private void Magic()
        {
            // Keeps facing the player for the whole cast, so each shot's start point is on the
            // player's side.
            if ((TokenManager.Player.Pos - Pos).X > 0f && this.IsFacingRight == false)
            {
                this.Turn(!this.IsFacingRight);
            }
            else if ((TokenManager.Player.Pos - Pos).X < 0f && this.IsFacingRight == true)
            {
                this.Turn(!this.IsFacingRight);
            }
            // When the one-shot PREMAGIC ends, the MAGIC animation is set with -1. Firing below
            // runs only from then on.
            if (LoopNum != -1 && CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
                SetAnime("MAGIC", -1);
            if (this.LoopNum == -1)
            {
                int time = 0;
                float interval = 0f;
                // Below 30% life, the second set of time and interval constants is used. Both are
                // converted from ms to frames and truncated, so 1000 ms at FPS 60 is 60 frames.
                if ((float)CurrentLife / MaxLife < 0.3)
                {
                    time = (int)(Constants.ConstDict["FPS"] * Constants.ConstDict["DULLA_MAGIC_TIME2"] / 1000f);
                    interval = (int)(Constants.ConstDict["FPS"] * Constants.ConstDict["DULLA_MAGIC_INTERVAL2"] / 1000f);
                }
                else
                {
                    time = (int)(Constants.ConstDict["FPS"] * Constants.ConstDict["DULLA_MAGIC_TIME"] / 1000f);
                    interval = (int)(Constants.ConstDict["FPS"] * Constants.ConstDict["DULLA_MAGIC_INTERVAL"] / 1000f);
                }
                // Timer must equal time exactly. Assigning State zeroes Timer, so the check below
                // then sees 0 and fires one more shot in the same call. An interval of 0 makes
                // Timer % interval NaN, so no shot fires.
                if (Timer == time) State = DullaState.Walk;
                if (Timer % interval == 0f)
                {
                    int direction = (IsFacingRight) ? +1 : -1;
                    // Shots start 66 px ahead of Pos in the facing direction and 154 px up, and
                    // are aimed at the player from that point.
                    Vector2 throwAdjust = Pos + new Vector2(direction * 66, -154);
                    Vector2 diff = TokenManager.Player.Pos - throwAdjust;
                    diff.Normalize();
                    Random rand = new Random();
                    // Two rolls of 0..29 minus 30 give -30..28 degrees, most often near -1,
                    // converted to radians. The next statement rotates the unit direction by that
                    // angle.
                    float deltaAngle = (rand.Next(30) + rand.Next(30) - 30) / 180f * (float)Math.PI;
                    diff = new Vector2((float)(diff.X * Math.Cos(deltaAngle) - diff.Y * Math.Sin(deltaAngle)),
                                       (float)(diff.X * Math.Sin(deltaAngle) + diff.Y * Math.Cos(deltaAngle)));
                    SoundManager.PlaySE("boss_dulla_fireshot");
                    // The rotated diff still has length 1, so DULLA_MAGIC_SPEED alone sets the
                    // shot's speed.
                    TokenManager.WeaponList.AddLast(new BossFire(throwAdjust, diff * Constants.ConstDict["DULLA_MAGIC_SPEED"], IsFacingRight, (int)Constants.ConstDict["DULLA_MAGIC_POWER"]));
                }
                Timer++;
            }
        }

        private void Charge()
        {
            // The effect is created once the one-shot CHARGE animation ends. Timer counts only
            // while the effect exists, so DULLA_CHARGE_TIME is measured from that point.
            if (ChargeEffect == null && CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                ChargeEffect = new Particle(0f, 0f, 0f, "boss_charge", "CHARGE", "effect_charge");
                ChargeEffect.IsAddBlend = true;
                if (IsFacingRight) ChargeEffect.FollowPosition(this, new Vector2(-294f, -155f));
                else ChargeEffect.FollowPosition(this, new Vector2(24f, -155f));
                ChargeEffect.SetAnimeOrder(null, "RUN", -1);
                TokenManager.ParticleList.AddLast(ChargeEffect);
            }
            if (ChargeEffect != null)
            {
                if (Timer * 1000 / Constants.ConstDict["FPS"] > Constants.ConstDict["DULLA_CHARGE_TIME"])
                {
                    // Killing the effect and nulling the field keeps this branch from running
                    // again. Assigning Release also stops the charge sound cue.
                    ChargeEffect.Die();
                    ChargeEffect = null;
                    State = DullaState.Release;
                    SoundManager.PlaySE("boss_dulla_attack");
                }
                Timer++;
            }
        }

        private void Release()
        {
            // Fires once, when the RELEASE animation ends: one DullaChargeWave 200 px ahead in the
            // facing direction.
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                int d = IsFacingRight ? +1 : -1;
                TokenManager.WeaponList.AddLast(new DullaChargeWave(Pos + d * new Vector2(200f, 0f), Constants.ConstDict["DULLA_CHARGEWAVE_SPEED"], IsFacingRight));
                State = DullaState.PostRelease;
                SoundManager.PlaySE("enemy_troll_attack");
            }
        }

        private void PostRelease()
        {
            // A recovery pause of DULLA_RELEASE_TIME ms before returning to Walk.
            if (Timer * 1000 / Constants.ConstDict["FPS"] > Constants.ConstDict["DULLA_RELEASE_TIME"]) State = DullaState.Walk;
            Timer++;
        }

        private void Dying()
        {
            // Over the first 250 frames, Timer % 50 places one particle at each of 0, 10, 20, 30
            // and 40. That gives five per 50-frame cycle and 25 in all. Timer then stays at 250
            // and nothing more happens.
            if (Timer < 250)
            {
                switch (Timer % 50)
                {
                    case 0:
                        TokenManager.ParticleList.AddLast(new Particle(this.Pos.X - 181, this.Pos.Y - 264, 0f, 0f, 0.2f, ImgName.effect_dulla, "BB", "effect_change", "CHANGE", 1, false));
                        break;
                    case 10:
                        TokenManager.ParticleList.AddLast(new Particle(this.Pos.X - 110, this.Pos.Y - 169, 0f, 0f, 0.2f, ImgName.effect_dulla, "BB", "effect_change", "CHANGE", 1, false));
                        break;
                    case 20:
                        TokenManager.ParticleList.AddLast(new Particle(this.Pos.X - 169, this.Pos.Y - 160, 0f, 0f, 0.2f, ImgName.effect_dulla, "BB", "effect_change", "CHANGE", 1, false));
                        break;
                    case 30:
                        TokenManager.ParticleList.AddLast(new Particle(this.Pos.X - 115, this.Pos.Y - 229, 0f, 0f, 0.2f, ImgName.effect_dulla, "BB", "effect_change", "CHANGE", 1, false));
                        break;
                    case 40:
                        TokenManager.ParticleList.AddLast(new Particle(this.Pos.X - 180, this.Pos.Y - 194, 0f, 0f, 0.2f, ImgName.effect_dulla, "BB", "effect_change", "CHANGE", 1, false));
                        break;
                    default:
                        break;
                }
                Timer++;
            }
        }

        #endregion
        #region 特殊処理

        private void LoadAttackDefinition()
        {
            // Each line has the form "frame/x,y,w,h,power/...". The first slash field is the frame
            // key, and each later field is one hitbox. The path is relative to the working
            // directory.
            StreamReader sr = new StreamReader("script/attack/boss_dulla_attack.txt");
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                string[] rectOrderList = line.Split('/');
                List<AttackData> atkList = new List<AttackData>();
                for (int ii = 1; ii < rectOrderList.Count(); ii++)
                {
                    string[] tmp = rectOrderList[ii].Split(',');
                    // Convert.ToInt16 throws on text that is empty, not numeric or outside
                    // -32768..32767. A field with fewer than five comma parts throws
                    // IndexOutOfRangeException. Either way, a malformed line stops the
                    // constructor.
                    atkList.Add(new AttackData(Convert.ToInt16(tmp[0]), Convert.ToInt16(tmp[1]), Convert.ToInt16(tmp[2]), Convert.ToInt16(tmp[3]), Convert.ToInt16(tmp[4])));
                }
                // Dictionary.Add throws ArgumentException if the same frame number appears on two
                // lines.
                AttackDefinition.Add(Convert.ToInt16(rectOrderList[0]), atkList);
            }
            sr.Close();
        }

        private void RefreshAttack()
        {
            // Hitboxes are rebuilt only when the frame number changes, not on every tick. A frame
            // of -1 is skipped, which leaves the previous list in place.
            int currentFrame = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);
            if (PrevFrame != currentFrame && currentFrame != -1)
            {
                AttackList.Clear();
                // A frame with no entry leaves the list empty, so the boss has no sword hitbox on
                // that frame.
                if (AttackDefinition.ContainsKey(currentFrame))
                {
                    foreach (AttackData data in AttackDefinition[currentFrame])
                    {
                        // Facing left mirrors the X offset. Y, size and power are used as stored.
                        if (IsFacingRight) AttackList.AddLast(new Attack(data.RelX, data.RelY, data.Width, data.Height, data.Power, this));
                        else AttackList.AddLast(new Attack(-data.RelX, data.RelY, data.Width, data.Height, data.Power, this));
                    }
                }
                PrevFrame = currentFrame;
            }
        }

        /// <summary>
        /// 打倒可能な状態にする
        /// </summary>
        public void StartBatleMode()
        {
            // Leaving Stay starts the AI loop and lets CreateBlock act.
            State = DullaState.Walk;
        }

        public override void FollowPlate(Plate in_plate, float in_t1, float in_t2)
        {
            // Plates shorter than 800 are never followed. For example, a 400-long plate is
            // ignored.
            if (in_plate.Length < 800f) return;
            base.FollowPlate(in_plate, in_t1, in_t2);
        }

        private void CreateBlock()
        {
            // Blocks are made only outside Stay and only when none exists.
            if (State == DullaState.Stay) return;
            if (TokenManager.BlockList.Count == 0)
            {
                Random rand = new Random();
                // rand.Next(100) % 4 gives each of the four X positions 25 of the 100 values, so
                // each has the same chance.
                switch (rand.Next(100) % 4)
                {
                    case 0:
                        TokenManager.BlockList.AddLast(new Block(100f, 0f, true, true));
                        break;
                    case 1:
                        TokenManager.BlockList.AddLast(new Block(450f, 0f, true, true));
                        break;
                    case 2:
                        TokenManager.BlockList.AddLast(new Block(800f, 0f, true, true));
                        break;
                    case 3:
                        TokenManager.BlockList.AddLast(new Block(1300f, 0f, true, true));
                        break;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// One hitbox row from the attack file: offset from the boss, size and damage. RelX is the
    /// offset for facing right.
    /// </summary>
    struct AttackData
    {
        public int RelX;
        public int RelY;
        public int Width;
        public int Height;
        public int Power;

        public AttackData(int relx, int rely, int w, int h, int power)
        {
            RelX = relx;
            RelY = rely;
            Width = w;
            Height = h;
            Power = power;
        }
    }

}
