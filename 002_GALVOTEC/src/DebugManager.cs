/*
 * Holds static debug switches that gameplay code reads (Player.StartCombo reads PowerMax) and maps
 * single key presses to debug actions. CheckOrder is meant to run once per frame: it compares the
 * keyboard with the snapshot saved by its previous call, so an action fires only on the call where
 * a key goes from up to down. At most one action fires per call, because the keys are tested in a
 * single else-if chain. The setters are private, so outside EnableDebugMode these flags change
 * only through those key presses.
 */
namespace GALVOTEC {

	// DebugManagerクラス：デバッグ用の機能を提供
	internal static class DebugManager {
		/// <summary>
		/// Taken when the class is first used, so a key already held at that moment does not count
		/// as a new press on the first CheckOrder call.
		/// </summary>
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
			// Values copied out once are not recomputed by this reload, such as the Size and
			// MaxLife that Player's constructor reads. Player.MsToFrame looks the constants up on
			// every call, so the new frame timings apply at once.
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

		/// <summary>
		/// Spawns the enemy at the fixed map position (350, 800), wherever the player happens to
		/// be.
		/// </summary>
		private static void CreateTaraChang() {
			Token.TokenManager.EnemyList.AddLast(new Token.Tara(350, 800, false));
		}

		// デバッグ用のキー入力を確認する関数
		public static void CheckOrder() {
			// 現在のキーボードの状態を取得
			var kbState = Microsoft.Xna.Framework.Input.Keyboard.GetState();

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
				// Flipping a part flag and then calling SetState(All) lets SetState work out the
				// real state and reload the textures. For example, clearing both foot flags forces
				// HandOnly.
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

			// Runs after every branch, including when no key matched. Without it a held key would
			// fire again on every call.
			prev = kbState;
		}
	}

}
