/*
 * Drives the shared Game1 through whole play flows and checks the static managers after each step:
 * title to opening to the first map, saving and loading, death and revival, the map screen, sound
 * cues, debug keys and raw keyboard input. Input arrives in two ways. FramesHolding writes
 * KeyManager.KeyState counts and runs scene updates directly. Press and GameFixture.Keyboard put
 * keys into MonoGame's keyboard list and run a full Game1 frame, so KeyManager reads them itself.
 * Field, BGMVolume and EngineCues use reflection to reach SoundManager's private players.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GALVOTEC.Input;
using GALVOTEC.Resource;
using GALVOTEC.Token;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GALVOTEC.Tests
{
    [Collection("Game")]
    public class FlowTests
    {
        private readonly GameFixture game;

        /// <summary>
        /// xUnit builds a new FlowTests for every test, so Restart runs before each one against the
        /// one shared game: a new game from ENTRY with the save file deleted.
        /// </summary>
        public FlowTests(GameFixture fixture)
        {
            game = fixture;
            game.Restart();
        }

        private static Player Player { get { return TokenManager.Player; } }

        /// <summary>
        /// Start is held for one frame, and then one more frame runs with it released, since
        /// FramesHolding sets the count back to 0 after its frames.
        /// </summary>
        private void PressStart()
        {
            game.FramesHolding(1, KeyName.keyStart);
            game.Frames(1);
        }

        /// <summary>
        /// The direction is picked once, from where the player stands at the call. The loop then
        /// steps one frame at a time until the player is within 4 px of x or 600 frames pass. A
        /// player who overshoots is not turned back, so the cap ends the loop. For example, from x
        /// 300 to 2400 it holds keyRight only.
        /// </summary>
        private void WalkTo(float x)
        {
            KeyName key = (x > Player.Pos.X) ? KeyName.keyRight : KeyName.keyLeft;
            for (int i = 0; i < 600 && System.Math.Abs(Player.Pos.X - x) > 4; i++)
            {
                game.FramesHolding(1, key);
            }
        }

        [Fact]
        public void TitleStartPlaysTheOpeningIntoTheFirstMap()
        {
            game.Frames(2);
            // Two frames after Restart the title scene has put out both logo particles.
            Assert.Contains(TokenManager.ParticleList, p => p.ID == "TITLELOGO");
            Assert.Contains(TokenManager.ParticleList, p => p.ID == "LOGO");

            PressStart();
            Assert.Equal("OPENING", EventManager.CurrentEventScriptName);
            // After 400 frames the opening must have released input and left the player standing
            // on something, with hands only.
            game.Frames(400);
            Assert.False(KeyManager.LockFlag);
            Assert.Equal(PlayerState.HandOnly, Player.State);
            Assert.NotNull(Player.Follow);

            // Walking right to x 2400 from the opening's end takes the player into A01.
            WalkTo(2400);
            Assert.Equal("A01", EventManager.CurrentEventScriptName);
            Assert.False(ImgManager.Texture.ContainsKey(ImgName.op_house));
            // A disposed image is read again when it is asked for.
            Assert.False(ImgManager.GetTexture(ImgName.op_house).IsDisposed);
        }

        [Fact]
        public void SaveThenLoadOnTheNextStart()
        {
            game.Enter("A01");
            game.Frames(60);
            WalkTo(500);
            // The flag and the lost 30 life are changed before saving, so the later asserts can
            // tell saved values from fresh ones.
            Flags.FlagDict["RIGHTFOOT"] = false;
            Player.Damage(30);
            // Up held at x 500 saves. The save also restores full life.
            game.FramesHolding(1, KeyName.keyUp);
            game.Frames(1);
            Assert.True(File.Exists("script/data.txt"));
            Assert.Equal(Player.MaxLife, Player.CurrentLife);

            game.Restart(keepSave: true);
            // Restart resets the flags to their initial values, so RIGHTFOOT reads true until
            // Start loads the save and sets it false again.
            Assert.True(Flags.FlagDict["RIGHTFOOT"]);
            game.Frames(2);
            PressStart();
            Assert.Equal("A01", EventManager.CurrentEventScriptName);
            Assert.False(Flags.FlagDict["RIGHTFOOT"]);
            Assert.True(Flags.FlagDict["RIGHTHAND"]);
            Assert.True(Game1.DrawGauge);
            game.Frames(60);
            // The loaded game places the player at the saved x, 500, to zero decimal places.
            Assert.Equal(500, Player.Pos.X, 0);
            Assert.NotNull(Player.Follow);
        }

        [Fact]
        public void DeathRevivesThePlayerAtTheSavePoint()
        {
            game.Enter("A01");
            game.Frames(60);
            // The player dies at x 900, away from the save point at 500. The revival must bring
            // the player back to 500.
            WalkTo(900);
            Player.Damage(Player.MaxLife);
            game.Frames(200);

            Assert.Equal("A01", EventManager.CurrentEventScriptName);
            Assert.Equal(Player.MaxLife, Player.CurrentLife);
            Assert.False(KeyManager.LockFlag);
            Assert.Equal(500, Player.Pos.X, 0);
        }

        [Fact]
        public void StartTogglesTheMapScreenAndFreezesTheWorld()
        {
            game.Enter("A01");
            game.Frames(60);
            PressStart();
            Assert.True(MapControler.IsMapMode);
            float x = Player.Pos.X;
            // In map mode, 20 frames of keyRight leave x exactly unchanged. After the second Start
            // the same input moves the player.
            game.FramesHolding(20, KeyName.keyRight);
            Assert.Equal(x, Player.Pos.X);

            PressStart();
            Assert.False(MapControler.IsMapMode);
            game.FramesHolding(20, KeyName.keyRight);
            Assert.True(Player.Pos.X > x);
        }

        [Fact]
        public void EveryScriptCuePlaysFromItsBank()
        {
            foreach (string file in Directory.GetFiles("script/event"))
            {
                // Each trimmed line is split on single spaces. The first word picks the cue kind
                // and the second names the cue. A line that is just "se" or "bgm" would have no
                // second word and throw.
                foreach (string[] line in File.ReadAllLines(file).Select(l => l.Trim().Split(' ')))
                {
                    if (line[0] == "se") { SoundManager.PlaySE(line[1]); }
                    if (line[0] == "bgm")
                    {
                        SoundManager.PlayBGM(line[1], 100);
                        SoundManager.PauseBGM();
                        SoundManager.ResumeBGM();
                        SoundManager.StopBGM(100);
                        // Ten Rootine calls run the BGM player's per-frame work after the stop,
                        // for each bgm line.
                        for (int i = 0; i < 10; i++) { SoundManager.Rootine(); }
                    }
                }
            }
            // The SE engine lets go of a cue that has played to its end at the next frame.
            Microsoft.Xna.Framework.Audio.Cue charge = SoundManager.PlaySE("player_charge");
            // Waits at most 50 × 20 ms = 1 s for the cue to finish.
            for (int i = 0; i < 50 && charge.IsPlaying; i++) { System.Threading.Thread.Sleep(20); }
            SoundManager.Rootine();
            Assert.DoesNotContain(charge, EngineCues("SEPlayer"));

            // A track started without a fade, on the player that faded out before, is at full volume.
            SoundManager.PlayBGM("bgm_field", 0);
            // The track is stopped with a fade of 100, and Rootine runs ten times before the track
            // starts again. The second PlayBGM with the same name and no fade is also covered.
            // BGMVolume reads whichever player IsUsingPlayer1 now selects.
            SoundManager.StopBGM(100);
            for (int i = 0; i < 10; i++) { SoundManager.Rootine(); }
            SoundManager.PlayBGM("bgm_field", 0);
            SoundManager.PlayBGM("bgm_field", 0);
            Assert.Equal(1f, BGMVolume());
        }

        // A SoundManager player's field, and the XACT object fields behind it.
        private static object Field(object owner, string name)
        {
            // With a null owner the private static field is read from SoundManager. Otherwise the
            // private instance field is read from the owner's runtime type. A name that isn't
            // found makes GetField return null, and GetValue then throws.
            BindingFlags flags = BindingFlags.NonPublic | (owner == null ? BindingFlags.Static : BindingFlags.Instance);
            return (owner == null ? typeof(SoundManager) : owner.GetType()).GetField(name, flags).GetValue(owner);
        }

        // The volume of the BGM player now in use, as its XACT category holds it.
        private static float BGMVolume()
        {
            // IsUsingPlayer1 picks BGMPlayer1 or BGMPlayer2. Element 0 of that player's category
            // _volume array is the volume compared against 1f.
            object player = Field(null, (bool)Field(null, "IsUsingPlayer1") ? "BGMPlayer1" : "BGMPlayer2");
            return ((float[])Field(Field(player, "audioCategory"), "_volume"))[0];
        }

        private static List<Microsoft.Xna.Framework.Audio.Cue> EngineCues(string player)
        {
            // Three lookups in a row: the static player field, its audioEngine, and that engine's
            // ActiveCues list.
            return (List<Microsoft.Xna.Framework.Audio.Cue>)Field(Field(Field(null, player), "audioEngine"), "ActiveCues");
        }

        [Fact]
        public void DebugKeysActAsDebugManagerSays()
        {
            DebugManager.EnableDebugMode();
            game.Enter("A01");
            game.Frames(60);

            Press(Keys.P);
            Assert.True(DebugManager.PowerMax);
            Press(Keys.I);
            Assert.True(DebugManager.PlayerInvincible);
            // The 30 damage makes the heal on H visible as a return to MaxLife.
            Player.Damage(30);
            Press(Keys.H);
            Assert.Equal(Player.MaxLife, Player.CurrentLife);
            Press(Keys.O);
            Assert.True(DebugManager.DrawOutline);
            Press(Keys.E);
            Assert.False(Flags.FlagDict["BODY"]);
            Assert.Equal(PlayerState.All, Player.State);
            Press(Keys.B);
            // B must add a Tara to the enemies of A01.
            Assert.Contains(TokenManager.EnemyList, e => e is Tara);
            Press(Keys.F);
            Assert.False(Flags.FlagDict["RIGHTHAND"]);

            Press(Keys.P);
            Press(Keys.I);
            Press(Keys.O);
        }

        [Fact]
        public void ArrowsAndConfiguredLettersReachTheKeyState()
        {
            game.Enter("A01");
            game.Frames(60);
            GameFixture.Keyboard(Keys.Right, true);
            GameFixture.Keyboard(Keys.X, true);
            // Right and X are down for one real frame, so KeyManager maps them through its own
            // reading. X shows up as keyB, and the jump leaves the plate, so Follow is null.
            game.Game.RunOneFrame();
            GameFixture.Keyboard(Keys.Right, false);
            GameFixture.Keyboard(Keys.X, false);

            Assert.True(KeyManager.KeyState[KeyName.keyRight] > 0);
            Assert.True(KeyManager.KeyState[KeyName.keyB] > 0);
            Assert.Null(Player.Follow);

            // A change key let go as the other one is pressed reads as released.
            GameFixture.Keyboard(Keys.S, true);
            game.Game.RunOneFrame();
            GameFixture.Keyboard(Keys.S, false);
            GameFixture.Keyboard(Keys.A, true);
            game.Game.RunOneFrame();
            GameFixture.Keyboard(Keys.A, false);
            Assert.Equal(0, KeyManager.KeyState[KeyName.keyR]);

            // Start counts once a frame while the start button is awaited, too.
            KeyManager.InputUnlockForStart("NONE");
            GameFixture.Keyboard(Keys.Space, true);
            game.Game.RunOneFrame();
            GameFixture.Keyboard(Keys.Space, false);
            Assert.Equal(1, KeyManager.KeyState[KeyName.keyStart]);
            KeyManager.InputUnlock();
            // After InputUnlock, Space is pressed and released over two frames, and map mode is
            // off after them.
            Press(Keys.Space);
            Assert.False(MapControler.IsMapMode);
        }

        /// <summary>
        /// The key is down for one full Game1 frame and up for the next, so KeyManager sees a press
        /// and then a release.
        /// </summary>
        private void Press(Keys key)
        {
            GameFixture.Keyboard(key, true);
            game.Game.RunOneFrame();
            GameFixture.Keyboard(key, false);
            game.Game.RunOneFrame();
        }
    }
}
