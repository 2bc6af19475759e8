/*
 * Base for tokens with a size that either move freely under the inherited Token motion or stick to
 * a Plate. While attached, the state is Follow (the plate), Dist (distance along it from Start)
 * and relV (speed along it). Position and velocity are derived from these, and assigning Dist or
 * relV immediately repositions the token or sets its velocity. Collision code calls FollowPlate on
 * contact, plus the wall helpers. Move then either runs free motion or advances Dist, handing over
 * to neighbouring plates or letting go at the ends. Water queries scan TokenManager.WaterList, and
 * Collision is an overlap test between boxes.
 */
using System;
using Microsoft.Xna.Framework;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    abstract class Obstacle : Token
    {
        Vector2 m_Size;
        Plate m_Follow;
        float m_Dist;
        /// <summary>
        /// Speed along the followed plate per frame; MoveOnPlate adds it to Dist each step.
        /// </summary>
        float m_relV;
        bool m_Solid;
		protected bool SkipCollision;

        public Vector2 Size
        {
            get { return m_Size; }
            protected set { m_Size = value; }
        }
        public Plate Follow
        {
            get { return m_Follow; }
            protected set { m_Follow = value; }
        }
        /// <summary>
        /// Reads -1 while detached. The setter positions the token only when a plate is followed,
        /// so Follow must be set before Dist.
        /// </summary>
        public virtual float Dist
        {
            get
            {
                if (m_Follow != null)
                {
                    return m_Dist;
                }
                else
                {
                    return -1;
                }
            }
            protected set
            {
                m_Dist = value;
                if (Follow != null)
                {
                    if (Follow.Vec.X > 0)
                    {
                        // On a rightward plate, going past either end moves the token only
                        // horizontally. Example: plate Vec (80,60), length 100, Dist 110 gives End
                        // + (8,0).
                        if (value > Follow.Length)
                        {
                            Pos = Follow.End + new Vector2(((value - Follow.Length) * Follow.Vec.X) / Follow.Length, 0);
                        }
                        else if (value < 0)
                        {
                            Pos = Follow.Start - new Vector2(-(value * Follow.Vec.X) / Follow.Length, 0);
                        }
                        else
                        {
                            Pos = Follow.Start + value * Follow.Orientation;
                        }
                    }
                    else if (Follow.Vec.X < 0)
                    {
                        // A leftward plate is an underside, so the token hangs below it with its
                        // top touching the plate.
                        Pos = Follow.Start + value * Follow.Orientation + new Vector2(0, Size.Y);
                    }
                    else
                    {
                        // Vertical plates place the token beside the plate, half a width to the
                        // right for downward plates and to the left for upward ones.
                        if (Follow.Vec.Y > 0)
                        {
                            Pos = Follow.Start + value * Follow.Orientation + new Vector2(Size.X / 2, Size.Y / 2);
                        }
                        else
                        {
                            Pos = Follow.Start + value * Follow.Orientation + new Vector2(-Size.X / 2, Size.Y / 2);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads -1 while detached. On a plate with any vertical component, the setter writes V
        /// only when the token is past an end, and then the motion is horizontal.
        /// </summary>
        public virtual float relV
        {
            get
            {
                if (m_Follow != null)
                {
                    return m_relV;
                }
                else
                {
                    return -1;
                }
            }
            protected set
            {
                m_relV = value;
                if (Follow != null)
                {
                    if (Follow.Vec.Y != 0)
                    {
                        if (Dist < 0 || Dist > Follow.Length)
                        {
                            V = Follow.V + relV * new Vector2(1, 0);
                        }
                    }
                    else
						V = Follow.V + relV * Follow.Orientation;
                }
            }
        }
        /// <summary>
        /// While attached, velocity is always computed from the plate, so writes to V are not used
        /// until the token detaches. The on-plate result is rounded to three decimals.
        /// </summary>
        public override Vector2 V
        {
            get
            {
                if (Follow != null)
                {
                	Vector2 tv;
					if(Follow.Vec.Y != 0)
					{
						if(Dist < 0 || Dist > Follow.Length)
						{
							return (Follow.V + relV * new Vector2(1,0));
						}
					}
					tv = Follow.V + relV * Follow.Orientation;
					return new Vector2((float)Math.Round(tv.X, 3), (float)Math.Round(tv.Y, 3));
                }
                return base.V;
            }
        }
        public bool IsSolid
        {
            get { return m_Solid; }
            protected set { m_Solid = value; }
        }
        /// <summary>
        /// Gravity is off while attached to any plate, whether floor, underside or wall.
        /// </summary>
        public override bool IsUnderGravity
        {
            get
            {
                
                if (Follow != null)
                {
                    return false;
                }
                else
                {
                    return base.IsUnderGravity;
                }
            }
        }
        /// <summary>
        /// A point counts as in water when Pos lies between the surface (w.Pos.Y - WaterSize.Y) and
        /// w.Pos.Y, inclusive, and strictly inside the horizontal span.
        /// </summary>
        public virtual bool IsInWater
        {
            get
            {
                foreach (Water w in TokenManager.WaterList)
                {
                    if (Pos.Y - (w.Pos.Y - w.WaterSize.Y) >= 0 && w.Pos.Y - Pos.Y >= 0 && Pos.X > w.Pos.X && w.Pos.X + w.WaterSize.X > Pos.X)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
		/// <summary>
		/// True whenever any plate is followed, including undersides and walls.
		/// </summary>
		public bool IsOnGround
		{
			get
			{
                if (Follow == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
			}
		}
		public bool HasCollisionStep { get { return SkipCollision; } }

        public Obstacle()
        {
            Size = new Vector2(0, 0);
            // Follow is cleared before Dist and relV so their setters only store values.
            Follow = null;
            Dist = 0;
            relV = 0;
            IsSolid = false;
			SkipCollision = false;
        }

        public override void Move()
        {
            if (Follow == null)
            {
                base.Move();
            }
            else
            {
                MoveOnPlate();
            }
        }
        /// <summary>
        /// Advances Dist by relV and resolves running past the ends. Rightward plates hand over to
        /// a rightward neighbour, keeping the leftover distance, and otherwise let go once the
        /// horizontal overshoot exceeds half the width. Example: length 100, width 110, Dist 160
        /// gives d = 60 &gt; 55, so the token detaches and falls. Other plates hand over only to a
        /// grabbable leftward neighbour and only when not vertical; otherwise the token is clamped
        /// at the end and stopped.
        /// </summary>
        void MoveOnPlate()
        {
            Dist += relV;
            float d = Dist - Follow.Length;
            if (d > 0)
            {
                if (Follow.Vec.X > 0)
                {
                    if (Follow.Next != null && Follow.Next.Vec.X > 0)
                    {
                        // Follow changes before Dist so the Dist setter positions the token on the
                        // new plate.
                        Follow = Follow.Next;
                        Dist = d;
                    }
                    else if (d * Follow.Vec.X / Follow.Length > Size.X / 2)
                    {
                        Follow = null;
                        IsUnderGravity = true;
                    }
                }
                else
                {
                    if (Follow.Next != null && Follow.Next.Vec.X < 0 && Follow.Next.IsGrabable && Follow.Vec.X != 0)
                    {
                        Follow = Follow.Next;
                        Dist = d;
                    }
                    else
                    {
                        Dist = Follow.Length;
                        relV = 0;
                    }
                }
            }
            else if (Dist < 0)
            {
                if (Follow.Vec.X > 0)
                {
                    if (Follow.Prev != null && Follow.Prev.Vec.X > 0)
                    {
                        Follow = Follow.Prev;
                        // Dist is negative here, so the token lands that far back from the
                        // previous plate's end; Follow already holds the previous plate.
                        Dist = Follow.Length + Dist;
                    }
                    else if (-(Dist * Follow.Vec.X / Follow.Length) > Size.X / 2)
                    {
                        Follow = null;
                        IsUnderGravity = true;
                    }
                }
                else
                {
                    if (Follow.Prev != null && Follow.Prev.Vec.X < 0 && Follow.Prev.IsGrabable && Follow.Vec.X != 0)
                    {
                        Follow = Follow.Prev;
                        Dist = Follow.Length + Dist;
                    }
                    else
                    {
                        Dist = 0;
                        relV = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Handles contact with in_plate at fraction in_t1 along it. A rightward plate is landed
        /// on, unless the token already follows a wall or underside; in that case the relative
        /// velocity, scaled by (1 - in_t2), is turned into movement along the current plate. A
        /// leftward plate is never attached to: the token is pushed just below it and the velocity
        /// component into it is removed. Vertical plates change nothing.
        /// </summary>
        public virtual void FollowPlate(Plate in_plate, float in_t1, float in_t2) 
		{
			if(in_plate.Vec.X > 0)
			{
				if(Follow != null && Follow.Vec.X <= 0)
				{
                    Vector2 tv = (1 - in_t2) * (V - in_plate.V);
					if(tv.X > 0)
					{
						Dist += tv.Length();
					}
					else if(tv.X < 0)
					{
						Dist -= tv.Length();
					}
					else
					{
						// With no horizontal relative motion on a vertical plate, the plate's
						// direction picks the sign.
						if(Follow.Vec.Y > 0)
							Dist -= tv.Length();
						else if(Follow.Vec.Y < 0)
							Dist += tv.Length();
					}
					relV = 0;
				}
				else
				{
					//for v
                    if ((V - in_plate.V).Y > Constants.ConstDict["GRAVITY"] * 3)
					{
						FollowPlateSoundEffect();
					}
                    
					// Landing plays a sound only when the relative downward speed exceeds three
					// times gravity; Dist is then set from the contact fraction.
					Follow = in_plate;
					Dist = in_plate.Length * in_t1;
					relV = 0;
				}
			}
			else if(in_plate.Vec.X < 0)
			{
                // The extra 0.01 keeps the token clear of the underside; contact points outside
                // the plate are pushed horizontally past its ends.
                if (in_t1 >= 0 && in_t1 <= 1)
                {
                    Pos = in_plate.Start + in_t1 * in_plate.Orientation * in_plate.Length + new Vector2(0, Size.Y) + new Vector2(0, 0.01f);
                }
                else if (in_t1 < 0)
                {
                    Pos = in_plate.Start + new Vector2(-in_t1 * -in_plate.Vec.X, Size.Y);
                }
                else if (in_t1 > 1)
                {
                    Pos = in_plate.End + new Vector2(-(in_t1 - 1) * -in_plate.Vec.X, Size.Y);
                }
                Vector2 e0 = in_plate.Vec;
                Vector2 PV = V - in_plate.V;
                // Projects the relative velocity onto the plate direction. Example: Vec (-100,0)
                // and relative velocity (3,-4) leave (3,0), so the upward motion stops.
                V = in_plate.V + (Dot(e0, PV) / (e0.X * e0.X + e0.Y * e0.Y)) * e0;
			}
		}

		/// <summary>
		/// Picks a landing sound by runtime type; the first match returns. A Player in the
		/// hand-only state during OPENING gets op_fallenhand, any Player outside OPENING gets
		/// player_land, and any other Player during OPENING gets no sound.
		/// </summary>
		public void FollowPlateSoundEffect()
		{
			if(this is Block)
			{
				SoundManager.PlaySE("gimmick_box");
				return;
			}
			if(this is Slime)
			{
				SoundManager.PlaySE("enemy_slime_land");
				return;
			}
			if(this is IronBall)
			{
				SoundManager.PlaySE("enemy_ironball_fall");
				return;
			}
			if(this is Player)
			{
				if(TokenManager.Player.State == PlayerState.HandOnly
				   && EventManager.CurrentEventScriptName == "OPENING")
				{
					SoundManager.PlaySE("op_fallenhand");
					return;
				}
				if(EventManager.CurrentEventScriptName != "OPENING")
				{
					SoundManager.PlaySE("player_land");
					return;
				}
			}
			if(this is Tara)
			{
				SoundManager.PlaySE("boss_tara_land");
				return;
			}
		}

		/// <summary>
		/// On a non-vertical plate, the wall's x is turned into a distance along it. Example:
		/// Start.X 0, Vec (200,100), length about 223.6, x = 100 gives Dist about 111.8, halfway.
		/// Otherwise only the horizontal position and speed change.
		/// </summary>
		public virtual void SetPosByVerticalWall(float x)
		{
			if(Follow != null && Follow.Vec.X != 0.0f)
			{
				Dist = (Follow.Length * (x - Follow.Start.X)) / Follow.Vec.X;
				relV = 0;
			}
			else
			{
				Pos = new Vector2(x, Pos.Y);
				V = new Vector2(0, V.Y);
			}
		}
        /// <summary>
        /// Detaches the token, stops vertical motion and sets its height directly.
        /// </summary>
        public void PushUpPosByVerticalWall(float y)
        {
            Follow = null;
            V = new Vector2(V.X, 0);
            Pos = new Vector2(Pos.X, y);
        }


        /// <summary>
        /// Treats Pos as the centre of a box of Size on both axes. Each product is negative only
        /// when the intervals strictly overlap, so touching edges do not count. Example: this spans
        /// x -5..5; an obs at x 6, width 4, spans 4..8, giving (8+5)*(4-5) &lt; 0, which overlaps
        /// on that axis.
        /// </summary>
        public virtual bool Collision(Obstacle obs)
        {
            if((obs.Pos.X + obs.Size.X / 2 - (this.Pos.X - this.Size.X / 2)) * (obs.Pos.X - obs.Size.X / 2 -(this.Pos.X + this.Size.X / 2)) < 0 &&
			   (obs.Pos.Y + obs.Size.Y / 2 - (this.Pos.Y - this.Size.Y / 2)) * (obs.Pos.Y - obs.Size.Y / 2 -(this.Pos.Y + this.Size.Y / 2)) < 0)
            {
                return true;
            }
            return false;
        }
        protected static float Dot(Vector2 a, Vector2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }
        /// <summary>
        /// Returns how far Pos lies below the surface of the first water that contains it, or -1 if
        /// no water contains it.
        /// </summary>
        public float GetCurrentDepth()
        {
            foreach (Water water in TokenManager.WaterList)
            {
                if (Pos.Y - (water.Pos.Y - water.WaterSize.Y) >= 0 &&
                    water.Pos.Y - Pos.Y >= 0 &&
                    Pos.X > water.Pos.X &&
                    water.Pos.X + water.WaterSize.X > Pos.X)
                {
                    return Pos.Y - (water.Pos.Y - water.WaterSize.Y);
                }
            }
            return -1;
        }
    }
}
