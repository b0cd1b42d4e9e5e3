/*
 * Helpers and tests for the HUD pieces as a level would place them. Host does the level's part: it
 * places the player "mel" with an inventory, builds inventory slots, removes objects together with
 * the player and its controller, ticks until a condition holds, checks the log and reads the first
 * text of a GUI control. The HudTests cases register HUD objects, mostly named "hud", then tick
 * the shared game and check sprite frames, visibility, canvas text or timer state. Most HUD pieces
 * build their GUI only when the player is already registered, so each test fixes the order of
 * placement and ends with Host.Remove to leave no player or saved values behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.GUI;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.T2D;
using Bar = PlatformerStarter.HUD_Bar;
using Timer = PlatformerStarter.HUD_Timer;

namespace PlatformerStarter.Tests
{
    /// <summary>The host's part shared by the HUD and screen tests: the player, keys, scene files.</summary>
    internal static class Host
    {
        /// <summary>Places "mel" as a level does: an actor with its player component, inventory and aura.</summary>
        internal static Actor_PlayerComponent PlacePlayer(GameFixture game, params Inventory_Manager.InventorySlot[] slots)
        {
            Inventory_Manager inventory = new Inventory_Manager();
            inventory.Inventory.AddRange(slots);
            Actor_PlayerComponent player = new Actor_PlayerComponent();
            MelAuraComponent aura = new MelAuraComponent();
            aura.AuraDownPerTick = 0;
            // Placed under the name "mel", which is the name Remove looks up to take the player
            // away again.
            game.Place<T2DAnimatedSprite>("mel", Vector2.Zero, new T2DPhysicsComponent(), new T2DCollisionComponent(), player, inventory, aura);
            return player;
        }

        internal static Inventory_Manager.InventorySlot Slot(string name, float max, float value)
        {
            Inventory_Manager.InventorySlot slot = new Inventory_Manager.InventorySlot();
            slot.ItemName = name;
            slot.MaximumValue = max;
            // Tests later read and change CurrentValue; the bar and number assertions show it
            // starts at this initial value (40 of 40 coins gives full bars).
            slot.InitialValue = value;
            return slot;
        }

        /// <summary>Unregisters the objects (and the player's controller) and forgets saved values.</summary>
        internal static void Remove(params TorqueObject[] objects)
        {
            // "mel" and "controller" are always added, so Remove() with no arguments still takes
            // away the player; lookups that find nothing return null and are skipped.
            List<TorqueObject> all = new List<TorqueObject>(objects);
            all.Add(TorqueObjectDatabase.Instance.FindObject<TorqueObject>("mel"));
            all.Add(TorqueObjectDatabase.Instance.FindObject<TorqueObject>("controller"));
            foreach (TorqueObject o in all)
                if (o != null)
                    TorqueObjectDatabase.Instance.Unregister(o);
            // Saved values are cleared as well, so a level-transition save from one test does not
            // feed the next test's player or timer.
            Game.Instance.PersistenceManager.ClearAllValues();
        }

        /// <summary>Ticks until the condition holds (at most 300 frames).</summary>
        internal static void TickUntil(GameFixture game, Func<bool> condition)
        {
            // Stops as soon as the condition holds; 300 frames is five seconds of game time, after
            // which the final assertion fails.
            for (int i = 0; i < 300 && !condition(); i++)
                game.Tick();
            Assert.True(condition());
        }

        internal static bool Logged(string text)
        {
            // A substring check on the log text, so the caller passes only part of the message.
            return StartTests.ReadLog().Contains(text);
        }

        /// <summary>An empty scene file under data/levels (the stand-in loads no objects from it).</summary>
        internal static string SceneFile(string name)
        {
            // The relative path resolves against the directory the fixture set as current, the
            // test output folder.
            Directory.CreateDirectory("data/levels");
            File.WriteAllText("data/levels/" + name + ".txscene", "");
            return "data/levels/" + name + ".txscene";
        }

        internal static string Text(GUIControl window)
        {
            // Only the first child is read, cast to GUIText; an empty control gives null.
            foreach (TorqueObject o in window)
                return ((GUIText)o).Text;
            return null;
        }
    }

    /// <summary>
    /// Shares the single GameFixture and runs in sequence with the other "Game" test classes.
    /// </summary>
    [Collection("Game")]
    public class HudTests
    {
        private readonly GameFixture _game;

        public HudTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void HudLoadsMountsOnTheCameraAndShowsAndHides()
        {
            HUDLoader loader = new HUDLoader();
            // A file that is not there makes LoadHUDScene return false and log the name it could
            // not load.
            Assert.False(loader.LoadHUDScene("nohud.txscene"));
            Assert.True(Host.Logged("Could not load hud scene called 'nohud.txscene'"));
            string file = Host.SceneFile("hudtest");
            // The loader is given only the file name and finds the empty file written under
            // data/levels; the file is deleted once loaded.
            Assert.True(loader.LoadHUDScene("hudtest.txscene"));
            File.Delete(file);

            // what the file would hold: an icon 40 right of and 30 above the view's centre
            T2DStaticSprite icon = new T2DStaticSprite();
            icon.Position = new Vector2(40, -30);
            loader.HUDObject.Add(icon);
            T2DSceneCamera camera = (T2DSceneCamera)T2DSceneGraph.Instance.Camera;
            camera.Position = Vector2.Zero;
            // Mounting registers an object named "hud" that starts invisible.
            loader.MountHUDToCamera();
            T2DStaticSprite hud = TorqueObjectDatabase.Instance.FindObject<T2DStaticSprite>("hud");
            Assert.Equal(0f, hud.VisibilityLevel);

            camera.Position = new Vector2(100, 50);
            _game.Tick();
            // After a tick the mounted HUD follows the camera: (100, 50) plus the icon's offset
            // (40, -30) gives (140, 20).
            Assert.Equal(new Vector2(140, 20), hud.Position);
            // HUDIsActive switches the mounted HUD's visibility between 1 and 0.
            loader.HUDIsActive(true);
            Assert.Equal(1f, hud.VisibilityLevel);
            loader.HUDIsActive(false);
            Assert.Equal(0f, hud.VisibilityLevel);

            camera.Position = Vector2.Zero;
            // The camera is put back at the origin and both the HUD and what it is mounted to are
            // removed, along with the player and controller.
            Host.Remove(hud, hud.MountedTo);
        }

        private T2DAnimatedSprite PlaceBar(Bar._enumBarTypes property, Bar._enumBarCellsDirection direction, string item)
        {
            // Ten empty frames give each bar ten cells, frames 0 to 9; the same animation data
            // serves as the sprite's frames and the bar's CellsImage.
            T2DAnimationData cells = new T2DAnimationData();
            for (int i = 0; i < 10; i++)
                cells.AnimationFramesList.Add(new RectangleF());
            T2DAnimatedSprite sprite = new T2DAnimatedSprite();
            sprite.Name = "hud";
            sprite.AnimationData = cells;
            Bar bar = new Bar();
            bar.Property = property;
            bar.CellsDirection = direction;
            bar.CustomProperty = item;
            bar.CellsImage = cells;
            sprite.Components.AddComponent(bar);
            // Registered directly rather than through Place, after the bar component is attached.
            TorqueObjectDatabase.Instance.Register(sprite);
            return sprite;
        }

        [Fact]
        public void BarsFollowHealthAndLivesEachOnItsOwnSprite()
        {
            Actor_PlayerComponent mel = Host.PlacePlayer(_game);
            mel.Lives = 20;
            mel.Armor = 50;
            T2DAnimatedSprite health = PlaceBar(Bar._enumBarTypes.Health, Bar._enumBarCellsDirection.MaxToMin, null);
            T2DAnimatedSprite lives = PlaceBar(Bar._enumBarTypes.Lives, Bar._enumBarCellsDirection.MinToMax, null);
            T2DAnimatedSprite armor = PlaceBar(Bar._enumBarTypes.Armor, Bar._enumBarCellsDirection.MinToMax, null);
            // At placement health is full, so the MaxToMin bar shows frame 0, while full lives
            // (20) and armour (50) put the MinToMax bars on their last frame, 9.
            Assert.Equal(0, health.CurrentFrame);
            Assert.Equal(9, lives.CurrentFrame);
            Assert.Equal(9, armor.CurrentFrame);

            mel.TakeDamage(80, null);  // the armour takes 50
            mel.Lives = 10;
            // Eight ticks give the bars time to move to their new frames.
            _game.Tick(8);
            Assert.Equal(3, health.CurrentFrame);  // 10 frames - 70 / 10 per frame
            Assert.Equal(4, lives.CurrentFrame);   // 10 lives / 2 per frame - 1
            // 80 damage against 50 armour leaves no armour, so the armour bar drops to frame 0.
            Assert.Equal(0, armor.CurrentFrame);

            // built with no armour: a gain fills the bar, losing it again empties it
            T2DAnimatedSprite bare = PlaceBar(Bar._enumBarTypes.Armor, Bar._enumBarCellsDirection.MinToMax, null);
            mel.Armor = 10;
            _game.Tick(8);
            // Ten armour puts this bar on its last frame, the full bar, even though it was placed
            // while armour was 0.
            Assert.Equal(9, bare.CurrentFrame);
            mel.Armor = 0;
            _game.Tick(8);
            Assert.Equal(0, bare.CurrentFrame);
            Host.Remove(health, lives, armor, bare);
        }

        [Fact]
        public void CustomBarsDepleteLikeTheOthersAndReportAMissingItem()
        {
            Inventory_Manager.InventorySlot coins = Host.Slot("coins", 40, 40);
            Host.PlacePlayer(_game, coins);
            T2DAnimatedSprite down = PlaceBar(Bar._enumBarTypes.Custom, Bar._enumBarCellsDirection.MaxToMin, "coins");
            T2DAnimatedSprite up = PlaceBar(Bar._enumBarTypes.Custom, Bar._enumBarCellsDirection.MinToMax, "coins");
            // A Custom bar whose item is not in the inventory logs one message when it registers
            // and another when it tries to update.
            T2DAnimatedSprite keys = PlaceBar(Bar._enumBarTypes.Custom, Bar._enumBarCellsDirection.MaxToMin, "keys");
            Assert.True(Host.Logged("Could not find inventory item 'keys' in Player's Inventory_Manager"));
            _game.Tick(8);
            // With coins at their maximum, MaxToMin shows frame 0 and MinToMax frame 9, matching
            // the full health and lives bars.
            Assert.Equal(0, down.CurrentFrame);
            Assert.Equal(9, up.CurrentFrame);
            Assert.True(Host.Logged("'keys' inventory item not found on Player, cannot update HUD_Bar"));

            coins.CurrentValue = 12;
            _game.Tick(8);
            Assert.Equal(6, down.CurrentFrame);  // 12 / 4 per frame = 3 cells
            // The same 3 cells show as frame 2 going up, that is cells minus one, as the lives bar
            // does.
            Assert.Equal(2, up.CurrentFrame);
            Host.Remove(down, up, keys);
        }

        [Fact]
        public void NumbersShowThePlayersValuesOnTheCanvas()
        {
            Inventory_Manager.InventorySlot coins = Host.Slot("coins", 9, 4);
            Actor_PlayerComponent mel = Host.PlacePlayer(_game, coins);
            HUD_Numbers lives = new HUD_Numbers();
            lives.Property = HUD_Numbers._enumNumbersTypes.Lives;
            HUD_Numbers money = new HUD_Numbers();
            money.Property = HUD_Numbers._enumNumbersTypes.Custom;
            money.CustomProperty = "coins";
            HUD_Numbers gems = new HUD_Numbers();
            gems.Property = HUD_Numbers._enumNumbersTypes.Custom;
            gems.CustomProperty = "gems";
            HUD_Numbers armour = new HUD_Numbers();
            armour.Property = HUD_Numbers._enumNumbersTypes.Armor;
            // Several objects share the name "hud"; the tests keep their own references and pass
            // those to Remove.
            T2DSceneObject a = _game.Place<T2DSceneObject>("hud", new Vector2(10, 5), lives);
            T2DSceneObject b = _game.Place<T2DSceneObject>("hud", new Vector2(10, 9), money);
            T2DSceneObject c = _game.Place<T2DSceneObject>("hud", new Vector2(10, 13), gems);
            // An animated sprite also gets a number GUI, here for armour, which is 0 for a new
            // player.
            T2DAnimatedSprite d = _game.Place<T2DAnimatedSprite>("hud", new Vector2(10, 17), armour);
            _game.Tick(8);
            Assert.Equal("0", Host.Text(armour.GUI));
            // The number GUI is placed in the GUI canvas.
            Assert.Same(GUICanvas.Instance, lives.GUI.Folder);
            // A new player's lives show as 3 and the coin slot shows its initial 4; a missing item
            // shows empty text and is logged.
            Assert.Equal("3", Host.Text(lives.GUI));
            Assert.Equal("4", Host.Text(money.GUI));
            Assert.Equal("", Host.Text(gems.GUI));
            Assert.True(Host.Logged("Could not find inventory item 'gems' in Player's Inventory_Manager"));

            mel.Lives = 2;
            coins.CurrentValue = 5;
            _game.Tick(8);
            // After the values change, eight ticks bring the text up to date.
            Assert.Equal("2", Host.Text(lives.GUI));
            Assert.Equal("5", Host.Text(money.GUI));
            // The copy is registered while no player exists, so its GUI is never built even once
            // the player is back and ticks have run.
            HUD_Numbers copy = CopyWithoutPlayer(a).Components.FindComponent<HUD_Numbers>();
            Assert.Null(copy.GUI);  // not built: no player when it registered
            Host.Remove(a, b, c, d, copy.Owner);
        }

        [Fact]
        public void TextAppearsOnceAPlayerExists()
        {
            HUD_Text early = new HUD_Text();
            early.Text = "EARLY";
            T2DStaticSprite a = _game.Place<T2DStaticSprite>("hud", Vector2.Zero, early);
            // The player arrives after "EARLY" is registered but before "SCORE", which decides
            // which of the two gets a GUI.
            Host.PlacePlayer(_game);
            HUD_Text title = new HUD_Text();
            title.Text = "SCORE";
            title.TextSize = HUD_Text._textSize.Arial16;
            T2DStaticSprite b = _game.Place<T2DStaticSprite>("hud", new Vector2(0, -30), title);
            // The text GUI exists at registration but only joins the canvas after ticks.
            Assert.Null(title.GUI.Folder);
            _game.Tick(8);
            Assert.Same(GUICanvas.Instance, title.GUI.Folder);
            Assert.Equal("SCORE", Host.Text(title.GUI));
            foreach (GUIText text in title.GUI)
                Assert.Equal("arial16", ((GUITextStyle)text.Style).FontType);
            Assert.Null(early.GUI);  // registered before the player: never built
            HUD_Text animated = new HUD_Text();
            T2DAnimatedSprite c = _game.Place<T2DAnimatedSprite>("hud", Vector2.Zero, animated);
            // With the player already present, an animated sprite's text GUI is built as soon as
            // it is registered.
            Assert.NotNull(animated.GUI);
            HUD_Text copy = CopyWithoutPlayer(b).Components.FindComponent<HUD_Text>();
            Assert.Null(copy.GUI);
            Host.Remove(a, b, c, copy.Owner);
        }

        /// <summary>Registers a copy of a built HUD piece while there is no player; then the player comes back.</summary>
        private TorqueObject CopyWithoutPlayer(TorqueObject built)
        {
            // Remove() with no arguments takes away the player and controller and clears saved
            // values, so the clone registers with no player.
            Host.Remove();
            TorqueObject copy = built.Clone();
            TorqueObjectDatabase.Instance.Register(copy);
            // The player is placed again and eight ticks run, so a missing GUI on the copy cannot
            // be put down to not having ticked yet.
            Host.PlacePlayer(_game);
            _game.Tick(8);
            return copy;
        }

        private Timer PlaceTimer(float start, Timer._enumCounterDirection behavior, bool carries)
        {
            Timer timer = new Timer();
            timer.StartTime = start;
            // Tests that need an end time set it after this call, as the carry-over test does with
            // 59.
            timer.EndTime = -1;
            timer.Behavior = behavior;
            // With TimerCarriesOver, the timer's time is part of what a level-transition save
            // keeps.
            timer.TimerCarriesOver = carries;
            return timer;
        }

        private static void Listen(Timer timer, Timer.HUD_TimerControlEvents._enumTimerEvents kind, string name)
        {
            Timer.HUD_TimerControlEvents e = new Timer.HUD_TimerControlEvents();
            e.ListenFor = kind;
            e.EventName = name;
            timer.TimerListensFor.Add(e);
        }

        private static void Calls(Timer timer, Timer.HUD_TimerCallsEvents._enumTimerEvents when, string name)
        {
            Timer.HUD_TimerCallsEvents e = new Timer.HUD_TimerCallsEvents();
            e.Calls = when;
            e.EventName = name;
            timer.TimerCallsEvents.Add(e);
        }

        [Fact]
        public void TimerCountsDownInMinutesAndSecondsOnItsEvents()
        {
            Host.PlacePlayer(_game);
            Timer timer = PlaceTimer(125, Timer._enumCounterDirection.Down, false);
            Listen(timer, Timer.HUD_TimerControlEvents._enumTimerEvents.TimerStartEvent, "hudGo");
            Listen(timer, Timer.HUD_TimerControlEvents._enumTimerEvents.TimerPauseEvent, "hudHold");
            Listen(timer, Timer.HUD_TimerControlEvents._enumTimerEvents.TimerEndEvent, "hudStop");
            Calls(timer, Timer.HUD_TimerCallsEvents._enumTimerEvents.whenTimerStarted, "hudStarted");
            Calls(timer, Timer.HUD_TimerCallsEvents._enumTimerEvents.whenTimerPaused, "hudPaused");
            Calls(timer, Timer.HUD_TimerCallsEvents._enumTimerEvents.whenTimerEnded, "hudEnded");
            T2DSceneObject o = _game.Place<T2DSceneObject>("hud", Vector2.Zero, timer);
            // 125 seconds show as minutes and seconds, 02:05, as soon as the timer registers.
            Assert.Equal("02:05", Host.Text(timer.GUI));
            // Seventy ticks, more than one second, leave the display unchanged because nothing has
            // started the timer.
            _game.Tick(70);
            Assert.Equal("02:05", Host.Text(timer.GUI));

            Game.Instance.EventManager.PostEvent("hudGo");
            // The time until the display changes is not fixed, so ticking continues until it does;
            // the first change is to 02:04, one second down.
            Host.TickUntil(_game, () => Host.Text(timer.GUI) != "02:05");
            Assert.Equal("02:04", Host.Text(timer.GUI));
            // Starting posts the timer's own "started" event; the logged event name carries a
            // trailing space.
            Assert.True(Host.Logged("Event 'hudStarted ' posted."));

            Game.Instance.EventManager.PostEvent("hudHold");
            // While paused, another seventy ticks leave 02:04.
            _game.Tick(70);
            Assert.Equal("02:04", Host.Text(timer.GUI));
            Assert.True(Host.Logged("Event 'hudPaused ' posted."));

            Game.Instance.EventManager.PostEvent("hudStop");
            // The end event puts the timer in the Ended state and posts its "ended" event.
            _game.Tick(3);
            Assert.Equal(Timer._enumTimerState.Ended, timer.TimerState);
            Assert.True(Host.Logged("Event 'hudEnded ' posted."));
            Host.Remove(o);
        }

        [Fact]
        public void TimerEndsAtItsEndTimeAndCarriesOverToTheNextLevel()
        {
            // Cleared first so no earlier save can feed the second timer.
            Game.Instance.PersistenceManager.ClearAllValues();
            Host.PlacePlayer(_game);
            Timer first = PlaceTimer(58, Timer._enumCounterDirection.Up, true);
            first.EndTime = 59;
            // AutoRun starts counting without a start event; counting up from 58 reaches the end
            // time 59 and stops there.
            first.AutoRun = true;
            Calls(first, Timer.HUD_TimerCallsEvents._enumTimerEvents.whenTimerEnded, "hudUpEnded");
            T2DSceneObject a = _game.Place<T2DSceneObject>("hud", Vector2.Zero, first);
            Host.TickUntil(_game, () => first.TimerState == Timer._enumTimerState.Ended);
            Assert.Equal("00:59", Host.Text(first.GUI));
            Assert.True(Host.Logged("Event 'hudUpEnded ' posted."));

            // The save keeps the ended timer's 59 seconds; the new carrying-over timer, started at
            // 0, shows 00:59 as soon as it registers.
            Game.Instance.SaveForLevelTransition();
            TorqueObjectDatabase.Instance.Unregister(a);
            Timer next = PlaceTimer(0, Timer._enumCounterDirection.Up, true);
            T2DAnimatedSprite b = _game.Place<T2DAnimatedSprite>("hud", Vector2.Zero, next);
            Assert.Equal("00:59", Host.Text(next.GUI));
            Host.Remove(b);
        }

        [Fact]
        public void TimerPlacedBeforeThePlayerStaysIdle()
        {
            Timer timer = PlaceTimer(0, Timer._enumCounterDirection.Up, false);
            // AutoRun is set, but the timer registers before the player exists, so even after
            // ticks it has no GUI.
            timer.AutoRun = true;
            T2DSceneObject o = _game.Place<T2DSceneObject>("hud", Vector2.Zero, timer);
            Host.PlacePlayer(_game);
            _game.Tick(3);
            Assert.Null(timer.GUI);
            Host.Remove(o);
        }

        [Fact]
        public void ImageShowsTheHudWhileThereIsAPlayer()
        {
            T2DStaticSprite icon = _game.Place<T2DStaticSprite>("hud", Vector2.Zero, new HUD_Image());
            _game.Tick();
            // With no player, the image stays hidden; it shows once a player exists and hides
            // again after the player is removed, with the game's _hudIsAlive flag following along.
            Assert.Equal(0f, icon.VisibilityLevel);
            Host.PlacePlayer(_game);
            _game.Tick();
            Assert.Equal(1f, icon.VisibilityLevel);
            Assert.True(Game.Instance._hudIsAlive);
            Host.Remove();
            _game.Tick();
            Assert.Equal(0f, icon.VisibilityLevel);
            Assert.False(Game.Instance._hudIsAlive);
            Host.Remove(icon);
        }

        [Fact]
        public void MarkerTagsSceneObjectsOnly()
        {
            HUD_Marker onSprite = new HUD_Marker();
            HUD_Marker onPlain = new HUD_Marker();
            T2DStaticSprite sprite = _game.Place<T2DStaticSprite>("marked", Vector2.Zero, onSprite);
            TorqueObject plain = new TorqueObject();
            plain.Components.AddComponent(onPlain);
            TorqueObjectDatabase.Instance.Register(plain);
            Assert.Same(sprite, onSprite.SceneObject);
            // A marker on a plain TorqueObject, not a scene object, leaves SceneObject null; on a
            // sprite it points to that sprite.
            Assert.Null(onPlain.SceneObject);
            Host.Remove(sprite, plain);
        }
    }
}
