/*
 * A bomb enemy that rolls in its facing direction while spinning its sprite. It explodes on
 * touching the player, on a frame where its X did not change, or once its fuse time passes,
 * spawning a hole effect and dying. On a surface (Follow set) it moves through relV, faces by the
 * sign of that surface's Vec.Y and plays a move sound; in the air it sets V.X directly. Collision
 * with anything but the player uses a box-plus-corner test, and Draw rotates the sprite about its
 * centre by Angle.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    class CageBombBomb : Enemy
    {
        /// <summary>
        /// Position from the last unstunned frame; an unchanged X triggers the explosion.
        /// </summary>
        Vector2 PrevPos;
        /// <summary>
        /// Frames since spawn; never reset, and stunned frames are not counted.
        /// </summary>
        int Timer;

        public CageBombBomb(float x, float y, bool right)
        {
            Pos = new Vector2(x, y);
            Turn(right);
            Size = new Vector2(40, 40);
            MaxLife = 1;
            CurrentLife = MaxLife;
            TouchDamage = (int)Constants.ConstDict["CAGE_BOMB_BOMB_DAMAGE"];
            Texture = ImgManager.Texture[ImgName.enemy_cage_bomb_bomb];
            AnimeCont = AnimeLibrary.ContainerList["enemy_cage_bomb_bomb"];
            SetAnime("BLACK", -1);
            Depth = 0.38f;
            IsSolid = true;
            IsUnderGravity = true;
            IsDefeatable = false;
            Angle = 0;
            PrevPos = new Vector2(0, 0);
        }

        public override void Rootine()
        {
            base.Rootine();

            if (StunTime > 0)
            {
                return;
            }

            float speed = Constants.ConstDict["IRONBALL_SPEED"];
            float ang_speed = Constants.ConstDict["IRONBALL_ANGLE_SPEED"];
            // Spin per frame in degrees, its sign following the facing; Draw converts it to
            // radians.
            Angle += IsFacingRight ? ang_speed : -ang_speed;

            if (Follow != null)
            {
                // The move sound starts once while on a surface and is stopped in the air.
                if (SoundCue == null)
                {
                    SoundCue = SoundManager.PlaySE("enemy_ironball_move");
                }

                // A Vec.Y of zero keeps the current facing.
                if (Follow.Vec.Y > 0)
                {
                    Turn(true);
                }
                if (Follow.Vec.Y < 0)
                {
                    Turn(false);
                }

                relV = IsFacingRight ? speed : -speed;
            }
            else
            {
                StopSoundCue();

                float vx = IsFacingRight ? speed : -speed;
                V = new Vector2(vx, V.Y);
            }

            // Timer/FPS·1000 is elapsed milliseconds. With FPS 60 and CAGE_BOMB_TIMER 3000, BLINK
            // starts at frame 73 (over 1200 ms), BLINK_FAST at frame 145 and the explosion at
            // frame 181.
            if (Timer / Constants.ConstDict["FPS"] * 1000 > Constants.ConstDict["CAGE_BOMB_TIMER"] * 0.8)
            {
                SetAnime("BLINK_FAST", -1);
            }
            else if (Timer / Constants.ConstDict["FPS"] * 1000 > Constants.ConstDict["CAGE_BOMB_TIMER"] * 0.4)
            {
                SetAnime("BLINK", -1);                
            }

            if (Collision(TokenManager.Player) || Pos.X == PrevPos.X || Timer / Constants.ConstDict["FPS"] * 1000 > Constants.ConstDict["CAGE_BOMB_TIMER"])
            {
                TokenManager.ParticleList.AddLast(new Particle(Pos.X - 110, Pos.Y - 142, 0, 0, 0.2f, ImgName.effect_hole, "BB", "effect_change", "CHANGE", 1, false));
                Die();
                SoundManager.PlaySE("enemy_cagebomb_explode");

            }
            // Dies without the explosion effect once it is half its width past either side of the
            // map, above Y 0, or more than its height below the map.
            if (Pos.X < -this.Size.X / 2||
                Pos.X > MapLoader.MapSize.X + Size.X / 2 ||
                Pos.Y < 0|| 
                Pos.Y > MapLoader.MapSize.Y + Size.Y)
            {
                Die();
            }

            PrevPos = Pos;
            Timer++;
        }

        public override bool Collision(Actor actor)
        {
            if(actor == TokenManager.Player)
            {
                return base.Collision(actor);
            }

            // Both positions are raised half a height, so the tests compare box centres with Pos
            // taken as bottom-centre.
            Vector2 ac_pos = new Vector2(actor.Pos.X, actor.Pos.Y - actor.Size.Y / 2);
            Vector2 thispos = new Vector2(this.Pos.X, this.Pos.Y - Size.Y / 2);
            // Box overlap on both axes; e.g. widths 40 and 60 overlap on X when the centres are
            // less than 50 apart.
            if (Math.Abs((ac_pos - thispos).X) < (this.Size + actor.Size).X / 2 && Math.Abs((ac_pos - thispos).Y) < (this.Size + actor.Size).Y / 2)
            {
                return true;
            }
            // Each of the actor's four box corners is then tested against the bomb's circle of
            // radius Size.X/2 (20).
            if (IsInsideCircle(thispos, this.Size.X/2,
                new Vector2(ac_pos.X + actor.Size.X / 2, ac_pos.Y + actor.Size.Y / 2)))
            {
                return true;
            }
            if (IsInsideCircle(thispos, this.Size.X / 2,
                new Vector2(ac_pos.X + actor.Size.X / 2, ac_pos.Y - actor.Size.Y / 2)))
            {
                return true;
            }
            if (IsInsideCircle(thispos, this.Size.X / 2,
                new Vector2(ac_pos.X - actor.Size.X / 2, ac_pos.Y + actor.Size.Y / 2)))
            {
                return true;
            }
            if (IsInsideCircle(thispos, this.Size.X / 2,
                new Vector2(ac_pos.X - actor.Size.X / 2, ac_pos.Y - actor.Size.Y / 2)))
            {
                return true;
            }

            return false;
        }
        bool IsInsideCircle(Vector2 center, float r, Vector2 dot)
        {
            // Strictly inside; a point on the rim does not count.
            if ((center - dot).Length() < r)
            {
                return true;
            }
            return false;
        }
        public override void Draw(SpriteBatch in_batch)
        {
            SpriteEffects se;
            if (IsFacingRight)
            {
                se = SpriteEffects.None;
            }
            else
            {
                se = SpriteEffects.FlipHorizontally;
            }

            Color color = Color.White;
            Vector2 cam = TokenManager.Camera.Drawbase;
            // Rotation origin in source pixels, half of Size (20, 20); the sprite is drawn at the
            // box centre minus the camera base, truncated to whole pixels.
            Vector2 center = new Vector2(this.Size.X / 2, this.Size.Y / 2);
            Vector2 drawpos = Pos - new Vector2(0, this.Size.Y / 2) - cam;
            float ang = (float)(Angle / 180 * Math.PI);

            int frame = this.CurrentAnime.CalcFrameNum(this.ElapsedFrame, this.LoopNum);
            // -1 marks a finished one-shot animation: any queued order is reset and the last frame
            // is held.
            if (frame == -1)
            {
                if (this.HasAnimeOrder)
                {
                    this.ResetAnimeOrder();
                }
                frame = this.CurrentAnime.LastFrame;
            }
            // Frames are laid out row by row; e.g. with ColNum 4, frame 6 is column 2, row 1.
            Rectangle rectangle = new Rectangle(
                frame % this.AnimeCont.ColNum * this.AnimeCont.Width,
                frame / this.AnimeCont.ColNum * this.AnimeCont.Height,
                this.AnimeCont.Width, this.AnimeCont.Height);
            in_batch.Draw(this.Texture, 
                new Vector2((int)drawpos.X, (int)drawpos.Y), 
                rectangle, 
                color, 
                ang, 
                center, 
                1f, 
                se, 
                this.Depth);
        }
    }
}
