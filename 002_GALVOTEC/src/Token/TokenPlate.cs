/*
 * Provides the W1 stage gimmicks, the line-segment geometry for the map and the base behaviour of
 * characters. WaterFlow casts a short downward ray through TokenManager.PlateList to find the
 * plate it pours onto, then spawns WaterFlowOnGround particles that rise or sink each frame to
 * follow its Enabled state. WaterFallLarge and Actor both keep the EventQueue they were handed in
 * OrderQueue and call EventManager.GoSign on it once their one-shot task (a transition clip or a
 * walk) ends, which lets the waiting event go on. Plate and Railway are segments stored as Start
 * plus Vec, chained both ways by Bind when endpoints meet exactly. Actor climbs onto grabbable
 * plates by setting Follow and Dist, and ticks its stun, invincibility and knockback timers down
 * each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using GALVOTEC.Resource;
using GALVOTEC.Scene;

namespace GALVOTEC.Token {
    /// <summary>
    /// W1のステージギミック。切り替えによって流れる状態と止まった状態が入れ替わる
    /// </summary>
    class WaterFlow : Token {
        //ステージギミックの適用対象になる板
        private Plate mTarget;
        /// <summary>
        /// Set only in the constructor, from DetectPlate; when it comes back null the gimmick dies
        /// at once.
        /// </summary>
        public Plate Target { get { return mTarget; } protected set { mTarget = value; } }
        public bool Enabled { get { return mEnabled; } protected set { mEnabled = value; } }
        private bool mEnabled = true;

        /// <summary>
        /// 足場生成ギミック付きの上から下に流れる滝を生成する
        /// </summary>
        public WaterFlow(float x, float y, string id) {
            Pos = new Vector2(x, y);
            ID = id;
            // The flag is read inverted: a set flag means the water is stopped. WaterFallLarge
            // reads its flag the other way round.
            Enabled = !Flags.FlagDict[ID];
            Texture = ImgManager.Texture[ImgName.water_fall_s];
            AnimeCont = AnimeLibrary.ContainerList["water_fall"];
            if (Enabled) {
                SetAnime("FLOW", -1);
                // The cue is kept so Toggle can stop this sound through StopSoundCue when the flow
                // is switched off.
                SoundCue = SoundManager.PlaySE("gimmick_waterflow");
            } else { SetAnime("STOP", -1); }
            Depth = 0.66f;

            // DetectPlate casts from Pos, so Pos must already be set by this point.
            Target = DetectPlate();
            // Returning here means no ground particles are spawned for a waterfall that has no
            // plate beneath it.
            if (Target == null) { Die(); return; }
            // One particle per 128 px of the plate's width, counting i = 0 as well: Vec.X = 300
            // gives 300/128 = 2.34, so i runs 0, 1, 2. Each step moves 128 right and 64 up from
            // one tile left of Start, e.g. (Start.X-128, Start.Y-64), (Start.X, Start.Y-128),
            // (Start.X+128, Start.Y-192). Only the i == 0 piece is the END piece.
            for (int i = 0; i <= Target.Vec.X / 128; i++) {
                TokenManager.ParticleList.AddLast(new WaterFlowOnGround(Target.Start.X + 128 * (i - 1), Target.Start.Y - 64 * (i+1), i == 0, this));
            }
        }
        /// <summary>
        /// ギミックの適用対象になる板を検出する
        /// </summary>
        /// <returns></returns>
        private Plate DetectPlate() {
            // The ray points straight down, 190 px long, and param starts at that length as the
            // bound that t must stay under.
            Vector2 vec = new Vector2(0, 190);
            float param = vec.Length();
            Plate target = null;
            foreach (Plate plate in TokenManager.PlateList) {
                // Only plates rising to the right on screen are candidates (Vec.X > 0 and Vec.Y <
                // 0, with y growing downward).
                if (plate.Vec.X > 0 && plate.Vec.Y < 0) {
                    Vector2 v = plate.Vec;
                    Vector2 a = plate.Start - Pos;
                    // t is the ratio of two SceneGame.Cross values for the offset from Pos to the
                    // plate's start and the plate direction. The plate with the smallest positive
                    // t under the shrinking bound param wins, so the nearest qualifying plate is
                    // kept.
                    float t = SceneGame.Cross(a,v) / SceneGame.Cross(vec,v);
                    if (t > 0 && param > t) { param = t; target = plate; }
                }
            }
            return target;
        }

        /// <summary>
        /// Enabled(ギミックが機能するかどうか)を切り替える
        /// </summary>
        public void Toggle() {
            // Only a one-shot transition clip (loop count 1) is started here. Rootine swaps it for
            // the looping FLOW or STOP clip when it ends. The ground particles read Enabled every
            // frame and start moving at once.
            Enabled = !Enabled;
            if (Enabled) {
                SetAnime("ENABLE", 1);
                SoundCue = SoundManager.PlaySE("gimmick_waterflow");
            } else {
                SetAnime("UNABLE", 1);
                StopSoundCue();
            }
        }
        public override void Rootine() {
            // LoopNum == 1 marks a transition clip from Toggle. CalcFrameNum returns -1 once that
            // clip has played out, and only then does the looping clip for the current state take
            // over.
            if (LoopNum == 1 && CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1) {
                if (Enabled) { SetAnime("FLOW", -1); } 
                else { SetAnime("STOP", -1); }
            }
            base.Rootine();
        }
        public override void Draw(SpriteBatch in_batch) {
            Vector2 drawbase = TokenManager.Camera.Drawbase;
            if (Absolute) { drawbase = new Vector2(0, 0); }
            float angle=(float)(Angle / 180 * Math.PI);
            Color color = Color.White;
            // During a fade, alpha grows from 0 to 255 over FadeWaitFrame frames when fading in,
            // and falls the same way when fading out. For example, 15 of 30 frames gives 127.
            if (HasFadeOrder) { color.A = IsFadeIn ? (byte)(255f * FadePassedFrame / FadeWaitFrame) : (byte)(255f - (255f * FadePassedFrame / FadeWaitFrame)); }

            //台座の描画
            Rectangle frame = new Rectangle(0, 0, AnimeCont.Width, AnimeCont.Height);
            // The base is a fixed 60x173 region at the texture's top-left corner. It is drawn with
            // a depth 0.01 greater than the animated fall.
            in_batch.Draw(Texture, Pos - drawbase, new Rectangle(0, 0, 60, 173), color, angle, new Vector2(0, 0), 1, SpriteEffects.None, Depth + 0.01f);
            //上部にある滝の描画処理
            int frame_num = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);
            // Once a finite clip has ended, the last frame is held, and any pending animation
            // order is cleared.
            if (frame_num == -1) {
                if (HasAnimeOrder) { ResetAnimeOrder(); }
                frame_num = CurrentAnime.LastFrame;
            }
            // Frames are laid out in a grid of ColNum columns. With ColNum = 4, frame 6 is column
            // 2, row 1.
            frame = new Rectangle(frame_num % AnimeCont.ColNum * AnimeCont.Width, frame_num / AnimeCont.ColNum * AnimeCont.Height, 
                                    AnimeCont.Width, AnimeCont.Height);
            in_batch.Draw(Texture, Pos-drawbase, frame, color, angle, new Vector2(0, 0), 1, SpriteEffects.None, Depth);
        }
    }
    /// <summary>
    /// W1ステージギミック用Particle
    /// </summary>
    class WaterFlowOnGround : Particle {
        /// <summary>
        /// Marks the end piece of the run, which plays END instead of FLOW.
        /// </summary>
        private bool IsEnd;
        /// <summary>
        /// The raised position used while the parent flows. When stopped, the particle rests 40 px
        /// lower.
        /// </summary>
        private Vector2 DefaultPos;
        private WaterFlow Parent;

        public WaterFlowOnGround(float x, float y, bool end, WaterFlow parent) {
            Pos = new Vector2(x, y); DefaultPos = Pos;
            IsEnd = end;
            Parent = parent;
            // A particle spawned under a stopped waterfall starts already lowered, so it does not
            // slide down at load.
            if (!Parent.Enabled) { Pos += new Vector2(0, 40); }

            Texture = ImgManager.Texture[ImgName.water_flow];
            AnimeCont = AnimeLibrary.ContainerList["water_flow"];
            if (IsEnd) { SetAnime("END", -1);} 
            else { SetAnime("FLOW", -1); }
            Depth = 0.31f;
        }
        public override void Rootine() {
            // Moves 0.5 px per frame toward its target, so a full 40 px rise or drop takes 80
            // frames. The 0.5 steps land exactly on 0 and 40, so the position never overshoots.
            base.Rootine();
            if (Parent != null) {
                //親ギミックの状態にシンクロして、このオブジェクトも上下に移動する
                if (Parent.Enabled && (Pos - DefaultPos).Y > 0) {
                    Pos -= new Vector2(0, 0.5f);
                } else if (!Parent.Enabled && (Pos - DefaultPos).Y < 40) {
                    Pos += new Vector2(0, 0.5f);
                }
            }
        }
    }
    /// <summary>
    /// イベントから起動されるギミックの基底クラス
    /// </summary>
    class Actuator : Obstacle {
        /// <summary>
        /// Subclasses start their action in Run and keep the queue so they can signal when done.
        /// The base Run does nothing.
        /// </summary>
        public Actuator() { }
        public virtual void Run(EventQueue queue) { }
    }
    /// <summary>
    /// W1の大滝
    /// </summary>
    class WaterFallLarge : Actuator {
        /// <summary>
        /// Here a set flag means the fall is running, and a missing key counts as stopped.
        /// </summary>
        private bool Enabled;
        public WaterFallLarge(float x,float y,string id) {
            Pos = new Vector2(x, y);
            ID = id;
            Texture = ImgManager.Texture[ImgName.water_fall_l];
            AnimeCont = AnimeLibrary.ContainerList["water_fall_l"];
            SetAnime("FLOW", -1);
            Depth = 0.68f;

            // ContainsKey guards the lookup, so a fall whose ID is not in the dictionary starts
            // stopped.
            if (Flags.FlagDict.ContainsKey(ID) && Flags.FlagDict[ID]) { Enabled = true; }
            if (Enabled) { SetAnime("FLOW", -1); } else { SetAnime("STOP", -1); }
            SkipCollision = true;
            SkipMove = true;
        }
        public override void Rootine() {
            base.Rootine();
            // Once a one-shot clip from Run finishes, the waiting event is signalled exactly once
            // (OrderQueue is cleared), and then the looping clip for the current state takes over.
            if (LoopNum != -1 && CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1){
                if (OrderQueue != null) {  EventManager.GoSign(OrderQueue.ID); OrderQueue = null; }
                if (Enabled) { SetAnime("FLOW", -1); } else { SetAnime("STOP", -1); }
            }
        }
        public override void Draw(SpriteBatch in_batch) {
            Vector2 drawbase = TokenManager.Camera.Drawbase;
            Vector2 drawpos = Pos - drawbase;
            float angle = (float)(Angle / 180 * Math.PI);
            Color color = Color.White;

            //土管描画
            in_batch.Draw(ImgManager.Texture[ImgName.water_pipe], drawpos - new Vector2(11,48)
                ,null, color, angle, -TexturePos, 1, SpriteEffects.None, 0.69f);
            //直下にある水オブジェクトを検出
            Water surface = null;
            // Keeps any water body that spans Pos.X and whose top (Pos.Y minus WaterSize.Y) lies
            // below the fall. Of those, it picks the one with the highest top, so the fall ends at
            // the nearest surface.
            foreach(Water water in TokenManager.WaterList){
                if (water.Pos.Y - water.WaterSize.Y > Pos.Y && Pos.X > water.Pos.X && Pos.X < water.Pos.X + water.WaterSize.X) {
                    if (surface == null||water.Pos.Y-water.WaterSize.Y<surface.Pos.Y-surface.WaterSize.Y) {surface=water;}                    
                }
            }
            // With no water below, only the pipe is drawn.
            if (surface == null) { return; }
            //滝描画
            int repeat = (int)(((surface.Pos.Y - surface.WaterSize.Y - Pos.Y)) / AnimeCont.Height);
            int mod = (int)(((surface.Pos.Y - surface.WaterSize.Y - Pos.Y)) % AnimeCont.Height);
            int frame_num = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);
            if (frame_num == -1) { frame_num = CurrentAnime.LastFrame; }

            Rectangle frame = new Rectangle(frame_num % AnimeCont.ColNum * AnimeCont.Width, frame_num / AnimeCont.ColNum * AnimeCont.Height,
                                    AnimeCont.Width, AnimeCont.Height);
            for (int i = 0; i <= repeat; i++) {
                if (i == repeat) { frame.Height = mod; }
                in_batch.Draw(Texture, drawpos, frame, color, angle, -TexturePos, 1, SpriteEffects.None, Depth);
                drawpos += new Vector2(0, AnimeCont.Height);
            }
        }
        /// <summary>
        /// The flag is read again here rather than toggled, so Enabled follows whatever the flag
        /// holds when the event runs. The clip plays once, and Rootine signals the queue when it
        /// ends.
        /// </summary>
        public override void Run(EventQueue queue) {
            OrderQueue = queue;
            if (Flags.FlagDict.ContainsKey(ID) && Flags.FlagDict[ID]) { Enabled = true; } else { Enabled = false; }
            if (Enabled) { SetAnime("ENABLE", 1); } else { SetAnime("UNABLE", 1); }
        }
    }

    /// <summary>
    /// 板などの基底クラス
    /// </summary>
    abstract class Rod {
        #region プロパティ
        private Vector2 m_start;
        public Vector2 Start {
            get { return m_start; }
            // Start is rounded to three decimals, so 10.12345 becomes 10.123. Vec is stored as
            // given, so End is not rounded.
            protected set { m_start = new Vector2((float)Math.Round(value.X,3), (float)Math.Round(value.Y,3)); }
        }
        private Vector2 m_vec;
        public Vector2 Vec { 
            get { return m_vec; }
            protected set { m_vec = value; }
        }
        public Vector2 End { 
            get { return m_start + m_vec; } 
        }
        public float Length {
            get { return Vec.Length(); }
        }
        public Vector2 Orientation {
            // A zero-length Vec gives NaN components here, since it divides by a zero length.
            get { return Vec / Vec.Length(); }
        }
        private bool m_dead;
        public bool IsDead { get { return m_dead; } }
        #endregion

        /// <summary>
        /// Only sets the flag. IsDead is the only way the change shows.
        /// </summary>
        public void Die() { m_dead = true; }
        public virtual void Draw(SpriteBatch in_batch) { }
    }
    /// <summary>
    /// マップ構造を表示するオブジェクトを生成する
    /// </summary>
    class Railway : Rod {
        #region プロパティ
        private Railway m_next;
        public Railway Next { 
            get {return m_next;} 
            protected set {m_next = value;}
        }
        private Railway m_prev;
        public Railway Prev { 
            get {return m_prev;} 
            protected set {m_prev = value;}
        }
        #endregion

        public Railway(Vector2 in_s, Vector2 in_e) {
            Start = in_s;
            Vec = in_e - in_s;
            Next = null;
            Prev = null;
        }
        public void Bind(Railway in_p) {
            // Links both ways only when endpoints are exactly equal. Both tests can succeed at
            // once, for two segments whose ends meet at both sides.
            if (in_p.Start == End) { Next = in_p;in_p.Prev = this; }
            if (in_p.End == Start) { Prev = in_p;in_p.Next = this; }
        }

        public override void Draw(SpriteBatch in_batch) {
            // A new effect is created on every call.
            BasicEffect line_effect = new BasicEffect(in_batch.GraphicsDevice);

            VertexPositionColor[] lines = new VertexPositionColor[2];
            // Maps pixels to clip space for an 800x640 area, with y flipped: (400, 320) becomes
            // (0, 0), (0, 0) becomes (-1, 1) and (800, 640) becomes (1, -1).
            lines[0] = new VertexPositionColor(new Vector3((Start.X - 400f) / 400f,
                                                        (320f - Start.Y) / 320f, 0), Color.Black);
            lines[1] = new VertexPositionColor(new Vector3((End.X - 400f) / 400f,
                                                        (320f - End.Y) / 320f, 0), Color.Black);

            foreach (EffectPass pass in line_effect.CurrentTechnique.Passes) {
                pass.Apply();
                // Each pass of the effect is applied and then draws one line primitive from the
                // two vertices.
                in_batch.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, lines, 0, 1);
            }
        }
    }
    /// <summary>
    /// 足場・背景として機能する板オブジェクトを生成する
    /// </summary>
    class Plate : Rod {
        #region プロパティ
        private Plate m_next;
        public Plate Next {
            get { return m_next; }
            protected set {m_next = value; }
        }
        private Plate m_prev;
        public Plate Prev{
            get { return m_prev; }
            protected set {m_prev = value; }
        }
        private Vector2 m_v;
        public Vector2 V { 
            get {return m_v;}
            // Rounded to three decimals, the same way Start is.
            protected set { m_v = new Vector2((float)Math.Round(value.X, 3), (float)Math.Round(value.Y, 3)); }
        }
        /// <summary>
        /// 板に把持可能かどうか
        /// </summary>
        private bool m_grabable;
        /// <summary>
        /// False unless the three-argument constructor is given true. ClimbRoof and ClimbWall only
        /// attach to plates where this is true.
        /// </summary>
        public bool IsGrabable { get { return m_grabable; } }
        #endregion

        public Plate(Vector2 in_s, Vector2 in_e) {
            Start = in_s;
            Vec = in_e - in_s;
            Next = null;
            Prev = null;
            m_grabable = false;
        }
        /// <summary>
        /// 把持可能な板を生成する
        /// </summary>
        /// <param name="in_s"></param>
        /// <param name="in_e"></param>
        /// <param name="in_grabable"></param>
        public Plate(Vector2 in_s, Vector2 in_e, bool in_grabable) {
            Start = in_s;
            Vec = in_e - in_s;
            Next = null;
            Prev = null;
            m_grabable = in_grabable;
        }
        public void Bind(Plate in_p) {
            if (in_p.Start == End) { Next = in_p; in_p.Prev = this; }
            if (in_p.End == Start) { Prev = in_p; in_p.Next = this; }
        }
        public override void Draw(SpriteBatch in_batch) {
            //カラーリングごった煮状態・・・
            Vector2 drawbase = TokenManager.Camera.Pos - new Vector2(Constants.ConstDict["SCREEN_WIDTH"] / 2f, Constants.ConstDict["SCREEN_HEIGHT"] / 2f);
            // Red marks the plate the player is attached to, blue a grabbable plate, and white any
            // other plate. The checks run in that order.
            if (TokenManager.Player.Follow == this) {
                // A 1x1 texel is stretched to Length by 1 and turned by atan2 of the direction.
                // For example, Vec (0, -10) gives -π/2, which points straight up on screen.
                in_batch.Draw(ImgManager.Texture[ImgName.line], Start - drawbase
                    , new Rectangle(0, 0, 1, 1), Color.Red, -(float)Math.Atan2(-Vec.Y,Vec.X),new Vector2(0,0), new Vector2(Length,1), SpriteEffects.None, 0);
            }else if (IsGrabable) {
                in_batch.Draw(ImgManager.Texture[ImgName.line], Start - drawbase
                    , new Rectangle(0, 0, 1, 1), Color.Blue, -(float)Math.Atan2(-Vec.Y, Vec.X), new Vector2(0, 0), new Vector2(Length, 1), SpriteEffects.None, 0);
            } else {
                in_batch.Draw(ImgManager.Texture[ImgName.line], Start - drawbase
                    , new Rectangle(0, 0, 1, 1), Color.White, -(float)Math.Atan2(-Vec.Y, Vec.X), new Vector2(0, 0), new Vector2(Length, 1), SpriteEffects.None, 0);
            }
        }
        
        public void MoveTo(Vector2 in_start) {
            // Only Start changes and Vec is kept, so the plate moves without changing its shape.
            // The new start is rounded like any other.
            Start = in_start;
        }
        /// <summary>
        /// Stored rounded to three decimals by the V setter.
        /// </summary>
        public void SetV(Vector2 in_v) { V = in_v; }
    }

    /// <summary>
    /// 体力・硬直・歩行命令を有するキャラクターの基底クラス
    /// </summary>
    class Actor : Obstacle {
        #region プロパティ
        private bool m_FacingRight;

        private int mMaxLife;
        public int MaxLife {
            get { return mMaxLife; }
            protected set {
                mMaxLife = value;
                // Lowering the maximum also pulls current life down to it.
                if (CurrentLife > mMaxLife) { CurrentLife = mMaxLife; }
            }
        }
        private int mCurrentLife;
        public int CurrentLife {
            get { return mCurrentLife; }
            protected set {
                // Clamps only from above. Damage is what keeps life from going below zero.
                mCurrentLife = value > MaxLife ? MaxLife : value;
            }
        }

        private float mInvincibleTime;
        public float InvincibleTime {
            get { return mInvincibleTime; }
            protected set { mInvincibleTime = value; }
        }
        private float mStunTime;
        public float StunTime {
            get { return mStunTime; }
            protected set { mStunTime = value; }
        }
        /// <summary>
        /// Seconds left of knockback. It is set by Touched and counted down in Rootine.
        /// </summary>
        protected float KnockBackTime;

        public LinkedList<Attack> AttackList;

        private float mOrderedPosX;
        public float OrderedPosX {
            get { return mOrderedPosX; }
            protected set { mOrderedPosX = value; }
        }
        /// <summary>
        /// The distance moved per frame, and also how close to the target counts as arrival.
        /// </summary>
        private float OrderedWalkSpeed;
        private string OrderedWalkAnime;
        private bool mHasWalkOrder;       //歩行命令を受けているかどうか
        public bool HasWalkOrder {
            get { return mHasWalkOrder; }
            protected set { mHasWalkOrder = value; }
        }
        #region ステータス異常
        protected int SlowFrame;
        private bool mStatusSlow;
        public bool StatusSlow {
            get { return mStatusSlow; }
            protected set { mStatusSlow = value; }
        }
        #endregion
        #endregion

        public void Damage(int damage) {
            // Writes the field directly and clamps to 0..MaxLife by hand.
            mCurrentLife -= damage;
            if (mCurrentLife < 0) { mCurrentLife = 0; }
            if (mCurrentLife > MaxLife) { mCurrentLife = MaxLife; }
        }
        /// <summary>
        /// 元の値にupの値を足した値が最大HPになる
        /// </summary>
        /// <param name="up"></param>
        public void MaxLifeUp(int up) { mMaxLife += up; mCurrentLife += up; }
        /// <summary>
        /// Goes through the CurrentLife setter, so healing stops at MaxLife.
        /// </summary>
        public void Heal(int value) { CurrentLife += value; }
        public virtual void Attacked(int damage) {
            Damage(damage);
            mStunTime = Constants.ConstDict["STUN_TIME"] / 1000;
            // Stops horizontal movement but keeps vertical speed. DAMAGE plays only if the
            // container has that clip.
            V = new Vector2(0, V.Y);
            if (AnimeCont.AnimeList.ContainsKey("DAMAGE")) {
                SetAnime("DAMAGE", -1);
            }
            SoundManager.PlaySE("player_attack_hit");
        }
        public virtual void Touched(int damage) {
            // Millisecond constants become seconds: 500 becomes 0.5. No check on InvincibleTime is
            // made here.
            Damage(damage);            
            mStunTime = Constants.ConstDict["STUN_TIME"] / 1000f;
            InvincibleTime = Constants.ConstDict["INVINCIBLE_TIME"] / 1000f;
            KnockBackTime = Constants.ConstDict["KNOCKBACK_TIME"] / 1000f;
            SoundManager.PlaySE("player_attack_hit");
        }
        public virtual void Turn(bool right) { IsFacingRight = right; }

        #region プロパティ
        public bool IsFacingRight {
            get { return m_FacingRight; }
            private set { m_FacingRight = value; }
        }
        #endregion

        /// <summary>
        /// スロー状態にする
        /// </summary>
        public void Slow() {
            StatusSlow = true;
            // Converts milliseconds to frames. For example, 2000 ms at 60 FPS gives 120 frames.
            SlowFrame = (int)(Constants.ConstDict["SLOW_TIME"] / 1000f * Constants.ConstDict["FPS"]);
        }

        public Actor() {
            IsFacingRight = true;
            AttackList = new LinkedList<Attack>();
            HasWalkOrder = false;
            Depth = 0.5f;
        }
        public override void Rootine() {
            base.Rootine();

            // Each timer drops by one frame's length in seconds and stops at zero.
            InvincibleTime -= 1f / Constants.ConstDict["FPS"];
            if (InvincibleTime < 0) { InvincibleTime = 0; }

            mStunTime -= 1f / Constants.ConstDict["FPS"];
            if (mStunTime < 0) { mStunTime = 0; }

            KnockBackTime -= 1f / Constants.ConstDict["FPS"];
            if (KnockBackTime < 0) { KnockBackTime = 0; }

            // Knockback pushes away from the facing direction and outranks the stun freeze. It
            // uses world V in the air, or speed along the plate (relV) while attached to one.
            if (KnockBackTime > 0) {
                float speed = Constants.ConstDict["KNOCKBACK_SPEED"];
                speed *= (IsFacingRight) ? -1 : 1;
                if (Follow == null) { V = new Vector2(speed, V.Y); }else { relV = speed; }
                
            } else if (mStunTime > 0) {
                if (Follow == null) { V = new Vector2(0, V.Y); } else { relV = 0; }
            }
        }
        /// <summary>
        /// 歩くように命令された時のみ有効
        /// </summary>
        protected virtual void Walk() {
            // Walking only takes place while attached to a plate. In the air the order waits
            // untouched.
            if (!HasWalkOrder || Follow == null) { return; }
            // Arrival is reached when within one step of the target. This stops the walk from
            // overshooting back and forth, signals the waiting event once, and clears OrderQueue.
            if (Math.Abs(OrderedPosX - Pos.X) < OrderedWalkSpeed) {
                relV = 0; HasWalkOrder = false;
                if (OrderQueue != null) { EventManager.GoSign(OrderQueue.ID); OrderQueue = null;}
                return;
            }
            // For example, from X 100 toward 130 at speed 4, it moves +4 per frame and faces right
            // until the gap is under 4.
            relV = (OrderedPosX - Pos.X > 0) ? OrderedWalkSpeed : -OrderedWalkSpeed;
            IsFacingRight = (OrderedPosX - Pos.X > 0) ? true : false;
            SetAnime(OrderedWalkAnime, -1);
        }

        /// <summary>
        /// 現在位置からdxの位置にspeedでwalkanimeを再生しながら歩行する。歩行が完了すると指定したイベントを再開する
        /// </summary>
        public void SetWalkOrder(EventQueue queue, float dx, float speed, string anime) {
            // Clears any animation order so that it does not compete with the walk clip set on
            // each step.
            HasAnimeOrder = false;
            OrderQueue = queue;
            // The target is fixed from the position at the moment of the call, not recomputed
            // later.
            OrderedPosX = Pos.X + dx;
            OrderedWalkSpeed = speed;
            OrderedWalkAnime = anime;
            HasWalkOrder = true;
        }

        /// <summary>
        /// Actor同士の衝突判定を処理する
        /// </summary>
        /// <returns></returns>
        public virtual bool Collision(Actor actor) {
            // Pos is taken as bottom-centre. Boxes overlap when their centres are closer than half
            // the summed widths (20 and 30 wide gives under 25) and their vertical spans from
            // Pos.Y - Size.Y to Pos.Y intersect.
            if (Math.Abs(Pos.X - actor.Pos.X)<(Size.X+actor.Size.X)/2 && Pos.Y>actor.Pos.Y-actor.Size.Y && Pos.Y-Size.Y<actor.Pos.Y) {
                return true;
            } else { return false;}
        }
        /// <summary>
        /// Attackが自分の有効範囲に入っているかどうかを判定する
        /// </summary>
        /// <returns></returns>
        public virtual bool Collision(Attack attack) {
            // The attack is a point at Owner.Pos + PosRelative. It hits if it lies within the body
            // box widened by half the attack's width on each side and extended Size.Y of the
            // attack below the feet.
            if ((attack.Owner.Pos+attack.PosRelative).X < Pos.X + Size.X/2 + attack.Size.X / 2 && (attack.Owner.Pos + attack.PosRelative).X > Pos.X - Size.X/2 - attack.Size.X / 2
                && (attack.Owner.Pos + attack.PosRelative).Y < Pos.Y + attack.Size.Y && (attack.Owner.Pos + attack.PosRelative).Y > Pos.Y - Size.Y) {
                // A hit disables the attack, so it counts only once.
                attack.Disable(); return true;
            } else {return false;}
        }

        protected void ClimbRoof() {
            foreach (Plate plate in TokenManager.PlateList) {
                // Only right-to-left grabbable plates count as roofs. The first match in list
                // order is taken.
                if (plate.IsGrabable && plate.Vec.X < 0 && IsInClimbRange(Pos-new Vector2(0,Size.Y),plate)) {
                    Follow = plate;
                    // Dist is the fraction along the plate times its length. Start.X 200, Vec.X
                    // -100, Length 100 and Pos.X 150 give 0.5 × 100 = 50.
                    Dist = (Pos.X - plate.Start.X) / plate.Vec.X * plate.Length;
                    relV = 0;
                    break;
                }
            }
        }
        protected void ClimbWall() {
            foreach(Plate plate in TokenManager.PlateList) {
                if (plate.IsGrabable && plate.Vec.X == 0 && (
                    //右を向いてるなら左の壁が捕捉範囲、左を向いてるなら右の壁が捕捉範囲
                    (IsFacingRight && plate.Vec.Y < 0 && IsInClimbRange(Pos + new Vector2(Size.X / 2, -Size.Y / 2), plate)) 
                    || 
                    (!IsFacingRight && plate.Vec.Y > 0 && IsInClimbRange(Pos + new Vector2(-Size.X / 2, -Size.Y / 2), plate)))) {
                        Follow = plate;
                        // For walls, Dist is the vertical gap from the body's middle to the
                        // plate's start.
                        Dist = Math.Abs(Pos.Y - Size.Y / 2 - plate.Start.Y);
                        relV = 0;
                        break;
                }
            }
        }
        /// <summary>
        /// Detaches from the plate and leaves Dist and relV as they were.
        /// </summary>
        protected void ReleaseClimb() { Follow = null; }
        private bool IsInClimbRange(Vector2 point, Plate plate) {
            float climb_range = 10;
            if (plate.Vec.X != 0) {
                // A product of the two differences that is greater than zero means Pos.X is
                // outside the plate's ends.
                if ((Pos.X - plate.Start.X) * (Pos.X - plate.End.X) > 0) { return false; }
                // The plate's height at Pos.X must be within 10 px of the head (Pos.Y - Size.Y).
                if (Math.Abs(plate.Start.Y + plate.Vec.Y * (Pos.X - plate.Start.X) / plate.Vec.X - (Pos.Y - Size.Y)) < climb_range) {
                    return true;
                } else { return false; }
            } else {
                if ((Pos.Y - plate.Start.Y) * (Pos.Y - plate.End.Y) > 0) { return false; }
                // For a vertical plate, Pos.Y must lie between its ends and the wall within half
                // the body width of Pos.X.
                if (Math.Abs(Pos.X - plate.Start.X) <= Size.X / 2) { return true; }
                else { return false; }
            }
        }

        public override void Draw(SpriteBatch in_batch) {
            if (Texture == null && TextureArray == null) { return; }
            SpriteEffects effect = SpriteEffects.None;
            Vector2 drawbase = TokenManager.Camera.Drawbase;
            float angle = (float)(Angle / 180 * Math.PI);
            Color color = Color.White;
            if(TokenManager.Thunder!=null && TokenManager.Thunder.HasOrder) {
                // During thunder the sprite is tinted grey by PassedRate: 0.5 gives 127, and a
                // lower value is darker.
                byte gray=(byte)(255*TokenManager.Thunder.PassedRate);
                color = new Color(gray,gray,gray);
            } else if (HasFadeOrder) { color.A = IsFadeIn ? (byte)(255f * FadePassedFrame / FadeWaitFrame) : (byte)(255f - (255f * FadePassedFrame / FadeWaitFrame)); }
            // Stun grey overrides slow green, which overrides the thunder colour; the fade's alpha
            // is kept. Invincibility then sets alpha to 150, on top of any of these.
            if (StatusSlow){ color = new Color(Color.Green, color.A); }
            if (mStunTime > 0) { color = new Color(Color.Gray, color.A); }
            #region Animationによる描画
            if (CurrentAnime != null) {              
                int frame_num = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);
                if (frame_num == -1) {
                    if (HasAnimeOrder) { ResetAnimeOrder(); }
                    frame_num = CurrentAnime.LastFrame;
                }
                //左を向いていたら左向き用の行のアニメを描画、その行がなければ左右反転して描画
                if (IsFacingRight == false) {
                    // When facing left, a sheet with a left-facing block skips RowNum rows: RowNum
                    // 2, ColNum 4 and frame 1 give frame 9. Otherwise the frame is mirrored.
                    if (AnimeCont.RowNum != -1) { frame_num += AnimeCont.RowNum * AnimeCont.ColNum; } else { effect = SpriteEffects.FlipHorizontally; }
                }
                if (InvincibleTime > 0) {
                    color.A = 150;
                }
                Rectangle frame;
                if (Texture != null) {
                    frame = new Rectangle(frame_num % AnimeCont.ColNum * AnimeCont.Width, frame_num / AnimeCont.ColNum * AnimeCont.Height,
                                        AnimeCont.Width, AnimeCont.Height);
                    // Positions are cut to whole pixels before drawing.
                    in_batch.Draw(Texture, new Vector2((int)(Pos - drawbase).X, (int)(Pos - drawbase).Y), frame, color, angle, -TexturePos, 1, effect, Depth);
                } else { //Textureが二次元配列(CharacterTexture_1系テクスチャをTextureArrayに格納している場合)
                    int RorL=0, type=0, i=0, j=0;
                    // CalcTextureArrayIndex fills in which texture of the array to use and the row
                    // and column within it.
                    CalcTextureArrayIndex(ref RorL, ref type, ref i, ref j, TextureArray, frame_num);
                    frame = new Rectangle(j*AnimeCont.Width,i*AnimeCont.Height,AnimeCont.Width,AnimeCont.Height);
                    in_batch.Draw(TextureArray[RorL,type], new Vector2((int)(Pos - drawbase).X, (int)(Pos - drawbase).Y), frame, color, angle, -TexturePos, 1, effect, Depth);
                }
#endregion
            #region Animationが読み込まれていない場合
            // CurrentAnimeが未設定の場合に備えて
            } else {
                // With no animation, the whole texture is drawn, mirrored when facing left.
                if (IsFacingRight == false) { effect = SpriteEffects.FlipHorizontally; }
                if (InvincibleTime > 0) {
                    color.A = 150;
                }
                in_batch.Draw(Texture, new Vector2((int)(Pos - drawbase).X, (int)(Pos - drawbase).Y)
                    , null, color, angle, -TexturePos, 1, effect, Depth);
            }
#endregion
        }
        /// <summary>
        /// 歩く命令を解除する
        /// </summary>
        protected void ResetWalkOrder() { OrderQueue = null; HasWalkOrder = false; OrderedWalkSpeed = 0; }
    }
}
