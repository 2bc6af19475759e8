/*
 * A static HUD drawer for the player's life and body state. Initialize loads the textures, fixes
 * the screen position and creates a Soul, so it must run before Draw. Draw does nothing while
 * there is no player. Otherwise it advances and draws the Soul, then draws the base box, the lens,
 * and a state icon cut from a strip. Next it draws an outline and a life bar that both grow
 * leftward from Pos one pixel per column, and finally a left cap. Shake has an empty body.
 */
#region using
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    static class Gauge
    {
        static Texture2D hp_base;
        static Texture2D hp_outline;
        static Texture2D hp_bar;
        static Texture2D hp_lens;
        static Texture2D hp_state;
        static Texture2D hp_left;
        static Vector2 Pos;
        static Soul mSoul;

        public static void Initialize()
        {         
            
            hp_bar = ImgManager.Texture[ImgName.hp_bar];
            hp_lens = ImgManager.Texture[ImgName.hp_lens];
            hp_base = ImgManager.Texture[ImgName.hp_base];
            hp_outline = ImgManager.Texture[ImgName.hp_outline];
            hp_state = ImgManager.Texture[ImgName.hp_state];
            hp_left = ImgManager.Texture[ImgName.hp_left];

            // These are fixed screen coordinates. The Soul sits 48 and 40 pixels right and below
            // Pos.
            Pos = new Vector2(700, 500);
            mSoul = new Soul(748, 540);
        }

        public static void Draw(SpriteBatch spriteBatch)
        {
            if (TokenManager.Player == null)
            {
                return;
            }

            //画像の切り出し
            Rectangle src;
            src = new Rectangle();

            
            // The Soul's frame is advanced inside Draw, so its animation steps once per Draw call.
            mSoul.UpdateFrame();
            mSoul.Draw(spriteBatch);
            
            //box
            spriteBatch.Draw(hp_base, Pos, null, Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.1f);
            //lens
            spriteBatch.Draw(hp_lens, Pos + new Vector2(21, 12), null, Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.08f);
            //プレイヤーの状態

            switch (TokenManager.Player.State)
            {
                // Each state picks a 48x24 cell from the state strip. For any other state, src
                // keeps the zero-sized rectangle created above.
                case PlayerState.HandOnly:
                    src = new Rectangle(0,0,48,24);
                    break;
                case PlayerState.FootOnly:
                    src = new Rectangle(48,0,48,24);
                    break;
                case PlayerState.All:
                    src = new Rectangle(96,0,48,24);
                    break;
            }
            spriteBatch.Draw(hp_state, Pos + new Vector2(6, 62), src, Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.07f);

            // This is life points per pixel. With MaxLife 1000 and a balance of 5, the outline is
            // 200 copies drawn from X 700 leftward to 501, and a CurrentLife of 400 gives 80 bar
            // columns.
            float balance = Constants.ConstDict["LIFEPOINT_PER_PIXEL"];
            //Outline
            for (int i = 0; i < (int)(TokenManager.Player.MaxLife / balance); i++)
            {
                spriteBatch.Draw(hp_outline, Pos - new Vector2(i, 0), null, Color.White,0, new Vector2(0, 0), 1, SpriteEffects.None,0.1f);
            }

            //hp
            for (int i = 0; i < (int)(TokenManager.Player.CurrentLife / balance); i++)
            {
                spriteBatch.Draw(hp_bar, Pos - new Vector2(i, 0), null, Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.09f);
            }

            //left
            spriteBatch.Draw(hp_left, Pos - new Vector2((int)(TokenManager.Player.MaxLife / balance) + 60, 0), null, Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.1f);
            
        }

        public static void Shake()
        {
        }
    }
}
