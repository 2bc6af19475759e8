/*
 * Drives the player once per frame through Rootine. It ticks slow status and drops the player off
 * vanished plates, then stops early while dying, following a scripted walk, or stunned. Otherwise
 * it runs ChangeState, Attack, Charge, Tackle, then Climbing or Walking, then SelectAnime, in that
 * order. After construction the state changes only through SetState, which rebuilds it from the
 * part flags in Flags and reloads the texture set. Combo, charge and tackle progress are frame
 * counters whose limits come from millisecond constants through MsToFrame. Firing the rocket punch
 * clears the LEFTHAND flag until ReturnOfRocketPunch sets it again.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Resource;
using GALVOTEC.Input;

namespace GALVOTEC.Token
{
    /// <summary>
    /// プレイヤー。持っているパーツ(フラグ)で状態と見た目が決まる。
    /// A hand attacks, charges and climbs grabbable plates; a foot dashes (the tackle); with every
    /// part the body state shows as GotAll.
    /// </summary>
    class Player : Actor
    {
        private PlayerState mState;
        public PlayerState State
        {
            get { return mState; }
            private set { mState = value; }
        }

        /// <summary>
        /// mComboFrame counts the frames since the current stage or end window began. StartCombo
        /// and the end of each stage reset it.
        /// </summary>
        private Combo mCombo;
        private int mComboFrame;
        /// <summary>
        /// The _END windows are excluded, so between stages the player can walk, turn and charge
        /// again.
        /// </summary>
        public bool IsAttacking
        {
            get { return mCombo == Combo.FIRST || mCombo == Combo.SECOND || mCombo == Combo.THIRD; }
        }
        // 今の一撃ですでに当てた敵
        public LinkedList<Enemy> AttackEnemyList;

        /// <summary>
        /// Tackle sets this to the tackle length in frames and counts it down once per call; zero
        /// means no tackle is running.
        /// </summary>
        private int mTackleFrame;
        public bool IsTackling
        {
            get { return mTackleFrame > 0; }
        }

        private bool mIsWaitingForReturnOfRocketPunch;
        public bool IsWaitingForReturnOfRocketPunch
        {
            get { return mIsWaitingForReturnOfRocketPunch; }
            private set { mIsWaitingForReturnOfRocketPunch = value; }
        }

        private int mChargeFrame;
        private Particle mChargeEffect;
        public bool IsCharging
        {
            get { return mChargeFrame > 0; }
        }
        /// <summary>
        /// For example, PLAYER_CHARGE_TIME 1000 at FPS 60 means the charge completes once
        /// mChargeFrame reaches 60.
        /// </summary>
        public bool IsChargeCompleted
        {
            get { return mChargeFrame >= MsToFrame("PLAYER_CHARGE_TIME"); }
        }

        private Block mGrabbedBlock;
        private bool mIsDying;

        public Player(float x, float y)
        {
            Pos = new Vector2(x, y);
            ID = "PLAYER";
            Size = new Vector2(Constants.ConstDict["PLAYER_WIDTH"], Constants.ConstDict["PLAYER_HEIGHT"]);
            IsUnderGravity = true;
            IsSolid = true;
            MaxLife = (int)Constants.ConstDict["PLAYER_LIFE"];
            CurrentLife = MaxLife;
            AttackEnemyList = new LinkedList<Enemy>();

            AnimeCont = AnimeLibrary.ContainerList["player"];
            TexturePos = new Vector2(-AnimeCont.Width / 2, -AnimeCont.Height);
            TextureArray = new Texture2D[6, 2];
            // State is assigned directly here rather than through SetState, so the first texture
            // set follows All's rules even if the foot flags are off.
            State = PlayerState.All;
            SetTextureSet();
            SetAnime("STAY", -1);
        }

        /// <summary>
        /// パーツのフラグから状態を作り直す。HandOnly/FootOnlyは足があるときだけ選べる
        /// </summary>
        public void SetState(PlayerState state)
        {
            // With no foot flag, any request ends as HandOnly. With a foot, HandOnly and FootOnly
            // are kept as asked. Any other request becomes GotAll when both hands, both feet and
            // the body are set, and All otherwise. The left hand counts as present while the
            // rocket punch is out.
            bool foot = Flags.FlagDict["RIGHTFOOT"] || Flags.FlagDict["LEFTFOOT"];
            if (!foot)
                State = PlayerState.HandOnly;
            else if (state == PlayerState.HandOnly || state == PlayerState.FootOnly)
                State = state;
            else if (Flags.FlagDict["RIGHTHAND"] && (Flags.FlagDict["LEFTHAND"] || IsWaitingForReturnOfRocketPunch)
                && Flags.FlagDict["RIGHTFOOT"] && Flags.FlagDict["LEFTFOOT"] && Flags.FlagDict["BODY"])
                State = PlayerState.GotAll;
            else
                State = PlayerState.All;
            SetTextureSet();
        }

        // 状態とパーツで画像セットを選び、TextureArray[a,b]にplayer_<set>_<a><b>を入れる
        private void SetTextureSet()
        {
            bool lefthand = Flags.FlagDict["LEFTHAND"];
            bool feet = Flags.FlagDict["RIGHTFOOT"] && Flags.FlagDict["LEFTFOOT"];
            string set;
            // For example, GotAll with LEFTHAND off (punch in flight) picks "aftershot", and All
            // with only one foot picks "hand_foot".
            if (State == PlayerState.HandOnly)
                set = lefthand ? "hands" : "hand";
            else if (State == PlayerState.FootOnly)
                set = feet ? "feet" : "foot";
            else if (State == PlayerState.GotAll)
                set = lefthand ? "all" : "aftershot";
            else if (!feet)
                set = "hand_foot";
            else
                set = lefthand ? "hands_feet" : "hand_feet";

            // Fills all 6×2 slots from names such as player_aftershot_51. Each name must exist in
            // ImgName, or Enum.Parse throws.
            for (int a = 0; a < 6; a++)
                for (int b = 0; b < 2; b++)
                    TextureArray[a, b] = ImgManager.Texture[(ImgName)Enum.Parse(typeof(ImgName), "player_" + set + "_" + a + b)];
        }

        public override void Rootine()
        {
            base.Rootine();

            if (SlowFrame > 0)
            {
                SlowFrame--;
                if (SlowFrame == 0) { StatusSlow = false; }
            }
            // Runs before the dying check, so a player on a vanishing plate still falls while
            // dying.
            CheckPlateExist();
            if (mChargeEffect != null) { mChargeEffect.FollowPosition(this, ChargeEffectOffset()); }

            if (mIsDying) { return; }
            // At zero life the input is locked and GAMEOVER decides what happens next.
            if (CurrentLife <= 0)
            {
                // The flag holds later frames at the early return above until Revive clears it.
                // Horizontal motion stops through relV when riding a plate, and through V.X
                // otherwise.
                mIsDying = true;
                EndActions();
                if (Follow != null) { relV = 0; } else { V = new Vector2(0, V.Y); }
                KeyManager.InputLock();
                SetAnime("DIE", 1);
                EventManager.InputQueue("GAMEOVER");
                return;
            }
            if (HasWalkOrder)
            {
                Walk();
                return;
            }
            // Cancels combo, charge, tackle and grab on every frame of stun or knock-back, so none
            // of them resumes afterwards.
            if (StunTime > 0 || KnockBackTime > 0)
            {
                EndActions();
                return;
            }

            ChangeState();
            Attack();
            Charge();
            Tackle();
            // A plate with Vec.X ≤ 0 is hung from as a ceiling or wall. A plate with positive
            // Vec.X, or no plate at all, is walked.
            if (Follow != null && Follow.Vec.X <= 0)
                Climbing();
            else
                Walking();
            SelectAnime();
        }

        public override void Attacked(int damage)
        {
            base.Attacked(damage);
            // The constant is in milliseconds and InvincibleTime in seconds; for example, 1500
            // becomes 1.5.
            InvincibleTime = Constants.ConstDict["INVINCIBLE_TIME"] / 1000f;
        }

        #region 入力
        /// <summary>
        /// Callers treat 1 as the frame a key went down, and larger values as how many frames it
        /// has been held.
        /// </summary>
        private static int Key(KeyName key) { return KeyManager.KeyState[key]; }

        private static int MsToFrame(string name)
        {
            // Truncates toward zero; for example, 500 ms at FPS 60 is 30 frames and 10 ms is 0.
            return (int)(Constants.ConstDict[name] * Constants.ConstDict["FPS"] / 1000f);
        }

        // L/Rで HandOnly -> FootOnly -> All の順に切り替える。足がなければHandOnlyのまま
        private void ChangeState()
        {
            // L steps forward one entry and R steps two, which is one step back in the three-entry
            // cycle; L wins if both are pressed. For example, FootOnly (index 1) with R gives (1 +
            // 2) % 3 = 0, which is HandOnly.
            int step = (Key(KeyName.keyL) == 1) ? 1 : (Key(KeyName.keyR) == 1) ? 2 : 0;
            if (step == 0) { return; }
            PlayerState[] order = { PlayerState.HandOnly, PlayerState.FootOnly, PlayerState.All };
            // GotAll is not in the cycle, so it counts as All at index 2.
            int now = (State == PlayerState.GotAll) ? 2 : Array.IndexOf(order, State);
            PlayerState old = State;
            SetState(order[(now + step) % order.Length]);
            // When SetState refuses the change (for example, no foot flag keeps HandOnly), nothing
            // is cancelled and no effect spawns.
            if (State == old) { return; }
            EndActions();
            TokenManager.ParticleList.AddLast(new Particle(Pos.X - 110, Pos.Y - Size.Y / 2 - 142, 0, 0, 0.2f,
                ImgName.effect_change, "CHANGE", "effect_change", "CHANGE", 1, false));
        }

        // 攻撃ボタンで三段コンボ。_ENDの間にもう一度押すと次の段に進む
        private void Attack()
        {
            if (State == PlayerState.FootOnly || IsTackling) { return; }
            // Counts up in every stage, including NONE, so the value only means something after
            // StartCombo or a stage end resets it.
            mComboFrame++;
            bool pressed = Key(KeyName.keyA) == 1;
            switch (mCombo)
            {
                case Combo.NONE:
                    if (pressed) { StartCombo(Combo.FIRST, "ATTACK1"); }
                    break;
                case Combo.FIRST:
                case Combo.SECOND:
                case Combo.THIRD:
                    if (mComboFrame >= MsToFrame("PLAYER_ATTACK_TIME"))
                    {
                        AttackList.Clear();
                        mComboFrame = 0;
                        // THIRD goes straight to NONE, so there is no follow-up window after the
                        // third hit.
                        mCombo = (mCombo == Combo.FIRST) ? Combo.FIRST_END : (mCombo == Combo.SECOND) ? Combo.SECOND_END : Combo.NONE;
                    }
                    break;
                case Combo.FIRST_END:
                case Combo.SECOND_END:
                    if (pressed)
                    {
                        if (mCombo == Combo.FIRST_END) StartCombo(Combo.SECOND, "ATTACK2");
                        else StartCombo(Combo.THIRD, "ATTACK3");
                    }
                    else if (mComboFrame >= MsToFrame("PLAYER_COMBO_TIME")) { mCombo = Combo.NONE; }
                    break;
            }
        }

        private void StartCombo(Combo combo, string anime)
        {
            mCombo = combo;
            mComboFrame = 0;
            // Each new hit clears the enemies the last one struck, so every stage can strike the
            // same enemy again.
            AttackEnemyList.Clear();
            AttackList.Clear();
            float w = Constants.ConstDict["PLAYER_ATTACK_WIDTH"];
            int power = DebugManager.PowerMax ? 9999 : (int)Constants.ConstDict["PLAYER_ATTACK_POWER"];
            // The hit box stands in front of the body, its bottom at the feet.
            AttackList.AddLast(new Attack((IsFacingRight ? 1 : -1) * (Size.X + w) / 2, 0, w, Constants.ConstDict["PLAYER_ATTACK_HEIGHT"], power, this));
            SetAnime(anime, 1);
        }

        // 攻撃ボタンを押し続けると溜め、溜め終わってから離すとロケットパンチ
        private void Charge()
        {
            if (State == PlayerState.FootOnly || IsAttacking) { return; }
            // Unless a tackle is running, the press that starts holding A also starts the first
            // attack (Key == 1). Charging therefore begins after that stage ends, once the hold
            // exceeds PLAYER_ATTACK_TIME in frames.
            if (Key(KeyName.keyA) > MsToFrame("PLAYER_ATTACK_TIME"))
            {
                if (!IsCharging)
                {
                    CreateChargeEffect();
                    SoundCue = SoundManager.PlaySE("player_charge");
                }
                mChargeFrame++;
                // The effect and sound stop at completion, but mChargeFrame keeps rising, so
                // IsCharging stays true until the key is released.
                if (IsChargeCompleted) { EndChargeEffect(); }
            }
            else if (IsCharging)
            {
                // Read before EndCharge, because EndCharge zeroes mChargeFrame and
                // IsChargeCompleted would then be false.
                bool fire = IsChargeCompleted;
                EndCharge();
                // A second punch cannot fire while one is out, and firing needs both the
                // ROCKETPUNCH and LEFTHAND flags.
                if (fire && Flags.FlagDict["ROCKETPUNCH"] && Flags.FlagDict["LEFTHAND"] && !IsWaitingForReturnOfRocketPunch)
                {
                    TokenManager.WeaponList.AddLast(new PlayerPunch(this));
                    IsWaitingForReturnOfRocketPunch = true;
                    Flags.FlagDict["LEFTHAND"] = false;
                    // Re-running SetState with the same state reloads the textures without the
                    // left hand. GotAll survives, because SetState counts the waiting punch as the
                    // hand.
                    SetState(State);
                }
            }
        }

        // ダッシュ(突進)。足があるときだけ
        private void Tackle()
        {
            if (mTackleFrame > 0)
            {
                mTackleFrame--;
            }
            else if (Key(KeyName.keyX) == 1 && State != PlayerState.HandOnly && !IsAttacking && !IsCharging)
            {
                mTackleFrame = MsToFrame("PLAYER_TACKLE_TIME");
            }
        }

        private void Walking()
        {
            float speed = Constants.ConstDict["PLAYER_WALK_SPEED"];
            if (StatusSlow) { speed *= Constants.ConstDict["PLAYER_SLOW_RATE"]; }
            int dir = (Key(KeyName.keyRight) > 0) ? 1 : (Key(KeyName.keyLeft) > 0) ? -1 : 0;
            if (IsTackling)
            {
                dir = IsFacingRight ? 1 : -1;
                speed = Constants.ConstDict["PLAYER_TACKLE_SPEED"];
            }
            else if (IsAttacking || IsCharging)
            {
                dir = 0;
            }
            else if (dir != 0)
            {
                Turn(dir > 0);
            }

            if (Follow == null)
            {
                // Without input the air speed is kept, so a thrown or running jump carries on.
                if (dir != 0) { V = new Vector2(dir * speed, V.Y); }
                // Up in the air grabs a grabbable ceiling or wall; it needs a hand.
                if (Key(KeyName.keyUp) > 0 && State != PlayerState.FootOnly)
                {
                    ClimbRoof();
                    // The wall is tried only when no ceiling was grabbed.
                    if (Follow == null) { ClimbWall(); }
                }
                return;
            }
            // On a plate, relV is the speed along the plate; Push may replace it with the push
            // speed.
            relV = dir * speed;
            Push(dir);
            if (Key(KeyName.keyB) == 1 && !IsAttacking)
            {
                JumpByEvent();
            }
        }

        // 動かせるブロックに向かって歩くとつかんで押す
        private void Push(int dir)
        {
            Block target = null;
            foreach (Block block in TokenManager.BlockList)
            {
                // A block qualifies when it lies ahead in dir, its edge is within 1 pixel of the
                // player's, and their vertical spans overlap, taking Pos.Y as the feet. The first
                // match in BlockList order is taken.
                if (dir != 0 && block.IsMovable && (block.Pos.X - Pos.X) * dir > 0
                    && Math.Abs(block.Pos.X - Pos.X) <= (block.Size.X + Size.X) / 2 + 1
                    && Pos.Y > block.Pos.Y - block.Size.Y && Pos.Y - Size.Y < block.Pos.Y)
                {
                    target = block;
                    break;
                }
            }
            // Turning away, stopping, or reaching a different block releases the held block before
            // the new target is grabbed.
            if (mGrabbedBlock != null && mGrabbedBlock != target)
            {
                mGrabbedBlock.Released();
                ReleaseGrab();
            }
            if (target == null) { return; }
            mGrabbedBlock = target;
            relV = dir * Constants.ConstDict["PLAYER_PUSH_SPEED"];
            target.PushByPlayer(relV);
        }

        // 天井と壁につかまっている間の移動。ジャンプで離す
        private void Climbing()
        {
            float speed = Constants.ConstDict["PLAYER_CLIMB_SPEED"];
            // Switching to FootOnly also lets go, matching Walking, which grabs only outside
            // FootOnly. V is zeroed so the player drops straight down.
            if (Key(KeyName.keyB) == 1 || State == PlayerState.FootOnly)
            {
                ReleaseClimb();
                V = new Vector2(0, 0);
                return;
            }
            if (Follow.Vec.X < 0)
            {
                // A ceiling runs leftward, so Right moves against its direction.
                int dir = (Key(KeyName.keyRight) > 0) ? 1 : (Key(KeyName.keyLeft) > 0) ? -1 : 0;
                if (dir != 0) { Turn(dir > 0); }
                relV = -dir * speed;
            }
            else
            {
                int dir = (Key(KeyName.keyDown) > 0) ? 1 : (Key(KeyName.keyUp) > 0) ? -1 : 0;
                // The sign follows the wall plate's Vec.Y: Down gives +speed when Vec.Y is
                // positive, and −speed otherwise.
                relV = (Follow.Vec.Y > 0) ? dir * speed : -dir * speed;
            }
        }

        private void SelectAnime()
        {
            // Left alone while attacking, so the ATTACK1–3 animation set by StartCombo plays
            // through.
            if (IsAttacking) { return; }
            if (IsTackling) { SetAnime("DASH", -1); }
            else if (IsCharging) { SetAnime("CHARGE", -1); }
            else if (Follow == null) { SetAnime((V.Y < 0) ? "JUMP" : "FALL", -1); }
            else if (Follow.Vec.X <= 0) { SetAnime("CLIMB", -1); }
            else if (relV != 0) { SetAnime("WALK", -1); }
            else { SetAnime("STAY", -1); }
        }
        #endregion

        #region 溜めとロケットパンチ
        public void CreateChargeEffect()
        {
            mChargeEffect = new Particle(0f, 0f, 0.45f, "effect_charge", "PLAYER_CHARGE", "effect_charge");
            mChargeEffect.IsAddBlend = true;
            mChargeEffect.FollowPosition(this, ChargeEffectOffset());
            mChargeEffect.SetAnimeOrder(null, "RUN", -1);
            TokenManager.ParticleList.AddLast(mChargeEffect);
        }

        private Vector2 ChargeEffectOffset()
        {
            AnimeContainer effect = AnimeLibrary.ContainerList["effect_charge"];
            // For example, a 100×100 effect with Size.Y 120 gives (−50, −110), which centres the
            // effect on the middle of the body.
            return new Vector2(-effect.Width / 2, -Size.Y / 2 - effect.Height / 2);
        }

        private void EndChargeEffect()
        {
            // Cleared after Die, so a later call only stops the sound.
            if (mChargeEffect != null) { mChargeEffect.Die(); mChargeEffect = null; }
            StopSoundCue();
        }

        private void EndCharge()
        {
            EndChargeEffect();
            mChargeFrame = 0;
        }

        /// <summary>
        /// パンチが戻った。左手を戻して見た目を選び直す(WeaponListの列挙中に呼ばれる)
        /// </summary>
        public void ReturnOfRocketPunch()
        {
            // LEFTHAND is set before SetState, so the reloaded texture set includes the hand
            // again.
            IsWaitingForReturnOfRocketPunch = false;
            Flags.FlagDict["LEFTHAND"] = true;
            SetState(State);
        }
        #endregion

        #region 床とイベント
        /// <summary>
        /// 乗っている板が消えていたら落ちる
        /// </summary>
        public void CheckPlateExist()
        {
            // Also leaves a plate that is no longer in PlateList, even if it is not marked dead.
            if (Follow != null && (Follow.IsDead || !TokenManager.PlateList.Contains(Follow)))
            {
                ReleaseGrab();
                Follow = null;
            }
        }

        public void ReleaseGrab()
        {
            mGrabbedBlock = null;
        }

        private void EndActions()
        {
            // IsWaitingForReturnOfRocketPunch and AttackEnemyList are left as they are, so a punch
            // in flight still returns.
            mCombo = Combo.NONE;
            AttackList.Clear();
            EndCharge();
            mTackleFrame = 0;
            if (mGrabbedBlock != null)
            {
                mGrabbedBlock.Released();
                ReleaseGrab();
            }
        }

        public void PrepareFall()
        {
            EndActions();
            Follow = null;
        }

        public void FallHole()
        {
            V = new Vector2(0, 0);
            SetAnime("FALL", -1);
        }

        /// <summary>
        /// マップが変わる前に古いマップのものを手放す。位置と大きさはそのまま
        /// </summary>
        public void PrepareFloorChange()
        {
            // Unlike EndActions, this drops the grabbed block without calling Released and drops
            // the effect without Die. The charge and tackle counters are kept.
            Follow = null;
            mGrabbedBlock = null;
            mCombo = Combo.NONE;
            AttackList.Clear();
            AttackEnemyList.Clear();
            // The effect went with the old map; a charge still running gets a new one.
            mChargeEffect = null;
            ResetWalkOrder();
            ResetAnimeAndMoveOrder();
        }

        public void SetPosByEventScript(float x, float y)
        {
            Follow = null;
            Pos = new Vector2(x, y);
        }

        public void JumpByEvent()
        {
            // Keeps the current horizontal speed, so a running jump carries on.
            JumpByEvent(new Vector2(V.X, -Constants.ConstDict["PLAYER_JUMP_SPEED"]));
        }

        public void JumpByEvent(Vector2 v)
        {
            Follow = null;
            V = v;
            SetAnime("JUMP", -1);
        }

        /// <summary>
        /// 全快して操作できる状態に戻す。状態はフラグから作り直す
        /// </summary>
        public void Revive()
        {
            mIsDying = false;
            EndActions();
            CurrentLife = MaxLife;
            InvincibleTime = 0;
            StunTime = 0;
            KnockBackTime = 0;
            StatusSlow = false;
            SlowFrame = 0;
            ResetAnimeAndMoveOrder();
            // Asks for All, which SetState turns into HandOnly or GotAll when the flags call for
            // it.
            SetState(PlayerState.All);
            SetAnime("STAY", -1);
        }
        #endregion
    }
}
