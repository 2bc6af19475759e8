/*
 * Defines a small enemy that swims horizontally at FISH_SPEED and reverses when a slanted plate
 * lies just ahead. While it swims, Rootine checks each plate that crosses the fish's centre
 * height. If the crossing point is in front of it and within FISH_TURNDISTANCE, the fish stops and
 * plays TURN once. When that animation ends, it flips its facing, sets the speed for the new
 * direction and resumes SWIM.
 */
using Microsoft.Xna.Framework;
namespace GALVOTEC.Token
{
    // 精霊シャーク：原生魚もどきの雑魚。プレートの終端を見つけると、折り返す
    class Fish : Enemy
    {
        public Fish(float x, float y , bool right)
        {
            Pos = new Vector2(x, y);
            Turn(right);
            Size = new Vector2(48, 39);
            MaxLife = (int)Constants.ConstDict["FISH_LIFE"];
            CurrentLife = MaxLife;
            TouchDamage = (int)Constants.ConstDict["FISH_TOUCH_DAMAGE"];
            Texture = Resource.ImgManager.Texture[Resource.ImgName.enemy_fish];
            AnimeCont = AnimeLibrary.ContainerList["enemy_fish"];
            int sign = IsFacingRight ? 1 : -1;
            V = new Vector2(sign * Constants.ConstDict["FISH_SPEED"], 0);
            SetAnime("SWIM");
        }
        public override void Turn(bool right)
        {
            base.Turn(right);
            if (right) //画像の移動
            {
                // The sprite offset differs by one pixel between the two facings.
                TexturePos = new Vector2(-51, -73);
            }
            else
            {
                TexturePos = new Vector2(-50, -73);
            }
        }
        public override void Rootine()
        {
            base.Rootine();
            // No turning decisions are made while stunned.
            if (StunTime > 0) { return; }
            // A LoopNum other than -1 is read as the counted TURN animation running; once it
            // finishes, the fish reverses.
            if (LoopNum != -1)
            {
                if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
                {
                    Turn(!IsFacingRight);
                    int sign = IsFacingRight ? 1 : -1;
                    V = new Vector2(sign * Constants.ConstDict["FISH_SPEED"], 0);
                    SetAnime("SWIM");
                }
            }
            else
            {
                foreach (Plate plate in TokenManager.PlateList)
                {
                    // Skips plates whose two ends lie on the same side of the fish's centre
                    // height; Pos is the bottom, so the centre is at Pos.Y - Size.Y / 2.
                    if ((plate.Start.Y - Pos.Y + Size.Y / 2) * (plate.End.Y - Pos.Y + Size.Y / 2) > 0)
                    { continue; }
                    if (plate.Vec.Y < 0 && IsFacingRight) //上向き
                    {
                        // X where a rising plate crosses the centre height, found by stepping
                        // along Vec from Start; length is that point's distance ahead of the
                        // fish's right edge.
                        float length = plate.Start.X + plate.Vec.X * (plate.Start.Y - (Pos.Y - Size.Y / 2)) / -(plate.Vec.Y);
                        length = length - (Pos.X + Size.X / 2);
                        // Only a crossing in front and closer than FISH_TURNDISTANCE starts the
                        // turn, and zeroing V holds the fish still while it plays.
                        if (length < Constants.ConstDict["FISH_TURNDISTANCE"] && length > 0)
                        {
                            V = new Vector2(0, 0);
                            SetAnime("TURN", 1);
                        }
                    }
                    else if (plate.Vec.Y > 0 && !IsFacingRight) //下向き
                    {
                        // The mirrored case for a falling plate: the crossing is found from End,
                        // and length is its distance behind the fish's left edge.
                        float length = plate.End.X - plate.Vec.X * (plate.End.Y - (Pos.Y - Size.Y / 2)) / (plate.Vec.Y);
                        length = Pos.X - Size.X / 2 - length;
                        if (length < Constants.ConstDict["FISH_TURNDISTANCE"] && length > 0)
                        {
                            V = new Vector2(0, 0);
                            SetAnime("TURN", 1);
                        }
                    }
                }
            }
        }
    }
}
