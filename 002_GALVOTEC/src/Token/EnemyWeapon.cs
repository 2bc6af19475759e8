/*
 * Defines the enemy and boss projectiles as Weapon subclasses: each constructor sets position,
 * texture, hitbox size, facing and attack power, and Rootine then adjusts the projectile once per
 * update. Tunable numbers come from Constants.ConstDict, and frame counters are turned into
 * milliseconds as 1000 * frames / FPS. Arrow, Bone, WebLaser, Nut and BossFire call Die once they
 * leave the map rectangle from MapLoader.MapSize. Blast and the wave classes instead end when a
 * one-shot animation finishes or a timer runs out. WebLaser and DullaChargeWave replace drawing,
 * and WebLaser also replaces collision with a segment crossing test.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GALVOTEC.Resource;
using GALVOTEC.Scene;
using GALVOTEC.Token;

namespace GALVOTEC.Token
{
    class Arrow : Weapon
    {
        /// <summary>
        /// Speed is fixed at construction: ARROW_SPEED, negated when facing left, with no vertical
        /// part, so the arrow flies straight until Rootine finds it outside the map.
        /// </summary>
        public Arrow(float x, float y, bool right, int power)
            : base()
        {
            Pos = new Vector2(x, y);
            Texture = ImgManager.Texture[ImgName.arrow];
            TexturePos = new Vector2(-60, -16);
            Size = new Vector2(104, 8);
            Turn(right);
            float v = Constants.ConstDict["ARROW_SPEED"];
            v *= IsFacingRight ? 1 : -1;
            V = new Vector2(v, 0);
            AttackPower = power;
        }

        public override void Rootine()
        {
            if (Pos.X < 0 || Pos.X > MapLoader.MapSize.X ||
                Pos.Y < 0 || Pos.Y > MapLoader.MapSize.Y) Die();
        }
    }

    class Bone : Weapon
    {
        /// <summary>
        /// Updates since the throw; Rootine reads it before incrementing, so the first update uses
        /// 0.
        /// </summary>
        int mTimer;

        public Bone(float x, float y, bool right, int power)
            : base()
        {
            Pos = new Vector2(x, y);
            Texture = ImgManager.Texture[ImgName.bone];
            TexturePos = new Vector2(-30, -17);
            Size = new Vector2(38, 8);
            Turn(right);
            AttackPower = power;
            AnimeCont = AnimeLibrary.ContainerList["bone"];
            SetAnime("THROWED", -1);
            mTimer = 0;
        }

        /// <summary>
        /// With t = 1000 * mTimer / FPS in ms, vX = -AmpX * atan((t - Span/2) / 150) points in the
        /// facing direction early, passes zero at t = Span/2 and then points back, while vY = -AmpY
        /// * cos(2πt / Span) completes one full cycle over Span. For FPS 60 and Span 1000, mTimer
        /// 30 gives t = 500, so vX = 0 and vY = +AmpY. The bone dies once t exceeds Span.
        /// </summary>
        public override void Rootine()
        {
            // The SE is started only while SoundCue is null, so it is not restarted on every
            // update.
            if (SoundCue == null) SoundCue = SoundManager.PlaySE("weapon_bone");

            float Span = Constants.ConstDict["BONE_SPAN"];
            float AmpX = Constants.ConstDict["BONE_AMP_X"];
            float AmpY = Constants.ConstDict["BONE_AMP_Y"];
            float vX = -AmpX * (float)Math.Atan((1000 * mTimer / Constants.ConstDict["FPS"] - Span / 2.0f) / 150.0f);
            float vY = -AmpY * (float)Math.Cos((1000 * mTimer / Constants.ConstDict["FPS"]) / Span * 2 * Math.PI);
            vX *= IsFacingRight ? 1 : -1;
            V = new Vector2(vX, vY);

            if (1000 * mTimer / Constants.ConstDict["FPS"] > Span) Die();

            if (Pos.X < 0 || Pos.X > MapLoader.MapSize.X ||
                Pos.Y < 0 || Pos.Y > MapLoader.MapSize.Y) Die();

            mTimer++;
        }
    }

    class Blast : Weapon
    {
        /// <summary>
        /// Blast has no bounds check; its lifetime is one play of the RUN animation.
        /// </summary>
        public Blast(float x, float y, bool right)
        {
            Pos = new Vector2(x, y);
            Texture = ImgManager.Texture[ImgName.blast];
            TexturePos = new Vector2(-50, -180);
            Turn(right);
            Size = new Vector2(35, 88);
            AttackPower = (int)Constants.ConstDict["BLAST_POWER"];
            AnimeCont = AnimeLibrary.ContainerList["blast"];
            SetAnime("RUN", 1);
        }

        public override void Rootine()
        {
            base.Rootine();
            // The code treats a frame number of -1 as the one-shot animation having run past its
            // end, and removes the blast then.
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
                Die();
        }
    }

    class WebLaser : Weapon
    {
        /// <summary>
        /// Current length used for drawing and collision; starts at 0 and grows each update up to
        /// TARA_LASER_LENGTH.
        /// </summary>
        float Length;

        public WebLaser(float x, float y)
        {
            Pos = new Vector2(x, y);
            Texture = ImgManager.GetTexture(ImgName.boss_web_laser);
            TexturePos = new Vector2(-10, -128);
            // Aim angle in degrees from the slope toward the player. Math.Atan gives values
            // between -90 and 90, and negatives get 180 added, so Angle lies in [0, 180) and the
            // velocity's Y part is never negative; a player straight above or below (X difference
            // 0) gives 90.
            Angle = (float)(Math.Atan((TokenManager.Player.Pos - Pos).Y /
                (TokenManager.Player.Pos - Pos).X) / Math.PI * 180.0);
            if (Angle < 0) Angle += 180;
            V = new Vector2((float)(Constants.ConstDict["TARA_LASER_SPEED"] * Math.Cos(Angle / 180 * Math.PI)),
                (float)(Constants.ConstDict["TARA_LASER_SPEED"] * Math.Sin(Angle / 180 * Math.PI)));

            // power
            AttackPower = (int)Constants.ConstDict["TARA_LASER_POWER"];
        }

        public override void Rootine()
        {
            // base routine
            base.Rootine();

            // change length
            Length += Constants.ConstDict["TARA_LASER_SPEED"] * 2;
            if (Length > Constants.ConstDict["TARA_LASER_LENGTH"])
                Length = Constants.ConstDict["TARA_LASER_LENGTH"];

            // check out of screen
            if (Pos.X + Constants.ConstDict["TARA_LASER_LENGTH"] / 2 < 0 || Pos.X - Constants.ConstDict["TARA_LASER_LENGTH"] / 2 > MapLoader.MapSize.X ||
                Pos.Y + Constants.ConstDict["TARA_LASER_LENGTH"] / 2 < 0 || Pos.Y - Constants.ConstDict["TARA_LASER_LENGTH"] / 2 > MapLoader.MapSize.Y)
                Die();
        }

        public override void Draw(SpriteBatch in_batch)
        {
            // null check
            if (Texture == null) return;

            // member
            SpriteEffects Effect = SpriteEffects.None; // flip
            Vector2 Base = TokenManager.Camera.Drawbase; // left-top base position of drawing
            Color Blend = Color.White;

            // matrix and angle
            float FixedAngle = (float)((Angle + 90) / 180 * Math.PI);
            // Rotation adds 90 degrees to Angle before converting to radians, which lines the
            // texture's Y axis up with the laser, and Y is scaled by Length / 256, so Length 128
            // gives a Y scale of 0.5. The drawn position is cut to whole pixels.
            Vector2 Scale = new Vector2(1, Length / 256.0f);

            // draw
            in_batch.Draw(
                Texture, new Vector2((int)(Pos - Base).X, (int)(Pos - Base).Y),
                null, Blend, FixedAngle, -TexturePos, Scale, Effect, Depth
                );
        }

        // original
        public override bool Collision(Actor actor)
        {
            // hit
            bool hit = false;

            // actor point
            Vector2[] actorPos = new Vector2[4];
            // Corners of the actor's box with Pos taken as its bottom centre: indices 0 and 1 are
            // the bottom corners, 2 and 3 the top corners.
            actorPos[0] = new Vector2(actor.Pos.X - actor.Size.X / 2, actor.Pos.Y); // left under
            actorPos[1] = new Vector2(actor.Pos.X + actor.Size.X / 2, actor.Pos.Y); // right under
            actorPos[2] = new Vector2(actor.Pos.X - actor.Size.X / 2, actor.Pos.Y - actor.Size.Y); // left up
            actorPos[3] = new Vector2(actor.Pos.X + actor.Size.X / 2, actor.Pos.Y - actor.Size.Y); // right up

            // laser end
            Vector2 le = Pos - (Length / 2) * new Vector2((float)(Math.Cos(Angle / 180 * Math.PI)),
                                                          (float)(Math.Sin(Angle / 180 * Math.PI)));
            // le and he are the laser's ends, Length / 2 either side of Pos along Angle, so a
            // fresh laser with Length 0 is a single point.
            Vector2 he = Pos + (Length / 2) * new Vector2((float)(Math.Cos(Angle / 180 * Math.PI)),
                                                          (float)(Math.Sin(Angle / 180 * Math.PI)));


            // ad is the laser segment from le to he; de runs from le to the start of the actor
            // segment being tested.
            Vector2 ad;
            Vector2 de;
            // left check
            ad = he - le;
            de = actorPos[2] - le;

            // The first actor segment is the diagonal from top-left to bottom-right; the else
            // branch tests the other diagonal, bottom-left to top-right.
            Vector2 pe = actorPos[1] - actorPos[2];

            // Reading Cross as the 2D cross product, t is how far along the laser and d how far
            // along the diagonal the two lines meet, and both strictly between 0 and 1 means the
            // segments cross. Parallel segments divide by zero, giving infinity or NaN, which
            // fails every comparison, so they never count as a hit.
            float t = SceneGame.Cross(de, pe) / SceneGame.Cross(ad, pe);
            float d = SceneGame.Cross(de, ad) / SceneGame.Cross(ad, pe);

            if (0 < t && t < 1 && 0 < d && d < 1)
            {
                // Any hit clears IsEffective below before true is returned.
                hit = true;
            }

            // right check
            else
            {
                de = actorPos[0] - le;
                pe = actorPos[3] - actorPos[0];

                t = SceneGame.Cross(de, pe) / SceneGame.Cross(ad, pe);
                d = SceneGame.Cross(de, ad) / SceneGame.Cross(ad, pe);

                if (0 < t && t < 1 && 0 < d && d < 1)
                {
                    hit = true;
                }

            }

            // remove
            if (hit) IsEffective = false;

            // return hit
            return hit;
        }
    }

    class Nut : Weapon
    {
        /// <summary>
        /// Velocity at the end of the previous Rootine; bounces reflect this rather than the
        /// current V.
        /// </summary>
        Vector2 VMemory;
        /// <summary>
        /// Counted only for surfaces whose Vec.X is positive; the bounce branch stops running once
        /// it reaches NUT_BOUND_MAX.
        /// </summary>
        int BoundCount;

        public Nut(Vector2 pos, Vector2 vel, bool right, int power)
            : base()
        {
            Pos = pos;
            V = vel;
            VMemory = V;
            Turn(right);
            AttackPower = power;
            Size = new Vector2(24, 36);

            Texture = ImgManager.Texture[ImgName.weapon_nut];
            TexturePos = new Vector2(-18, -39);

            IsUnderGravity = true;
            IsSolid = true;
        }

        public override void Rootine()
        {
            // fall
            if (BoundCount < Constants.ConstDict["NUT_BOUND_MAX"] && Follow != null)
            {
                if (Follow.Vec.X > 0) BoundCount++;
                // Reflects the stored velocity across the direction of Follow.Vec, keeping the
                // part along the surface and flipping the part across it. VMemory (3, 4) with Vec
                // (1, 0) gives (3, -4), which is then scaled by NUT_BOUND_COEFFICIENT.
                Vector2 NewV = 2 * Weapon.Dot(VMemory, Follow.Vec) / Weapon.Dot(Follow.Vec, Follow.Vec) * Follow.Vec - VMemory;
                // Follow is cleared so the same contact is not reflected again next update unless
                // it is set anew.
                Follow = null;
                V = NewV;
                V *= Constants.ConstDict["NUT_BOUND_COEFFICIENT"];

                // At the limit IsSolid is switched off as well.
                if (BoundCount == Constants.ConstDict["NUT_BOUND_MAX"]) IsSolid = false;
                SoundManager.PlaySE("enemy_squirrel_nuts");
            }

            // when v is zero
            else if (V.X == 0)
            {
                // Reflecting across the vertical axis (0, 1) negates only X: VMemory (5, -2)
                // becomes (-5, -2), turning the nut back when its horizontal speed has dropped to
                // zero.
                Vector2 Axis = new Vector2(0, 1);
                V = 2 * Weapon.Dot(VMemory, Axis) / Weapon.Dot(Axis, Axis) * Axis - VMemory;
                SoundManager.PlaySE("enemy_squirrel_nuts");
            }

            // die when out of screen
            if (Pos.X < 0 || Pos.X > MapLoader.MapSize.X ||
                Pos.Y < 0 || Pos.Y > MapLoader.MapSize.Y) Die();

            // Stored last, after any bounce, so the next reflection starts from this update's
            // final velocity.
            VMemory = V;
        }
    }

    class BossFire : Weapon
    {
        /// <summary>
        /// Starts at (-1, -1) so the first update does not match a position inside the map.
        /// </summary>
        Vector2 PrevPos = new Vector2(-1, -1);

        public BossFire(Vector2 pos, Vector2 vel, bool right, int power)
            : base()
        {
            Pos = pos;
            V = vel;
            Turn(right);
            AttackPower = power;
            Size = new Vector2(58, 58);

            Texture = ImgManager.Texture[ImgName.boss_fire];
            TexturePos = new Vector2(-47, -82);

            IsUnderGravity = false;
            IsSolid = true;

            // animation
            AnimeCont = AnimeLibrary.ContainerList["boss_fire"];
            SetAnime("RUN", -1);
            IsAddBlend = true;
        }

        public override void Rootine()
        {
            // LoopNum -1 marks the looping RUN flight set in the constructor; a set Follow or an X
            // unchanged since the last update stops the fire and starts the one-shot DELETE
            // animation with its sound.
            if (LoopNum == -1)
            {
                if (Follow != null || Pos.X == PrevPos.X)
                {
                    V = new Vector2(0, 0);
                    SetAnime("DELETE", 1);

                    SoundManager.PlaySE("boss_dulla_fireend");
                }
            }

            // Outside the RUN phase the fire dies once CalcFrameNum reports -1 for the finished
            // DELETE animation.
            if (LoopNum != -1 && CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
                Die();

            // die when out of screen
            if (Pos.X < 0 || Pos.X > MapLoader.MapSize.X ||
                Pos.Y < 0 || Pos.Y > MapLoader.MapSize.Y) Die();

            // Saved after the checks so the next update compares against this position.
            PrevPos = Pos;
        }
    }

    class TrollWave : Weapon
    {
        /// <summary>
        /// Horizontal speed, written to relV only while Follow is set.
        /// </summary>
        float Speed;

        int Timer;

        Vector2 PrevPos = new Vector2(-1, -1);

        public TrollWave(Vector2 pos, float speed, bool right)
        {
            Pos = pos;
            Turn(right);
            Speed = speed;
            AttackPower = (int)Constants.ConstDict["TROLL_WAVE_POWER"];
            Size = new Vector2(65, 120);

            Texture = ImgManager.Texture[ImgName.weapon_trollwave];
            TexturePos = new Vector2(-172, -299);

            IsUnderGravity = true;
            IsSolid = true;
         
            // animation
            AnimeCont = AnimeLibrary.ContainerList["weapon_trollwave"];
            SetAnime("RUN", -1);
        }

        /// <summary>
        /// While Follow is set, relV becomes Speed, negated when facing left. The wave dies when
        /// Timer / FPS * 1000 ms passes TROLL_WAVE_TIME, or when after the first 100 ms its X has
        /// not changed since the last update; at 60 FPS, Timer 6 is exactly 100 ms and Timer 7
        /// about 117 ms, so the stall check can fire from the eighth update on.
        /// </summary>
        public override void Rootine()
        {
            // base rootine
            base.Rootine();

            // speed
            if (Follow != null)
            {
                relV = IsFacingRight ? Speed : -Speed;
            }

            // time's up
            if ((Timer / Constants.ConstDict["FPS"] * 1000) > Constants.ConstDict["TROLL_WAVE_TIME"] ||
                ((Timer / Constants.ConstDict["FPS"] * 1000) > 100 && PrevPos.X == Pos.X)) Die();

            // increment
            Timer++;

            PrevPos = Pos;
        }
    }

    class DullaWave : Weapon
    {
        float Speed;

        int Timer;

        Vector2 PrevPos = new Vector2(-1, -1);


        /// <summary>
        /// Same movement and lifetime rules as TrollWave, but with the DULLA_WAVE power and time,
        /// and its sound starts on creation.
        /// </summary>
        public DullaWave(Vector2 pos, float speed, bool right)
        {
            Pos = pos;
            Turn(right);
            Speed = speed;
            AttackPower = (int)Constants.ConstDict["DULLA_WAVE_POWER"];
            Size = new Vector2(65, 120);
            
            Texture = ImgManager.Texture[ImgName.weapon_trollwave];
            TexturePos = new Vector2(-172, -299);
            
            IsUnderGravity = true;
            IsSolid = true;

            // animation
            AnimeCont = AnimeLibrary.ContainerList["weapon_trollwave"];
            SetAnime("RUN", -1);
            
            // sound
            SoundCue = SoundManager.PlaySE("boss_dulla_wave");
        }

        public override void Rootine()
        {
            // base rootine
            base.Rootine();

            // speed
            if (Follow != null)
            {
                relV = IsFacingRight ? Speed : -Speed;
            }

            // time's up
            if ((Timer / Constants.ConstDict["FPS"] * 1000) > Constants.ConstDict["DULLA_WAVE_TIME"] ||
                ((Timer / Constants.ConstDict["FPS"] * 1000) > 100 && PrevPos.X == Pos.X)) Die();

            // increment
            Timer++;

            PrevPos = Pos;
        }
    }

    class DullaChargeWave : Weapon
    {
        float Speed;

        int Timer;

        Vector2 PrevPos = new Vector2(-1, -1);


        /// <summary>
        /// Hitbox is the 65 by 120 base scaled by DULLA_CWAVE_SCALE_X and _Y, the same factors Draw
        /// applies to the sprite; it uses the trollwave animation container with its own texture.
        /// </summary>
        public DullaChargeWave(Vector2 pos, float speed, bool right)
        {
            Pos = pos;
            Turn(right);
            Speed = speed;
            AttackPower = (int)Constants.ConstDict["DULLA_CHARGEWAVE_POWER"];

            Size = new Vector2(
                65 * Constants.ConstDict["DULLA_CWAVE_SCALE_X"],
                120 * Constants.ConstDict["DULLA_CWAVE_SCALE_Y"]
                );
            
            Texture = ImgManager.Texture[ImgName.weapon_dullacwave];
            TexturePos = new Vector2(-172, -299);
            
            IsUnderGravity = true;
            IsSolid = true;

            // animation
            AnimeCont = AnimeLibrary.ContainerList["weapon_trollwave"];
            SetAnime("RUN", -1);
            
            // sound
            SoundCue = SoundManager.PlaySE("boss_dulla_wave");
        }

        public override void Rootine()
        {
            // base rootine
            base.Rootine();

            // destroy blocks
            foreach ( Block blk in TokenManager.BlockList ) {
                // Each update breaks every block in BlockList the wave collides with, before the
                // speed and lifetime checks run.
                if ( this.Collision(blk) ) blk.Break();
            }

            // speed
            if (Follow != null)
            {
                relV = IsFacingRight ? Speed : -Speed;
            }

            // time's up
            if ((Timer / Constants.ConstDict["FPS"] * 1000) > Constants.ConstDict["DULLA_CHARGEWAVE_TIME"] ||
                ((Timer / Constants.ConstDict["FPS"] * 1000) > 100 && PrevPos.X == Pos.X)) Die();

            // increment
            Timer++;

            PrevPos = Pos;
        }

        /// <summary>
        /// Draws the current animation frame at the charge-wave scale; SpriteEffects.None is
        /// passed, so facing does not mirror the image here, and Absolute switches to screen
        /// coordinates.
        /// </summary>
        public override void Draw(SpriteBatch in_batch)
        {
            // base position of drawing
            Vector2 Base = TokenManager.Camera.Drawbase;

            // in case of having absolute coordinate
            if (Absolute) Base = new Vector2(0, 0);

            // angle
            float FixedAngle = (float)((Angle) / 180 * Math.PI);

            // option ( blend, matrix )
            Color Blend = Color.White;
            Vector2 Scale = new Vector2(Constants.ConstDict["DULLA_CWAVE_SCALE_X"], Constants.ConstDict["DULLA_CWAVE_SCALE_Y"]);

            // fix frame num
            int FrameNum = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);
            // A -1 frame is held at LastFrame so the sprite stays on its final image. Frames are
            // laid out row by row in a grid ColNum wide: with ColNum 4, frame 6 is column 2, row
            // 1, cut at (2 * Width, Height).
            if (FrameNum == -1) FrameNum = CurrentAnime.LastFrame;

            // draw
            Rectangle Cutout = new Rectangle(
                (FrameNum % AnimeCont.ColNum) * AnimeCont.Width,
                (FrameNum / AnimeCont.ColNum) * AnimeCont.Height,
                AnimeCont.Width,
                AnimeCont.Height
                );

            in_batch.Draw(
                Texture, Pos - Base,
                Cutout, Blend, FixedAngle, -TexturePos, Scale,
                SpriteEffects.None, Depth
                );
        }
    }
}
