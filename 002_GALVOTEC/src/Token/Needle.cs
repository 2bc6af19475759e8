/*
 * A fixed, undefeatable spike whose facing is chosen by one character: 'n', 's', 'e' or 'w'. The
 * constructor places a 30-pixel-thick hitbox along one side of a 64-pixel cell and records a
 * rotation for it. Draw ignores the hitbox and draws the texture at mPosForDraw, rotated about its
 * centre. Any other character skips all Pos, Size, TexturePos and rotation assignments.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    class Needle : Enemy
    {
        float mRotation;
        Vector2 mPosForDraw;

        public Needle(float x, float y, char news)
        {
            float _thickness = 30.0f;
            float _longness = 64.0f;

            Texture = ImgManager.Texture[ImgName.needle];
            IsUnderGravity = false;
            
            MaxLife = 1;
            CurrentLife = MaxLife;
            
            TouchDamage = (int)Constants.ConstDict["NEEDLE_TOUCH_DAMAGE"];
            Depth = 0.38f;
            IsDefeatable = false;
            
            // The draw point is 32 pixels above y. Draw uses origin (32, 32), so the 64-pixel
            // texture is centred there in every direction.
            mPosForDraw = new Vector2(x, y-32);
            switch(news)
            {
                case 'n':
                    // For 'n', Pos.Y is y - 34 (64 - 30), which moves the 30-pixel hitbox to the
                    // top of the cell. The sprite is turned by π.
                    Pos = new Vector2(x, y - _longness + _thickness);
                    TexturePos = new Vector2(-32, -_thickness);
                    Size = new Vector2(_longness, _thickness);
                    mRotation = (float)Math.PI;
                    break;

                case 's':
                    Pos = new Vector2(x, y);
                    TexturePos = new Vector2(-32, -64);
                    Size = new Vector2(_longness, _thickness);
                    mRotation = 0;
                    break;

                case 'e':
                    // For 'e', Pos.X is x + 17 (32 - 15), which puts the 30-pixel-wide strip
                    // against the right edge of the cell.
                    Pos = new Vector2(x + 32 - _thickness / 2, y);
                    TexturePos = new Vector2(-64 + _thickness / 2, -64);
                    Size = new Vector2(_thickness, _longness);
                    mRotation = (float)Math.PI * 3 / 2;
                    break;

                case 'w':
                    // For 'w', Pos.X is x - 17, the mirror of 'e', against the left edge.
                    Pos = new Vector2(x - 32 + _thickness / 2, y);
                    TexturePos = new Vector2(-_thickness/2, -64);
                    Size = new Vector2(_thickness, _longness);
                    mRotation = (float)Math.PI/2;
                    break;
            }
        }

        public override void Draw(SpriteBatch in_batch)
        {
            //カメラ座標
            Vector2 cpos = TokenManager.Camera.Drawbase;
            in_batch.Draw( Texture, new Vector2((int)(mPosForDraw - cpos).X, (int)(mPosForDraw - cpos).Y), null, Color.White, mRotation,
                new Vector2(32, 32), 1.0f, SpriteEffects.None, Depth);
        }
    }
}
