/*
 * Describes one hit box owned by an actor: an offset from the owner, a size, a power, and an
 * effective flag. Only Disable changes the flag, and nothing in this class sets it back to true.
 */
using Microsoft.Xna.Framework;

namespace GALVOTEC.Token
{
    class Attack
    {
        private Vector2 mPosRelative;//攻撃判定の相対的な位置[px]（オーナーに対して）
        private Vector2 mSize;//攻撃判定のサイズ[px]
        private int mAttackPower;//攻撃の威力
        private bool mIsEffective;//この攻撃判定が有効かどうか（ダメージを与えたら無効であるべき）
        private Actor mOwner;//この攻撃判定のオーナー（攻撃をした側）

        public Vector2 PosRelative
        {
            get { return mPosRelative; }
            protected set { mPosRelative = value; }
        }
        public Vector2 Size
        {
            get { return mSize; }
            protected set { mSize = value; }
        }
        public int AttackPower
        {
            get { return mAttackPower; }
            protected set { mAttackPower = value; }
        }
        public bool IsEffective
        {
            get { return mIsEffective; }
            protected set { mIsEffective = value; }
        }
        public Actor Owner
        {
            get { return mOwner; }
            protected set { mOwner = value; }
        }

        /// <summary>
        /// Every new attack starts effective. The position is stored relative to the owner, not as
        /// a world position.
        /// </summary>
        public Attack(float relx, float rely, float w, float h, int power, Actor owner)
        {
            PosRelative = new Vector2( relx, rely);
            Size = new Vector2(w, h);
            AttackPower = power;
            Owner = owner;
            IsEffective = true;
        }

        public void Disable()
        {
            IsEffective = false;
        }
    }
}
