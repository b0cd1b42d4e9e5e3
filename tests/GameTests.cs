/*
 * Tests that drive the one shared game: pausing with Escape, the game clock against ticks, the
 * tilde toggle, world-to-screen conversion, music cues and level-transition persistence. Each test
 * registers its own objects, asserts through Game.Instance, and unregisters what it placed and
 * clears saved values, because every test class in the "Game" collection shares the same game and
 * database. Players come from PlacePlayer, which builds an actor with physics, collision, a player
 * component and an inventory holding one slot named by the caller.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using GarageGames.Torque.Core;
using GarageGames.Torque.Materials.DXEffects;
using GarageGames.Torque.T2D;

namespace PlatformerStarter.Tests
{
    /// <summary>
    /// Joining the "Game" collection gives this class the single GameFixture; with parallel runs
    /// disabled for the assembly, tests run one after another against the same game state.
    /// </summary>
    [Collection("Game")]
    public class GameTests
    {
        private readonly GameFixture _game;

        public GameTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>The host's part for a player: an actor with a player component and one inventory slot.</summary>
        private T2DSceneObject PlacePlayer(string slot)
        {
            Inventory_Manager inventory = new Inventory_Manager();
            // The slot starts at 1 with a maximum of 10; each test passes its own slot name.
            inventory.Inventory.Add(new Inventory_Manager.InventorySlot { ItemName = slot, InitialValue = 1, MaximumValue = 10 });
            return _game.Place<T2DSceneObject>("hero", Vector2.Zero, new T2DPhysicsComponent(), new T2DCollisionComponent(),
                new Actor_PlayerComponent(), inventory);
        }

        // S2
        [Fact]
        public void EscapeWithALivePlayerPausesAndResumes()
        {
            T2DSceneObject player = PlacePlayer("s2coins");
            // A pause-screen material is assigned before the first Escape and cleared again after
            // the last one.
            Game.Instance.PauseScreenMaterial = new DefaultEffect();
            _game.Tick();
            KeyInput.Press(_game, Keys.Escape);
            // Pausing is observed through FadeAlpha: 150 while paused, back to 0 once resumed.
            Assert.Equal(150, Game.Instance.FadeAlpha);
            float time = Game.Instance.Time;
            Vector2 position = player.Position;
            // Three ticks while paused must leave both the game clock and the player's position
            // exactly where they were.
            _game.Tick(3);
            Assert.Equal(time, Game.Instance.Time);
            Assert.Equal(position, player.Position);

            KeyInput.Press(_game, Keys.Escape);
            Assert.Equal(0, Game.Instance.FadeAlpha);
            Assert.True(Game.Instance.Time > time);

            // With the player unregistered, Escape must no longer pause, so FadeAlpha stays at 0.
            TorqueObjectDatabase.Instance.Unregister(player);
            KeyInput.Press(_game, Keys.Escape);
            Game.Instance.PauseScreenMaterial = null;
            Assert.Equal(0, Game.Instance.FadeAlpha);
        }

        // S3
        [Fact]
        public void TheClockRunsWithTheGameAndTheFadeHolds()
        {
            Game.Instance.FadeAlpha = 200;
            float time = Game.Instance.Time;
            _game.Tick(3);
            // The fixture limits each tick to one 1/60 s step, so three ticks add 3 × 16.67 ≈ 50
            // to Time; precision 0 compares after rounding to whole units.
            Assert.Equal(50, Game.Instance.Time - time, 0); // three steps of 16.67 ms
            Assert.Equal(200, Game.Instance.FadeAlpha);
            Game.Instance.FadeAlpha = 0;

            // The first tilde press stops the clock for the next two ticks; the second press turns
            // it back on so later tests see a running clock.
            KeyInput.Press(_game, Keys.OemTilde);
            time = Game.Instance.Time;
            _game.Tick(2);
            Assert.Equal(time, Game.Instance.Time);
            KeyInput.Press(_game, Keys.OemTilde);
        }

        [Fact]
        public void AWorldPositionConvertsToItsScreenPosition()
        {
            Game.PlatformDetails platform = Game.Instance.thisPlatform;
            Rectangle screen = platform.Screen;
            // The world origin maps to the middle of the screen, and half the camera's size maps
            // to the bottom-right corner, so screen y grows the same way as world y.
            Assert.Equal(new Vector2(screen.Width / 2f, screen.Height / 2f), platform.ConvertWorldToScreenCoords(Vector2.Zero));
            Assert.Equal(new Vector2(screen.Width, screen.Height), platform.ConvertWorldToScreenCoords(platform.CameraScreenSize / 2));
        }

        // S9
        [Fact]
        public void ChangeMusicPlaysANewCueOnce()
        {
            TextWriter stdout = Console.Out;
            StringWriter played = new StringWriter();
            // Console output is captured because music playback is observed only through the lines
            // it writes there.
            Console.SetOut(played);
            Game.Instance.ChangeMusic("s9theme");
            // The second ChangeMusic with the same cue must not play it again; after StopMusic,
            // PlayMusic plays it once more, giving two lines in total.
            Game.Instance.ChangeMusic("s9theme");
            Game.Instance.StopMusic();
            Game.Instance.PlayMusic("s9theme");
            Game.Instance.StopMusic();
            // Console.Out is restored before asserting, so a failure does not leave output
            // redirected for later tests.
            Console.SetOut(stdout);
            // Splitting on the cue line yields one more piece than there are occurrences.
            Assert.Equal(2, played.ToString().Split("sound: data\\sounds\\music s9theme").Length - 1);
        }

        // S10
        [Fact]
        public void TheNextLevelsPlayerGetsTheSavedValues()
        {
            // Cleared first so LoadForLevelTransition below finds nothing saved.
            Game.Instance.PersistenceManager.ClearAllValues();
            T2DSceneObject player = PlacePlayer("s10coins");
            Actor_PlayerComponent values = player.Components.FindComponent<Actor_PlayerComponent>();
            values.SetHealth(40);
            values.Armor = 5;
            values.Lives = 2;
            player.Components.FindComponent<Inventory_Manager>().Inventory[0].CurrentValue = 7;
            Game.Instance.LoadForLevelTransition(); // nothing saved yet: the values stay
            Assert.Equal(40, values.Health);

            HUD_Timer timer = new HUD_Timer();
            timer.TimerCarriesOver = true;
            timer.StartTime = 30;
            T2DSceneObject clock = _game.Place<T2DSceneObject>("s10clock", Vector2.Zero, timer);

            // Saving runs while both the player and the carrying-over timer are registered; the
            // timer's CurrentTime is read right after.
            Game.Instance.SaveForLevelTransition();
            float saved = timer.CurrentTime;
            TorqueObjectDatabase.Instance.Unregister(player);
            TorqueObjectDatabase.Instance.Unregister(clock);
            T2DSceneObject next = PlacePlayer("s10coins");
            values = next.Components.FindComponent<Actor_PlayerComponent>();
            // BeginLevelEvent gives the newly placed player the saved health, armour, lives and
            // slot value, and posts #beginLevel.
            Game.Instance.BeginLevelEvent();
            float leveltime = Game.Instance.PersistenceManager.GetFloatValue("leveltime");
            TorqueObjectDatabase.Instance.Unregister(next);
            // Saved values are cleared before asserting, so a failing assertion does not leak them
            // into other tests.
            Game.Instance.PersistenceManager.ClearAllValues();

            Assert.Equal(new float[] { 40, 5, 2, 7 }, new float[] { values.Health, values.Armor, values.Lives,
                next.Components.FindComponent<Inventory_Manager>().Inventory[0].CurrentValue });
            Assert.Equal(30, saved);
            Assert.Equal(saved, leveltime);
            Assert.Contains("Event '#beginLevel ' posted.", StartTests.ReadLog());
        }
    }
}
