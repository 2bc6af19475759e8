/*
 * A web projectile that flies at a given velocity without gravity. When Follow is set it becomes a
 * flat floor trap. Touching the player while not yet caught slows them, drops its damage to zero
 * and turns it into a catch that follows the player until the slow ends. A web that never meets
 * the player dies after TARA_WEB_REMAINTIME, counted in both the flying and floor states.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    class Web : Enemy
    {
        enum WebState
        {
            Shot,
            Floor,
            Catch
        }
        /// <summary>
        /// State is never assigned in the constructor, so it starts as Shot, the first enum value.
        /// </summary>
        WebState State;

        int TimerCount;

        public Web(float x, float y, float vx, float vy, bool right)
        {
            Pos = new Vector2(x, y);
            V = new Vector2(vx, vy);
            Turn(right);
            
            Texture = ImgManager.GetTexture(ImgName.boss_web);            
            TexturePos = new Vector2(-34, -48);
            Size = new Vector2(41, 36);
            
            IsUnderGravity = false;
            IsSolid = true;
            IsDefeatable = false;
            MaxLife = 1;
            CurrentLife = MaxLife;
            TouchDamage = (int)Constants.ConstDict["TARA_WEB_TOUCH_DAMAGE"];

            AnimeCont = AnimeLibrary.ContainerList["boss_web"];
            SetAnime("SHOT", -1);
        }

        public override void Rootine()
        {
            base.Rootine();

            // Landing is detected by Follow becoming non-null. The web then switches to a wide,
            // flat hitbox.
            if (State == WebState.Shot && Follow != null)
            {
                SoundManager.PlaySE("weapon_web_land");
                State = WebState.Floor;
                SetAnime("FLOOR", -1);
                TexturePos = new Vector2(-31, -63);
                Size = new Vector2(50, 16);
            }

            if (State != WebState.Catch && Collision(TokenManager.Player))
            {
                SoundManager.PlaySE("enemy_slime_attach");

                // Clearing Follow, zeroing damage and making the web non-solid let it move with
                // the player without hurting them again.
                Follow = null;
                State = WebState.Catch;
                TouchDamage = 0;
                TexturePos = new Vector2(-31, -63);
                SetAnime("CATCH", -1);
                IsSolid = false;

                TokenManager.Player.Slow();
            }
            else if (State == WebState.Catch)
            {
                // The web copies the player's position every frame and dies once Player.StatusSlow
                // is false.
                Pos = TokenManager.Player.Pos;
                if (!TokenManager.Player.StatusSlow)
                {
                    Die();
                }
            }
            else
            {
                //プレイヤーに出会わなかったので、一定時間で消去
                if (TimerCount++ == (int)(Constants.ConstDict["TARA_WEB_REMAINTIME"] / 1000 * Constants.ConstDict["FPS"]))
                {
                    // TimerCount starts at 0. With TARA_WEB_REMAINTIME 5000 at FPS 60, the web
                    // dies on its 301st uncaught frame.
                    Die();
                }
            }
        }
    }
}
