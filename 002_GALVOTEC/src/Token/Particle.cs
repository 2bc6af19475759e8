/*
 * Particle and its subclasses are sprites built on Token. Each constructor resolves an image name
 * to a texture from ImgManager and, when given a script, an animation container from AnimeLibrary.
 * Each frame, Rootine advances motion, rotation and animation, and Draw picks the sprite-sheet
 * cell to render. A particle whose animation reports -1 from CalcFrameNum calls Die during
 * Rootine, so run-once effects end themselves. Subclasses override Draw for tiling (Rain, Thunder,
 * Grass), health- or time-based scaling (Soul, DamgeEffect) or screen-fixed placement.
 * Resurrection also tells its Enemy to revive when it dies.
 */
namespace GALVOTEC.Token
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using GALVOTEC.Resource;

    class Particle : Token
    {
        /// <summary>
        /// Degrees added to Angle on every Rootine. It stays zero unless a constructor taking rotv
        /// sets it, and the Angle setter wraps the running total modulo 360.
        /// </summary>
        private float mRotationSpeed;

        public Particle(){}
        
        public Particle(float x, float y, float depth, string img, string id)
        {
            Pos = new Vector2(x, y);
            Depth = depth;
            // Enum.Parse is case-sensitive and throws ArgumentException when img is not the name
            // or number of an ImgName member.
            ImgName name = (ImgName)Enum.Parse(typeof(ImgName), img);
            Texture = ImgManager.Texture[name];
            ID = id;
        }

        public Particle(float x, float y, float depth, string img, string id, bool absolute)
        {
            Pos = new Vector2(x, y);
            Depth = depth;
            // When true, Draw skips the camera offset, so Pos is taken as a screen coordinate.
            Absolute = absolute;
            ImgName name = (ImgName)Enum.Parse(typeof(ImgName), img);
            Texture = ImgManager.Texture[name];
            ID = id;
        }

        
        public Particle(float x, float y, float depth, string img, string id, string animescript)
        {
            Pos = new Vector2(x, y);
            Depth = depth;
            ImgName name = (ImgName)Enum.Parse(typeof(ImgName), img);
            Texture = ImgManager.Texture[name];
            ID = id;
            // This only picks the container. No animation is selected here, unlike the
            // constructors that take animename and call SetAnime.
            AnimeCont = AnimeLibrary.ContainerList[animescript];
        }

        public Particle(float x, float y, float depth, string img, string id, bool absolute, string animescript)
        {
            Pos = new Vector2(x, y);
            Depth = depth;
            Absolute = absolute;
            ImgName name = (ImgName)Enum.Parse(typeof(ImgName), img);
            Texture = ImgManager.Texture[name];
            ID = id;
            AnimeCont = AnimeLibrary.ContainerList[animescript];
        }

        
        /// <summary>
        /// SetAnime must come after AnimeCont is assigned because it looks animename up in that
        /// container. A loopnum of -1 repeats the animation, while a count lets Rootine kill the
        /// particle once CalcFrameNum returns -1. V passes through Token's setter, which caps vy at
        /// FALL_SPEED.
        /// </summary>
        public Particle(float x, float y, float vx, float vy, float depth, ImgName img, string id, string animescript, string animename, int loopnum, bool gravity)
          {
              Pos = new Vector2(x, y);
              V = new Vector2(vx, vy);
              Depth = depth;
              Texture = ImgManager.Texture[img];
              ID = id;
              AnimeCont = AnimeLibrary.ContainerList[animescript];
              SetAnime(animename, loopnum);
              IsUnderGravity = gravity;
        }

        
        public Particle(float x, float y, float vx, float vy, float rotv, int originx, int originy, float depth, ImgName img, string id, string animescript, string animename, int loopnum, bool gravity)
        {
            Pos = new Vector2(x, y);
            V = new Vector2(vx, vy);
            Depth = depth;
            Texture = ImgManager.Texture[img];
            ID = id;
            AnimeCont = AnimeLibrary.ContainerList[animescript];
            SetAnime(animename, loopnum);
            IsUnderGravity = gravity;
            mRotationSpeed = rotv;
            // Stored negated because Draw passes -TexturePos as the SpriteBatch origin. So
            // (originx, originy) become the pivot in texture pixels for both placement and
            // rotation.
            TexturePos = new Vector2(-originx, -originy);
        }

        
        public Particle(float x, float y, float depth, string img, string id, bool absolute, float vx, float vy, float rotv, int originx, int originy)
        {
            Pos = new Vector2(x, y);
            V = new Vector2(vx, vy);
            Depth = depth;
            ImgName name = (ImgName)Enum.Parse(typeof(ImgName), img);
            Texture = ImgManager.Texture[name];
            ID = id;
            Absolute = absolute;
            mRotationSpeed = rotv;
            TexturePos = new Vector2(-originx, -originy);
        }
        

        
        /// <summary>
        /// The end-of-animation check runs before base.Rootine so a finished effect is marked dead
        /// on the same frame. The rotation step after it runs even on that frame, since
        /// base.Rootine's early return only leaves the base method.
        /// </summary>
        public override void Rootine()
        {
            if(this.CurrentAnime != null)
            {
                if (this.CurrentAnime.CalcFrameNum(this.ElapsedFrame, this.LoopNum) == -1)
                    this.Die();
            }


            base.Rootine();

            Angle += mRotationSpeed;
        }

        public override void Draw(SpriteBatch in_batch)
        {
            if(Texture == null)
            {
                return;
            }
            // World-to-screen offset: camera position minus half the screen size. For example,
            // with the camera at (1000, 500) on an 800x600 screen, drawbase is (600, 200), and a
            // particle at (650, 260) draws at (50, 60).
            Vector2 drawbase = TokenManager.Camera.Pos - new Vector2(Constants.ConstDict["SCREEN_WIDTH"] / 2, Constants.ConstDict["SCREEN_HEIGHT"] / 2);

            if(Absolute == true)
              drawbase = new Vector2(0, 0);

            // Angle is kept in degrees but SpriteBatch.Draw takes radians, so 90 becomes about
            // 1.571.
            float angle = (float)(Angle / 180.0 * Math.PI);

            Color tex_color = Color.White;

            // Only the alpha byte follows the fade. Fading in over 30 frames, frame 15 gives
            // (byte)(255*15/30) = 127. Fading out, it gives (byte)(255 - 127.5) = 127.
            if(this.HasFadeOrder == true)
            {
              if(this.IsFadeIn == true)
                tex_color.A = (byte)(255f * this.FadePassedFrame / this.FadeWaitFrame);
              else
                tex_color.A = (byte)(255f - 255f * this.FadePassedFrame / this.FadeWaitFrame);
            }

            //自分のクラスにアニメーションが設定されていない場合はテクスチャの絵をそのまま描く
            if(AnimeCont == null)
            {
                in_batch.Draw(Texture, this.Pos - drawbase, null, tex_color, angle, - TexturePos, 1.0f, SpriteEffects.None, Depth);
                return;
            }

            //以下アニメーションジョブ

            int index_f = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);
            // A finished finite animation holds its last frame on screen. A pending animation
            // order is released here, which signals its event queue.
            if(index_f == -1)
            {
                if(HasAnimeOrder == true)
                    ResetAnimeOrder();
                index_f = CurrentAnime.LastFrame;
            }

            

            // Frames are numbered row-major across the sheet. With ColNum 4 and 64x64 cells, frame
            // 6 is column 6%4 = 2 and row 6/4 = 1, clipping (128, 64, 64, 64).
            Rectangle clip_rect = new Rectangle(index_f % AnimeCont.ColNum * AnimeCont.Width, index_f/ AnimeCont.ColNum * AnimeCont.Height, AnimeCont.Width, AnimeCont.Height);
            in_batch.Draw(Texture, this.Pos - drawbase, clip_rect,  tex_color, angle, - TexturePos, 1.0f, SpriteEffects.None, Depth);
        }

        public void FollowPosition(Token token, Vector2 relPos)
        {
            // This overwrites Pos directly, so while it is called each frame the particle's own V
            // has no lasting effect on where it sits.
            Pos = token.Pos + relPos;
        }
    }

    class Rain : Particle
    {
        public Rain():base()
        {
            this.Pos = new Vector2( 400.0f, 300.0f);
            this.Absolute = true;
            this.Texture = ImgManager.Texture[ImgName.op_rain];
            this.TexturePos = new Vector2(-200.0f, -150.0f);
            this.AnimeCont = AnimeLibrary.ContainerList["op_rain"];
            // A loop count of -1 makes FALL repeat, so the end-of-animation check in
            // Particle.Rootine does not apply to it.
            SetAnime("FALL", -1);
            this.Depth = 0.4f;
            this.Angle = 30.0f;
            // Velocity runs along the 30-degree tilt: V = (-speed*sin30, speed*cos30) =
            // (-0.5*speed, about 0.866*speed).
            this.V = new Vector2(- (float)(Constants.ConstDict["OP_RAIN_SPEED"] * Math.Sin(Angle / 180 * Math.PI)), (float)(Constants.ConstDict["OP_RAIN_SPEED"] * Math.Cos(Angle / 180 * Math.PI)));

            // SoundCue starts null from Token, so each Rain starts its own cue, which Die later
            // stops through StopSoundCue.
            if(SoundCue == null)
            {
                SoundCue = SoundManager.PlaySE("op_rain");
            }
        }

        public override void Rootine()
        {
            base.Rootine();

            Vector2 StartingPoint = new Vector2(400.0f, 300.0f);
            // Once the sheet has travelled a full texture height from (400, 300), it jumps back
            // there, so it keeps cycling over the same stretch.
            if((this.Pos - StartingPoint).Length() >= Texture.Height)
            {
                Pos = StartingPoint;
            }
        }

        public override void Draw(SpriteBatch in_batch)
        {
          // No drawbase is subtracted here, so Rain always draws in screen coordinates, matching
          // the Absolute flag set in its constructor.
          if(Texture == null){ return; }

          float angle = (float)(Angle / 180.0 * Math.PI);

          int index_f = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);

          Rectangle clip_rect = new Rectangle(index_f % AnimeCont.ColNum * AnimeCont.Width, index_f/ AnimeCont.ColNum * AnimeCont.Height, AnimeCont.Width, AnimeCont.Height);

          // Six copies are drawn: three at x offsets -Width, 0 and +Width, each paired with a
          // second copy shifted one cell height against the direction of V, i.e. by (Height*sin,
          // -Height*cos) of Angle.
          for(int i = -1; i < 2; ++i)
          {
              in_batch.Draw(Texture, Pos + new Vector2( AnimeCont.Width*i, 0 ), clip_rect, Color.White, angle, -TexturePos, 1.0f, SpriteEffects.None, Depth);
              in_batch.Draw(Texture, Pos + new Vector2( AnimeCont.Width*i, 0 ) - new Vector2((float)(-AnimeCont.Height * Math.Sin(Angle / 180 * Math.PI)), (float)(AnimeCont.Height * Math.Cos(Angle / 180 * Math.PI))), clip_rect, Color.White, angle, -TexturePos, 1.0f, SpriteEffects.None, Depth);
          }
        }
    }
    class Thunder : Particle
    {
        /// <summary>
        /// True while a flash is fading out. Draw renders nothing when it is false.
        /// </summary>
        private bool mHasOrder;

        public bool HasOrder
        {
            get { return mHasOrder; }
            private set { mHasOrder = value; }
        }

        /// <summary>
        /// Flash length in frames, set by Flash from OP_THUNDER_TIME.
        /// </summary>
        private int WaitFrame;

        private int PassedFrame;

        private float Alpha;

        public float PassedRate
        {
            // Fraction of the flash elapsed. For example, 3 of 12 frames is 0.25, which gives
            // Alpha 191.25.
            get { return (float)PassedFrame / WaitFrame; }
        }

        public Thunder()
        {
            Depth = 0.57f;
            Texture = ImgManager.Texture[ImgName.op_thunder];
        }

        public override void Rootine()
        {
            base.Rootine();

            // Alpha is computed before PassedFrame increments, so the first frame is fully opaque
            // and the last computed value, at WaitFrame-1, is 255/WaitFrame. The order ends on the
            // call where PassedFrame equals WaitFrame, which is the very first call when WaitFrame
            // is 0.
            if(HasOrder == true)
            {
                if(PassedFrame == WaitFrame)
                {
                    HasOrder = false;

                    return;
                }

                Alpha = 255 * (1 - PassedRate);

                ++PassedFrame;
            }
        }

        public override void Draw(SpriteBatch in_batch)
        {
            if(HasOrder == false)
              return;

            // Rows times cols tiles are laid out from the screen origin one texture size apart,
            // with no camera offset, so the flash covers the view wherever the camera is.
            int rows = (int)Math.Ceiling(Constants.ConstDict["SCREEN_HEIGHT"] / Texture.Height);
            int cols = (int)Math.Ceiling(Constants.ConstDict["SCREEN_WIDTH"] / Texture.Width);
            Color color = Color.White;
            color.A = (byte)Alpha;

            for(int i = 0; i < rows; ++i)
            {
                for(int j = 0; j < cols; ++j)
                {
                    in_batch.Draw(Texture, new Vector2(Texture.Width * j, Texture.Height * i), null, color, 0.0f, new Vector2(0, 0), 1.0f, SpriteEffects.None, Depth);
                }
            }
        }

        public void Flash()
        {
            HasOrder = true;
            // OP_THUNDER_TIME is read as milliseconds and converted to frames, e.g. 500 ms at 60
            // FPS gives 30. Calling Flash mid-flash restarts it from full opacity.
            WaitFrame = (int)((Constants.ConstDict["OP_THUNDER_TIME"] / 1000f  )* Constants.ConstDict["FPS"]);
            PassedFrame = 0;
        }
    }

    class Grass : Particle
    {
        /// <summary>
        /// Camera position seen on the previous Rootine, used to measure how far the camera moved
        /// since then.
        /// </summary>
        Vector2 PrevCameraPos;

        int Num;

        public Grass(float x, float y, float depth, string img, string id, int num) : base(x, y, depth, img, id)
        {
          PrevCameraPos = TokenManager.Camera.Pos;
          Num = num;
        }

        public override void Rootine()
        {
            base.Rootine();

            // The grass shifts against the camera by 0.15 of its horizontal movement. For example,
            // a camera step of +20 in x moves the grass by -3. Vertical camera movement is
            // ignored.
            Pos = new Vector2(Pos.X -0.15f * (TokenManager.Camera.Pos - PrevCameraPos).X, Pos.Y);

            PrevCameraPos = TokenManager.Camera.Pos;
        }

        public override void Draw(SpriteBatch in_batch)
        {
            // Num copies are placed edge to edge to the right of Pos, one texture width apart. A
            // Num of zero or less draws nothing.
            for (int i = 0; i < Num; ++i)
            {
                in_batch.Draw(Texture, Pos - TokenManager.Camera.Drawbase + new Vector2(Texture.Width * i, 0), null, Color.White, 0.0f, new Vector2(0, 0), 1.0f, SpriteEffects.None, Depth);
            }
        }
    }

    class DamgeEffect : Particle
    {
        private float mScale;

        /// <summary>
        /// Capped at 1 by the setter. mScale starts at the float default of 0, so the effect grows
        /// from nothing.
        /// </summary>
        private float Scale
        {
            get{ return mScale; }
            set
            {
                mScale = value;
                if(mScale > 1)
                {
                    mScale = 1;
                }
            }
        }

        public DamgeEffect(float x, float y)
        {
            Pos = new Vector2(x, y);
            Depth = 0.29f;
            Texture = ImgManager.Texture[ImgName.effect_damage];
            AnimeCont = AnimeLibrary.ContainerList["effect_damage"];
            // RUN plays once, so Particle.Rootine kills the effect when CalcFrameNum reports the
            // end.
            SetAnime("RUN",1);
            TexturePos = new Vector2(-50, -50);
        }

        public override void Rootine()
        {
            base.Rootine();
            
            if(Scale < 1)
            {
                // Grows by 20/FPS per frame. At 60 FPS that is about 0.333, reaching 1 in about
                // three frames, with the setter clamping any overshoot.
                Scale += 20.0f / Constants.ConstDict["FPS"];
            }
        }

        public override void Draw(SpriteBatch in_batch)
        {
            if(Texture == null){ return; }
            Vector2 drawbase = TokenManager.Camera.Drawbase;

            if(Absolute == true)
              drawbase = new Vector2(0, 0);

            float angle = (float)(Angle / 180.0 * Math.PI);

            Color tex_color = Color.White;

            //以下アニメーションジョブ

            int index_f = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);
            if(index_f == -1)
            {
                if(HasAnimeOrder == true)
                    ResetAnimeOrder();
                index_f = CurrentAnime.LastFrame;
            }

            
            Rectangle draw_rect = new Rectangle(index_f % AnimeCont.ColNum * AnimeCont.Width, index_f/ AnimeCont.ColNum * AnimeCont.Height, AnimeCont.Width, AnimeCont.Height);

            // Scale is applied about the origin -TexturePos = (50, 50), so the effect grows
            // outward from that point of the cell.
            in_batch.Draw(Texture, this.Pos - drawbase, draw_rect,  tex_color, angle, - TexturePos, Scale, SpriteEffects.None, Depth);
        }
    }

    class Soul : Particle
    {
      
        public Soul(float x, float y)
        {
          Pos = new Vector2(x, y);
          Depth = 0.09f;
          Texture = ImgManager.Texture[ImgName.hp_soul];

          AnimeCont = AnimeLibrary.ContainerList["hp_soul"];
          // STAY is set with -1, the endless loop count. Absolute keeps the icon fixed on screen.
          SetAnime("STAY",-1);

          TexturePos = new Vector2(-27, -27);
          Absolute = true;
        }

        public override void Draw(SpriteBatch in_batch)
        {
            Vector2 drawbase = TokenManager.Camera.Drawbase;

            if(Absolute == true)
              drawbase = new Vector2(0, 0);

            float angle = (float)(Angle / 180.0 * Math.PI);

            Color tex_color = Color.White;

            var life_ratio = (float)TokenManager.Player.CurrentLife / TokenManager.Player.MaxLife;
            // Size follows the player's life ratio plus 0.2, capped at 1. With 30 of 100 life the
            // scale is 0.5, at 0 life it is 0.2, and from 80 life up it is 1.
            var scale = life_ratio + 0.2f;
            if(scale > 1)
            {
                scale = 1;
            }

            //自分のクラスにアニメーションが設定されていない場合はテクスチャの絵をそのまま描く
            if(AnimeCont == null)
            {
                in_batch.Draw(Texture, this.Pos - drawbase, null, tex_color, angle, - TexturePos, scale, SpriteEffects.None, Depth);
                return;
            }

            //以下アニメーションジョブ

            int index_f = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);
            if(index_f == -1)
            {
                if(HasAnimeOrder == true)
                    ResetAnimeOrder();
                index_f = CurrentAnime.LastFrame;
            }
            
            Rectangle draw_rect = new Rectangle(index_f % AnimeCont.ColNum * AnimeCont.Width, index_f/ AnimeCont.ColNum * AnimeCont.Height, AnimeCont.Width, AnimeCont.Height);

            in_batch.Draw(Texture, this.Pos - drawbase, draw_rect, tex_color, angle, - TexturePos, scale, SpriteEffects.None, Depth);
        }
    }

    class Resurrection : Particle
    {
        /// <summary>
        /// Enemy told to revive when this effect dies.
        /// </summary>
        private Enemy Mother;

        public Resurrection(float x, float y, bool right, Enemy mother)
        {
            Pos = new Vector2(x, y);
            Depth = 0.5f;
            Texture = ImgManager.Texture[ImgName.enemy_resurrection];

            AnimeCont = AnimeLibrary.ContainerList["enemy_resurrection"];
            // RUN plays once, so Particle.Rootine calls Die when it finishes, which triggers the
            // revival below.
            SetAnime("RUN",1);

            TexturePos = new Vector2(-60, -109);
            Mother = mother;
        }

        public override void Rootine()
        {
            base.Rootine();
        }

        public override void Die()
        {
            base.Die();
            Mother.Resurrection();
            // Cleared after the callback so the dead particle no longer references the enemy.
            Mother = null;
        }
    }
}
