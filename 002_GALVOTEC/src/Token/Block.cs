/*
 * Defines a 110x110 box obstacle that falls, can be pushed or carried, floats in water and can be
 * broken. On construction it builds four plates around its outline through TokenManager, so other
 * tokens can stand on it or bump into it. Its Pos and V setters drag those plates along, so the
 * outline stays on the box as it moves. Breaking it spawns fragments, removes the plates from the
 * shared plate list, has the player re-check its plate, and kills the token.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    /// <summary>
    /// 可推动可捡起的方块
    /// </summary>
    class Block : Obstacle
    {
        bool m_Float;
        bool m_Movable;
        /// <summary>
        /// Start of the chain of four linked plates built from the outline; the Pos and V setters
        /// and Break walk it through Next three times.
        /// </summary>
        Plate FirstPlate;
        float PrevDepth;

		/// <summary>
		/// Moves each plate to the corner given for it in the constructor's outline: bottom-left,
		/// top-left, top-right and bottom-right around the bottom-centre position.
		/// </summary>
		public override Vector2 Pos
		{
			protected set
			{
				base.Pos = value;
				if(FirstPlate != null)
				{
					Plate p = FirstPlate;
					p.MoveTo(new Vector2(value.X - Size.X / 2, value.Y));
					p = p.Next;
					p.MoveTo(new Vector2(value.X - Size.X / 2, value.Y - Size.Y));
					p = p.Next;
					p.MoveTo(new Vector2(value.X + Size.X / 2, value.Y - Size.Y));
					p = p.Next;
					p.MoveTo(new Vector2(value.X + Size.X / 2, value.Y));
				}
			}
		}
		public override Vector2 V
		{
			protected set
			{
				base.V = value;
                if (FirstPlate != null)
                {
                    Plate p = FirstPlate;
                    for (int i = 0; i < 4; i++)
                    {
                        p.SetV(value);
                        p = p.Next;
                    }
                }
			}
		}
        public bool IsFloat
        {
            get { return m_Float; }
            protected set { m_Float = value; }
        }
        public bool IsMovable
        {
            get { return m_Movable; }
            protected set { m_Movable = value; }
        }

        /// <summary>
        /// Texture by flags: carriable and floating uses block, carriable and not floating uses
        /// block_no_float, and any block that cannot be carried uses block_float.
        /// </summary>
        public Block(float in_x, float in_y, bool grabable, bool floatable)
        {
            // Set before Pos and V so their setters skip the plates, which do not exist yet.
            FirstPlate = null;
            Pos = new Vector2(in_x, in_y);
            V = new Vector2(0f, 0f);
            if(grabable && floatable == true)
                Texture = ImgManager.Texture[ImgName.block];
            else if(grabable && floatable == false)
                Texture = ImgManager.Texture[ImgName.block_no_float];
            else
                Texture = ImgManager.Texture[ImgName.block_float];
            // The offset of minus half the width and minus the full height makes Pos the bottom
            // centre of the sprite.
            TexturePos = new Vector2(-55, -110);
            Depth = 0.4f;
            Size = new Vector2(110, 110);
            IsUnderGravity = true;
            IsSolid = true;
            IsFloat = floatable;
            IsMovable = grabable;

            LinkedList<Plot> PlotList = new LinkedList<Plot>();
            PlotList.AddLast(new Plot(new Vector2(in_x - Size.X / 2, in_y), false));
            PlotList.AddLast(new Plot(new Vector2(in_x - Size.X / 2, in_y - Size.Y), false));
            PlotList.AddLast(new Plot(new Vector2(in_x + Size.X / 2, in_y - Size.Y), false));
            PlotList.AddLast(new Plot(new Vector2(in_x + Size.X / 2, in_y), false));
            // The first corner is repeated to close the square, so the plot list yields four
            // edges.
            PlotList.AddLast(new Plot(new Vector2(in_x - Size.X / 2, in_y), false));
            FirstPlate = TokenManager.GeneratePlates(PlotList);
        }

        /// <summary>
        /// On a plate, the push becomes speed along that plate. In the air, it replaces the whole
        /// velocity with a horizontal one, dropping any vertical speed, and the player's grab is
        /// released.
        /// </summary>
        public void PushByPlayer(float in_relv)
        {
            // 如果已经在Plate上跟随，则更改relv的速度
            if (Follow != null)
            {
                relV = in_relv;
            }
            // 如果在空中，则直接改变速度
            else
            {
                V = new Vector2(in_relv, 0);
                // 方块在被推动的时候应该松开
                TokenManager.Player.ReleaseGrab();
            }
        }
        public void Released()
        {
            // 在Plate上跟随，则更改relv的速度
            if (Follow != null)
            {
                relV = 0;
            }
            // 如果在空中，则直接改变速度
            else
            {
                V = new Vector2(0, 0);
            }
        }
        /// <summary>
        /// Called each frame while in water. Depth is how far the bottom sits below the surface, or
        /// -1 outside water. Buoyancy grows with the submerged share of the height, and water
        /// resistance opposes vertical motion.
        /// </summary>
        public void Float()
        {
            float depth = GetCurrentDepth();
			// The water sound plays only on the frame the block first enters water; PrevDepth
			// starts at 0.
			if(PrevDepth <= 0 && depth > 0)
			{
				SoundManager.PlaySE("effect_block_waterfall");
			}
			PrevDepth = depth;

            // 如果完全浸没，则加上浮力
            if (depth > Size.Y)
            {
                V -= new Vector2(0, Constants.ConstDict["BLOCK_BUOYANCY"]);
            }
            else if (depth > 0)
            {
                // Partial buoyancy scales with the submerged share of the height; for example,
                // depth 55 of 110 gives half the full force.
                V -= new Vector2(0, Constants.ConstDict["BLOCK_BUOYANCY"] * depth / Size.Y);
            }

            if (depth > 0)
            {
                // 粘滞力计算公式: (系数)* v?
                float resist = Constants.ConstDict["BLOCK_WATER_RESIST"] * V.Y * V.Y;
                if (resist < 0.001)
                {
                    // 简化计算取值范围
                    float d = Constants.ConstDict["GRAVITY"] / Constants.ConstDict["BLOCK_BUOYANCY"] * Size.Y;
                    // When the block is moving up slowly and is less than one pixel deeper than d,
                    // it is snapped to depth d and stopped, so it rests instead of bobbing.
                    if(depth > d && depth - d < 1 && V.Y < 0)
                    {
                        Pos = new Vector2(Pos.X, Pos.Y + d - depth);
                        V = new Vector2(0, 0);
                    }
                }
                else
                {
                    // Resistance is always applied against the current vertical direction.
                    if (V.Y > 0)
                        V -= new Vector2(0, resist);
                    else
                        V += new Vector2(0, resist);
                }
            }
        }

        public void Break()
        {
            SoundManager.PlaySE("effect_blockbreak");
            //方块下面一点（接触面方向）
            TokenManager.ParticleList.AddLast(new Particle(Pos.X,
                (int)(Pos.Y - Size.Y * 0.7),
                4, -9, 13, 78, 95, 0.27f, ImgName.effect_blockbreak, "", "effect_blockbreak", "PATTERN1", 1, gravity: true));

            // Five fragments with different patterns start 70% of the height above the bottom.
            TokenManager.ParticleList.AddLast(new Particle(Pos.X,
                (int)(Pos.Y - Size.Y * 0.7),
                -1, -11, -15, 94, 45, 0.27f, ImgName.effect_blockbreak, "", "effect_blockbreak", "PATTERN2", 1, gravity: true));

            TokenManager.ParticleList.AddLast(new Particle(Pos.X,
                (int)(Pos.Y - Size.Y * 0.7),
                -3, -5, -5, 48, 66, 0.28f, ImgName.effect_blockbreak, "", "effect_blockbreak", "PATTERN3", 1, gravity: true));

            TokenManager.ParticleList.AddLast(new Particle(Pos.X,
                (int)(Pos.Y - Size.Y * 0.7),
                3, -5, 5, 75, 64, 0.29f, ImgName.effect_blockbreak, "", "effect_blockbreak", "PATTERN4", 1, gravity: true));

            TokenManager.ParticleList.AddLast(new Particle(Pos.X,
                (int)(Pos.Y - Size.Y * 0.7),
                -3, -8, -13, 56, 65, 0.27f, ImgName.effect_blockbreak, "", "effect_blockbreak", "PATTERN5", 1, gravity: true));

            // The four plates leave the shared list before the player checks its plate, so that
            // check already sees them gone.
            TokenManager.PlateList.Remove(FirstPlate);
            TokenManager.PlateList.Remove(FirstPlate.Next);
            TokenManager.PlateList.Remove(FirstPlate.Next.Next);
            TokenManager.PlateList.Remove(FirstPlate.Next.Next.Next);
            TokenManager.Player.CheckPlateExist();
            Die();
        }
    }
}
