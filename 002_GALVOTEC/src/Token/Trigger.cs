/*
 * Defines the level objects that fire game events when an obstacle, usually the player, meets
 * them. Each kind supplies its own Collision test and a Run override that does its effects, often
 * queueing event IDs on EventManager, and then calls base.Run last so RunLock becomes true;
 * RunUnlock clears it. Statue, Lever and SavePoint share a pattern: a private IsListeningKey check
 * drives both Collision, together with the up key's state being 1, and Draw, which shows an
 * on-screen prompt. Several constructors read Flags.FlagDict to restore a saved state, such as a
 * statue already used or a lever already switched.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GALVOTEC.Token {

	// Triggerクラス
	// プレイヤーが重なった瞬間に効果を発動させる物体
	// 静止した物体のみが対象
	internal class Trigger : Obstacle {
		/// <summary>
		/// Set by Run and cleared by RunUnlock; outside code can only read it through RunLock.
		/// </summary>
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
			mRunLock = true;
		}

		// ロック解除用メソッド
		public virtual void RunUnlock() {
			mRunLock = false;
		}

		// プレイヤーとトリガーが重なったか判定するメソッド
		public override bool Collision(Obstacle obs) {
			// Pos is treated as the trigger's top-left corner, and the box is widened by half the
			// obstacle's size on every side. With Pos.X = 100, Size.X = 40 and obs.Size.X = 20,
			// obs.Pos.X must lie strictly between 90 and 150. Equal values count as no overlap.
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

			// Takes the player's offset from the trigger's Pos and clamps it 0.2 inside the
			// trigger. With Size.X = 200 and a player 40 wide, X is kept within 20.2 to 179.8, so
			// an offset of 5 becomes 20.2. The upper clamp runs second, so it wins when the
			// trigger is too narrow for both.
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

			// Vertically the offset is kept between Player.Size.Y + 0.2 and Size.Y - 0.2. With a
			// player 64 high and Size.Y = 300, an offset of 10 becomes 64.2 and one of 320 becomes
			// 299.8.
			if (relPos.Y < TokenManager.Player.Size.Y) {
				relPos.Y = TokenManager.Player.Size.Y + 0.2f;
			}

			if (relPos.Y > Size.Y) {
				relPos.Y = Size.Y - 0.2f;
			}

			// The clamped offset is stored only after this trigger's ID has been queued.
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
				// Reached when the horizontal test matches Trigger's and the obstacle's span from
				// obs.Pos.Y - obs.Size.Y to obs.Pos.Y overlaps the open range from Pos.Y to Pos.Y
				// + Size.Y. With Pos.Y = 100, Size.Y = 50 and an obstacle 64 high, obs.Pos.Y must
				// lie between 100 and 214.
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
			// A strip 40 wide and 1 high, so base.Collision mostly tests for crossing a line.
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

			EventManager.InputQueue(ID);

			base.RunUnlock();
		}

		// プレイヤーとトリガーが重なったか判定するメソッド
		public override bool Collision(Obstacle obs) {
			if (base.Collision(obs) == false) return false;

			// Beyond the base overlap, the obstacle's vertical velocity must be zero or positive.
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

			// The starting animation follows the stored flag, so a statue already used shows ON
			// when it is built again.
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
			// Queues its own ID first, then the shared "STATUE" event.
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
			// The checks run in a fixed order: input is unlocked, the obstacle is following a
			// plate, and this statue's flag is still false.
			if (Flags.FlagDict[ID]) return false;               // 石像が使用済みの場合は処理しない

			// Here Pos.X is the centre, and the obstacle must fit fully inside the width. With
			// Size.X = 128 and obs.Size.X = 40, obs.Pos.X must be within 44 of Pos.X, and the
			// vertical gap must be under 100.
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

			// The prompt is drawn at the screen centre shifted by (-120, -34) with layer depth
			// 0.1, on every frame where IsListeningKey holds for the player.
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

			// When the flag is true, the lever plays TO_LEFT and queues ID + "_TO_LEFT". The
			// player's animation is picked from which way the player faces: facing right gives
			// LEVER_TO_LEFT.
			if (Flags.FlagDict[ID]) {
				SetAnime("TO_LEFT", 1);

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

			// The flag flips after queueing, so the suffix describes the move away from the old
			// state: true leads to "_TO_LEFT" and then false.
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
			// Unlike Statue, the lever also requires the GotAll player state and both RIGHTHAND
			// and LEFTHAND flags, and it allows a vertical gap of only 10.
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
				// Uses the same message_statue image and placement as Statue.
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
			// Queues the fixed "SAVE" event rather than this object's ID, then resets the heal
			// flags and heals by MaxLife before the sound plays.
			EventManager.InputQueue("SAVE");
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
			// The same window as Statue but with no used-flag check, so a save point can fire
			// again every time.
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
		/// <summary>
		/// Null when the hole's flag was already set, because the constructor then skips creating
		/// it.
		/// </summary>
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
				TokenManager.TriggerList.Remove(this);
				Die();
			} else {
				// The floor plate runs from (x, y) to (x + SPRITE_SIZE * w_num, y), matching the
				// hole's width, so the player can stand on it until RunByEvent removes it.
				mPlate = new Plate(new Vector2(x, y), new Vector2(Constants.ConstDict["SPRITE_SIZE"] * w_num + x, y));
				TokenManager.PlateList.AddLast(mPlate);
			}
		}

		// 実行メソッド
		public override void Run() {
			// Run only locks input, changes ID to "TOUCHEDHOLE" and queues "HOLE". The fall itself
			// happens later, in RunByEvent.
			Input.KeyManager.InputLock();       // キー入力が無くなる
			ID = "TOUCHEDHOLE";
			EventManager.InputQueue("HOLE");

			base.Run();
		}

		/// <summary>
		/// Removes the plate first so nothing supports the player, then calls PrepareFall before
		/// FallHole, and finally removes the hole with Die.
		/// </summary>
		public void RunByEvent() {
			SoundManager.PlaySE("gimmick_fall");

			TokenManager.PlateList.Remove(mPlate);
			TokenManager.Player.PrepareFall();
			TokenManager.Player.FallHole();

			Die();
		}

		// プレイヤーとトリガーが重なったか判定するメソッド
		public override bool Collision(Obstacle obs) {
			// The obstacle must follow a plate with the same Start and Vec as mPlate, and the
			// hole's centre X must lie between obs.Pos.X and obs.Pos.X - obs.relV. With centre
			// 300, Pos.X 305 and relV 10, the product is (-5) × 5 = -25 ≤ 0, so it is true.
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
		/// <summary>
		/// Sets no Pos or Size, because Collision ignores geometry.
		/// </summary>
		public WaitGameStart(string id) {
			ID = id;
		}
		public override void Run() {
			EventManager.InputQueue(ID);

			base.Run();
		}

		// プレイヤーとトリガーが重なったか判定するメソッド
		public override bool Collision(Obstacle obs) {
			// True only while KeyManager waits on this ID and the start key's state is 1.
			if (Input.KeyManager.WaitingStartEventId == ID &&
				Input.KeyManager.KeyState[Input.KeyName.keyStart] == 1) {
				return true;
			}

			return false;
		}
	}
}
