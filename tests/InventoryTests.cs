/*
 * Exercises the platformer's inventory system end to end by building players, ground, pickups and
 * event listeners in code, registering them with the object database and advancing the game
 * through the shared GameFixture. Each object built by the helpers goes through Register into
 * _placed, so Dispose can unregister it. Dispose then drops the "controller" object, resets the
 * recheck flag and the persistence values, and ticks once, so the shared game is clean for the
 * next test in the "Game" collection. Player also stores the sprite and its coins slot in fields,
 * so a test must call it before reading _player or _coins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Xunit;
using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.T2D;
using GarageGames.Torque.GUI;
using Opt = PlatformerStarter.Event_InventoryModifierListener.EventsInventoryModifier._ModifierOptions;
using Stat = PlatformerStarter.Pickup_Player.PlayerInventoryModifier._playerPickupProperties;

namespace PlatformerStarter.Tests
{
    /// <summary>I1-I5: inventory, pickups, inventory listener and score, placed from code as a scene would.</summary>
    [Collection("Game")]
    public class InventoryTests : IDisposable
    {
        /// <summary>
        /// Shared game host for the whole "Game" collection; its Tick advances frames, and anything
        /// still registered here carries over into later tests unless Dispose removes it.
        /// </summary>
        private readonly GameFixture _game;
        /// <summary>
        /// Every object passed through Register, in registration order, so Dispose can unregister
        /// all of them even when an assertion failed partway through a test.
        /// </summary>
        private readonly List<TorqueObject> _placed = new List<TorqueObject>();
        /// <summary>
        /// Set by Player: the last player built and its "coins" slot, which tests read to check
        /// counts; both stay null until Player runs.
        /// </summary>
        private T2DAnimatedSprite _player;
        private Inventory_Manager.InventorySlot _coins;

        public InventoryTests(GameFixture game)
        {
            _game = game;
        }

        public void Dispose()
        {
            foreach (TorqueObject o in _placed)
                TorqueObjectDatabase.Instance.Unregister(o);
            // The controller is not in _placed, so it is found by name; the null check covers
            // tests that never built a player.
            TorqueObject controller = TorqueObjectDatabase.Instance.FindObject<TorqueObject>("controller");
            if (controller != null)
                TorqueObjectDatabase.Instance.Unregister(controller);
            // Clearing the flag and the persisted values before the final tick keeps a pending
            // recheck or saved player values from one test acting in the next.
            Game.Instance.RecheckInventories = false;
            Game.Instance.PersistenceManager.ClearAllValues();
            _game.Tick();
        }

        /// <summary>
        /// Registers with the object database and records the object for Dispose; returning the
        /// same object typed as T lets the helpers register and return in one expression.
        /// </summary>
        private T Register<T>(T obj) where T : TorqueObject
        {
            TorqueObjectDatabase.Instance.Register(obj);
            _placed.Add(obj);
            return obj;
        }

        /// <summary>The README's player: sprite, physics, collision, Actor_PlayerComponent and an Inventory_Manager with "coins".</summary>
        private T2DAnimatedSprite Player(string name, Vector2 position, params TorqueComponent[] more)
        {
            // Each call overwrites _player and _coins, so only the most recent player's slot is
            // visible to the tests.
            _player = new T2DAnimatedSprite();
            _player.Name = name;
            _player.Position = position;
            _player.CollisionsEnabled = true;
            _player.Components.AddComponent(new T2DPhysicsComponent());
            _player.Components.AddComponent(new T2DCollisionComponent());
            _player.Components.AddComponent(new Actor_PlayerComponent());
            Inventory_Manager inventory = new Inventory_Manager();
            _coins = new Inventory_Manager.InventorySlot();
            _coins.ItemName = "coins";
            // The recheck test relies on these settings: 120 coins clamp to 99 and the "allCoins"
            // event is then expected to be heard.
            _coins.MaximumValue = 99;
            _coins.OnMinimumReached = "";
            _coins.OnMaximumReached = "allCoins";
            inventory.Inventory.Add(_coins);
            _player.Components.AddComponent(inventory);
            // Extra components such as MelAuraComponent are added after the inventory and before
            // the sprite is registered.
            foreach (TorqueComponent c in more)
                _player.Components.AddComponent(c);
            return Register(_player);
        }

        private T2DSceneObject Ground()
        {
            T2DSceneObject ground = new T2DSceneObject();
            ground.Position = new Vector2(0, 10);
            ground.Size = new Vector2(60, 2);
            ground.Components.AddComponent(new T2DCollisionComponent());
            ground.Components.AddComponent(new SolidPlatformComponent());
            return Register(ground);
        }

        private T2DSceneObject Pickup(Vector2 position, Trigger_EventComponent pickup)
        {
            T2DSceneObject obj = new T2DSceneObject();
            // Every pickup is named "coin"; that name appears in the log message when a modifier
            // targets the pickup itself, which has no Inventory_Manager.
            obj.Name = "coin";
            obj.Position = position;
            obj.Components.AddComponent(new T2DPhysicsComponent());
            obj.Components.AddComponent(new T2DCollisionComponent());
            pickup.Type = Trigger_EventComponent.TriggerType.Player;
            obj.Components.AddComponent(pickup);
            return Register(obj);
        }

        /// <summary>A listener that notes when all the events were raised in one dispatch.</summary>
        private bool[] Listen(params string[] events)
        {
            // A one-element array rather than a bool, so the lambda can set it and the caller
            // still sees the change after this method has returned.
            bool[] heard = new bool[1];
            Event_ListenerComponent listener = new Event_ListenerComponent();
            listener.Events.AddRange(events);
            listener.TriggerWhenALLEventsRaised = true;
            listener.OnTriggered = self => heard[0] = true;
            TorqueObject obj = new TorqueObject();
            obj.Components.AddComponent(listener);
            Register(obj);
            return heard;
        }

        /// <summary>
        /// Captures everything written to Console while run executes; the finally restores the
        /// previous writer even when run throws, so later tests still print normally.
        /// </summary>
        private static string Output(Action run)
        {
            TextWriter old = Console.Out;
            StringWriter w = new StringWriter();
            Console.SetOut(w);
            try { run(); }
            finally { Console.SetOut(old); }
            return w.ToString();
        }

        [Fact]
        public void InventoryRecheckClampsThePlayersSlotsAndPostsTheirLimitEvents()
        {
            Player("player", new Vector2(0, 0));
            Inventory_Manager.InventorySlot keys = new Inventory_Manager.InventorySlot();
            keys.ItemName = "keys";
            keys.MinimumValue = 1;
            keys.MaximumValue = 5;
            keys.OnMinimumReached = "noKeys";
            _player.Components.FindComponent<Inventory_Manager>().Inventory.Add(keys);
            // -2 is below the keys minimum of 1 and 120 is above the coins maximum of 99, so the
            // recheck must clamp both: coins down to 99 and keys up to 1.
            keys.CurrentValue = -2;
            _coins.CurrentValue = 120;
            // Listens for both limit events together: heard becomes true only if the recheck posts
            // "allCoins" and "noKeys" in the same dispatch.
            bool[] heard = Listen("allCoins", "noKeys");

            Game.Instance.RecheckInventories = true;
            // Eight frames leave room for the recheck to run and for its events to be dispatched;
            // afterwards the game is expected to have cleared the flag itself.
            _game.Tick(8);
            Assert.Equal(99, _coins.CurrentValue);
            Assert.Equal(1, keys.CurrentValue);
            Assert.False(Game.Instance.RecheckInventories);
            Assert.True(heard[0]);
        }

        [Fact]
        public void AClonedInventoryKeepsItsOwnCounts()
        {
            // The template is never registered; only its clone is changed, through the shared
            // Inventory_Manager.Instance.
            T2DSceneObject template = new T2DSceneObject();
            Inventory_Manager inventory = new Inventory_Manager();
            inventory.Inventory.Add(new Inventory_Manager.InventorySlot { ItemName = "coins", InitialValue = 2, MaximumValue = 9 });
            template.Components.AddComponent(inventory);
            T2DSceneObject clone = (T2DSceneObject)template.Clone();
            Pickup_Inventory.InventoryModifier mod = new Pickup_Inventory.InventoryModifier { Object = clone, InventoryItem = "coins", Modifier = 1, PickupSound = "" };
            // Adding 1 to the clone's coins, which start at InitialValue 2, should give 3 on the
            // clone while the template's slot stays at 2, showing that the clone's slots are
            // separate objects.
            Inventory_Manager.Instance.Update_Inventory(new List<Pickup_Inventory.InventoryModifier> { mod });
            Assert.Equal(3, clone.Components.FindComponent<Inventory_Manager>().Inventory[0].CurrentValue);
            Assert.Equal(2, inventory.Inventory[0].CurrentValue);
        }

        /// <summary>The README's example, plus two harmless mistakes: an item the inventory lacks, an actor with no inventory.</summary>
        [Fact]
        public void InventoryPickupFallsOntoThePlatformAndThePlayerCollectsIt()
        {
            // The player starts at x 20, away from the pickup at the origin, so nothing is
            // collected while the pickup falls.
            T2DAnimatedSprite player = Player("player", new Vector2(20, 0));
            Ground();
            Pickup_Inventory coin = new Pickup_Inventory();
            coin.PlayerOnly = true;
            coin.Gravity = 5;
            // Three modifiers: coins on the player, gems that the player's inventory lacks, and a
            // second coins modifier that is later pointed at the pickup itself, which has no
            // inventory.
            foreach (string item in new[] { "coins", "gems", "coins" })
            {
                Pickup_Inventory.InventoryModifier mod = new Pickup_Inventory.InventoryModifier();
                mod.Object = player;
                mod.InventoryItem = item;
                mod.Modifier = 1;
                mod.PickupSound = item == "gems" ? "gem" : "coin";
                coin.InventoryMod.Add(mod);
            }
            T2DSceneObject pickup = Pickup(Vector2.Zero, coin);
            // Redirected after creation, so this modifier targets the pickup object named "coin".
            coin.InventoryMod[2].Object = pickup;

            // After 30 frames the pickup should have fallen from y 0 onto the ground (centred at y
            // 10, height 2) and stopped there, resting between 8 and 9.5 and still uncollected.
            _game.Tick(30);
            Assert.Equal(Vector2.Zero, pickup.Physics.Velocity);
            Assert.InRange(pickup.Position.Y, 8f, 9.5f);
            Assert.True(pickup.IsRegistered);
            Assert.Equal(0, _coins.CurrentValue);

            // Moving the player onto the pickup makes them overlap on the next tick.
            player.Position = pickup.Position;
            string output = Output(() => _game.Tick());
            // Only one coin is added although two modifiers name coins, because the second one
            // points at the pickup; the gems modifier plays no "gem" sound, and the pickup ends
            // unregistered and hidden.
            Assert.Equal(1, _coins.CurrentValue);
            Assert.Contains("sound: data\\sounds\\general coin", output);
            Assert.DoesNotContain("gem", output);
            Assert.Contains("No Inventory_Manager component found on actor 'coin'", output);
            Assert.False(pickup.IsRegistered);
            Assert.False(pickup.Visible);
        }

        [Fact]
        public void APickupFallingFasterThanItsHeightRestsOnTheFloorWhereAPlayerStandingThereCollectsIt()
        {
            // With Gravity 3 from y -15 over 40 frames, the pickup may move farther in one frame
            // than its own height, yet it must end exactly at y 8.5, resting on the ground.
            Ground();
            Pickup_Inventory coin = new Pickup_Inventory();
            coin.PlayerOnly = false;
            coin.Gravity = 3;
            // The modifier has no Object yet; it is pointed at the player only once the player
            // exists, after the pickup has landed.
            Pickup_Inventory.InventoryModifier mod = new Pickup_Inventory.InventoryModifier();
            mod.InventoryItem = "coins";
            mod.Modifier = 1;
            coin.InventoryMod.Add(mod);
            T2DSceneObject pickup = Pickup(new Vector2(0, -15), coin);
            _game.Tick(40);
            Assert.Equal(8.5f, pickup.Position.Y);
            Assert.True(pickup.IsRegistered);

            // The player is placed at the pickup's resting spot, so one tick of overlap collects
            // it into the newly built player's coins.
            mod.Object = Player("player", new Vector2(0, 8.5f));
            _game.Tick();
            Assert.Equal(1, _coins.CurrentValue);
            Assert.False(pickup.IsRegistered);
        }

        [Fact]
        public void PlayerPickupOnAPlatformHurtsArmsAndAddsALifeToThePlayerTouchingIt()
        {
            T2DAnimatedSprite player = Player("player", new Vector2(20, 0));
            Actor_PlayerComponent actor = player.Components.FindComponent<Actor_PlayerComponent>();
            Ground();
            Pickup_Player medkit = new Pickup_Player();
            medkit.Gravity = 5;
            foreach (Stat item in new[] { Stat.Health, Stat.Armor, Stat.Lives })
            {
                Pickup_Player.PlayerInventoryModifier mod = new Pickup_Player.PlayerInventoryModifier();
                mod.InventoryItem = item;
                // Health gets -30 while Armor and Lives get +2, so the checks tell subtraction
                // apart from addition.
                mod.Modifier = item == Stat.Health ? -30 : 2;
                mod.PickupSound = "";
                medkit.PlayerInventory.Add(mod);
            }
            // Placed at y 8.6, close to its resting height, so two frames should settle it on the
            // ground with zero velocity.
            T2DSceneObject pickup = Pickup(new Vector2(0, 8.6f), medkit);

            _game.Tick(2);
            Assert.True(pickup.IsRegistered);
            Assert.Equal(Vector2.Zero, pickup.Physics.Velocity);
            // Health and lives are read after settling rather than assumed; armor is expected to
            // start at 0, since it must end at exactly 2.
            float health = actor.Health;
            int lives = actor.Lives;
            player.Position = pickup.Position;
            _game.Tick();
            Assert.Equal(health - 30, actor.Health);
            Assert.Equal(2, actor.Armor);
            Assert.Equal(lives + 2, actor.Lives);
            Assert.False(pickup.IsRegistered);
        }

        [Fact]
        public void InventoryModifierListenerChangesSlotsAndPlayerValuesOnItsEvent()
        {
            T2DAnimatedSprite player = Player("player", new Vector2(0, 0));
            Actor_PlayerComponent actor = player.Components.FindComponent<Actor_PlayerComponent>();
            Event_InventoryModifierListener listener = new Event_InventoryModifierListener();
            listener.Events.Add("bonus");
            // The names are in mixed case ("HEALTH", "Armor"), so the stats must match without
            // regard to case; "gems" is neither a slot nor a stat and is expected only to be
            // logged.
            string[] items = { "coins", "HEALTH", "lives", "Armor", "gems" };
            // Options pair with items by index: coins set to the maximum of 99, health down one,
            // lives and armor up one, gems up one.
            Opt[] options = { Opt.SetToMaximum, Opt.Minus1, Opt.Plus1, Opt.Plus1, Opt.Plus1 };
            for (int i = 0; i < items.Length; i++)
            {
                Event_InventoryModifierListener.EventsInventoryModifier mod = new Event_InventoryModifierListener.EventsInventoryModifier();
                mod.Actor = player;
                mod.ItemName = items[i];
                mod.Modifier = options[i];
                listener.InvModifiers.Add(mod);
            }
            TorqueObject obj = new TorqueObject();
            obj.Components.AddComponent(listener);
            Register(obj);
            float health = actor.Health;
            int lives = actor.Lives;

            // The event is posted before the tick, and the listener's changes are checked after
            // one frame.
            Game.Instance.EventManager.PostEvent("bonus");
            _game.Tick();
            Assert.Equal(99, _coins.CurrentValue);
            Assert.Equal(health - 1, actor.Health);
            Assert.Equal(lives + 1, actor.Lives);
            Assert.Equal(1, actor.Armor);
            Assert.Contains("gems not found on actor 'player'", StartTests.ReadLog());
        }

        [Fact]
        public void WriteScoreShowsMelsHealthOverTheTimerAndSetsTheNextLevelValues()
        {
            MelAuraComponent aura = new MelAuraComponent();
            // A drop of 0 per tick keeps Mel's health steady while the test runs, so the expected
            // text "50" does not drift.
            aura.AuraDownPerTick = 0;
            Player("mel", new Vector2(0, 0), aura);
            HUD_Timer timer = new HUD_Timer();
            // Without carry-over, "leveltime" is expected to be saved as 0 once the score is
            // written.
            timer.TimerCarriesOver = false;
            timer.StartTime = 120;
            T2DSceneObject hud = new T2DSceneObject();
            hud.Name = "hud";
            hud.Components.AddComponent(timer);
            Register(hud);
            // Runs once with a plain scene object and once with an animated sprite, so WriteScore
            // is checked on both kinds of board.
            foreach (T2DSceneObject board in new[] { new T2DSceneObject(), new T2DAnimatedSprite() })
            {
                WriteScore score = new WriteScore();
                score.HealthOnNextLevel = 500;
                board.Components.AddComponent(score);
                // Registered directly rather than through Register, because each board is
                // unregistered inside the loop before the next one is built.
                TorqueObjectDatabase.Instance.Register(board);

                GUIControl window = score.GUI;
                Assert.Same(GUICanvas.Instance, window.Folder);
                Assert.Equal("50", ((GUIText)Assert.Single(window)).Text);
                TorqueObjectDatabase.Instance.Unregister(board);
                // Detaching this window, and the timer's window below, takes the GUI controls off
                // the canvas so they do not linger into later tests.
                window.Folder = null;
            }
            timer.GUI.Folder = null;
            // HealthOnNextLevel 500 is expected to be saved as "player-health", and the manager
            // must not be empty after the boards have written their values.
            Assert.Equal(500, Game.Instance.PersistenceManager.GetFloatValue("player-health"));
            Assert.Equal(0, Game.Instance.PersistenceManager.GetFloatValue("leveltime"));
            Assert.False(Game.Instance.PersistenceManager.IsManagerEmpty());
        }
    }
}
