/*
 * Checks the event manager, event listeners, triggers and the physics volume by placing objects
 * with those components from code and ticking the shared game. Listen adds a recording listener
 * whose log collects "+" for a first trigger, "=" for a repeat on a later tick and "-" once the
 * event stops. The constructor records the listeners already registered, and Dispose removes
 * everything the test added, ticking twice so removals finish. Posted events reach listeners on a
 * later tick, so each check comes after one or more ticks. Contact triggers sit at Spot and fire
 * for objects placed there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Xunit;
using GarageGames.Torque.Core;
using GarageGames.Torque.Materials;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.T2D;

namespace PlatformerStarter.Tests
{
    /// <summary>E1-E23: the event manager, the listeners and the triggers, placed from code.</summary>
    [Collection("Game")]
    public class EventTests : IDisposable
    {
        private readonly GameFixture _game;
        private readonly List<T2DSceneObject> _placed = new List<T2DSceneObject>();
        /// <summary>
        /// Listeners registered before the test began. Dispose keeps these and removes any others.
        /// </summary>
        private readonly List<IEvent_ListenerComponent> _before;
        /// <summary>
        /// Set only by the kill-player test, which registers a player. The controller made during
        /// that registration has to be removed from the game as well.
        /// </summary>
        private ActorController _controller;

        public EventTests(GameFixture game)
        {
            _game = game;
            _before = new List<IEvent_ListenerComponent>(Events.GetListeners());
        }

        private static EventManager Events { get { return Game.Instance.EventManager; } }

        /// <summary>Unregisters what the test placed and every listener it left registered.</summary>
        public void Dispose()
        {
            foreach (T2DSceneObject o in _placed)
                TorqueObjectDatabase.Instance.Unregister(o);
            foreach (IEvent_ListenerComponent l in Events.GetListeners())
                if (!_before.Contains(l))
                    Events.UnregisterListener(l);
            if (_controller != null)
            {
                // the player's controller, made by the player's registration, and the saved player go too
                TorqueObjectDatabase.Instance.Unregister(_controller);
                Game.Instance.Players.Remove(_controller);
                Game.Instance.SavedPlayers.Clear();
            }
            // Removing a listener takes effect on a following tick, so two ticks let every removal
            // settle before the next test runs.
            _game.Tick(2);
        }

        private T Place<T>(string name, Vector2 position, params TorqueComponent[] components) where T : T2DSceneObject, new()
        {
            T obj = _game.Place<T>(name, position, components);
            _placed.Add(obj);
            return obj;
        }

        /// <summary>A listener on an object of its own that notes "+" (OnTriggered), "=" (ReTriggered) and "-" (UnTriggered).</summary>
        private List<string> Listen(bool all, params string[] events)
        {
            List<string> log = new List<string>();
            Event_ListenerComponent l = new Event_ListenerComponent();
            l.Events = new List<string>(events);
            l.TriggerWhenALLEventsRaised = all;
            // Each delegate takes the listener and ignores it, so the log records only the order
            // of triggers.
            l.OnTriggered = s => log.Add("+");
            l.ReTriggered = s => log.Add("=");
            l.UnTriggered = s => log.Add("-");
            // A separate nameless object per listener, tracked by Place, so Dispose removes it
            // along with the listener.
            Place<T2DSceneObject>(null, Vector2.Zero, l);
            return log;
        }

        private List<string> Listen(params string[] events) { return Listen(false, events); }

        /// <summary>What the game writes to standard output (played sounds) while it runs the ticks.</summary>
        private string Output(int ticks)
        {
            TextWriter old = Console.Out;
            StringWriter w = new StringWriter();
            Console.SetOut(w);
            // The finally restores standard output even if a tick throws, and the captured text is
            // returned only after that.
            try { _game.Tick(ticks); }
            finally { Console.SetOut(old); }
            return w.ToString();
        }

        private static T2DAnimationData Anim(int frames)
        {
            T2DAnimationData a = new T2DAnimationData();
            // Ten frames per second. Frame i is a rectangle at X = i, so a frame's X shows its
            // original position. For example, Anim(4) lasts 0.4 s with X 0,1,2,3, and reversing it
            // puts X = 3 first.
            a.AnimationDuration = frames / 10f;
            for (int i = 0; i < frames; i++)
                a.AnimationFramesList.Add(new RectangleF(i, 0, 1, 1));
            return a;
        }

        // ---- E1 EventManager and the listener base

        [Fact]
        public void OneOffEventsArriveOnceAndPermanentOnesUntilKilled()
        {
            List<string> log = Listen("e1", "e1p");
            Events.PostEvent("e1");
            _game.Tick(2);
            // A one-off event gives "+" on the tick it is handed out and "-" on the next tick,
            // when it is gone.
            Assert.Equal(new[] { "+", "-" }, log);

            log.Clear();
            DevConsole.Command("event e1p perm");
            _game.Tick(2);
            DevConsole.Command("event e1p killperm");
            _game.Tick(2);
            // The permanent event is raised again on the second tick, giving "=". After killperm
            // it stops, giving "-".
            Assert.Equal(new[] { "+", "=", "-" }, log);
        }

        [Fact]
        public void AllModeWaitsForEveryEventAndUnregisterWaitsForTheNextTick()
        {
            List<string> log = Listen(true, "a1", "a2");
            Events.PostEvent("a1");
            _game.Tick();
            // In ALL mode a1 alone triggers nothing. It fires only when a1 and a2 arrive in the
            // same batch.
            Assert.Empty(log);
            Events.PostEvent("a1");
            Events.PostEvent("a2");
            _game.Tick();
            Assert.Equal(new[] { "+" }, log);

            // a listener dropping itself while the batch is handed out
            int calls = 0;
            Event_ListenerComponent self = new Event_ListenerComponent();
            self.Events.Add("once");
            // The listener removes itself from inside its own callback. calls staying at 1 shows
            // that neither that batch nor the second post reaches it again.
            self.OnTriggered = l => { calls++; Events.UnregisterListener(l); };
            Place<T2DSceneObject>(null, Vector2.Zero, self);
            Events.PostEvent("once");
            _game.Tick(2);
            Events.PostEvent("once");
            _game.Tick();
            Assert.Equal(1, calls);
            Assert.False(Events.HasListener(self));

            // a listener registering another while the batch is handed out: the ones after it still get it
            Event_ListenerComponent adder = new Event_ListenerComponent();
            adder.Events.Add("more");
            // Registers a new listener while the batch is being handed out. Only the listener
            // placed before the post is checked here.
            adder.OnTriggered = l => Listen("more");
            Place<T2DSceneObject>(null, Vector2.Zero, adder);
            List<string> after = Listen("more");
            Events.PostEvent("more");
            _game.Tick();
            Assert.Equal(new[] { "+" }, after);
        }

        // ---- E2-E4

        [Fact]
        public void GenericListenerPostsGotItAndTogglesMelsDrain()
        {
            // The static drain flag is saved, and it is restored at the end when the asserts pass.
            bool drain = MelAuraComponent._tickDown;
            List<string> gotIt = Listen("GOT IT");
            Event_GenericListener g = new Event_GenericListener();
            g.Events.Add("e2");
            Place<T2DSceneObject>(null, Vector2.Zero, g);

            Events.PostEvent("e2");
            _game.Tick(2);
            Assert.Equal("+", gotIt[0]);
            // With no object named "mel", the listener only logs, and the flag stays the same.
            Assert.Contains("Couldn't Find Mel to enable tickdown!", StartTests.ReadLog());
            Assert.Equal(drain, MelAuraComponent._tickDown);

            Place<T2DSceneObject>("mel", Vector2.Zero, new MelAuraComponent());
            Events.PostEvent("e2");
            _game.Tick(2);
            // Once "mel" exists, the listener flips the flag.
            Assert.Equal(!drain, MelAuraComponent._tickDown);
            MelAuraComponent._tickDown = drain;
        }

        [Fact]
        public void ClearObjectCacheDeletesOnlyEnemies()
        {
            Event_ClearObjectCache clear = new Event_ClearObjectCache();
            clear.Events.Add("e3");
            Place<T2DSceneObject>(null, Vector2.Zero, clear);
            T2DSceneObject enemy = Place<T2DSceneObject>("e3enemy", Vector2.Zero);
            enemy.SetObjectType(PlatformerData.EnemyObjectType, true);
            T2DSceneObject other = Place<T2DSceneObject>("e3other", Vector2.Zero);

            Events.PostEvent("e3");
            _game.Tick();
            // Only the object marked with the enemy type is removed. An object without that type
            // stays.
            Assert.False(enemy.IsRegistered);
            Assert.True(other.IsRegistered);
        }

        [Fact]
        public void ConsoleCommandListenerRunsItsLinesInOrder()
        {
            List<string> done = Listen("e4done");
            Event_ConsoleCommandListener cmd = new Event_ConsoleCommandListener();
            cmd.Events.Add("e4");
            // The first line is not a known command and only logs an error. The second still runs,
            // which shows that a failing line does not stop the ones after it.
            cmd.ConsoleCommands = new List<string> { "nosuchcmd", "event e4done" };
            Place<T2DSceneObject>(null, Vector2.Zero, cmd);

            Events.PostEvent("e4");
            _game.Tick(2);
            Assert.Equal(new[] { "+" }, done);
            Assert.Contains("Invalid argument 'nosuchcmd'", StartTests.ReadLog());
        }

        // ---- E5 ControlAnimation, E17 SwapAnimation, E18 SwapMaterial

        [Fact]
        public void ControlAnimationParksTheSpritePlaysStopsAndTurnsItOnEvents()
        {
            Event_ControlAnimationListener.ControlUnit play = new Event_ControlAnimationListener.ControlUnit();
            play.Events.Add("e5play");
            play.AnimationAction = Event_ControlAnimationListener.ControlUnit.AnimationControls.Loop;
            Event_ControlAnimationListener.ControlUnit stop = new Event_ControlAnimationListener.ControlUnit();
            stop.Events.Add("e5stop");
            stop.AnimationAction = Event_ControlAnimationListener.ControlUnit.AnimationControls.Stop;
            Event_ControlAnimationListener.ControlUnit reverse = new Event_ControlAnimationListener.ControlUnit();
            reverse.Events.Add("e5rev");
            reverse.AnimationAction = Event_ControlAnimationListener.ControlUnit.AnimationControls.Reverse;
            Event_ControlAnimationListener.ControlUnit forward = new Event_ControlAnimationListener.ControlUnit();
            forward.Events.Add("e5fwd");
            forward.AnimationAction = Event_ControlAnimationListener.ControlUnit.AnimationControls.Forward;
            Event_ControlAnimationListener control = new Event_ControlAnimationListener();
            control.ControlUnits = new List<Event_ControlAnimationListener.ControlUnit> { play, stop, reverse, forward };
            T2DAnimatedSprite sprite = new T2DAnimatedSprite();
            sprite.AnimationData = Anim(4);
            sprite.Components.AddComponent(control);
            TorqueObjectDatabase.Instance.Register(sprite);
            _placed.Add(sprite);

            // Ten ticks without any event leave the sprite on frame 0, so it starts parked.
            _game.Tick(10);
            Assert.Equal(0, sprite.CurrentFrame);
            Events.PostEvent("e5play");
            _game.Tick(10);
            Assert.NotEqual(0, sprite.CurrentFrame);
            Events.PostEvent("e5stop");
            _game.Tick(2);
            int frame = sprite.CurrentFrame;
            _game.Tick(10);
            Assert.Equal(frame, sprite.CurrentFrame);
            Events.PostEvent("e5rev");
            _game.Tick(2);
            // Reverse flips the frame list, so the first rectangle now has X = 3. The current
            // frame is mirrored: with 4 frames, index i becomes 3 - i. For example, frame 1
            // becomes 2.
            Assert.Equal(3, sprite.AnimationData.AnimationFramesList[0].X);
            Assert.Equal(3 - frame, sprite.CurrentFrame);
            Events.PostEvent("e5fwd");
            _game.Tick(2);
            Assert.Equal(0, sprite.AnimationData.AnimationFramesList[0].X);
            Events.PostEvent("e5rev");
            _game.Tick(2);
            Assert.Equal(3, sprite.AnimationData.AnimationFramesList[0].X);

            // units on an owner that is no animated sprite do nothing; a clone's units are its own
            Event_ControlAnimationListener plain = new Event_ControlAnimationListener();
            plain.ControlUnits.Add(new Event_ControlAnimationListener.ControlUnit());
            plain.ControlUnits[0].Events.Add("e5play");
            Place<T2DSceneObject>(null, Vector2.Zero, plain);
            T2DAnimatedSprite copy = (T2DAnimatedSprite)sprite.Clone();
            copy.AnimationData = Anim(4);
            TorqueObjectDatabase.Instance.Register(copy);
            _placed.Add(copy);
            frame = sprite.CurrentFrame;
            Events.PostEvent("e5play");
            _game.Tick(10);
            // The original sprite still reacts to e5play after being cloned, so the copy did not
            // take over its control units.
            Assert.NotEqual(frame, sprite.CurrentFrame);
        }

        [Fact]
        public void SwapAnimationTogglesBetweenItsAnimationAndTheDefault()
        {
            T2DAnimationData first = Anim(2), second = Anim(3);
            Event_SwapAnimationListener.AnimationUnit unit = new Event_SwapAnimationListener.AnimationUnit();
            unit.Events.Add("e17");
            unit.AnimationToSwap = second;
            Event_SwapAnimationListener swap = new Event_SwapAnimationListener();
            swap.AnimationUnits.Add(unit);
            T2DAnimatedSprite sprite = new T2DAnimatedSprite();
            sprite.AnimationData = first;
            sprite.Components.AddComponent(swap);
            TorqueObjectDatabase.Instance.Register(sprite);
            _placed.Add(sprite);
            T2DAnimatedSprite copy = (T2DAnimatedSprite)sprite.Clone();
            TorqueObjectDatabase.Instance.Register(copy);
            _placed.Add(copy);
            // units on an owner that is no animated sprite do nothing
            Event_SwapAnimationListener plain = new Event_SwapAnimationListener();
            // This unit has no events, so only the listener's handling of a non-sprite owner is
            // exercised.
            plain.AnimationUnits.Add(new Event_SwapAnimationListener.AnimationUnit());
            Place<T2DSceneObject>(null, Vector2.Zero, plain);

            // The first post swaps both the sprite and its clone to the unit's animation. The
            // second post puts back the animation each sprite started with.
            Events.PostEvent("e17");
            _game.Tick(2);
            Assert.Same(second, sprite.AnimationData);
            Assert.Same(second, copy.AnimationData);
            Events.PostEvent("e17");
            _game.Tick(2);
            Assert.Same(first, sprite.AnimationData);
        }

        [Fact]
        public void SwapMaterialSwapsOnceThenStopsListening()
        {
            RenderMaterial start = new RenderMaterial(), other = new RenderMaterial();
            Event_SwapMaterialListener.MaterialUnit unit = new Event_SwapMaterialListener.MaterialUnit();
            unit.Events.Add("e18");
            unit.MaterialToSwap = other;
            Event_SwapMaterialListener swap = new Event_SwapMaterialListener();
            swap.MaterialUnits.Add(unit);
            T2DStaticSprite sprite = new T2DStaticSprite();
            sprite.Material = start;
            sprite.Components.AddComponent(swap);
            TorqueObjectDatabase.Instance.Register(sprite);
            _placed.Add(sprite);
            T2DStaticSprite copy = (T2DStaticSprite)sprite.Clone();
            TorqueObjectDatabase.Instance.Register(copy);
            _placed.Add(copy);
            // units on an owner that is no static sprite do nothing
            Event_SwapMaterialListener plain = new Event_SwapMaterialListener();
            plain.MaterialUnits.Add(new Event_SwapMaterialListener.MaterialUnit());
            plain.MaterialUnits[0].Events.Add("e18");
            plain.MaterialUnits[0].MaterialToSwap = other;
            Place<T2DAnimatedSprite>(null, Vector2.Zero, plain);

            Events.PostEvent("e18");
            _game.Tick(2);
            Assert.Same(other, sprite.Material);
            Assert.Same(other, copy.Material);
            // After its one swap, the unit is no longer registered as a listener, so later posts
            // do nothing.
            Assert.False(Events.HasListener(unit));
        }

        // ---- E6 Counter, E7 KillObject, E8 KillPlayer

        [Fact]
        public void CounterPostsItsEventsOnTheNthTriggerAndStartsAgain()
        {
            List<string> counted = Listen("e6done");
            Event_CounterListener counter = new Event_CounterListener();
            counter.Events.Add("e6");
            counter.TriggerCount = 2;
            counter.PostedEvents = new List<string> { "", "e6done" };
            Place<T2DSceneObject>(null, Vector2.Zero, counter);

            // With a count of 2, the second and fourth posts post e6done. Each post gets two
            // ticks, so the last "-" has not arrived yet, which gives "+", "-", "+".
            for (int i = 0; i < 4; i++)
            {
                Events.PostEvent("e6");
                _game.Tick(2);
            }
            Assert.Equal(new[] { "+", "-", "+" }, counted);
        }

        [Fact]
        public void KillObjectListenerDeletesItsTarget()
        {
            T2DSceneObject target = Place<T2DSceneObject>("e7target", Vector2.Zero);
            Event_KillObjectListener kill = new Event_KillObjectListener();
            kill.Events.Add("e7");
            Place<T2DSceneObject>(null, Vector2.Zero, kill);
            Events.PostEvent("e7");
            _game.Tick(2);
            // With no target set, the event does nothing.
            Assert.True(target.IsRegistered);

            kill.SceneObjectToKill = target;
            Events.PostEvent("e7");
            _game.Tick(2);
            Assert.False(target.IsRegistered);
        }

        [Fact]
        public void KillPlayerListenerKillsThePlayerUnlessGodModeIsOn()
        {
            Event_KillPlayerListener kill = new Event_KillPlayerListener();
            kill.Events.Add("e8");
            Place<T2DSceneObject>(null, Vector2.Zero, kill);
            Events.PostEvent("e8");
            _game.Tick(2);
            Assert.Contains("EVENT_KILLPLAYERLISTENER: no player object found to kill", StartTests.ReadLog());

            // Registering an object with a player component makes it the game's player actor and
            // creates a controller, which is saved for Dispose to remove.
            T2DAnimatedSprite mel = Place<T2DAnimatedSprite>("mel", Vector2.Zero, new T2DPhysicsComponent(), new T2DCollisionComponent(), new Actor_PlayerComponent(), new MelAuraComponent());
            Actor_PlayerComponent player = mel.Components.FindComponent<Actor_PlayerComponent>();
            _controller = player.Controller;
            int lives = player.Lives;
            Assert.Same(mel, Game.Instance.GetPlayerActor(false));
            DevConsole.Command("god");
            Events.PostEvent("e8");
            _game.Tick(2);
            // God mode is turned off again before the next post, so only the post made while it
            // was on is spared.
            DevConsole.Command("god");
            Assert.Equal(lives, player.Lives);
            Events.PostEvent("e8");
            _game.Tick(2);
            Assert.Equal(lives - 1, player.Lives);
        }

        // ---- E9 Sound, E10 LoopingSound, E11 Music, E16 SpawnObject

        [Fact]
        public void SoundListenersPlayTheirCues()
        {
            Event_SoundListener sound = new Event_SoundListener();
            sound.Events.Add("e9");
            sound.SoundToPlay.Add("boom");
            Event_LoopingSoundListener loop = new Event_LoopingSoundListener();
            loop.Events.Add("e10");
            loop.SoundToPlay.Add("hum");
            loop.LoopTime = 1;
            Event_MusicListener music = new Event_MusicListener();
            music.Events.Add("e11");
            music.MusicToPlay.Add("theme");
            Place<T2DSceneObject>(null, Vector2.Zero, sound, loop, music);
            Event_SoundListener silent = new Event_SoundListener();
            silent.Events.Add("e9");
            // A sound listener with no cue is triggered too, and nothing must break.
            Place<T2DSceneObject>(null, Vector2.Zero, silent);

            Events.PostEvent("e9");
            Events.PostEvent("e10");
            Events.PostEvent("e11");
            string played = Output(2);
            // Playing a sound is seen as a line on standard output naming its folder and cue.
            Assert.Contains("sound: data\\sounds\\general boom", played);
            Assert.Contains("sound: data\\sounds\\general hum", played);
            Assert.Contains(" theme", played);
            Assert.False(DevConsole.IsLogVisible);
            Events.PostEvent("e11");
            // Posting the music event again while the same music plays prints nothing new.
            // StopMusic then leaves the game silent for later tests.
            Assert.DoesNotContain("theme", Output(2));
            Game.Instance.StopMusic();
        }

        [Fact]
        public void SpawnObjectListenerClonesItsTemplateAtTheOwnerOncePerTrigger()
        {
            T2DSceneObject template = new T2DSceneObject();
            template.Components.AddComponent(new T2DPhysicsComponent());
            Event_SpawnObjectListener spawn = new Event_SpawnObjectListener();
            spawn.Events.Add("e16");
            spawn.SpawnDirection = new Vector2(1, 0);
            spawn.SpawnForce = 5;
            spawn.SpawnSound.Add("pop");
            Trigger_EventTimer timer = new Trigger_EventTimer();
            timer.TimeBetweenCallEvent = 0.05f;
            timer.CallEvents.Add("e16tick");
            List<string> ticks = Listen("e16tick");
            Place<T2DSceneObject>(null, new Vector2(5, 5), spawn, timer);
            Events.PostEvent("e16");
            // With no object to spawn, the trigger plays no sound.
            Assert.DoesNotContain("pop", Output(3));

            spawn.SceneObjectToSpawn = template;
            Events.PostEvent("e16");
            Assert.Contains("sound: data\\sounds\\general pop", Output(4));
            List<T2DSceneObject> spawned = TorqueObjectDatabase.Instance.FindObjects<T2DSceneObject>().FindAll(o => o.TestObjectType(PlatformerData.SpawnedObjectType));
            _placed.AddRange(spawned);
            Assert.Single(spawned);
            // Velocity is direction times force: (1, 0) × 5 = (5, 0). The position then moves
            // right from the owner's X of 5 while the ticks run.
            Assert.Equal(new Vector2(5, 0), spawned[0].Physics.Velocity);
            Assert.InRange(spawned[0].Position.X, 5.01f, 5.5f);
            // The template itself is never registered. Only its clone is.
            Assert.False(template.IsRegistered);
            // the owner's other ticks go on
            ticks.Clear();
            _game.Tick(6);
            // The timer on the spawning owner still posts after the spawn, so the spawn does not
            // stop the owner's other components.
            Assert.Contains("+", ticks);
        }

        // ---- E12 ExitGame, E13 ParticleEffect, E14 Rumble, E15 Score

        [Fact]
        public void ExitGameListenerAsksTheGameToExit()
        {
            int exits = 0;
            // Cancelling the exit keeps the game and the test run going while the request is still
            // counted.
            EventHandler<ExitingEventArgs> cancel = (o, e) => { exits++; e.Cancel = true; };
            Game.Instance.Exiting += cancel;
            Event_ExitGameListener exit = new Event_ExitGameListener();
            exit.Events.Add("e12");
            Place<T2DSceneObject>(null, Vector2.Zero, exit);
            Events.PostEvent("e12");
            _game.Tick(2);
            Game.Instance.Exiting -= cancel;
            Assert.Equal(1, exits);
        }

        [Fact]
        public void ParticleEffectListenerTogglesOrKillsItsEffect()
        {
            Event_ParticleEffectListener toggle = new Event_ParticleEffectListener();
            toggle.Events.Add("e13");
            toggle.ParticleEffectModifier = Event_ParticleEffectListener._enumFX.Toggle;
            T2DParticleEffect fx = Place<T2DParticleEffect>(null, Vector2.Zero, toggle);
            Event_ParticleEffectListener kill = new Event_ParticleEffectListener();
            kill.Events.Add("e13");
            kill.ParticleEffectModifier = Event_ParticleEffectListener._enumFX.Kill;
            T2DParticleEffect doomed = Place<T2DParticleEffect>(null, Vector2.Zero, kill);
            Event_ParticleEffectListener stray = new Event_ParticleEffectListener();
            stray.Events.Add("e13");
            // This listener sits on an object that is not a particle effect, and nothing must
            // break.
            Place<T2DSceneObject>(null, Vector2.Zero, stray);

            Events.PostEvent("e13");
            _game.Tick(2);
            // The first post stops the playing effect. The second post starts it again.
            Assert.False(fx.EffectPlaying);
            // The effect with the Kill setting is removed.
            Assert.False(doomed.IsRegistered);
            Events.PostEvent("e13");
            _game.Tick(2);
            Assert.True(fx.EffectPlaying);
        }

        [Fact]
        public void RumbleUnitRumblesForItsDuration()
        {
            Event_RumbleListener.RumbleUnit unit = new Event_RumbleListener.RumbleUnit();
            unit.Events.Add("e14");
            unit.Duration = 0.05f;
            Event_RumbleListener rumble = new Event_RumbleListener();
            rumble.RumbleUnits.Add(unit);
            Place<T2DSceneObject>(null, Vector2.Zero, rumble);
            Events.PostEvent("e14");
            _game.Tick(2);
            // The unit is rumbling right after the trigger. Five more ticks outlast its short
            // duration.
            Assert.True(unit.IsRumbling());
            _game.Tick(5);
            Assert.False(unit.IsRumbling());
        }

        [Fact]
        public void ScoreListenerPostsMe2()
        {
            List<string> me2 = Listen("Me2!");
            Event_ScoreListener score = new Event_ScoreListener();
            score.Events.Add("e15");
            Place<T2DSceneObject>(null, Vector2.Zero, score);
            Events.PostEvent("e15");
            _game.Tick(2);
            // The score listener's only effect checked here is posting "Me2!".
            Assert.Equal(new[] { "+" }, me2);
        }
        // ---- E19-E22 triggers, E23 PhysicsVolume: the stand-in's collision by bounds calls them each tick while an object overlaps

        private static readonly Vector2 Spot = new Vector2(100, 100);

        private T2DSceneObject Trigger(TorqueComponent trigger)
        {
            // Each trigger gets a collision component and sits at Spot, where every toucher is
            // placed.
            return Place<T2DSceneObject>(null, Spot, new T2DCollisionComponent(), trigger);
        }

        private T2DSceneObject Toucher(TorqueObjectType type, params TorqueComponent[] components)
        {
            T2DSceneObject o = new T2DSceneObject();
            // Collisions are enabled and the object type is set before registering, so the trigger
            // checks this object from its first tick.
            o.CollisionsEnabled = true;
            o.SetObjectType(type, true);
            foreach (TorqueComponent c in components)
                o.Components.AddComponent(c);
            o.Position = Spot;
            TorqueObjectDatabase.Instance.Register(o);
            _placed.Add(o);
            return o;
        }

        [Fact]
        public void EventOnceTriggerPostsOncePerContactWithItsActorType()
        {
            List<string> log = Listen("e19");
            Trigger_EventOnce once = new Trigger_EventOnce();
            once.Type = Trigger_EventComponent.TriggerType.Player;
            once.CallEvents.Add("e19");
            Trigger(once);
            Toucher(PlatformerData.EnemyObjectType);
            // An enemy does not match the Player type, so nothing is posted.
            _game.Tick(3);
            Assert.Empty(log);

            T2DSceneObject player = Toucher(PlatformerData.PlayerObjectType);
            _game.Tick(5);
            player.Position = Vector2.Zero;
            _game.Tick(3);
            player.Position = Spot;
            _game.Tick(3);
            // One contact posts once ("+", "-") however many ticks it lasts. Moving away and back
            // counts as a new contact and posts again.
            Assert.Equal(new[] { "+", "-", "+", "-" }, log);
        }

        [Fact]
        public void EventMultipleTriggerPostsAgainAfterItsRetriggerTime()
        {
            List<string> log = Listen("e20");
            Trigger_EventMultiple multiple = new Trigger_EventMultiple();
            multiple.Type = Trigger_EventComponent.TriggerType.AllActors;
            multiple.RetriggerTime = 0.05f;
            multiple.CallEvents.Add("e20");
            Trigger(multiple);
            Toucher(PlatformerData.ActorObjectType);
            _game.Tick(12);
            // A 0.05 s retrigger over 12 ticks of contact allows two to four posts. No "=" means
            // each post was one-off and never carried over a tick.
            Assert.InRange(log.FindAll(e => e == "+").Count, 2, 4);
            Assert.DoesNotContain("=", log);
        }

        [Fact]
        public void EventTimerStartsOnItsEventAndPostsEveryPeriod()
        {
            List<string> log = Listen("e21tick");
            Trigger_EventTimer timer = new Trigger_EventTimer();
            timer.StartTimerOnEventCall = true;
            timer.TimeBetweenCallEvent = 0.1f;
            timer.Events.Add("e21go");
            timer.CallEvents.Add("e21tick");
            Place<T2DSceneObject>(null, Vector2.Zero, timer);
            _game.Tick(10);
            // The timer stays idle until its start event arrives.
            Assert.Empty(log);
            Events.PostEvent("e21go");
            _game.Tick(13);
            // After e21go, the 0.1 s period fits two posts in 13 ticks. Each is one-off, so each
            // gives "+" then "-".
            Assert.Equal(new[] { "+", "-", "+", "-" }, log);
        }

        [Fact]
        public void EnterExitTriggerPostsOnEnterAndKillsOnExit()
        {
            List<string> log = Listen("e22");
            Trigger_EventEnterExit door = new Trigger_EventEnterExit();
            door.Type = Trigger_EventComponent.TriggerType.Player;
            door.EnterCallEvents.Add("e22");
            door.EnterCallEventIsPermanent = true;
            door.ExitCallEvents.Add("e22");
            door.OnExitKillPermanentEvents = true;
            Trigger(door);
            T2DSceneObject player = Toucher(PlatformerData.PlayerObjectType);
            _game.Tick(4);
            // The permanent enter event gives "+" and then "=" on each later tick of contact.
            Assert.Equal(new[] { "+", "=", "=" }, log);
            player.Position = Vector2.Zero;
            _game.Tick(5);
            // Leaving the trigger kills the permanent event, so "-" comes once and last.
            Assert.Equal("-", log[log.Count - 1]);
            Assert.Single(log.FindAll(e => e == "-"));
        }

        [Fact]
        public void PhysicsVolumePushesWhatTouchesItEachTick()
        {
            PhysicsVolume_Component volume = new PhysicsVolume_Component();
            volume.Type = Trigger_EventComponent.TriggerType.Player;
            volume.ForceDirection = new Vector2(0, -1);
            volume.ForceIncrement = 10;
            Trigger(volume);
            Toucher(PlatformerData.PlayerObjectType);
            T2DSceneObject pushed = Toucher(PlatformerData.PlayerObjectType, new T2DPhysicsComponent());
            _game.Tick(2);
            // The push is added on every tick of contact: 2 ticks × 10 × (0, -1) gives (0, -20). A
            // touching object without physics does not stop the other from being pushed.
            Assert.Equal(new Vector2(0, -20), pushed.Physics.Velocity);
        }
    }
}
