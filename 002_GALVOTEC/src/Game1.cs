#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace GALVOTEC
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        GALVOTEC.Scene.SceneManager sceneManager;
        public static bool DrawGauge;
        
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            // XNA 3.1 opened an 800x600 back buffer by default; the HUD and camera rely on it.
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            //ゲーム定数の初期化
            Constants.Initialize();

            //フラグ初期化
            Flags.Initialize();

            //キーイベントの初期化
            Input.KeyManager.Initialize();
            // Managers are set up before the scene manager so the first scene finds token lists,
            // images and animations ready.
            Token.TokenManager.Initialize();

            Resource.ImgManager.Initialize(this);//グラフィック
            Token.AnimeLibrary.Initialize();        //アニメ
            sceneManager = new Scene.SceneManager();
            sceneManager.Initialize();
            // The camera is assigned after the scene manager is initialized, replacing any camera
            // set during that call.
            Token.TokenManager.Camera = new Token.Camera();

            //サウンド初期化
            SoundManager.Initialize();

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            //テクスチャをすべて読み込む
            Resource.ImgManager.LoadAllTexture(this);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            //ゲームを終了させる
            // 終了操作かチェック
            var gp = GamePad.GetState(PlayerIndex.One);
            var state = Keyboard.GetState();
            // Either pad Back or keyboard Escape quits, and Constants.Close runs before Exit so it
            // happens while the game is still live.
            if (gp.Buttons.Back == ButtonState.Pressed||state.IsKeyDown(Keys.Escape))
            {
                Constants.Close(); // プログラム終了
                Exit(); // 終了
            }

            //キーを一周期だけ記憶する
            Input.KeyManager.RefreshKey();

            //現在のシーンのアップデートを実行
            sceneManager.CurrentScene.Update();

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            //タイトル設定
            this.Window.Title = "ミッシングナイト";

            // The window title is set again on every frame.
            GraphicsDevice.Clear(Color.Black);

            //通常Blendを使う画像郡
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
            DrawAll();
            spriteBatch.End();

            //WeaponListの中でAddBlendを指定したものだけ特別な描画Modeで描画
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive);
            // Additive particles and weapons are drawn here after the alpha batch ends, so they
            // land on top of the whole scene.
            foreach (Token.Particle in_particle in Token.TokenManager.ParticleList)
            {
                if (in_particle.IsAddBlend)
                {
                    in_particle.Draw(spriteBatch);
                }
            }
            foreach (Token.Weapon in_weapon in Token.TokenManager.WeaponList)
            {
                if (in_weapon.IsAddBlend)
                {
                    in_weapon.Draw(spriteBatch);
                }
            }
            spriteBatch.End();
            

            base.Draw(gameTime);

        }

        /// <summary>
        /// Draws everything that uses alpha blending; BackToFront sorting means layer depth, not
        /// this call order, decides overlap.
        /// </summary>
        private void DrawAll()
        {
            //プレイヤーの描画
            if (Token.TokenManager.Player != null)
            {
                Token.TokenManager.Player.Draw(spriteBatch);
            }

            //エネミーの描画
            foreach (Token.Enemy in_enemy in Token.TokenManager.EnemyList)
            {
                in_enemy.Draw(spriteBatch);
            }

            //ブロックの描画
            foreach (Token.Block in_block in Token.TokenManager.BlockList)
            {
                in_block.Draw(spriteBatch);
            }

            //背景(MapChip)の描画・デバッグモードならPlateを出して当たり判定も表示
            if (DebugManager.DrawOutline)
            {
                foreach (Token.Plate in_plate in Token.TokenManager.PlateList)
                {
                    in_plate.Draw(spriteBatch);
                }
            }
            else
            {
                foreach (Token.MapChip in_chip in Token.TokenManager.MapChipList)
                {
                    in_chip.Draw(spriteBatch);
                }
            }

            //トリガーの描画
            foreach (Token.Trigger in_trigger in Token.TokenManager.TriggerList)
            {
                in_trigger.Draw(spriteBatch);
            }

            //アクチュエーターの描画
            foreach (Token.Actuator in_actuator in Token.TokenManager.ActuatorList)
            {
                in_actuator.Draw(spriteBatch);
            }

            //アイテムの描画
            foreach (Token.Item in_item in Token.TokenManager.ItemList)
            {
                in_item.Draw(spriteBatch);
            }

            //パーティクルの描画
            foreach (Token.Particle in_particle in Token.TokenManager.ParticleList)
            {
                // Additive particles are skipped here; Draw paints them in the second batch.
                if (!in_particle.IsAddBlend)
                {
                    in_particle.Draw(spriteBatch);
                }
            }

            //WeaponListの中でAddBlendを指定し無いものを描画
            //（AddBlend指定のものはこの時点で描画されている）
            foreach (Token.Weapon in_weapon in Token.TokenManager.WeaponList)
            {
                if (!in_weapon.IsAddBlend)
                {
                    in_weapon.Draw(spriteBatch);
                }
            }

            //水の描画
            foreach (Token.Water in_water in Token.TokenManager.WaterList)
            {
                in_water.Draw(spriteBatch);
            }

            //水流の描画
            foreach (Token.WaterFlow in_flow in Token.TokenManager.WaterFlowList)
            {
                in_flow.Draw(spriteBatch);
            }

            //武器ゲージの描画
            if (DrawGauge)
            {
                Token.Gauge.Draw(spriteBatch);
            }
            //Pauseの描画
            Token.PauseControler.Draw(spriteBatch);

            //Pause時に出すマップの描画
            Token.MapControler.Draw(spriteBatch);
        }
    }
}
