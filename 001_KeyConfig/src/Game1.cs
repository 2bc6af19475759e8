/*
 * Runs the key-configuration screen inside the game loop. Initialize prepares KeyConfigManager's
 * per-button state, which must happen before the first Update because Rootine looks up each button
 * in it. LoadContent hands the font texture to StringManager before any Draw uses it. Each Update
 * runs one configuration step, which queues text, and the following Draw renders and empties that
 * queue. The game exits on the Back button or when Rootine reports that the mapping was saved.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace KeyConfig
{
    public class Game1 : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        public Game1()
        {
            //初期化
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }
        /// <summary>
        /// Init adds one dictionary entry per button, so it must run exactly once: a second call
        /// would throw on duplicate keys.
        /// </summary>
        protected override void Initialize()
        {
            //コンフィグの初期化 key:ボタン value:状態
            KeyConfigManager.Init();
            base.Initialize();
        }
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            //モジュールにフォントテクスチャをセット
            StringManager.Texture = Content.Load<Texture2D>("font");
        }
        protected override void UnloadContent()
        {
        }
        /// <summary>
        /// Rootine returns true only after it has written the finished mapping to its file.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            //バックボタンを検知したらゲーム終了
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();
            //コンフィグの処理
            if (KeyConfigManager.Rootine())
                this.Exit();

            base.Update(gameTime);
        }
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);
            
            // Text queued by Rootine during Update is drawn here, between Begin and End.
            spriteBatch.Begin();
            //テクスチャを描画するモジュール
            StringManager.Draw(spriteBatch);
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
