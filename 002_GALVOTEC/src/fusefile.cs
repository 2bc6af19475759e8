using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GALVOTEC {

	// DebugManagerクラス：デバッグ用の機能を提供
	internal static class DebugManager {
		private static Microsoft.Xna.Framework.Input.KeyboardState prev = Microsoft.Xna.Framework.Input.Keyboard.GetState();
		private static bool mDebugMode = false;
		private static bool mDrawOutline = false;
		private static bool mPowerMax = false;
		private static bool mPlayerInvincible = false;

		// デバッグモードフラグのプロパティ
		public static bool DebugMode {
			get => mDebugMode;
			private set {
				mDebugMode = value;
			}
		}

		// アウトライン描画フラグのプロパティ
		public static bool DrawOutline {
			get { return mDrawOutline; }
			private set { mDrawOutline = value; }
		}

		// プレイヤーの力最大フラグのプロパティ
		public static bool PowerMax {
			get { return mPowerMax; }
			private set { mPowerMax = value; }
		}

		// プレイヤーの無敵フラグのプロパティ
		public static bool PlayerInvincible {
			get { return mPlayerInvincible; }
			private set { mPlayerInvincible = value; }
		}

		// デバッグモードの有効化
		public static void EnableDebugMode() {
			// デバッグモードを有効にする
			DebugMode = true;
			return;
		}

		// プレイヤーの力を最大に
		private static void TogglePlayerPower() {
			// プレイヤーの力を最大/最小にする
			PowerMax = !PowerMax;
		}

		// プレイヤーの無敵モードの切り替え
		private static void TogglePlayerInvincible() {
			// プレイヤーの無敵状態を切り替え
			PlayerInvincible = !PlayerInvincible;
		}

		// ライフを最大に
		private static void HealPlayerLife() {
			// プレイヤーが存在していない場合は何もしない
			if (Token.TokenManager.Player == null) return;
			// プレイヤーの体力を最大まで回復
			Token.TokenManager.Player.Heal(Token.TokenManager.Player.MaxLife);
		}

		// 定数のリロード
		private static void ReloadConstants() {
			// 定数をリロード
			Constants.Close();
			// Constants are closed before they are reinitialised, so the reload starts from a
			// fresh table.
			Constants.Initialize();
		}

		// フラグのリロード
		private static void ReloadFlags() {
			// フラグをリロード
			Flags.Initialize();
			// セーブデータからロードする
			Flags.LoadSaveData("script/data.txt", "script/flag.txt");
		}

		// Outline表示機能の切り替え
		private static void ToggleDrawMethod() {
			// アウトライン描画の有効/無効を切り替え
			DrawOutline = !DrawOutline;
		}

		private static void CreateTaraChang() {
			// The enemy is added directly to the live list at a fixed position.
			Token.TokenManager.EnemyList.AddLast(new Token.Tara(350, 800, false));
		}

		// デバッグ用のキー入力を確認する関数
		public static void CheckOrder() {
			// 現在のキーボードの状態を取得
			var kbState = Microsoft.Xna.Framework.Input.Keyboard.GetState();

			// This is an else-if chain, so only the first newly pressed key in this order acts in
			// a given frame.
			if (kbState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.P) &&
				prev.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.P) != true) {
				TogglePlayerPower();
			} else if (kbState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.I) &&
				prev.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.I) != true) {
				TogglePlayerInvincible();
			} else if (kbState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.H) &&
				prev.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.H) != true) {
				HealPlayerLife();
			} else if (kbState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.F) &&
				prev.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.F) != true) {
				ReloadFlags();
			} else if (kbState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.G) &&
				prev.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.G) != true) {
				ReloadConstants();
			} else if (kbState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.O) &&
				prev.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.O) != true) {
				ToggleDrawMethod();
			}
			// 各パーツ取得順の変更メソッド
			else if (kbState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Q) &&
				prev.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Q) != true) {
				// These keys assume the player exists and that the part flags are present;
				// otherwise they throw. SetState is called again to rebuild the player's state
				// from the toggled flag.
				Flags.FlagDict["RIGHTFOOT"] = !Flags.FlagDict["RIGHTFOOT"];
				Token.TokenManager.Player.SetState(Token.PlayerState.All);
			} else if (kbState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.W) &&
				prev.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.W) != true) {
				Flags.FlagDict["LEFTFOOT"] = !Flags.FlagDict["LEFTFOOT"];
				Token.TokenManager.Player.SetState(Token.PlayerState.All);
			} else if (kbState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.E) &&
				prev.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.E) != true) {
				Flags.FlagDict["BODY"] = !Flags.FlagDict["BODY"];
				Token.TokenManager.Player.SetState(Token.PlayerState.All);
			} else if (kbState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.R) &&
				prev.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.R) != true) {
				Flags.FlagDict["LEFTHAND"] = !Flags.FlagDict["LEFTHAND"];
				Token.TokenManager.Player.SetState(Token.PlayerState.All);
			} else if (kbState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.B) &&
				prev.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.B) != true) {
				CreateTaraChang();
			}

			// The previous state is saved every frame. Comparing against it makes each key fire
			// once per press instead of every frame while held.
			prev = kbState;
		}
	}

}

namespace GALVOTEC.Token {

	// Triggerクラス
	// プレイヤーが重なった瞬間に効果を発動させる物体
	// 静止した物体のみが対象
	internal class Trigger : Obstacle {
		bool mRunLock;

		public bool RunLock {
			get { return mRunLock; }
		}

		// コンストラクタ
		public Trigger() {

			mRunLock = false;

			// 描画順を設定
			Depth = 0.6f;
		}

		// 実行用メソッド
		public virtual void Run() {
			// While locked, the trigger is treated as already run; RunUnlock clears the lock.
			mRunLock = true;
		}

		// ロック解除用メソッド
		public virtual void RunUnlock() {
			mRunLock = false;
		}

		// プレイヤーとトリガーが重なったか判定するメソッド
		public override bool Collision(Obstacle obs) {
			// The horizontal range is widened by half the other object's width on each side, so X
			// is treated as the other object's centre. The same half-size widening is applied on
			// Y.
			if (obs.Pos.X < Pos.X + Size.X + obs.Size.X / 2 &&
				obs.Pos.X > Pos.X - obs.Size.X / 2 &&
				obs.Pos.Y < Pos.Y + Size.Y + obs.Size.Y / 2 &&
				obs.Pos.Y > Pos.Y - obs.Size.Y / 2) {
				return true;
			} else {
				return false;
			}
		}
	}

	// Invisibleクラス
	// プレイヤーが重なると、IDに指定されたイベントを発動する
	// 画像は表示されない
	internal class Invisible : Trigger {
		// コンストラクタ
		public Invisible(float x, float y, int w, int h, string id) {
			this.Pos = new Vector2(x, y);
			this.Size = new Vector2(w, h);
			this.ID = id;
			IsUnderGravity = false;
			IsSolid = false;
		}

		// 実行用メソッド
		public override void Run() {
			EventManager.InputQueue(ID);

			// The player's position relative to the zone is clamped to sit 0.2 inside the zone
			// edges. The player's foot point keeps half its width from the sides and its full
			// height from the top. For example, a 40-wide player in a 200-wide zone gets X between
			// 20.2 and 179.8.
			Vector2 relPos = (TokenManager.Player.Pos - Pos);
			if (relPos.X < TokenManager.Player.Size.X / 2) {
				relPos.X = 0.2f
					+ TokenManager.Player.Size.X / 2;
			}

			if (relPos.X > Size.X - TokenManager.Player.Size.X / 2) {
				relPos.X = Size.X
					- TokenManager.Player.Size.X / 2
					- 0.2f;
			}

			if (relPos.Y < TokenManager.Player.Size.Y) {
				relPos.Y = TokenManager.Player.Size.Y + 0.2f;
			}

			if (relPos.Y > Size.Y) {
				relPos.Y = Size.Y - 0.2f;
			}

			// This is handed to the event system as the entry offset, so a reloaded scene can
			// place the player at the same spot inside the matching zone.
			EventManager.LoadEventDistance = relPos;

			base.Run();
		}

		// プレイヤーとトリガーが重なったか判定するメソッド
		public override bool Collision(Obstacle obs) {
			// トリガーの上下にプレイヤーが重なった場合のみ実行可能
			if (obs.Pos.X < Pos.X + Size.X + obs.Size.X / 2 &&
				obs.Pos.X > Pos.X - obs.Size.X / 2 &&
				obs.Pos.Y > Pos.Y &&
				obs.Pos.Y - obs.Size.Y < Pos.Y + Size.Y) {
				return true;
			} else {
				return false;
			}
		}
	}

	// Switchクラス
	// プレイヤーがフィールドの外→内の順で通ると、イベントを実行
	// 画像が表示される
	internal class Switch : Trigger {
		// コンストラクタ
		public Switch(float x, float y, string id) {
			Pos = new Vector2(x, y);
			Size = new Vector2(40, 1);
			Texture = Resource.ImgManager.Texture[Resource.ImgName.switch_trg];
			TexturePos = new Vector2(-12, -64);
			ID = id;

			IsUnderGravity = false;
			IsSolid = false;

			AnimeCont = AnimeLibrary.ContainerList["switch"];
			SetAnime("STAY", -1);
		}

		// 実行用メソッド
		public override void Run() {

			SoundManager.PlaySE("gimmick_switch");

			SetAnime("PRESSED", -1);

			EventManager.InputQueue(ID);

			base.Run();
		}

		// アンロック用メソッド
		public override void RunUnlock() {
			SoundManager.PlaySE("gimmick_switch");

			SetAnime("STAY", -1);

			// Unpressing the switch queues the same event ID again, so the event handler sees both
			// presses and releases.
			EventManager.InputQueue(ID);

			base.RunUnlock();
		}

		// プレイヤーとトリガーが重なったか判定するメソッド
		public override bool Collision(Obstacle obs) {
			bool result = base.Collision(obs);

			if (result == false) return false;

			// An object moving upward (negative V.Y) never presses the switch, so only downward or
			// level passes count.
			if (obs.V.Y < 0) return false;

			return true;
		}
	}

	// Statueクラス
	// プレイヤーがフィールドの外→内の順で通ると、イベントを実行（コントローラのキーが押されているとき限定）
	// 画像が表示される
	internal class Statue : Trigger {

		// コンストラクタ
		public Statue(float x, float y, string id) {
			Pos = new Vector2(x, y);
			Size = new Vector2(128, 1);
			Texture = Resource.ImgManager.Texture[Resource.ImgName.statue];
			TexturePos = new Vector2(-75, -165);

			IsUnderGravity = false;
			IsSolid = false;

			ID = id;

			AnimeCont = AnimeLibrary.ContainerList["trigger_statue"];

			// The statue's starting pose follows its saved flag. The ID must exist in FlagDict or
			// the indexer throws.
			if (Flags.FlagDict[ID]) {
				SetAnime("ON", -1);
			} else {
				SetAnime("OFF", -1);
			}
		}



		// 実行メソッド
		public override void Run() {

			SoundManager.PlaySE("gimmick_statue");

			SetAnime("RUN", 1);

			EventManager.InputQueue(ID);
			// A general "STATUE" event is queued after the statue's own ID on every use.
			EventManager.InputQueue("STATUE");

			base.Run();
		}

		// プレイヤーとトリガーが重なったか判定するメソッド
		public override bool Collision(Obstacle obs) {
			if (IsListeningKey(obs) &&
				Input.KeyManager.KeyState[Input.KeyName.keyUp] == 1)
				return true;

			return false;
		}

		// 画面表示を行うか判定するメソッド
		private bool IsListeningKey(Obstacle obs) {
			if (Input.KeyManager.LockFlag) return false;        // キー入力ができない場合は処理しない
			if (obs.Follow == null) return false;               // 地面に乗っていない場合は処理しない
			// A statue whose flag is set never accepts input or shows its prompt again.
			if (Flags.FlagDict[ID]) return false;               // 石像が使用済みの場合は処理しない

			// The player's whole width must lie inside the statue's span, which is centred on
			// Pos.X. With a width of 128 and a 40-wide player, the centre must be within 44 of
			// Pos.X.
			if (obs.Pos.X > this.Pos.X - Size.X / 2 + obs.Size.X / 2 &&
				obs.Pos.X < this.Pos.X + Size.X / 2 - obs.Size.X / 2 &&
				System.Math.Abs((obs.Pos - this.Pos).Y) < 100)
				return true;

			return false;
		}

		#region Drawing
		// 画面上に「祈る」テロップを表示
		public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch in_batch) {
			// 自分（石像）の描画
			base.Draw(in_batch);

			if (IsListeningKey(TokenManager.Player)) {
				in_batch.Draw(Resource.ImgManager.Texture[Resource.ImgName.message_statue],
					new Vector2((Constants.ConstDict["SCREEN_WIDTH"] / 2) - 120,
						(Constants.ConstDict["SCREEN_HEIGHT"] / 2) - 34),
					default(Microsoft.Xna.Framework.Rectangle?),
					Color.White,
					0f,
					default(Vector2),
					1f,
					Microsoft.Xna.Framework.Graphics.SpriteEffects.None,
					0.1f);
			}
		}
		#endregion

	}

	// Leverクラス
	// プレイヤーとトリガーが重なると、IDに指定されたイベントを発動、
	// さらに、Flagの中身を反転させる（Flagがfalseだったら、実行後にFlagの中身はtrue）
	// 画像が表示される

	internal class Lever : Trigger {

		// コンストラクタ
		public Lever(float x, float y, string id) {
			Pos = new Vector2(x, y);
			Size = new Vector2(128, 1);
			Texture = Resource.ImgManager.Texture[Resource.ImgName.trigger_lever];
			TexturePos = new Vector2(-80, -160);
			AnimeCont = AnimeLibrary.ContainerList["trigger_lever"];

			ID = id;
			if (Flags.FlagDict[ID]) {
				SetAnime("RIGHT", -1);
			} else {
				SetAnime("LEFT", -1);
			}
		}



		// 実行メソッド
		public override void Run() {

			SoundManager.PlaySE("gimmick_lever");

			if (Flags.FlagDict[ID]) {
				SetAnime("TO_LEFT", 1);

				// The player's pull animation is mirrored by facing, so the same lever direction
				// plays the opposite clip when facing left.
				if (TokenManager.Player.IsFacingRight) {
					TokenManager.Player.SetAnimeOrder(null, "LEVER_TO_LEFT", 1);
				} else {
					TokenManager.Player.SetAnimeOrder(null, "LEVER_TO_RIGHT", 1);
				}
				EventManager.InputQueue(ID + "_TO_LEFT");
			} else {
				SetAnime("TO_RIGHT", 1);

				if (TokenManager.Player.IsFacingRight) {
					TokenManager.Player.SetAnimeOrder(null, "LEVER_TO_RIGHT", 1);
				} else {
					TokenManager.Player.SetAnimeOrder(null, "LEVER_TO_LEFT", 1);
				}
				EventManager.InputQueue(ID + "_TO_RIGHT");
			}

			// The flag is flipped after the event name is picked, so the queued name describes the
			// direction of travel from the old state.
			Flags.FlagDict[ID] = !Flags.FlagDict[ID];

			base.Run();
		}


		// プレイヤーとトリガーが重なったか判定するメソッド
		public override bool Collision(Obstacle obs) {
			if (IsListeningKey(obs) &&
				Input.KeyManager.KeyState[Input.KeyName.keyUp] == 1)
				return true;

			return false;
		}

		// 画面表示を行うか判定するメソッド
		private bool IsListeningKey(Obstacle obs) {
			// The lever only responds once the player has every part and both hands are flagged.
			// The vertical tolerance is 10, tighter than the 100 used by statues and save points.
			if (TokenManager.Player.State != PlayerState.GotAll)
				return false;
			if (!Flags.FlagDict["RIGHTHAND"] || !Flags.FlagDict["LEFTHAND"])
				return false;
			if (Input.KeyManager.LockFlag) return false;
			if (obs.Follow == null) return false;
			if (obs.Pos.X > this.Pos.X - Size.X / 2 + obs.Size.X / 2 &&
				obs.Pos.X < this.Pos.X + Size.X / 2 - obs.Size.X / 2 &&
				System.Math.Abs((obs.Pos - this.Pos).Y) < 10)
				return true;

			return false;
		}

		#region Drawing
		// 画面上にテロップを表示
		public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch in_batch) {
			base.Draw(in_batch);
			if (IsListeningKey(TokenManager.Player)) {
				in_batch.Draw(Resource.ImgManager.Texture[Resource.ImgName.message_statue],
					new Vector2((Constants.ConstDict["SCREEN_WIDTH"] / 2) - 120,
						(Constants.ConstDict["SCREEN_HEIGHT"] / 2) - 34),
					default(Microsoft.Xna.Framework.Rectangle?),
					Color.White,
					0,
					default(Vector2),
					1f,
					Microsoft.Xna.Framework.Graphics.SpriteEffects.None,
					0.1f);
			}
		}
		#endregion

	}

	// SavePointクラス
	// プレイヤーが重なると、ライフと時間を回復させて、
	// IDに指定されたイベントを発動する
	// 画像が表示される
	internal class SavePoint : Trigger {
		// コンストラクタ
		public SavePoint(float x, float y, string id) {
			Pos = new Vector2(x, y);
			Size = new Vector2(128, 1);
			Texture = Resource.ImgManager.Texture[Resource.ImgName.save];
			TexturePos = new Vector2(-75, -250);

			IsUnderGravity = false;
			IsSolid = false;

			ID = id;
		}

		// 実行メソッド
		public override void Run() {
			EventManager.InputQueue("SAVE");
			// The heal flags are reset before healing, so that resets and healing both happen at
			// the moment of saving.
			Flags.ResetHealFlags();
			TokenManager.Player.Heal(TokenManager.Player.MaxLife);
			SoundManager.PlaySE("gimmick_save");

			base.Run();
		}

		// プレイヤーとトリガーが重なったか判定するメソッド
		public override bool Collision(Obstacle obs) {
			if (IsListeningKey(obs) &&
				Input.KeyManager.KeyState[Input.KeyName.keyUp] == 1)
				return true;

			return false;
		}

		// 画面表示を行うか判定するメソッド
		private bool IsListeningKey(Obstacle obs) {
			if (Input.KeyManager.LockFlag) return false;
			if (obs.Follow == null) return false;
			if (obs.Pos.X > this.Pos.X - Size.X / 2 + obs.Size.X / 2 &&
				obs.Pos.X < this.Pos.X + Size.X / 2 - obs.Size.X / 2 &&
				System.Math.Abs((obs.Pos - this.Pos).Y) < 100)
				return true;

			return false;
		}

		#region Drawing
		// 画面上に「しらべる」テロップを表示
		public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch in_batch) {
			base.Draw(in_batch);
			if (IsListeningKey(TokenManager.Player)) {
				in_batch.Draw(Resource.ImgManager.Texture[Resource.ImgName.message_save],
					new Vector2((Constants.ConstDict["SCREEN_WIDTH"] / 2) - 120,
						(Constants.ConstDict["SCREEN_HEIGHT"] / 2) - 34),
					default(Microsoft.Xna.Framework.Rectangle?),
					Color.White,
					0,
					default(Vector2),
					1f,
					Microsoft.Xna.Framework.Graphics.SpriteEffects.None,
					0.1f);
			}
		}
		#endregion
	}

	// Holeクラス
	// プレイヤーが上を歩くと、プレイヤーの落下イベントが発生する
	internal class Hole : Trigger {
		Plate mPlate;    // この穴が存在してる床のPlateインスタンス

		// コンストラクタ
		public Hole(float x, float y, int w_num, string id) {
			Pos = new Vector2(x, y);
			Size = new Vector2(Constants.ConstDict["SPRITE_SIZE"] * w_num, Constants.ConstDict["SPRITE_SIZE"]);
			ID = id;
			IsUnderGravity = false;
			IsSolid = false;

			// Mydepthの初期化
			Depth = 0.3f;

			// テクスチャの設定
			Texture = Resource.ImgManager.Texture[Resource.ImgName.hole];

			// フラグが立っている穴は削除し、それ以外は床を追加
			if (Flags.FlagDict.ContainsKey(id) &&
				Flags.FlagDict[id]) {
				// A hole whose flag is already set removes itself at once and never creates a
				// plate. mPlate then stays null, so Collision must not be reached for such a hole.
				TokenManager.TriggerList.Remove(this);
				Die();
			} else {
				mPlate = new Plate(new Vector2(x, y), new Vector2(Constants.ConstDict["SPRITE_SIZE"] * w_num + x, y));
				TokenManager.PlateList.AddLast(mPlate);
			}
		}

		// 実行メソッド
		public override void Run() {
			Input.KeyManager.InputLock();       // キー入力が無くなる
			// The ID is replaced after the first touch, so the hole's own flag key is no longer
			// reachable through ID from here on.
			ID = "TOUCHEDHOLE";
			EventManager.InputQueue("HOLE");

			base.Run();
		}

		public void RunByEvent() {
			SoundManager.PlaySE("gimmick_fall");

			// The plate is removed before the fall starts, so nothing is left to hold the player
			// up when FallHole runs.
			TokenManager.PlateList.Remove(mPlate);
			TokenManager.Player.PrepareFall();
			TokenManager.Player.FallHole();

			Die();
		}

		// プレイヤーとトリガーが重なったか判定するメソッド
		public override bool Collision(Obstacle obs) {
			// The player must be standing on this hole's own plate, matched by start and
			// direction, so walking past on another floor at the same X never triggers it.
			if (obs.Follow != null &&
				obs.Follow.Start == mPlate.Start &&
				obs.Follow.Vec == mPlate.Vec &&
				(this.Pos.X + this.Size.X / 2 - obs.Pos.X) *
				(this.Pos.X + this.Size.X / 2 - (obs.Pos.X - obs.relV)) <= 0) {
				return true;
			} else {
				return false;
			}
		}
	}

	// WaitGameStartクラス
	// プレイヤーが重なると、Chapter開始までのカウントダウンが始まる
	internal class WaitGameStart : Trigger {
		public WaitGameStart(string id) {
			ID = id;
		}
		public override void Run() {
			EventManager.InputQueue(ID);

			base.Run();
		}

		// プレイヤーとトリガーが重なったか判定するメソッド
		public override bool Collision(Obstacle obs) {
			// This fires only when the key manager is waiting on this exact ID and Start is
			// pressed.
			if (Input.KeyManager.WaitingStartEventId == ID &&
				Input.KeyManager.KeyState[Input.KeyName.keyStart] == 1) {
				return true;
			}

			return false;
		}
	}
}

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
			// The second character of no picks the column (X) and the first picks the row (Y), so
			// "1a" means row 1, column 10. no must hold at least two characters or Substring
			// throws.
			mPosInTexture = new Vector2(CharToPos(Convert.ToChar(no.Substring(1, 1))),
				CharToPos(Convert.ToChar(no.Substring(0, 1)))
				);
		}

		// 文字をテクスチャ上の座標に変換するメソッド
		// 引数：0-9またはa-zの文字
		// 戻り値：テクスチャ上のピクセル座標
		public static float CharToPos(char input) {
			if (Char.IsDigit(input)) {
				// Digits map to columns 0-9: '3' (code 51) minus 48 gives 3, so with a sprite size
				// of 32 the offset is 96 pixels.
				return ((int)input - 48) * Constants.ConstDict["SPRITE_SIZE"];
			} else {
				// Letters continue after the digits: 'a' (code 97) becomes 10 and 'c' becomes 12,
				// so with a sprite size of 32, 'c' gives 384. Only lowercase letters fit this
				// formula.
				return (10 + ((int)input - 97)) * Constants.ConstDict["SPRITE_SIZE"];
			}
		}

		// 描画メソッド
		public void Draw(SpriteBatch in_batch) {
			// This is the world coordinate of the screen's top-left corner. Subtracting it turns
			// the tile's world position into a screen position.
			Vector2 relpos = TokenManager.Camera.Pos
				- new Vector2(Constants.ConstDict["SCREEN_WIDTH"] / 2,
					Constants.ConstDict["SCREEN_HEIGHT"] / 2);

			Color color = Color.White;

			if (TokenManager.Thunder != null && TokenManager.Thunder.HasOrder) {
				// PassedRate scales brightness. At 0 the tiles are black, and at 0.5 the gray
				// level is 127. A rate above 1 would overflow the byte cast.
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
