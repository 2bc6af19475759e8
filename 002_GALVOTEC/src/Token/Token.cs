/*
 * Token is the base for on-screen objects. It holds position, velocity, angle, depth, texture and
 * animation state. It also carries three kinds of timed order (move, animation and fade), each of
 * which signals the EventQueue it came with through EventManager.GoSign when it ends. Rootine,
 * Move, Gravity and UpdateFrame advance this state, and the Has*Step flags let callers skip steps.
 * Draw maps world position to the screen through the camera's Drawbase unless Absolute is set.
 * Property setters round Pos and V to three decimals, cap downward speed at FALL_SPEED and wrap
 * Angle modulo 360.
 */
namespace GALVOTEC.Token
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using GALVOTEC.Resource;

    class Token
    {
        #region Immediate Lists

        private bool mIsAddBlend;

        public bool IsAddBlend
        {
          get { return mIsAddBlend; }
          set { mIsAddBlend = value; }
        }

        private bool m_Gravity;

        virtual public bool IsUnderGravity
        {
            get { return m_Gravity; }
            protected set { m_Gravity = value; }
        }

        /// <summary>
        /// When true, Draw uses Pos as a screen coordinate and ignores the camera.
        /// </summary>
        protected bool Absolute;

        /// <summary>
        /// Cue owned by this token. StopSoundCue stops it immediately and clears it, and Die calls
        /// StopSoundCue.
        /// </summary>
        protected Cue mSoundCue;

        
        public Cue SoundCue
        {
          get { return mSoundCue; }
          protected set { mSoundCue = value; }
        }

        #endregion



        #region Status_Members

        private Vector2 m_Pos;
        private Vector2 m_Vel;
        private bool m_dead;
        private float mAngle;
        private float mDepth;

        //animation member
        private Anime m_CurrentAnime;
        private int m_LoopNum;    //指定ループ回数　-1で無限ループ
        /// <summary>
        /// Frames since the current animation was set. UpdateFrame increments it, and SetAnime
        /// resets it to 0.
        /// </summary>
        private int m_ElapsedFrame;
        /// <summary>
        /// While true, SetAnime ignores requests, so an animation started by SetAnimeOrder plays
        /// until Draw releases it.
        /// </summary>
        private bool mHasAnimeOrder;

        private bool mHasMoveOrder;

        private string mID;

        #endregion

        #region Control_Members

        protected bool SkipDraw;
        protected bool SkipRootine;
        protected bool SkipMove;

        #endregion


        #region Content_Members

        
        protected Texture2D Texture;
        protected Texture2D[,] TextureArray;

        protected Vector2 TexturePos;

        protected AnimeContainer AnimeCont;


        /// <summary>
        /// Queues waiting on the animation, move and fade orders. Each is signalled through GoSign
        /// when its order ends and then set to null, so it is signalled once.
        /// </summary>
        protected EventQueue AnimeQueue;

        /// <summary>
        /// Target of the active move order and the distance covered toward it per frame.
        /// </summary>
        public Vector2 OrderedPos;
        public float OrderedMoveSpeed;

        protected EventQueue OrderQueue;
        protected EventQueue FadeQueue;

        #endregion

        #region Order_Members

        private int mFadeWaitFrame;

        private int mFadePassedFrame;

        private bool mIsFadeIn;

        #endregion

        public virtual Vector2 Pos
        {
            get { return m_Pos; }
            // Rounded to three decimals on every set, e.g. 1.23456 becomes 1.235.
            protected set { m_Pos = new Vector2((float)Math.Round(value.X, 3), (float)Math.Round(value.Y, 3)); }
        }

        public virtual Vector2 V
        {
            get { return m_Vel; }
            protected set 
            {
                // Downward speed is capped: any Y at or above FALL_SPEED is replaced by FALL_SPEED
                // itself, unrounded. Negative (upward) Y and X are not limited.
                if(value.Y >= Constants.ConstDict["FALL_SPEED"])
                {
                    m_Vel = new Vector2((float)Math.Round(value.X,3), Constants.ConstDict["FALL_SPEED"]);
                }
                else
                {
                    m_Vel = new Vector2((float)Math.Round(value.X,3), (float)Math.Round(value.Y,3));
                }
            }
        }

        protected float Angle
        {
            get { return mAngle; }
            // C# % keeps the sign, so 370 becomes 10 but -30 stays -30.
            set { mAngle = value % 360; }
        }

        public float Depth
        {
            get { return mDepth; }
            protected set { mDepth = value; }
        }


        protected Anime CurrentAnime
        {
            get { return m_CurrentAnime; }
        }

        protected int LoopNum
        {
            get { return m_LoopNum; }
        }

        protected int ElapsedFrame
        {
            get { return m_ElapsedFrame; }
        }


        public bool IsDead
        {
            get { return m_dead; }
            protected set { m_dead = value; }
        }

        /// <summary>
        /// False when drawing is skipped or there is no texture, matching Draw's own early return.
        /// </summary>
        public bool HasDrawStep
        {
            get
            {
                if (SkipDraw) { return false; }
                if (Texture == null) { return false; }
                return true;
            }
        }

        public bool HasRootineStep
        {
            get
            {
                if (SkipRootine) { return false; }
                return true;
            }
        }

        public bool HasMoveStep
        {
            get
            {
                if (SkipMove) { return false; }
                return true;
            }
        }

        public bool HasAnimeOrder
        {
            get { return mHasAnimeOrder; }
            protected set { mHasAnimeOrder = value; }
        }

        public bool HasMoveOrder
        {
            get { return mHasMoveOrder; }
            private set { mHasMoveOrder = value; }
        }

        public string ID
        {
            get { return mID; }
            protected set { mID = value; }
        }

        protected int FadeWaitFrame
        {
            get { return mFadeWaitFrame; }
            private set { mFadeWaitFrame = value; }
        }

        protected int FadePassedFrame
        {
            get { return mFadePassedFrame; }
            private set { mFadePassedFrame = value; }
        }

        protected bool IsFadeIn
        {
            get { return mIsFadeIn; }
            private set { mIsFadeIn = value; }
        }

        private bool mHasFadeOrder;

        protected bool HasFadeOrder
        {
            get { return mHasFadeOrder; }
            private set { mHasFadeOrder = value; }
        }


        /// <summary>
        /// Assignments go through the property setters, so Pos and V are already rounded and
        /// capped. LoopNum starts at 0, not -1.
        /// </summary>
        public Token()
        {
            Pos = new Vector2(0,0);
            V = new Vector2(0,0);
            IsDead = false;

            Texture = null;
            TextureArray = null;
            SkipDraw = false;
            SkipRootine = false;
            SkipMove = false;

            IsUnderGravity = false;

            AnimeCont = null;
            m_CurrentAnime = null;
            m_ElapsedFrame = 0;
            m_LoopNum = 0;

            AnimeQueue = null;
            HasAnimeOrder = false;

            ID = null;

            Angle = 0;

            this.Depth = 0;

            this.OrderedMoveSpeed = 0;
        }


        virtual public void Initialize()
        {}

        /// <summary>
        /// A move order steers by rewriting V, and Pos changes only when Move adds it. When the
        /// remaining distance is within one step, Pos snaps to the target, V is zeroed, the queue
        /// is signalled, and the method returns before the fade logic runs that frame.
        /// </summary>
        virtual public void Rootine()
        {
            if(this.HasMoveOrder == true)
            {
                Vector2 normvec;
                Vector2 remvec = this.OrderedPos - this.Pos;
                // For example, 10 units away at speed 4, V points 4 toward the target. After two
                // Moves, 2 units remain, and the next Rootine snaps to OrderedPos.
                if(remvec.Length() <= OrderedMoveSpeed)
                {
                    this.Pos = this.OrderedPos;
                    this.V = new Vector2(0,0);
                    this.HasMoveOrder = false;

                    // Move orders keep their queue in OrderQueue and fade orders in FadeQueue, so
                    // each order signals its own queue when it finishes.
                    if(this.OrderQueue != null)
                    {
                        EventManager.GoSign(OrderQueue.ID);
                        this.OrderQueue = null;
                    }
                    return;
                }
                else
                {
                    normvec = this.OrderedPos - this.Pos;
                    normvec.Normalize();
                    this.V = normvec * OrderedMoveSpeed;
                }
            }

            if (this.HasFadeOrder == true)
            {
              // A fade lasts FadeWaitFrame+1 Rootine calls. On completion it signals its queue,
              // and a fade-out also kills the token.
              if (this.FadePassedFrame == this.FadeWaitFrame)
              {
                this.HasFadeOrder = false;

                if (FadeQueue != null)
                {
                  EventManager.GoSign(FadeQueue.ID);
                  FadeQueue = null;
                }

                if (this.IsFadeIn == false)
                {
                  this.Die();
                }
              }
              else
              {
                this.FadePassedFrame += 1;
              }
            }
        }

        virtual public void Draw(SpriteBatch in_batch)
        {
            if(Texture == null){ return; }
            Vector2 drawbase = TokenManager.Camera.Drawbase;

            if(Absolute == true)
              drawbase = new Vector2(0, 0);

            float angle = (float)(Angle / 180.0 * Math.PI);

            Color tex_color = Color.White;

            if(this.HasFadeOrder == true)
            {
              if(this.IsFadeIn == true)
                tex_color.A = (byte)(255f * this.FadePassedFrame / this.FadeWaitFrame);
              else
                tex_color.A = (byte)(255f - 255f * this.FadePassedFrame / this.FadeWaitFrame);
            }

            //for all tokens with no anibation
            if(AnimeCont == null)
            {
                in_batch.Draw(Texture, this.Pos - drawbase, null, tex_color, angle, - TexturePos, 1.0f, SpriteEffects.None, Depth);
                return;
            }

            
            //for all tokens with animation
            int index_f = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);
            // A finished finite animation holds its last frame and releases any animation order,
            // which signals its queue.
            if(index_f == -1)
            {
                if(HasAnimeOrder == true)
                    ResetAnimeOrder();
                index_f = CurrentAnime.LastFrame;
            }

            // Row-major sheet lookup: with ColNum 4, frame 6 is column 2, row 1.
            Rectangle draw_rect = new Rectangle(index_f % AnimeCont.ColNum * AnimeCont.Width, index_f/ AnimeCont.ColNum * AnimeCont.Height, AnimeCont.Width, AnimeCont.Height);

            in_batch.Draw(Texture, this.Pos - drawbase, draw_rect,  tex_color, angle, - TexturePos, 1.0f, SpriteEffects.None, Depth);
        }

        virtual public void Move()
        {
            Pos += V;
        }

        virtual public void Die()
        {
            StopSoundCue();
            IsDead = true;
        }

        public void Gravity()
        {
            // Goes through the V setter, so each call adds GRAVITY to Y until Y reaches FALL_SPEED
            // and stays there.
            V += new Vector2(0, Constants.ConstDict["GRAVITY"]);
        }

        public void UpdateFrame()
        {
            ++m_ElapsedFrame;

            // The && short-circuit means CurrentAnime is read only for endless loops. Those wrap
            // once the elapsed time exceeds LoopTime: at 60 FPS and LoopTime 500, frame 31 gives
            // 516.7 ms and resets to 0. Finite loops keep counting.
            if(LoopNum == -1 && (1000f * ElapsedFrame / Constants.ConstDict["FPS"]) > CurrentAnime.LoopTime)
            {
                //一応記録しているコマ数はオーバーフローしないように戻しておく                
                m_ElapsedFrame = 0;
            }
        }

        protected void SetAnime(string in_name, int in_loopnum = -1)
        {
            //if having anime order, do not change animations
            if(HasAnimeOrder == true)
            {
                return;
            }

            // Requesting the animation already looping endlessly is ignored so it does not restart
            // from frame 0. Any other request restarts it.
            if(LoopNum == -1 && in_loopnum == -1 && CurrentAnime == AnimeCont.AnimeList[in_name])
                return;

            m_LoopNum = in_loopnum;
            m_ElapsedFrame = 0;

            m_CurrentAnime = AnimeCont.AnimeList[in_name];
        }

        public void SetAnimeOrder(EventQueue queue, string name, int loopnum)
        {
            // The flag is cleared first so an earlier order cannot block SetAnime, then set again
            // so the new animation is locked until ResetAnimeOrder.
            HasAnimeOrder = false;
            AnimeQueue = queue;
            SetAnime(name, loopnum);
            HasAnimeOrder = true;
        }

        protected void ResetAnimeOrder()
        {
            if(AnimeQueue != null)
            {
                EventManager.GoSign(AnimeQueue.ID);
                AnimeQueue = null;
            }
            HasAnimeOrder = false;
        }

        public void SetMoveOrder(EventQueue queue, Vector2 relvec, float speed)
        {
            this.OrderQueue = queue;
            // The target is relative to the current Pos, e.g. Pos (100, 50) with relvec (20, 0)
            // targets (120, 50). SetAbsMoveOrder takes an absolute target instead.
            this.OrderedPos = this.Pos + relvec;
            this.OrderedMoveSpeed = speed;
            this.HasMoveOrder = true;
        }

        public void SetAbsMoveOrder(EventQueue queue, Vector2 pos, float speed)
        {
            this.OrderQueue = queue;
            this.OrderedPos = pos;
            this.OrderedMoveSpeed = speed;
            this.HasMoveOrder = true;
        }

        public void SetFade(EventQueue queue, int milisecond, bool fadein)
        {
          this.FadeQueue = queue;
          // Milliseconds convert to frames with truncation, e.g. 500 ms at 60 FPS gives 30. 0 ms
          // gives 0, which finishes on the next Rootine.
          this.FadeWaitFrame = (int)(milisecond / 1000f * Constants.ConstDict["FPS"]);
          this.FadePassedFrame = 0;
          this.IsFadeIn = fadein;
          this.HasFadeOrder = true;
        }

        /// <summary>
        /// Counts AnimeCont-sized cells across a grid of textures row by row, subtracting each
        /// texture's cell width from index until the remainder fits. It outputs the texture
        /// (array_i, array_j), the cell row i inside it and the column j. For example, with
        /// textures 4 and 2 cells wide and index 5, 5-4 = 1 fits the second texture, giving array_j
        /// 1 and j 1.
        /// </summary>
        protected void CalcTextureArrayIndex(ref int array_i, ref int array_j, ref int i, ref int j, Texture2D[,] array, int index)
        {
            int index_tmp = index;
            //↓のループで数を増やしていき、indexインテックスを超えた段階でstopし、i,kを出力
            for(array_i = 0; array_i < array.GetLength(0); array_i++)
            {
                for(i = 0; i < array[array_i, 0].Height / AnimeCont.Height; i++)
                {
                    for(array_j = 0; array_j < array.GetLength(1); array_j++)
                    {
                        //配列の横幅が、配列インデックス以下の場合
                        if(array[array_i, array_j].Width / AnimeCont.Width <= index_tmp)
                        {
                            index_tmp -= array[array_i, array_j].Width / AnimeCont.Width;
                        }
                        //配列のインデックスが配列横幅以下の場合
                        else
                        {
                            j = index_tmp;
                            return;      //break by return
                        }

                    }
                }
            }
        }

        protected void ResetAnimeAndMoveOrder()
        {
            // Drops move and animation orders without signalling their queues, and pins OrderedPos
            // to Pos. Fade orders are left untouched.
            OrderQueue = null;

            AnimeQueue = null;
            HasAnimeOrder = false;

            HasMoveOrder = false;
            OrderedPos = Pos;
            OrderedMoveSpeed = 0;
        }

        public void ReInputVel()
        {
            // Self-assignment reruns the setter, re-applying rounding and the FALL_SPEED cap, e.g.
            // a stored Y of 12 with a cap of 10 becomes 10.
            V = V;
        }

        public void StopSoundCue()
        {
            if(SoundCue != null)
            {
                SoundCue.Stop(AudioStopOptions.Immediate);
                SoundCue = null;
            }
        }
    }
}
