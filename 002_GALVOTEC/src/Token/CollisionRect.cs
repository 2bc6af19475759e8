/*
 * Holds one actor hit rectangle as a position and a size, both Vector2 values set by the
 * constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GALVOTEC.Token
{
    /// <summary>
    /// Actorの当たり判定矩形の構造体。
    /// </summary>
    struct CollisionRect
    {
        public Vector2 Pos;
        public Vector2 Size;
        public CollisionRect(Vector2 pos, Vector2 size)
        {
            this.Pos = pos;
            this.Size = size;
        }
    }
}
