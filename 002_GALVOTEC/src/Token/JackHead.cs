/*
 * Defines a one-hit enemy that flies straight at the player at speed 3. It is aimed on creation
 * and re-aimed on every frame that it is near a plate's line. It starts its sound when created.
 */
using System;
using Microsoft.Xna.Framework;
namespace GALVOTEC.Token {
    // 精霊ジャックランタン頭：プレヤーに近づいて、体当たりをする
    class JackHead : Enemy {
        public JackHead(float x, float y, bool right) {
            Pos = new Vector2(x, y);
            Turn(right);
            Size = new Vector2(42, 39);
            MaxLife = 1;
            CurrentLife = MaxLife;
            TouchDamage = (int)Constants.ConstDict["JACK_HEAD_DAMAGE"];
            Texture = Resource.ImgManager.Texture[Resource.ImgName.enemy_jack_head];
            AnimeCont = AnimeLibrary.ContainerList["enemy_jack_head"];
            SetAnime("STAY");
            IsSolid = true;
            Vector2 displacement = TokenManager.Player.Pos - Pos;
            displacement.Normalize();
            // The unit vector toward the player times 3 gives a speed of 3 per frame whatever the
            // distance.
            V = displacement * 3;
            TackleResist = false;
            SoundCue = SoundManager.PlaySE("enemy_jack_head");
        }
        public override void Turn(bool right) {
            base.Turn(right);
            if (right) //画像の移動
            {
                TexturePos = new Vector2(-102, -132);
            }
            else {
                TexturePos = new Vector2(-99, -132);
            }
        }
        public override void Rootine() {
            base.Rootine();
            Plate plate = DetectNearPlate();
            if (plate != null) {
                Vector2 displacement = TokenManager.Player.Pos - Pos;
                displacement.Normalize();
                V = displacement * 3;
            }
        }
        //プレートが近いかどうか,近ければプレートを代入する
        Plate DetectNearPlate() {
            foreach (Plate plate in TokenManager.PlateList) {
                // The squared distance to Start minus the squared projection of that offset on Vec
                // (divided by Length) is the squared distance to the plate's line when Length is
                // Vec's length. A result under 30 means within about 5.5. The line is unbounded,
                // so a point past a plate's ends can still match, and the first match in list
                // order is returned.
                if (Math.Pow((Pos - plate.Start).Length(), 2) - Math.Pow(((Pos - plate.Start).X * plate.Vec.X + (Pos - plate.Start).Y * plate.Vec.Y) / plate.Length, 2) < 30) {
                    return plate;
                }
            }
            return null;
        }
    }
}
