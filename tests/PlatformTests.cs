/*
 * Drives moving, rotating and open-close platforms and spawn points inside the shared game,
 * building each object in code and ticking the GameFixture until a position or state is reached.
 * Platform, Player and SpawnPoint register objects directly, so each test ends by calling Remove.
 * Remove unregisters looping movers from the event manager and, for players, also removes the
 * "controller" and clears the game's player lists. The constructor's first tick and TickTo's
 * exact-position checks let tests compare positions exactly rather than within ranges.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;
using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.T2D;
using Loop = PlatformerStarter.Platform_MoveLooping;

namespace PlatformerStarter.Tests
{
    /// <summary>Platforms (P1, P2) and spawn points (P3-P5), placed from code as a scene would.</summary>
    [Collection("Game")]
    public class PlatformTests
    {
        /// <summary>
        /// Shared game host; objects left registered here persist into later tests, which is why
        /// each test ends with Remove.
        /// </summary>
        private readonly GameFixture _game;

        public PlatformTests(GameFixture game)
        {
            _game = game;
            _game.Tick(); // runs the frames owed since the last test, so the objects start together
        }

        private static Loop.PlatformPathNode Node(float x, float y, bool relative)
        {
            Loop.PlatformPathNode n = new Loop.PlatformPathNode();
            n.Position = new Vector2(x, y);
            // With RelativeToPrevious set, Position is an offset from the previous node rather
            // than a world position.
            n.RelativeToPrevious = relative;
            // Each leg takes 0.1 seconds, short enough for TickTo's cap of 40 frames to reach
            // every node.
            n.TimeToDestination = 0.1f;
            return n;
        }

        private static Loop Mover(Loop.InitType start, bool toggle, string evt, params Loop.PlatformPathNode[] path)
        {
            Loop m = new Loop();
            m.StartType = start;
            m.ToggleOnTrigger = toggle;
            // Each mover listens for exactly one event name, replacing any list the component
            // already had.
            m.Events = new List<string> { evt };
            m.Path = new List<Loop.PlatformPathNode>(path);
            return m;
        }

        private T2DSceneObject Platform(bool solid, params TorqueComponent[] behaviours)
        {
            T2DSceneObject p = new T2DSceneObject();
            p.Size = new Vector2(20, 2);
            p.Components.AddComponent(new T2DPhysicsComponent());
            p.Components.AddComponent(new T2DCollisionComponent());
            // Only solid platforms get SolidPlatformComponent; the landing tests need it, and the
            // pure movement tests do without it.
            if (solid)
                p.Components.AddComponent(new SolidPlatformComponent());
            foreach (TorqueComponent c in behaviours)
                p.Components.AddComponent(c);
            TorqueObjectDatabase.Instance.Register(p);
            return p;
        }

        /// <summary>A player as a scene places it; the first one also makes the "controller".</summary>
        private static T2DAnimatedSprite Player(Vector2 at)
        {
            T2DAnimatedSprite player = new T2DAnimatedSprite();
            player.Position = at;
            player.CollisionsEnabled = true;
            player.Components.AddComponent(new T2DPhysicsComponent());
            player.Components.AddComponent(new T2DCollisionComponent());
            player.Components.AddComponent(new Actor_PlayerComponent());
            // Registered directly and not tracked, so a test must pass the player to Remove.
            TorqueObjectDatabase.Instance.Register(player);
            return player;
        }

        private static void Remove(params TorqueObject[] objects)
        {
            foreach (TorqueObject o in objects)
            {
                Loop m = o.Components.FindComponent<Loop>();
                // Unregistering the mover's listener before its object goes keeps a platform from
                // an earlier test out of later posts of the same event name.
                if (m != null)
                    Game.Instance.EventManager.UnregisterListener(m);
                if (o.Components.FindComponent<Actor_PlayerComponent>() != null)
                {
                    // Removing a player also tears down the "controller" and empties Players and
                    // SavedPlayers, so the next Player call starts with no controller.
                    Actor_PlayerController c = TorqueObjectDatabase.Instance.FindObject<Actor_PlayerController>("controller");
                    TorqueObjectDatabase.Instance.Unregister(c);
                    Game.Instance.Players.Remove(c);
                    Game.Instance.SavedPlayers.Clear();
                }
                TorqueObjectDatabase.Instance.Unregister(o);
            }
        }

        /// <summary>Ticks until the object stands exactly on the place (a platform snaps onto each node it reaches).</summary>
        private bool TickTo(T2DSceneObject obj, Vector2 place)
        {
            // Stops as soon as the position matches exactly or after 40 frames; a false result
            // means the place was never reached.
            for (int i = 0; i < 40 && obj.Position != place; i++)
                _game.Tick();
            return obj.Position == place;
        }

        [Fact]
        public void MoveLoopingRunsItsAbsoluteAndRelativeNodesInALoopAndItsEventTogglesIt()
        {
            // Absolute (10,0), then relative +(0,10) to (10,10), relative -(10,0) to (0,10), then
            // absolute (0,0), after which the path loops back to (10,0).
            Loop m = Mover(Loop.InitType.StartRunning, true, "pToggle",
                Node(10, 0, false), Node(0, 10, true), Node(-10, 0, true), Node(0, 0, false));
            T2DSceneObject p = Platform(false, m);
            Assert.True(TickTo(p, new Vector2(10, 0)));

            Game.Instance.EventManager.PostEvent("pToggle");
            // The toggle event stops the running mover; two frames allow the event to be
            // dispatched and handled.
            _game.Tick(2);
            Assert.False(m.IsRunning);
            Vector2 stopped = p.Position;
            // A further tick must not move a stopped platform.
            _game.Tick();
            Assert.Equal(stopped, p.Position);

            // restarted halfway along a relative leg, it still reaches each node and loops
            Game.Instance.EventManager.PostEvent("pToggle");
            Assert.True(TickTo(p, new Vector2(10, 10)));
            Assert.True(TickTo(p, new Vector2(0, 10)));
            Assert.True(TickTo(p, new Vector2(0, 0)));
            Assert.True(TickTo(p, new Vector2(10, 0)));
            Remove(p);
        }

        [Fact]
        public void MoveLoopingWaitsForItsEventIgnoresAnEmptyPathAndAClonedTemplateStarts()
        {
            // "waiting" starts only on pGo; "empty" is set to StartRunning but has no nodes, so it
            // is expected never to run and to stay at the origin.
            Loop waiting = Mover(Loop.InitType.WaitForEventTrigger, false, "pGo", Node(5, 0, false));
            Loop empty = Mover(Loop.InitType.StartRunning, false, "pGo");
            T2DSceneObject a = Platform(false, waiting), b = Platform(false, empty);
            _game.Tick();
            Assert.False(waiting.IsRunning);
            Game.Instance.EventManager.PostEvent("pGo");
            _game.Tick(2);
            Assert.True(waiting.IsRunning);
            Assert.False(empty.IsRunning);
            Assert.Equal(Vector2.Zero, b.Position);
            Game.Instance.EventManager.PostEvent("pGo"); // without ToggleOnTrigger it keeps running
            _game.Tick(2);
            Assert.True(waiting.IsRunning);

            T2DSceneObject template = new T2DSceneObject();
            template.Components.AddComponent(new T2DPhysicsComponent());
            template.Components.AddComponent(new T2DCollisionComponent());
            template.Components.AddComponent(Mover(Loop.InitType.StartRunning, true, "pGo", Node(5, 0, false)));
            // The clone is made from an unregistered template and registered on its own; it should
            // start running and be listening for events without the template ever being
            // registered.
            T2DSceneObject clone = (T2DSceneObject)template.Clone();
            TorqueObjectDatabase.Instance.Register(clone);
            Loop cloned = clone.Components.FindComponent<Loop>();
            Assert.True(cloned.IsRunning);
            Assert.True(Game.Instance.EventManager.HasListener(cloned));
            Remove(a, b, clone);
        }

        [Fact]
        public void APlayerLandingStartsAWaitingPlatformAndTurnsItOnce()
        {
            // The event is never posted, so only the player landing can start this platform.
            Loop m = Mover(Loop.InitType.WaitForActorLand, false, "pNever", Node(10, 0, false));
            T2DSceneObject p = Platform(true, m, new Platform_Rotating());
            // The player starts 3 above the platform at the origin and drops onto it within the 20
            // frames.
            T2DAnimatedSprite player = Player(new Vector2(0, -3));
            _game.Tick(20);
            Assert.True(m.IsRunning);
            // The rotating platform should turn once, to 90 degrees, and a mover started by a
            // landing no longer listens for events.
            Assert.Equal(90f, p.Rotation);
            Assert.False(Game.Instance.EventManager.HasListener(m));
            Assert.True(player.Position.X > 0.5f); // carried along
            Remove(player, p);
        }

        [Fact]
        public void ALandingOpensAnOpenClosePlatformAndTheNextClosesIt()
        {
            T2DSceneObject p = Platform(true, new Platform_OpenClose());
            // "bare" has a rotating behaviour but no SolidPlatformComponent; it is still expected
            // to count as a platform type, with collisions off.
            T2DSceneObject bare = Platform(false, new Platform_Rotating());
            Assert.True(bare.TestObjectType(PlatformerData.PlatformObjectType));
            Assert.False(bare.CollisionsEnabled);

            T2DAnimatedSprite player = Player(new Vector2(0, -3));
            _game.Tick(30);
            // Once the landing opens the platform, it stops colliding and hides, so the player
            // drops past it (a larger y is further down).
            Assert.False(p.CollisionsEnabled);
            Assert.False(p.Visible);
            Assert.True(player.Position.Y > p.Position.Y); // fell through

            Actor_PlayerController controller = TorqueObjectDatabase.Instance.FindObject<Actor_PlayerController>("controller");
            ActorComponent actor = player.Components.FindComponent<ActorComponent>();
            // Calling ActorLanded directly: a second landing on p closes it again, and a landing
            // on "bare" turns it to 90 degrees although nothing physically lands there.
            controller.ActorLanded(actor, p);
            controller.ActorLanded(actor, bare);
            Assert.True(p.CollisionsEnabled);
            Assert.True(p.Visible);
            Assert.Equal(90f, bare.Rotation);
            Remove(player, p, bare);
        }

        /// <summary>
        /// Every spawn point sits at (100,0) with a spawn-distance window of 10 to 30; limits, when
        /// given, is added to the object ahead of sp.
        /// </summary>
        private static T2DSceneObject SpawnPoint(SpawnPoint_Component sp, T2DSceneObject target, T2DSceneObject template, TorqueComponent limits = null)
        {
            sp.Target = target;
            sp.SpawnObject = template;
            sp.MinSpawnDistance = 10;
            sp.MaxSpawnDistance = 30;
            T2DSceneObject obj = new T2DSceneObject();
            obj.Position = new Vector2(100, 0);
            if (limits != null)
                obj.Components.AddComponent(limits);
            obj.Components.AddComponent(sp);
            TorqueObjectDatabase.Instance.Register(obj);
            return obj;
        }

        [Fact]
        public void SpawnPointSpawnsInRangeUpToItsLimitAfterItsTimeoutAndAgainAfterACheckpoint()
        {
            // The target first sits at x 50, a distance of 50 and outside the 10 to 30 window, so
            // nothing spawns; moving it to x 80 (distance 20) brings it into range.
            T2DSceneObject target = _game.Place<T2DSceneObject>("spawnTarget", new Vector2(50, 0));
            T2DSceneObject template = new T2DSceneObject();
            template.Components.AddComponent(new SpawnedObject_Component());
            SpawnPoint_Component sp = new SpawnPoint_Component();
            sp.SpawnLimit = 2;
            sp.SpawnTimeout = 0.2f;
            T2DSceneObject spo = SpawnPoint(sp, target, template);
            // Two more spawn points lack a template or a target; they must simply spawn nothing
            // without breaking the ticks.
            T2DSceneObject noTemplate = SpawnPoint(new SpawnPoint_Component(), target, null);
            T2DSceneObject noTarget = SpawnPoint(new SpawnPoint_Component(), null, template);
            _game.Tick();
            Assert.Empty(sp.SpawnedObjects);

            target.Position = new Vector2(80, 0);
            _game.Tick(2);
            Assert.Single(sp.SpawnedObjects);
            T2DSceneObject first = sp.SpawnedObjects[0];
            Assert.True(first.IsRegistered);
            // A spawned object appears at its spawn point's position, is marked as a spawned type
            // and points back at its spawn point.
            Assert.Equal(spo.Position, first.Position);
            Assert.True(first.TestObjectType(PlatformerData.SpawnedObjectType));
            SpawnedObject_Component mark = first.Components.FindComponent<SpawnedObject_Component>();
            Assert.Same(sp, mark.SpawnPoint);
            Assert.True(mark.Recover);

            // After 30 more frames, well past the 0.2 second timeout, a second spawn reaches
            // SpawnLimit 2 and no third follows.
            _game.Tick(30);
            Assert.Equal(2, sp.SpawnedObjects.Count);
            List<T2DSceneObject> spawned = new List<T2DSceneObject>(sp.SpawnedObjects);
            CheckpointManager.Instance.LoadCheckPoint(); // as the player's respawn does
            _game.Tick();
            // After the checkpoint loads, the list holds a single object again, spawned within a
            // tick while the target is still in range.
            Assert.Single(sp.SpawnedObjects);
            // The earlier spawns are kept in "spawned" so that all of them, old and new, are
            // unregistered at the end.
            spawned.AddRange(sp.SpawnedObjects);
            Remove(spo, noTemplate, noTarget, target);
            Remove(spawned.ToArray());
        }

        [Fact]
        public void AISpawnPointGivesSpawnedEnemiesItsWorldLimits()
        {
            // The target at x 80 is 20 from the spawn point, and with a timeout of 0 each of the
            // two ticks spawns one enemy.
            T2DSceneObject target = _game.Place<T2DSceneObject>("spawnTarget", new Vector2(80, 0));
            T2DSceneObject plain = new T2DSceneObject(), limited = new T2DSceneObject();
            limited.Components.AddComponent(new T2DWorldLimitComponent());
            SpawnPoint_AIComponent sp = new SpawnPoint_AIComponent();
            sp.SpawnLimit = 2;
            sp.SpawnTimeout = 0;
            T2DWorldLimitComponent limits = new T2DWorldLimitComponent();
            limits.MoveLimitMin = new Vector2(60, -10);
            limits.MoveLimitMax = new Vector2(140, 10);
            T2DSceneObject spo = SpawnPoint(sp, target, plain, limits);
            _game.Tick();
            // The second spawn uses a template that already has its own world-limit component, so
            // both kinds of template are checked for receiving the spawn point's limits.
            sp.SpawnObject = limited;
            _game.Tick();

            Assert.Equal(2, sp.SpawnedObjects.Count);
            foreach (T2DSceneObject enemy in sp.SpawnedObjects)
            {
                Assert.Equal(limits.MoveLimitMin, enemy.WorldLimit.MoveLimitMin);
                Assert.Equal(limits.MoveLimitMax, enemy.WorldLimit.MoveLimitMax);
                Assert.NotSame(limits, enemy.WorldLimit); // each enemy its own, the spawn point keeps its own
            }
            // The spawn point's own limits component stays attached to the spawn point.
            Assert.Same(spo, limits.Owner);
            Remove(spo, target);
            Remove(sp.SpawnedObjects.ToArray());
        }
    }
}
