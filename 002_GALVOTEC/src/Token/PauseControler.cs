/*
 * Toggles a global pause flag when the start key reads 1 and draws the pause image near the screen
 * centre while paused. Other code is expected to read IsPause.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Input;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    static class PauseControler
    {
        static bool mIsPause;
        public static bool IsPause { get { return mIsPause; } private set { mIsPause = value; } }

        public static void CheckPauseInput()
        {
            if (KeyManager.KeyState[KeyName.keyStart] == 1)
            {
                IsPause = !IsPause;
                SoundManager.PlaySE("gimmick_pause");
            }
        }

        public static void Draw(SpriteBatch in_batch)
        {
            if (!IsPause) { return; }

            // The pause image is drawn at depth 0, offset left 68 and up 30 from the screen
            // centre, without camera offset.
            in_batch.Draw(
                ImgManager.Texture[ImgName.pause],
                new Vector2(Constants.ConstDict["SCREEN_WIDTH"] / 2 - 68, Constants.ConstDict["SCREEN_HEIGHT"] / 2 - 30), null,
                Color.White, 0, new Vector2(0, 0), 1f, SpriteEffects.None, 0f);
        }
    }
}
