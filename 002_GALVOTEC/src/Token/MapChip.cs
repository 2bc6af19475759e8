/*
 * Represents one map tile: a fixed position, a source square in the mapchip texture chosen by a
 * two-character code, and a draw depth. Draw shifts the position by the camera and tints the tile
 * grey while a thunder order runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GALVOTEC.Token {
	// マップチップクラス
	internal class MapChip {
		// フィールド変数の宣言
		// マップチップの座標（左上の座標を原点とした時、マップチップの左上の座標）
		Vector2 mPos;
		// テクスチャでの座標
		Vector2 mPosInTexture;
		// マップチップの描画する深度
		float mDepth;

		// プロパティ
		public Vector2 Pos {
			get {
				return this.mPos;
			}
		}

		public Vector2 PosInTexture {
			get {
				return this.mPosInTexture;
			}
		}

		public float Depth {
			get {
				return this.mDepth;
			}
		}

		// コンストラクタ
		// 引数：
		// x,yは、画像の左上のピクセル座標を基準として、そこからどのくらい離れているか
		// no：画像の切り抜き文字列
		// depth：描画する深度
		public MapChip(float x, float y, string no, float depth) {
			mPos = new Vector2(x, y);
			mDepth = depth;
			// The second character of the code picks the column (X) and the first picks the row
			// (Y), so the code needs at least two characters. For example, "1a" gives X = 10 ×
			// SPRITE_SIZE and Y = 1 × SPRITE_SIZE.
			mPosInTexture = new Vector2(CharToPos(Convert.ToChar(no.Substring(1, 1))),
				CharToPos(Convert.ToChar(no.Substring(0, 1)))
				);
		}

		// 文字をテクスチャ上の座標に変換するメソッド
		// 引数：0-9またはa-zの文字
		// 戻り値：テクスチャ上のピクセル座標
		public static float CharToPos(char input) {
			// '0'–'9' map to cells 0–9 and 'a'–'z' to cells 10–35; for example, 'c' is 10 + (99 −
			// 97) = 12 cells.
			if (Char.IsDigit(input)) {
				return (input - 48) * Constants.ConstDict["SPRITE_SIZE"];
			} else {
				return (10 + (input - 97)) * Constants.ConstDict["SPRITE_SIZE"];
			}
		}

		// 描画メソッド
		public void Draw(SpriteBatch in_batch) {
			// relpos is the screen's top-left corner in map coordinates, with the camera taken as
			// the screen centre. For example, camera (800, 450) on a 1280×720 screen gives (160,
			// 90), so a tile at (200, 100) draws at (40, 10).
			Vector2 relpos = TokenManager.Camera.Pos
				- new Vector2(Constants.ConstDict["SCREEN_WIDTH"] / 2,
					Constants.ConstDict["SCREEN_HEIGHT"] / 2);

			Color color = Color.White;

			if (TokenManager.Thunder != null && TokenManager.Thunder.HasOrder) {
				byte gray = (byte)(255 * TokenManager.Thunder.PassedRate);
				color = new Color(gray, gray, gray);
			}

			in_batch.Draw(GALVOTEC.Resource.ImgManager.Texture[GALVOTEC.Resource.ImgName.mapchip],
				Pos - relpos,
				new Rectangle((int)PosInTexture.X,
					(int)PosInTexture.Y,
					(int)Constants.ConstDict["SPRITE_SIZE"],
					(int)Constants.ConstDict["SPRITE_SIZE"]),
				color,
				0,
				new Vector2(0, 0),
				1,
				SpriteEffects.None,
				this.mDepth);
		}
	}
}
