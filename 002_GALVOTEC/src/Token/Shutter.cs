/*
 * Implements a sliding gate that moves between its closed home position and an open position
 * shifted back by its own length plus one pixel. It carries four linked plates that follow it. The
 * constructor makes it horizontal when it is one tile high (40 px tall, 16 px down) and vertical
 * otherwise (40 px wide, 12 px right). It starts open if its flag in Flags.FlagDict is true, then
 * builds the plate ring. Run toggles the target and starts the sound, and Rootine steers V toward
 * the target each frame. The overridden Pos and V setters pass every change on to the plates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GALVOTEC.Token
{
    class Shutter : Actuator
    {
        /// <summary>
        /// DesiredPos is the target the gate travels toward. It equals DefaultPos when closed and
        /// the shifted position when open.
        /// </summary>
        Vector2 DesiredPos;
        Vector2 DefaultPos;
        Plate FirstPlate;

        override public Vector2 Pos
        {
            protected set
            {
                // Before FirstPlate exists, such as during construction, only the base position
                // changes.
                base.Pos = value;
                if (FirstPlate != null)
                {
                    Plate plate = FirstPlate;
                    plate.MoveTo(new Vector2(value.X, value.Y));
                    plate = plate.Next;
                    // Plates are visited in ring order from FirstPlate: top-left, top-right,
                    // bottom-right, bottom-left of the new position.
                    plate.MoveTo(new Vector2(value.X + Size.X, value.Y));
                    plate = plate.Next;
                    plate.MoveTo(new Vector2(value.X + Size.X, value.Y + Size.Y));
                    plate = plate.Next;
                    plate.MoveTo(new Vector2(value.X, value.Y + Size.Y));
                }
            }
        }

        override public Vector2 V
        {
            protected set
            {
                base.V = value;
                if (FirstPlate != null)
                {
                    Plate plate = FirstPlate;
                    // Exactly four plates from FirstPlate get the same velocity, matching the four
                    // corners set in the Pos setter.
                    for (int i = 0; i < 4; i++)
                    {
                        plate.SetV(value);
                        plate = plate.Next;
                    }
                }
            }
        }

        public Shutter(float x, float y, int w_num, int h_num, string id)
        {
            // One tile high means a horizontal gate.
            if (h_num == 1)
            {
                Pos = new Vector2(x, y + 16f);
                // A horizontal gate spans w_num tiles and is 40 px tall. Other code detects
                // horizontal gates by Size.Y == 40f.
                Size = new Vector2(w_num * Constants.ConstDict["SPRITE_SIZE"], 40f);
            }
            else
            {
                Pos = new Vector2(x + 12f, y);
                Size = new Vector2(40f, h_num * Constants.ConstDict["SPRITE_SIZE"]);
            }
            DefaultPos = Pos;
            Texture = Resource.ImgManager.Texture[Resource.ImgName.shutter];
            ID = id;
            IsUnderGravity = false;
            IsSolid = false;
            // An ID missing from Flags.FlagDict leaves the gate closed, the same as a false flag.
            if (Flags.FlagDict.ContainsKey(id))
            {
                if (Flags.FlagDict[id])
                {
                    if (h_num == 1)
                    {
                        // A set flag starts the gate already open. A horizontal gate opens
                        // leftward by its width plus one; a vertical gate opens upward by its
                        // height plus one.
                        Pos -= new Vector2(Size.X + 1f, 0f);
                    }
                    else
                    {
                        Pos -= new Vector2(0f, Size.Y + 1f);
                    }
                }
            }
            // Setting DesiredPos to the starting position keeps the gate still until Run is
            // called.
            DesiredPos = Pos;
            //plateを生成
            LinkedList<Plot> list = new LinkedList<Plot>();
            list.AddLast(new Plot(new Vector2(x, y), false));
            list.AddLast(new Plot(new Vector2(x + Size.X, y), false));
            list.AddLast(new Plot(new Vector2(x + Size.X, y + Size.Y), false));
            list.AddLast(new Plot(new Vector2(x, y + Size.Y), false));
            // The fifth point repeats the first, which closes the outline.
            list.AddLast(new Plot(new Vector2(x, y), false));
            FirstPlate = TokenManager.GeneratePlates(list);
            Depth = 0.4f;
        }

        public override void Run(EventQueue queue)
        {
            OrderQueue = queue;
            // Run toggles the gate. For example, a closed horizontal gate 192 px wide gets a
            // target 193 px left of home, and calling Run again sends it back to DefaultPos.
            if (DesiredPos == DefaultPos)
            {
                if (Size.Y == 40f)
                {
                    DesiredPos = DefaultPos - new Vector2(Size.X + 1f, 0f);
                }
                else
                {
                    DesiredPos = DefaultPos - new Vector2(0f, Size.Y + 1f);
                }
            }
            else
            {
                DesiredPos = DefaultPos;
            }
            // Any previous shutter sound is stopped before the new cue is stored in SoundCue, and
            // the cue is stopped again on arrival.
            StopSoundCue();
            SoundCue = SoundManager.PlaySE("gimmick_shutter");
        }

        //イベントによるシャッタ操作
        public override void Rootine()
        {
            // V.Length() still holds the last frame's step. When the remaining distance is no
            // longer than that step, speed shrinks to the exact remaining distance so the gate
            // lands on DesiredPos without overshooting.
            float speed = Constants.ConstDict["SHUTTER_SPEED"];
            Vector2 dist = DesiredPos - Pos;
            //目標座標についたら止める
            if (dist.Length() <= V.Length())
            {
                StopSoundCue();
                speed = (DesiredPos - Pos).Length();
                // The sign is sent once, and OrderQueue is cleared so later frames at rest do not
                // signal again.
                if (OrderQueue != null)
                {
                    EventManager.GoSign(OrderQueue.ID);
                    OrderQueue = null;
                }
            }
            // Motion is on one axis only: when the Y difference is zero the gate moves along X,
            // otherwise along Y. At rest the difference is zero, so V becomes a zero-length
            // horizontal vector.
            if ((DesiredPos - Pos).Y == 0f)
            {
                if ((DesiredPos - Pos).X > 0f)
                {
                    V = new Vector2(speed, 0f);
                }
                else
                {
                    V = new Vector2(-speed, 0f);
                }
            }
            else
            {
                if ((DesiredPos - Pos).Y > 0f)
                {
                    V = new Vector2(0f, speed);
                }
                else
                {
                    V = new Vector2(0f, -speed);
                }
            }
        }

        public override void Draw(SpriteBatch in_batch)
        {
            Vector2 drawbase = TokenManager.Camera.Drawbase;
            float angle = 0f;
            Vector2 pos_shift = new Vector2();
            // A horizontal gate draws the texture rotated a quarter turn counter-clockwise. The
            // first tile is shifted down by the gate's height so the rotated image lands inside
            // its box.
            if (Size.Y == 40f)
            {
                pos_shift.Y += Size.Y;
                angle = -(float)Math.PI / 2f;
            }
            // One tile is drawn per SPRITE_SIZE of the longer side, stepping along that side. For
            // example, a 40 x 192 gate with SPRITE_SIZE 64 draws 3 tiles 64 px apart vertically.
            for (int i = 0; i < (int)(Math.Max(Size.X, Size.Y) / Constants.ConstDict["SPRITE_SIZE"]); i++)
            {
                in_batch.Draw(Texture, Pos + TexturePos - drawbase + pos_shift, null, Color.White, angle, new Vector2(0f, 0f), 1f,
                    SpriteEffects.None, Depth);
                if (Size.X > Size.Y)
                {
                    pos_shift.X += Constants.ConstDict["SPRITE_SIZE"];
                }
                else
                {
                    pos_shift.Y += Constants.ConstDict["SPRITE_SIZE"];
                }
            }
        }
    }
}
