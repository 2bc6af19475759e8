using System.Collections.Generic;
using System.Linq;
using GALVOTEC.Input;
using GALVOTEC.Token;
using Microsoft.Xna.Framework;
using Xunit;

namespace GALVOTEC.Tests
{
    /// <summary>
    /// The gimmicks, items and doors of the shipped maps A01, A02 and B01, loaded through MapLoader
    /// and played with SceneGame frames.
    /// </summary>
    [Collection("Game")]
    public class WorldGimmickTests
    {
        private readonly GameFixture game;

        public WorldGimmickTests(GameFixture fixture)
        {
            game = fixture;
            game.Restart();
        }

        private static Player Player { get { return TokenManager.Player; } }

        // A new game's body: only the right hand.
        private static void HandOnly()
        {
            foreach (string part in new[] { "LEFTHAND", "RIGHTFOOT", "LEFTFOOT", "BODY", "HEAD", "DIVERSUITS", "ROCKETPUNCH" })
            {
                Flags.FlagDict[part] = false;
            }
            Player.SetState(PlayerState.All);
        }

        // The player is placed before the map loads, so its first frame does not touch a door.
        private void EnterAt(string map, float x, float y)
        {
            Player.SetPosByEventScript(x, y);
            game.Enter(map);
        }

        private void RunUntil(System.Func<bool> done, int max)
        {
            for (int i = 0; i < max && !done(); i++) { game.Frames(1); }
        }

        private void HoldUntil(KeyName key, System.Func<bool> done, int max)
        {
            for (int i = 0; i < max && !done(); i++) { game.FramesHolding(1, key); }
        }

        [Fact]
        public void EveryMapKeywordBuildsItsObject()
        {
            HandOnly();
            EnterAt("A01", 600, 700);
            Assert.Single(TokenManager.TriggerList.OfType<SavePoint>());
            Assert.Contains(TokenManager.PlateList, p => p.IsGrabable && p.Vec.X < 0);

            EnterAt("A02", 100, 700);
            Assert.Single(TokenManager.TriggerList.OfType<Statue>());
            Assert.Single(TokenManager.TriggerList.OfType<Hole>());
            Assert.Single(TokenManager.TriggerList.OfType<Invisible>());
            Assert.Equal(3, TokenManager.ItemList.OfType<Parts>().Count());
            Assert.Single(TokenManager.ItemList.OfType<Heal>());
            Assert.Single(TokenManager.ItemList.OfType<MaxUp>());
            Assert.Equal(2, TokenManager.ItemList.OfType<Key>().Count());
            Assert.Single(TokenManager.ItemList.OfType<BreakableBlock>());
            Assert.Single(TokenManager.ActuatorList.OfType<Shutter>());
            Assert.Equal(4, TokenManager.MapChipList.Count);
            Assert.Single(TokenManager.ParticleList.OfType<Grass>());

            EnterAt("B01", 300, 200);
            Assert.Single(TokenManager.TriggerList.OfType<Lever>());
            Assert.Single(TokenManager.TriggerList.OfType<Switch>());
            Assert.Single(TokenManager.WaterList);
            Assert.Equal(100, TokenManager.WaterList.First.Value.WaterSize.Y);
            Assert.NotNull(TokenManager.WaterFlowList.Single().Target);
            Assert.Single(TokenManager.ActuatorList.OfType<WaterFallLarge>());
            Assert.Single(TokenManager.ActuatorList.OfType<Shutter>());
            Block block = TokenManager.BlockList.Single();
            Assert.True(block.IsMovable && block.IsFloat);
            Assert.Equal(3, TokenManager.ItemList.OfType<Parts>().Count());
            Assert.Single(TokenManager.ItemList.OfType<Heal>());
            Assert.Equal(2, TokenManager.ItemList.OfType<Key>().Count());
            Assert.Equal(2, TokenManager.PlateList.Count(p => p.IsGrabable && p.Vec.X == 0));
            Assert.Single(TokenManager.PlateList, p => p.IsGrabable && p.Vec.X < 0);
            Assert.Equal(5, TokenManager.MapChipList.Count);

            // Of several rising plates, the fall's ground water goes on the first one below it.
            Plate slope = TokenManager.WaterFlowList.Single().Target;
            TokenManager.GeneratePlates(new LinkedList<Plot>(new[] { new Plot(new Vector2(700, 990), false), new Plot(new Vector2(900, 950), false) }));
            Assert.Same(slope, new WaterFlow(840, 463, "FLOW_B01").Target);
        }

        [Fact]
        public void SwitchStatueAndLeverQueueTheirEvents()
        {
            // Standing on the switch opens the shutter; stepping off queues the switch again and
            // closes it.
            EnterAt("B01", 1500, 740);
            Assert.Equal(1, GameFixture.QueuedEvents("SWITCH_B01"));
            Shutter shutter = TokenManager.ActuatorList.OfType<Shutter>().Single();
            float closed = shutter.Pos.Y;
            game.Frames(80);
            Assert.True(shutter.Pos.Y < closed - 250);
            Player.SetPosByEventScript(1300, 700);
            game.Frames(1);
            Assert.Equal(1, GameFixture.QueuedEvents("SWITCH_B01"));
            game.Frames(80);
            Assert.Equal(closed, shutter.Pos.Y);

            // The lever answers the full body only: its event raises the water and swaps the falls.
            Player.SetPosByEventScript(560, 700);
            game.Frames(2);
            game.FramesHolding(1, KeyName.keyUp);
            Assert.Equal(1, GameFixture.QueuedEvents("LEVER_B01_TO_RIGHT"));
            Assert.True(Flags.FlagDict["LEVER_B01"]);
            RunUntil(() => GameFixture.QueuedEvents("LEVER_B01_TO_RIGHT") == 0, 400);
            Assert.Equal(160, TokenManager.WaterList.First.Value.WaterSize.Y);
            Assert.False(TokenManager.WaterFlowList.First.Value.Enabled);
            Assert.True(Flags.FlagDict["FALL_B01"]);

            // The statue queues its own event and STATUE; its event turns its flag on.
            EnterAt("A02", 300, 700);
            game.Frames(2);
            game.FramesHolding(1, KeyName.keyUp);
            Assert.Equal(1, GameFixture.QueuedEvents("STATUE_A02"));
            Assert.Equal(1, GameFixture.QueuedEvents("STATUE"));
            game.Frames(1);
            Assert.True(Flags.FlagDict["STATUE_A02"]);
        }

        [Fact]
        public void ItemsApplyTheirEffects()
        {
            HandOnly();
            EnterAt("A02", 100, 700);

            Player.SetPosByEventScript(500, 700);
            RunUntil(() => Flags.FlagDict["RIGHTFOOT"] && !KeyManager.LockFlag, 120);
            Assert.True(Flags.FlagDict["RIGHTFOOT"]);
            Assert.Equal(PlayerState.All, Player.State);

            int max = Player.MaxLife;
            Player.SetPosByEventScript(1750, 500);
            game.Frames(3);
            Assert.Equal(max + 20, Player.MaxLife);
            Assert.True(Flags.FlagDict["MAXUP_A02"]);

            Player.Damage(60);
            int life = Player.CurrentLife;
            Player.SetPosByEventScript(740, 700);
            game.Frames(2);
            Assert.Equal(life + Player.MaxLife * 30 / 100, Player.CurrentLife);
            Assert.True(Flags.FlagDict["HEAL_A02"]);

            Player.SetPosByEventScript(1950, 700);
            game.Frames(3);
            Assert.True(Flags.FlagDict["KEYA_A02"]);
            Assert.Single(TokenManager.ItemList.OfType<Key>());
        }

        [Fact]
        public void PlatesStopThePlayerAtWallsFloorsAndCeilings()
        {
            HandOnly();
            EnterAt("A02", 300, 560);
            game.Frames(20);
            Assert.Equal(700, Player.Pos.Y);
            Assert.Equal(0, Player.Follow.Start.X);

            // The Break block's side is a wall.
            Player.SetPosByEventScript(800, 700);
            game.Frames(2);
            game.FramesHolding(30, KeyName.keyRight);
            Assert.Equal(868 - 20, Player.Pos.X);

            // The underside of the walkway (y 540) stops a jump that would rise to 580.
            Player.SetPosByEventScript(1340, 700);
            game.Frames(2);
            game.FramesHolding(1, KeyName.keyB);
            float top = Player.Pos.Y;
            for (int i = 0; i < 20; i++) { game.Frames(1); top = System.Math.Min(top, Player.Pos.Y); }
            Assert.Equal(620, top, 0);
            game.Frames(20);
            Assert.Equal(700, Player.Pos.Y);
        }

        [Fact]
        public void GrabbableCeilingAndWallAreClimbed()
        {
            HandOnly();
            // A01's bars over the floor gap: jump, hold Up, go right, let go over the far floor.
            EnterAt("A01", 1080, 700);
            game.FramesHolding(1, KeyName.keyB);
            game.FramesHolding(12, KeyName.keyUp);
            Assert.True(Player.Follow.IsGrabable && Player.Follow.Vec.X < 0);
            game.FramesHolding(100, KeyName.keyRight);
            Assert.Equal(1340, Player.Pos.X);
            game.FramesHolding(1, KeyName.keyB);
            game.Frames(20);
            Assert.Equal(700, Player.Pos.Y);
            Assert.Equal("A01", EventManager.CurrentEventScriptName);

            // B01's pillar side: jump at it facing left, climb to its top, let go onto the ledge.
            EnterAt("B01", 380, 700);
            game.FramesHolding(5, KeyName.keyLeft);
            game.FramesHolding(1, KeyName.keyB);
            game.FramesHolding(3, KeyName.keyUp);
            Assert.True(Player.Follow.IsGrabable && Player.Follow.Vec.X == 0);
            game.FramesHolding(170, KeyName.keyUp);
            Assert.Equal(240, Player.Pos.Y);
            game.FramesHolding(1, KeyName.keyB);
            game.Frames(10);
            Assert.Equal(250, Player.Pos.Y);
        }

        [Fact]
        public void B01HalvesAreJoinedThroughThePool()
        {
            foreach (string part in new[] { "LEFTHAND", "RIGHTFOOT", "LEFTFOOT", "BODY" }) { Flags.FlagDict[part] = true; }
            Player.SetState(PlayerState.All);
            EnterAt("B01", 880, 636);
            // Into the pool, onto the step by its right wall, and up to the right half.
            HoldUntil(KeyName.keyRight, () => Player.Pos.Y == 900 && Player.Pos.X == 1180, 300);
            game.FramesHolding(1, KeyName.keyB);
            RunUntil(() => Player.Follow != null, 40);
            Assert.Equal(800, Player.Pos.Y);
            game.FramesHolding(1, KeyName.keyB);
            HoldUntil(KeyName.keyRight, () => Player.Pos.Y == 700, 300);

            // The block pushed into the pit holds the switch down, so the shutter stays open.
            Block block = TokenManager.BlockList.Single();
            Shutter shutter = TokenManager.ActuatorList.OfType<Shutter>().Single();
            float closed = shutter.Pos.Y;
            HoldUntil(KeyName.keyRight, () => block.Pos.Y == 740, 300);
            game.Frames(80);
            Assert.True(shutter.Pos.Y < closed - 250);
            game.FramesHolding(1, KeyName.keyB);
            HoldUntil(KeyName.keyRight, () => Flags.FlagDict["KEYB_B01"], 300);
            Assert.True(Flags.FlagDict["ROCKETPUNCH"]);

            // Back over the block and the step, and up the pool's left wall to the key plate.
            game.Frames(60);
            HoldUntil(KeyName.keyLeft, () => Player.Pos.X < 1600, 300);
            game.FramesHolding(1, KeyName.keyB);
            HoldUntil(KeyName.keyLeft, () => Player.Pos.X == 960, 300);
            game.FramesHolding(1, KeyName.keyB);
            HoldUntil(KeyName.keyUp, () => Player.Pos.Y == 676, 300);
            game.FramesHolding(1, KeyName.keyB);
            RunUntil(() => Player.Follow != null, 20);
            game.FramesHolding(1, KeyName.keyB);
            HoldUntil(KeyName.keyLeft, () => Player.Pos.Y == 636, 300);
            Assert.True(Player.Pos.X < 940);
        }

        [Fact]
        public void DoorsPlaceThePlayerBesideTheDestination()
        {
            HandOnly();
            // Side exits: arrive just inside the other map's door line, on the floor.
            // (The arrival frame still moves the player by its walking speed.)
            EnterAt("A01", 2340, 700);
            HoldUntil(KeyName.keyRight, () => GameFixture.QueuedEvents("TOA02") > 0, 10);
            game.Frames(1);
            Assert.Equal("A02", EventManager.CurrentEventScriptName);
            Assert.InRange(Player.Pos.X, 40, 44);
            Assert.Equal(700, Player.Pos.Y, 0);
            HoldUntil(KeyName.keyLeft, () => GameFixture.QueuedEvents("TOA01") > 0, 10);
            game.Frames(1);
            Assert.Equal("A01", EventManager.CurrentEventScriptName);
            Assert.InRange(Player.Pos.X, 2356, 2360);

            // Floor exit: falling through A01's gap puts the player under B01's top line, over the
            // pillar; jumping back through the line puts it on A01's gap line, jumping.
            EnterAt("A01", 1250, 700);
            RunUntil(() => EventManager.CurrentEventScriptName == "B01", 60);
            Assert.Equal(250, Player.Pos.X, 0);
            Assert.InRange(Player.Pos.Y, 120, 136);
            game.Frames(20);
            Assert.Equal(200, Player.Pos.Y);
            game.FramesHolding(1, KeyName.keyB);
            RunUntil(() => EventManager.CurrentEventScriptName == "A01", 20);
            Assert.Equal("A01", EventManager.CurrentEventScriptName);
            Assert.Equal(1250, Player.Pos.X, 0);
            Assert.InRange(Player.Pos.Y, 700, 760);
            Assert.True(Player.V.Y < 0);
        }

        [Fact]
        public void HoleGivesWayAfterHOLE()
        {
            HandOnly();
            EnterAt("A02", 1480, 500);
            HoldUntil(KeyName.keyRight, () => KeyManager.LockFlag, 30);
            Assert.True(KeyManager.LockFlag);
            Assert.Equal(1, GameFixture.QueuedEvents("HOLE"));
            game.Frames(20);
            Assert.DoesNotContain(TokenManager.TriggerList, t => t is Hole);
            Assert.Equal(700, Player.Pos.Y);
            RunUntil(() => !KeyManager.LockFlag, 80);
            Assert.False(KeyManager.LockFlag);
        }
    }
}
