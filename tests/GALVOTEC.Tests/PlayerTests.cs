/*
 * Checks the Player token in the shared game: standing on a plate at start, walking and jumping by
 * held keys, how the part flags limit SetState, which part-set texture a frame index picks, Swing
 * animation timing, damage with invincibility, the rocket punch return, and game over at zero
 * life. The constructor runs Restart, so each test starts a new game from ENTRY. Token's private
 * TextureArray field and CalcTextureArrayIndex method are reached by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GALVOTEC.Input;
using GALVOTEC.Resource;
using GALVOTEC.Token;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GALVOTEC.Tests
{
    [Collection("Game")]
    public class PlayerTests
    {
        private readonly GameFixture game;

        public PlayerTests(GameFixture fixture)
        {
            game = fixture;
            game.Restart();
        }

        private static Player Player { get { return TokenManager.Player; } }

        /// <summary>
        /// RIGHTHAND is always set true. The other four parts come from the arguments.
        /// </summary>
        private static void SetParts(bool rightfoot, bool leftfoot, bool lefthand, bool body)
        {
            Flags.FlagDict["RIGHTHAND"] = true;
            Flags.FlagDict["RIGHTFOOT"] = rightfoot;
            Flags.FlagDict["LEFTFOOT"] = leftfoot;
            Flags.FlagDict["LEFTHAND"] = lefthand;
            Flags.FlagDict["BODY"] = body;
        }

        [Fact]
        public void GameStartsAndThePlayerStandsOnAPlate()
        {
            game.Frames(60);

            Assert.Equal("ENTRY", EventManager.CurrentEventScriptName);
            Assert.NotEmpty(TokenManager.PlateList);
            Assert.NotNull(Player.Follow);
            Assert.Contains(Player.Follow, TokenManager.PlateList);
        }

        [Fact]
        public void PlayerWalksAndJumpsFromKeys()
        {
            game.Enter("A01");
            game.Frames(60);
            Assert.NotNull(Player.Follow);
            float x = Player.Pos.X;

            // 20 frames of keyRight must move the player more than 40 px and leave it facing
            // right.
            game.FramesHolding(20, KeyName.keyRight);
            Assert.True(Player.Pos.X > x + 40);
            Assert.True(Player.IsFacingRight);

            float y = Player.Pos.Y;
            // keyB held for one frame is a jump. Five frames later the player is off the plate and
            // over 40 px higher. After 60 more frames it stands again at the starting y, to one
            // decimal place.
            game.FramesHolding(1, KeyName.keyB);
            game.Frames(5);
            Assert.Null(Player.Follow);
            Assert.True(Player.Pos.Y < y - 40);

            game.Frames(60);
            Assert.NotNull(Player.Follow);
            Assert.Equal(y, Player.Pos.Y, 1);
        }

        [Fact]
        public void StateFollowsThePartFlags()
        {
            // Without the right foot, asking for All gives HandOnly.
            SetParts(false, false, true, true);
            Player.SetState(PlayerState.All);
            Assert.Equal(PlayerState.HandOnly, Player.State);

            // With the right foot but no left foot, All is kept, and FootOnly is accepted as
            // asked.
            SetParts(true, false, true, false);
            Player.SetState(PlayerState.All);
            Assert.Equal(PlayerState.All, Player.State);
            Player.SetState(PlayerState.FootOnly);
            Assert.Equal(PlayerState.FootOnly, Player.State);

            // With every part set, asking for All gives GotAll.
            SetParts(true, true, true, true);
            Player.SetState(PlayerState.All);
            Assert.Equal(PlayerState.GotAll, Player.State);

            // ChangePositive cycles GotAll (shown for All) on to HandOnly.
            game.Enter("A01");
            game.Frames(30);
            game.FramesHolding(1, KeyName.keyL);
            Assert.Equal(PlayerState.HandOnly, Player.State);
        }

        [Fact]
        public void FramesMapToThePartSetTextures()
        {
            SetParts(true, true, true, true);
            Player.SetState(PlayerState.All);
            // The array is read once, here. The second SetState must write its textures into this
            // same array object for the last Assert.Same to pass.
            var array = (Texture2D[,])typeof(Token.Token).GetField("TextureArray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Player);
            MethodInfo calc = typeof(Token.Token).GetMethod("CalcTextureArrayIndex", BindingFlags.NonPublic | BindingFlags.Instance);

            // Invoke copies the out and ref results back into args. For the last argument 7, the
            // first two slots come back as 3 and 1, which is where player_all_31 sits.
            object[] args = { 0, 0, 0, 0, array, 7 };
            calc.Invoke(Player, args);
            Assert.Equal(3, (int)args[0]);
            Assert.Equal(1, (int)args[1]);
            Assert.Same(ImgManager.Texture[ImgName.player_all_31], array[3, 1]);

            // With only the right foot, SetState(All) fills slot [2, 0] with the hand-and-foot set
            // instead of the all-parts set.
            SetParts(true, false, false, false);
            Player.SetState(PlayerState.All);
            Assert.Same(ImgManager.Texture[ImgName.player_hand_foot_20], array[2, 0]);
        }

        [Fact]
        public void ASwingAnimationComesBackToItsFirstFrame()
        {
            // Frames 0, 1, 2 of 100 ms each play 0 1 2 1 0 1 2 1 ...
            Anime swing = new Anime(new LinkedList<int>(new[] { 0, 100, 1, 100, 2, 100 }), AnimeType.Swing);
            // Both calls pass -1 as the second argument. Times 27 and 33 fall on frames 0 and 1.
            Assert.Equal(0, swing.CalcFrameNum(27, -1));
            Assert.Equal(1, swing.CalcFrameNum(33, -1));
        }

        [Fact]
        public void AttackedStartsInvincibility()
        {
            int life = Player.CurrentLife;
            // Attacked lowers life by exactly the amount given and starts a positive invincibility
            // count.
            Player.Attacked(10);
            Assert.Equal(life - 10, Player.CurrentLife);
            Assert.True(Player.InvincibleTime > 0);
        }

        [Fact]
        public void RocketPunchReturnRestoresTheLeftHand()
        {
            game.Enter("A01");
            game.Frames(60);
            Flags.FlagDict["ROCKETPUNCH"] = true;

            // Hold attack through the first swing and the charge, then let go.
            game.FramesHolding(100, KeyName.keyA);
            game.Frames(1);
            Assert.Single(TokenManager.WeaponList.OfType<PlayerPunch>());
            Assert.True(Player.IsWaitingForReturnOfRocketPunch);
            Assert.False(Flags.FlagDict["LEFTHAND"]);
            Assert.Equal(PlayerState.GotAll, Player.State);

            // Within 60 frames the punch is gone and the left hand is back.
            game.Frames(60);
            Assert.Empty(TokenManager.WeaponList.OfType<PlayerPunch>());
            Assert.False(Player.IsWaitingForReturnOfRocketPunch);
            Assert.True(Flags.FlagDict["LEFTHAND"]);
        }

        [Fact]
        public void ZeroLifeQueuesGameOver()
        {
            game.Enter("A01");
            game.Frames(30);
            Player.Damage(Player.MaxLife);
            // One frame after life reaches zero, exactly one GAMEOVER is queued, counted over both
            // EventManager queues, and input is locked.
            game.Frames(1);

            Assert.Equal(1, GameFixture.QueuedEvents("GAMEOVER"));
            Assert.True(KeyManager.LockFlag);
        }
    }
}
