/*
 * Runs a boss as a state machine. SetState zeroes TimerFrame, restores gravity and solidity, then
 * applies one state's setup; Rootine calls that state's handler every frame, and the handler moves
 * on when its condition holds. The fight cycles through Appear, Jump, Forward, then ShotStay and
 * Shot repeated ShotCountMax times, then DyingShot when life is low, Back, Fall, Walk, Charge and
 * Jump again. In the airborne shooting phases the boss collides as a circle of radius 80;
 * otherwise it uses the rectangles that Turn puts in CollisionRectList. The first Die is turned
 * into DieEvent and a queued event.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Resource;

namespace GALVOTEC.Token {
    class Tara : Boss {
        enum TaraState {
            Appear,
            Stay,
            Walk,
            Charge,
            Jump,
            Forward,
            ShotStay,
            Shot,
            DyingShot,
            Back,
            Fall,
            DieEvent,
        };
        /// <summary>
        /// Assigned only in SetState, which also resets TimerFrame and the per-state flags.
        /// </summary>
        TaraState State;
        /// <summary>
        /// Zeroed by SetState; Appear and ShotStay count frames with it.
        /// </summary>
        int TimerFrame;
        /// <summary>
        /// Shots fired in the current round; ShotStay zeroes it when the round ends, and Shot
        /// increments it.
        /// </summary>
        int ShotCount;
        //タラの体力が減っているか、減り具合によって、攻撃手段が変わる
        bool IsDying {
            // True below 30% of MaxLife; for example, 29 of 100 counts, but exactly 30 does not.
            get { return (CurrentLife / (float)MaxLife) < 0.3 ? true : false; }
        }
        //攻撃回数はIsDyingによって、異なる
        int ShotCountMax {
            get {
                if (IsDying) {
                    return (int)Constants.ConstDict["TARA_SHOT_COUNT_DYING"];
                }
                else {
                    // For example, 50 of 100 gives 0.5 and one extra shot, while 60 of 100 gives
                    // the base count. The value is read afresh on each call.
                    float rate = (CurrentLife / (float)MaxLife);
                    if (rate < 0.6) {
                        return (int)Constants.ConstDict["TARA_SHOT_COUNT"] + 1;
                    }
                    else {
                        return (int)Constants.ConstDict["TARA_SHOT_COUNT"];
                    }
                }
            }
        }
        public Tara(float x, float y, bool right) {
            // Must exist before Turn, which clears and refills it.
            CollisionRectList = new LinkedList<CollisionRect>();
            Pos = new Vector2(x, y);
            Size = new Vector2(48, 86);
            // State still holds its default, Appear, at this point, so Turn installs the
            // falling-pose rectangles.
            Turn(right);
            ThroughWall = true;
            TouchDamage = (int)Constants.ConstDict["TARA_TOUCH_DAMAGE"];
            MaxLife = (int)Constants.ConstDict["TARA_LIFE"];
            CurrentLife = MaxLife;
            // The feet layer is drawn by Boss.Draw from SubTextureArray at SubDepth.
            TextureArray = new Texture2D[4, 2];
            SubTextureArray = new Texture2D[4, 2];
            TextureArray[0, 0] = ImgManager.GetTexture(ImgName.boss_tara_00);
            TextureArray[0, 1] = ImgManager.GetTexture(ImgName.boss_tara_01);
            TextureArray[1, 0] = ImgManager.GetTexture(ImgName.boss_tara_10);
            TextureArray[1, 1] = ImgManager.GetTexture(ImgName.boss_tara_11);
            TextureArray[2, 0] = ImgManager.GetTexture(ImgName.boss_tara_20);
            TextureArray[2, 1] = ImgManager.GetTexture(ImgName.boss_tara_21);
            TextureArray[3, 0] = ImgManager.GetTexture(ImgName.boss_tara_30);
            TextureArray[3, 1] = ImgManager.GetTexture(ImgName.boss_tara_31);
            SubTextureArray[0, 0] = ImgManager.GetTexture(ImgName.boss_tara_foot_00);
            SubTextureArray[0, 1] = ImgManager.GetTexture(ImgName.boss_tara_foot_01);
            SubTextureArray[1, 0] = ImgManager.GetTexture(ImgName.boss_tara_foot_10);
            SubTextureArray[1, 1] = ImgManager.GetTexture(ImgName.boss_tara_foot_11);
            SubTextureArray[2, 0] = ImgManager.GetTexture(ImgName.boss_tara_foot_20);
            SubTextureArray[2, 1] = ImgManager.GetTexture(ImgName.boss_tara_foot_21);
            SubTextureArray[3, 0] = ImgManager.GetTexture(ImgName.boss_tara_foot_30);
            SubTextureArray[3, 1] = ImgManager.GetTexture(ImgName.boss_tara_foot_31);
            AnimeCont = AnimeLibrary.ContainerList["boss_tara"];
            SetState(TaraState.Appear);
            Depth = 0.6f;
            SubDepth = 0.5f;//足は上に乗っている
            ID = "TARA";
        }
        private void SetState(TaraState state) {
            TimerFrame = 0;
            State = state;
            // Defaults for the grounded states; each airborne case below turns both off.
            IsUnderGravity = true;
            IsSolid = true;
            switch (State) {
                case TaraState.Appear://隕石落下開始
                    IsUnderGravity = false;
                    IsSolid = false;
                    SetAnime("FALL");
                    SetFade(null, 3000, true);
                    // Starts upside down; Appear rotates it back to 0.
                    Angle = 180;
                    SoundManager.PlaySE("event_shake");
                    break;
                case TaraState.Stay:
                    Angle = 0;
                    SetAnime("STAY");
                    break;
                case TaraState.Walk:
                    SetAnime("WALK");
                    // State is already Walk here, so Turn installs the grounded rectangles for the
                    // current facing.
                    Turn(IsFacingRight);
                    Angle = 0;
                    // Walking speed comes from relV, so V is cleared.
                    V = new Vector2(0, 0);
                    break;
                case TaraState.Charge:
                    SetAnime("CHARGE", 1);
                    break;
                case TaraState.Jump:
                    SetAnime("JUMP", 1);
                    break;
                case TaraState.Forward://再奥部まで移動
                    IsUnderGravity = false;
                    IsSolid = false;
                    SetAnime("SHOTSTAY");
                    TexturePos = new Vector2(-253, -406);
                    Angle = (float)(-40+360);
                    // With Angle at 320 degrees, Pos becomes Drawbase + (100 + 300 sin a, -300 cos
                    // a), about (-93, -230). V is about (1.93, 2.30) per frame, so the boss slides
                    // diagonally into view from above.
                    Pos = TokenManager.Camera.Drawbase - new Vector2((float)(-100 - 300*Math.Sin(Angle/180*Math.PI)),
                           (float)(300*Math.Cos(Angle/180*Math.PI)));
                    V = new Vector2((float)(-3 * Math.Sin(Angle / 180 * Math.PI)), (float)(3 * Math.Cos(Angle / 180 * Math.PI)));
                    break;
                case TaraState.ShotStay:
                    IsUnderGravity = false;
                    IsSolid = false;
                    SetAnime("SHOTSTAY");
                    break;
                case TaraState.Shot://蜘蛛の巣
                    IsUnderGravity = false;
                    IsSolid = false;
                    if (IsDying)
                    {
                        SetAnime("DYINGSHOT", 1);
                    }
                    else
                    {
                        SetAnime("SHOT", 1);
                    }
                    break;
                case TaraState.DyingShot:
                    IsUnderGravity = false;
                    IsSolid = false;
                    if (IsDying)
                    {
                        SetAnime("DYINGSHOT", 1);
                    }
                    break;
                case TaraState.Back:
                    IsUnderGravity = false;
                    IsSolid = false;
                    SetAnime("SHOTSTAY");
                    // Reverses the Forward velocity with the Angle still left from Forward, giving
                    // about (-1.93, -2.30).
                    V = -new Vector2((float)(-3 * Math.Sin(Angle / 180 * Math.PI)), (float)(3 * Math.Cos(Angle / 180 * Math.PI)));
                    break;
                case TaraState.Fall:
                    IsUnderGravity = false;
                    IsSolid = false;
                    SetAnime("FALL");
                    Angle = 0;
                    Turn(IsFacingRight);
                    // Drops from y = -200 at the player's X at a fixed 9 per frame, because
                    // gravity is off.
                    Pos = new Vector2(TokenManager.Player.Pos.X, -200);
                    V = new Vector2(0,9);
                    break;
                case TaraState.DieEvent:
                    IsUnderGravity = false;
                    IsSolid = false;
                    SetAnime("FALL");
                    Angle = 0;
                    Turn(IsFacingRight);
                    // Detached and stopped, so it stays in place while the queued event runs.
                    Follow = null;
                    V = new Vector2(0, 0);
                    break;
            }
        }
        public override void Turn(bool right) {
            base.Turn(right);
            // Falling poses use one upright pair of rectangles; the other states use a pair
            // mirrored in X by facing.
            if (State == TaraState.Fall || State == TaraState.Appear || State == TaraState.DieEvent) {
                TexturePos = new Vector2(-253, -349);
                CollisionRectList.Clear();
                CollisionRectList.AddLast(new CollisionRect(new Vector2(0, -63), new Vector2(162, 130)));
                CollisionRectList.AddLast(new CollisionRect(new Vector2(0, 71), new Vector2(80, 135)));
                return;
            }
            TexturePos = new Vector2(-250, -500);
            if (right) {
                //left
                CollisionRectList.Clear();
                CollisionRectList.AddLast(new CollisionRect(new Vector2(-89, -109), new Vector2(168, 130)));
                CollisionRectList.AddLast(new CollisionRect(new Vector2(40,-72), new Vector2(148, 76)));
            }
            else {
                //right
                CollisionRectList.Clear();
                CollisionRectList.AddLast(new CollisionRect(new Vector2(89, -109), new Vector2(168, 130)));
                CollisionRectList.AddLast(new CollisionRect(new Vector2(-40, -72), new Vector2(148, 76)));
            }
        }
        public override void Rootine() {
            base.Rootine();
            switch (State) {
                case TaraState.Appear:
                    Appear(); break;
                case TaraState.Stay:
                    break;
                case TaraState.Walk:
                    Walk(); break;
                case TaraState.Charge:
                    Charge(); break;
                case TaraState.Jump:
                    Jump(); break;
                case TaraState.Forward:
                    Forward(); break;
                case TaraState.ShotStay:
                    ShotStay(); break;
                case TaraState.Shot:
                    Shot(); break;
                case TaraState.DyingShot:
                    DyingShot(); break;
                case TaraState.Back:
                    Back(); break;
                case TaraState.Fall:
                    Fall(); break;
                default: break;
            }
        }
        void Appear() {
            if (HasFadeOrder) { return; }
            // After the fade ends, Angle drops 1.5 per frame from 180 and reaches 0 after 120
            // frames. TimerFrame then plays the voice at 60 and starts the jump at 120.
            if (Angle <= 0)
            {
                TimerFrame++;
                if (TimerFrame == 60)
                {
                    SoundManager.PlaySE("boss_tara_voice");
                }
                else if (TimerFrame == 120)
                {
                    Angle = 0;
                    SetState(TaraState.Jump);
                    // Turn runs after SetState, so the grounded rectangles for facing left apply,
                    // and V launches the boss up and to the right.
                    Turn(false);
                    V = new Vector2(4, -30);
                }
            }
            else
            {
                Angle -= 1.5f;
            }
        }
        void Walk() {
            // Does nothing until Follow is set.
            if (Follow == null) { return; }
            if (SoundCue == null)
            {
                // The dash sound is started once and stopped with StopSoundCue on the turn.
                SoundCue = SoundManager.PlaySE("boss_tara_dash");
            }
            float accel = Constants.ConstDict["TARA_WALK_ACCEL"];
            float max = Constants.ConstDict["TARA_WALK_MAX"];
            int sign = (IsFacingRight) ? 1 : -1;
            // relV gains accel toward the facing each frame and is clamped to plus or minus max.
            relV += accel * sign;
            if (Math.Abs(relV) > max)
            {
                relV = (relV > 0) ? max : -max;
            }
            //タラが移動時、ある一定距離まで移動したら、向きを翻し、Chargeに移る
            if (((IsFacingRight && Pos.X - MapLoader.MapSize.X / 2 > Constants.ConstDict["TARA_WALK_RANGE"]) ||
                (!IsFacingRight && MapLoader.MapSize.X / 2 - Pos.X > Constants.ConstDict["TARA_WALK_RANGE"])))
            {
                StopSoundCue();
                relV = 0;
                // Turn comes before SetState, so Charge starts facing back toward the centre.
                Turn(!IsFacingRight);
                SetState(TaraState.Charge);
            }
        }
        void Charge() {
            // CHARGE plays once, and the jump begins when its frames run out.
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1) {
                SetState(TaraState.Jump);
            }
        }
        void Jump() {
            
            // Launches only while Follow is set; clearing Follow makes this happen once.
            if (Follow != null)
            {
                SoundManager.PlaySE("boss_tara_jump");
                Follow = null;
                V = new Vector2(4, -30);
            }
            float screenY = (Pos - TokenManager.Camera.Drawbase).Y;
            // Once the boss is above the top of the view, Forward repositions it.
            if (screenY < 0) {
                SetState(TaraState.Forward);
            }
        }
        void Forward() {
            float screenY = (Pos - TokenManager.Camera.Drawbase).Y;
            // Stops once Pos is 30 units below the top of the view.
            if (screenY > 30) {
                V = new Vector2(0, 0);
                SetState(TaraState.ShotStay);
            }
        }
        void ShotStay() {
            // Dying shortens or lengthens the pause through its own constant.
            float WaitMs = (IsDying) ? Constants.ConstDict["TARA_SHOT_INTERVAL_DYING"] : Constants.ConstDict["TARA_SHOT_INTERVAL"];
            // Once the round's shot count is reached, dying leads to a web volley, otherwise to
            // Back. The count may already be past a maximum that fell with the boss's life.
            if (ShotCount >= ShotCountMax) {
                ShotCount = 0;
                if (IsDying) {
                    SetState(TaraState.DyingShot);
                }
                else {
                    SetState(TaraState.Back);
                }
                return;
            }
            // Waits for WaitMs milliseconds converted to frames, for example 1000 ms at 60 FPS is
            // 60 frames.
            if (TimerFrame++ == (int)(WaitMs / 1000f * Constants.ConstDict["FPS"])) {
                TimerFrame = 0;
                SetState(TaraState.Shot);
            }
        }
        void Shot() {
            // Fires when the SHOT or DYINGSHOT animation chosen in SetState has finished.
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1) {
                //発射口
                Vector2 shotpos = Pos + new Vector2(38, +103);
                Vector2 displace = TokenManager.Player.Pos - shotpos;
                displace.Normalize();
                if (IsDying)
                {
                    SoundManager.PlaySE("boss_tara_laser");
                    TokenManager.WeaponList.AddLast(new WebLaser(shotpos.X, shotpos.Y));
                }
                else
                {
                    SoundManager.PlaySE("boss_tara_throwweb");
                    // Targets at y = 1088 split the 640 units that start at x = 64 into
                    // ShotCountMax + 1 equal gaps; with a maximum of 3, shots 0, 1 and 2 aim at x
                    // = 224, 384 and 544.
                    Vector2 spot = new Vector2(640f / (ShotCountMax + 1) * (ShotCount + 1) + 64f, 1088f);
                    displace = spot - shotpos;
                    displace.Normalize();
                    TokenManager.TempEnemyList.AddLast(new Web(shotpos.X,shotpos.Y,displace.X*Constants.ConstDict["TARA_WEB_SPEED"],displace.Y * Constants.ConstDict["TARA_WEB_SPEED"],true));
                }
                // Returns to ShotStay, which waits a fresh interval because SetState zeroed
                // TimerFrame.
                SetState(TaraState.ShotStay);
                ShotCount++;
            }
        }
        void DyingShot() {
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1) {
                SoundManager.PlaySE("boss_tara_throwweb");
                Vector2 shotpos = Pos + new Vector2(38, +103);
                // Launches all TARA_SHOT_COUNT webs in one frame, spaced like the Shot targets but
                // with TARA_SHOT_COUNT + 1 gaps.
                for (int i = 0; i < Constants.ConstDict["TARA_SHOT_COUNT"]; i++) {
                    Vector2 spot = new Vector2(640f / (Constants.ConstDict["TARA_SHOT_COUNT"] + 1f) * (i + 1) + 64f, 1088f);
                    Vector2 displace = spot - shotpos;
                    displace.Normalize();
                    TokenManager.TempEnemyList.AddLast(new Web(shotpos.X,shotpos.Y,displace.X*Constants.ConstDict["TARA_WEB_SPEED"],displace.Y * Constants.ConstDict["TARA_WEB_SPEED"],true));
                }
                SetState(TaraState.Back);
            }
        }
        void Back() {
            // Once more than 400 units from Drawbase, the boss switches to Fall, which moves it
            // above the player.
            if ((Pos - TokenManager.Camera.Drawbase).Length() > 400)
            {
                SetState(TaraState.Fall);
            }
        }
        void Fall()
        {
            if (SoundCue == null)
            {
                SoundCue = SoundManager.PlaySE("boss_tara_fall");
            }
            // When the sprite's top (Pos + TexturePos) passes below the map, the boss reappears on
            // the side it will walk away from: x = 64 facing right, x = 704 facing left.
            if ((this.Pos + this.TexturePos).Y > MapLoader.MapSize.Y)
            {
				StopSoundCue();
                if (IsFacingRight)
                {
                    Pos = new Vector2(64, 450);
                }
                else
                {
                    Pos = new Vector2(704, 450);
                }
                V = new Vector2(0, 0);
                SetState(TaraState.Walk);
            }
        }
        public override bool Collision(Actor actor) {
            // In the airborne phases the hit area is a circle of radius 80 at Pos. pa is the
            // actor's box centre, since actor.Pos is its bottom centre. A hit is the box
            // overlapping the circle's bounding square, or any box corner lying inside the circle.
            if (State == TaraState.Forward || State == TaraState.ShotStay || State == TaraState.Shot || State == TaraState.DyingShot || State == TaraState.Back) {
                float r = 80;
                Vector2 pa = new Vector2(actor.Pos.X, actor.Pos.Y - actor.Size.Y / 2);
                Vector2 pos = Pos;
                //総当たり
                if (Math.Abs((pa - pos).X) < (actor.Size.X / 2 + r) && Math.Abs((pa - pos).Y) < (actor.Size.Y / 2 + r)) { return true; }
                if (IsInsideCircle(pos, r, new Vector2(pa.X + actor.Size.X / 2, pa.Y + actor.Size.Y / 2))) { return true; }
                if (IsInsideCircle(pos, r, new Vector2(pa.X + actor.Size.X / 2, pa.Y - actor.Size.Y / 2))) { return true; }
                if (IsInsideCircle(pos, r, new Vector2(pa.X - actor.Size.X / 2, pa.Y + actor.Size.Y / 2))) { return true; }
                if (IsInsideCircle(pos, r, new Vector2(pa.X - actor.Size.X / 2, pa.Y - actor.Size.Y / 2))) { return true; }
                return false;
            }
            else return base.Collision(actor);
        }
        public override bool Collision(Attack attack) {
            if (State == TaraState.Forward || State == TaraState.ShotStay || State == TaraState.Shot || State == TaraState.DyingShot || State == TaraState.Back) {
                float r = 80;
                // The same circle test, with the attack box centred on its owner's Pos plus
                // PosRelative and raised by half its height.
                Vector2 pa = new Vector2((attack.Owner.Pos + attack.PosRelative).X, (attack.Owner.Pos + attack.PosRelative).Y - attack.Size.Y / 2);
                Vector2 pos = Pos;
                //総当たり
                if (Math.Abs((pa - pos).X) < (attack.Size.X / 2 + r) && Math.Abs((pa - pos).Y) < (attack.Size.Y / 2 + r)) { return true; }
                if (IsInsideCircle(pos, r, new Vector2(pa.X + attack.Size.X / 2, pa.Y + attack.Size.Y / 2))) { return true; }
                if (IsInsideCircle(pos, r, new Vector2(pa.X + attack.Size.X / 2, pa.Y - attack.Size.Y / 2))) { return true; }
                if (IsInsideCircle(pos, r, new Vector2(pa.X - attack.Size.X / 2, pa.Y + attack.Size.Y / 2))) { return true; }
                if (IsInsideCircle(pos, r, new Vector2(pa.X - attack.Size.X / 2, pa.Y - attack.Size.Y / 2))) { return true; }
                return false;
            }
            else return base.Collision(attack);
        }
        bool IsInsideCircle(Vector2 center, float r, Vector2 dot) {
            if ((center - dot).Length() < r) { return true; }
            return false;
        }
        public override void Die() {
            base.Die();
            // On the first death the boss is revived at full life and made harmless, the TARA
            // event is queued and the state becomes DieEvent. A Die while already in DieEvent
            // keeps only base.Die's effects.
            if (State != TaraState.DieEvent) {
                TouchDamage = 0;
                IsDead = false;
                CurrentLife = MaxLife;
                EventManager.InputQueue("TARA");
                SetState(TaraState.DieEvent);
            }
        }
        /// <summary>
        /// Releases the 16 body and foot textures loaded in the constructor, plus the web and laser
        /// textures, so nothing should draw them afterwards.
        /// </summary>
        public void DisposeTexture() {
            ImgManager.DisposeTexture(ImgName.boss_tara_00);
            ImgManager.DisposeTexture(ImgName.boss_tara_01);
            ImgManager.DisposeTexture(ImgName.boss_tara_10);
            ImgManager.DisposeTexture(ImgName.boss_tara_11);
            ImgManager.DisposeTexture(ImgName.boss_tara_20);
            ImgManager.DisposeTexture(ImgName.boss_tara_21);
            ImgManager.DisposeTexture(ImgName.boss_tara_30);
            ImgManager.DisposeTexture(ImgName.boss_tara_31);
            ImgManager.DisposeTexture(ImgName.boss_tara_foot_00);
            ImgManager.DisposeTexture(ImgName.boss_tara_foot_01);
            ImgManager.DisposeTexture(ImgName.boss_tara_foot_10);
            ImgManager.DisposeTexture(ImgName.boss_tara_foot_11);
            ImgManager.DisposeTexture(ImgName.boss_tara_foot_20);
            ImgManager.DisposeTexture(ImgName.boss_tara_foot_21);
            ImgManager.DisposeTexture(ImgName.boss_tara_foot_30);
            ImgManager.DisposeTexture(ImgName.boss_tara_foot_31);
            ImgManager.DisposeTexture(ImgName.boss_web);
            ImgManager.DisposeTexture(ImgName.boss_web_laser);
        }
        public override void Attacked(int damage) {
            base.Attacked(damage);
            // Zeroes StunTime after the base handling, so a hit leaves the boss without stun time
            // and Draw never grays it from that.
            StunTime = 0;
        }
    }
}
