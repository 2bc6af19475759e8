/*
 * Base class for damaging projectiles. Each one starts effective with draw depth 0.45, and any
 * collision the Actor check reports sets IsEffective to false while still returning true. Only the
 * class and its subclasses can set AttackPower and IsEffective.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using GALVOTEC.Resource;
using GALVOTEC.Input;

namespace GALVOTEC.Token
{
    class Weapon : Actor
    {
        private bool mIsEffective; // trueなら有効
        public bool IsEffective
        {
            get { return mIsEffective; }
            protected set { mIsEffective = value; }
        }

        private int mAttackPower;
        public int AttackPower
        {
            get { return mAttackPower; }
            protected set { mAttackPower = value; }
        }

        public Weapon()
            : base()
        {
            this.IsEffective = true;
            this.Depth = 0.45f;
        }

        public override bool Collision(Actor actor)
        {
            if (base.Collision(actor))
            {
                IsEffective = false;
                return true;
            }
            return false;
        }

    }
}
