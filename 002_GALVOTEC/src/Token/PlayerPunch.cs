/*
 * Fires the player's rocket punch: a weapon that starts 18 px above the player, moves horizontally
 * at PLAYER_PUNCH_SPEED in the player's facing direction and loops its RUN animation. Each Rootine
 * counts one frame. Once the count passes PLAYER_PUNCH_REMAIN converted from ms to frames, the
 * punch tells the player it has returned and dies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using GALVOTEC.Resource;
using GALVOTEC.Input;

namespace GALVOTEC.Token
{
    /// <summary>
    /// プレイヤーのロケットパンチ
    /// </summary>
    class PlayerPunch : Weapon
    {
        private int mFrame;

        public PlayerPunch(Player player)
            : base()
        {
            this.Pos = player.Pos + new Vector2(0f, -18f);
            this.Texture = ImgManager.Texture[ImgName.player_punch];
            if (player.IsFacingRight)
                this.TexturePos = new Vector2(-108f, -142f);
            else
                this.TexturePos = new Vector2(-112f, -142f);
            this.Size = new Vector2(66f, 48f);
            this.Turn(player.IsFacingRight);
            float vx = Constants.ConstDict["PLAYER_PUNCH_SPEED"];
            vx *= (this.IsFacingRight) ? +1 : -1;
            this.V = new Vector2(vx, 0f);
            this.AttackPower = (int)Constants.ConstDict["PLAYER_PUNCH_POWER"];

            this.AnimeCont = AnimeLibrary.ContainerList["player_punch"];
            this.SetAnime("RUN", -1);
        }

        public override void Rootine()
        {
            this.mFrame++;
            // Example: 1000 ms at FPS 60 is 60 frames, so the punch ends on frame 61.
            if (this.mFrame > Constants.ConstDict["PLAYER_PUNCH_REMAIN"] * Constants.ConstDict["FPS"] / 1000f)
            {
                TokenManager.Player.ReturnOfRocketPunch();
                Die();
            }
        }
    }
}
