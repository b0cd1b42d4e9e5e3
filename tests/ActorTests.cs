/*
 * Exercises platformer actors and their abilities inside the shared running game. Each test builds
 * floors and 4 x 8 actor sprites that carry physics, collision and the components under test, then
 * registers them. It then advances frames and asserts on animation state names, animation data,
 * positions, velocities, spawned objects and event counts. Drive steps the game while ticking the
 * registered player controller by hand on a scripted Move, so input is deterministic, and puts the
 * controller back in the process list afterwards. The constructor snapshots the object database so
 * Dispose can unregister whatever a test added and reset the static flags tests change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using GarageGames.Torque.Core;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;

namespace PlatformerStarter.Tests
{
    /// <summary>Actors and abilities (A1-A16): built as a scene would place them, driven through the player controller's move.</summary>
    [Collection("Game")]
    public class ActorTests : IDisposable
    {
        private readonly GameFixture _game;
        /// <summary>
        /// Objects registered before the test began; Dispose keeps these and unregisters everything
        /// else.
        /// </summary>
        private readonly HashSet<TorqueObject> _before;

        public ActorTests(GameFixture game)
        {
            _game = game;
            _before = new HashSet<TorqueObject>(TorqueObjectDatabase.Instance.Objects);
        }

        /// <summary>Unregisters what the test and the game made (the player controller stays).</summary>
        public void Dispose()
        {
            // ToList copies the list first, because unregistering while enumerating the live
            // collection would change it under the loop. The player controller is spared because
            // every test finds it by the name controller.
            foreach (TorqueObject o in TorqueObjectDatabase.Instance.Objects.ToList())
                if (!_before.Contains(o) && !(o is Actor_PlayerController))
                    TorqueObjectDatabase.Instance.Unregister(o);
            // The jump test's listener hears #playerJump as a permanent event; killing it keeps
            // that event from carrying into the next test.
            Game.Instance.EventManager.KillPermanentEvent("#playerJump");
            // God mode and the aura tick-down flag are static, so a value set by one test would
            // otherwise leak into the next; _tickDown is put back to true.
            DevConsole.IsGodMode = false;
            MelAuraComponent._tickDown = true;
        }

        /// <summary>
        /// Two empty frames give the animation something to step through. Tests compare
        /// AnimationData by reference, so each call returns a distinct instance that only one slot
        /// uses.
        /// </summary>
        private static T2DAnimationData Anim(float duration = 0.1f, bool cycle = false)
        {
            T2DAnimationData a = new T2DAnimationData { AnimationDuration = duration, AnimationCycle = cycle };
            a.AnimationFramesList.Add(new RectangleF());
            a.AnimationFramesList.Add(new RectangleF());
            return a;
        }

        /// <summary>
        /// Position is the centre and world y grows downward, so Floor(0, 20, 200, 4) has its top
        /// at y 18. A 4 x 8 actor resting on it has its centre at 14, the height most tests place
        /// actors at.
        /// </summary>
        private static T2DSceneObject Floor(float x, float y, float w, float h)
        {
            T2DSceneObject floor = new T2DSceneObject { Position = new Vector2(x, y), Size = new Vector2(w, h) };
            floor.Components.AddComponent(new SolidPlatformComponent());
            TorqueObjectDatabase.Instance.Register(floor);
            return floor;
        }

        /// <summary>An actor sprite (4 x 8) with physics, collision and the given components, registered.</summary>
        private static T2DAnimatedSprite Actor(string name, float x, float y, params TorqueComponent[] components)
        {
            T2DAnimatedSprite actor = Sprite(name, x, y, components);
            TorqueObjectDatabase.Instance.Register(actor);
            return actor;
        }

        /// <summary>
        /// Left unregistered so callers can install a collision image, add link points, resize it,
        /// or use it as a template to clone or spawn before any registration.
        /// </summary>
        private static T2DAnimatedSprite Sprite(string name, float x, float y, params TorqueComponent[] components)
        {
            T2DAnimatedSprite actor = new T2DAnimatedSprite { Name = name, Position = new Vector2(x, y), Size = new Vector2(4, 8), CollisionsEnabled = true };
            actor.Components.AddComponent(new T2DPhysicsComponent());
            actor.Components.AddComponent(new T2DCollisionComponent());
            foreach (TorqueComponent c in components)
                actor.Components.AddComponent(c);
            return actor;
        }

        /// <summary>
        /// The player controller the game registered under the name controller; its Movers are the
        /// components that receive player input.
        /// </summary>
        private static Actor_PlayerController Controller
        {
            get { return TorqueObjectDatabase.Instance.FindObject<Actor_PlayerController>("controller"); }
        }

        /// <summary>A move: stick 0 at (x, y) (y up) and the listed buttons pushed.</summary>
        private static Move Keys(float x = 0, float y = 0, params int[] buttons)
        {
            // Button indices as these tests use them: 0 jump, 1 crouch and the first aura, 2 shoot
            // and the second aura, 3 melee, 4 swap, 5 grab, 6 reverse gravity, 7 boost. Keys()
            // with no arguments is a neutral move with nothing pushed.
            Move move = new Move();
            move.Sticks[0].X = x;
            move.Sticks[0].Y = y;
            foreach (int b in buttons)
                move.Buttons[b].Pushed = true;
            return move;
        }

        /// <summary>Runs game frames with the player controller ticked on this move (its buttons freshly pressed) instead of the keyboard's, until the condition holds.</summary>
        private bool Drive(Move move, Func<bool> until, int max = 90)
        {
            Actor_PlayerController c = Controller;
            // Taken out of the process list so the game's own tick does not also drive it with
            // keyboard input while the test feeds it moves.
            ProcessList.Instance.RemoveObject(c);
            // A zero-length tick on an empty move comes first, so the scripted move's buttons
            // count as freshly pressed rather than held over from a previous Drive.
            c.ProcessTick(new Move(), 0);
            try
            {
                // until is checked before each frame, so a condition that already holds runs no
                // frames. At most max frames run; the default of 90 is 1.5 seconds at the 1/60
                // step.
                for (int i = 0; i < max && !until(); i++)
                {
                    c.ProcessTick(move, 1 / 60f);
                    _game.Tick();
                }
                // Checked once more after the loop, so running out of frames returns false only if
                // the condition still fails. Tests assert false to show that something did not
                // happen within the given frames.
                return until();
            }
            finally
            {
                // Re-added in finally so a throwing condition still leaves the controller ticking
                // for later tests.
                ProcessList.Instance.AddTickCallback(c, c);
            }
        }

        /// <summary>
        /// A neutral move with the stick centred and nothing pushed, which also releases any button
        /// a previous Drive held.
        /// </summary>
        private bool TickUntil(Func<bool> until, int max = 90)
        {
            return Drive(Keys(), until, max);
        }

        private static Actor_PlayerComponent Player(T2DSceneObject o)
        {
            return o.Components.FindComponent<Actor_PlayerComponent>();
        }

        /// <summary>
        /// The animation manager's current state name, such as spawn, idle, run or jump; tests read
        /// the actor's state through it.
        /// </summary>
        private static string State(ActorComponent a)
        {
            return a.AnimationManager.CurrentState.StateName;
        }

        /// <summary>Counts the dispatches that trigger a listener for the event (held by a scene object of its own).</summary>
        private static Func<int> Heard(string evt)
        {
            // The counter lives in the closure shared by OnTriggered and the returned reader. The
            // listener object is registered after the snapshot, so Dispose removes it.
            int n = 0;
            T2DSceneObject ears = new T2DSceneObject();
            ears.Components.AddComponent(new Event_ListenerComponent { Events = { evt }, OnTriggered = l => n++ });
            TorqueObjectDatabase.Instance.Register(ears);
            return () => n;
        }

        [Fact]
        public void PlayerSpawnsFallsLandsRunsAndTurns()
        {
            Floor(0, 20, 200, 4);
            T2DAnimationData spawn = Anim(), land = Anim(), idle = Anim(0.5f, true), run = Anim(0.5f, true);
            Actor_PlayerComponent pc = new Actor_PlayerComponent { SpawnAnim = spawn, LandingAnim = land, IdleAnim = idle, RunAnim = run, FallAnim = Anim() };
            // The spawn event is named through CallEvents and counted by the listener made next.
            pc.CallEvents.Add(new Actor_WorldComponent.callEvents { OnSpawnedEvent = "heroSpawned" });
            Func<int> spawned = Heard("heroSpawned");
            // Registration alone makes the hero the game's player actor and one of the
            // controller's movers, as the next two asserts check.
            T2DAnimatedSprite hero = Actor("hero", 0, 0, pc);

            Assert.Same(hero, Game.Instance.GetPlayerActor(false));
            Assert.Contains(pc, Controller.Movers);
            Assert.Equal("spawn", State(pc));
            Assert.Same(spawn, hero.AnimationData);
            // After the fall the state is already idle while the landing clip still shows; the
            // following wait sees the idle clip take over.
            Assert.True(TickUntil(() => State(pc) == "idle" && hero.AnimationData == land));
            Assert.True(TickUntil(() => hero.AnimationData == idle));
            Assert.Equal(1, spawned());
            // Floor top 18 less half the hero's height of 8 gives 14, with slack for where the
            // fall settles.
            Assert.InRange(hero.Position.Y, 13f, 14.5f);

            // Stick right runs past x 10 with FlipX still false; stick left then flips the sprite
            // and drives the velocity below -40.
            Assert.True(Drive(Keys(1), () => hero.Position.X > 10));
            Assert.Equal("run", State(pc));
            Assert.Same(run, hero.AnimationData);
            Assert.False(hero.FlipX);
            Assert.True(Drive(Keys(-1), () => hero.FlipX && hero.Physics.VelocityX < -40));
            // With the stick released the hero slows below 1 and returns to idle.
            Assert.True(TickUntil(() => State(pc) == "idle" && Math.Abs(hero.Physics.VelocityX) < 1));

            // A missing controls file is only logged, and the message is read back from the log.
            Controller.SetupInputMap("data/nocontrols.xml");
            Assert.Contains("Could not load controls file 'data/nocontrols.xml'", StartTests.ReadLog());
        }

        [Fact]
        public void JumpsByButtonAndEventPostsPlayerJumpUntilLandingAndJumpsDown()
        {
            // The thin upper floor at 20 with height 2 has its top at 19, so standing means a
            // centre of 15. The lower floor at 40 has its top at 38, so jumping down lands the
            // hero at 34.
            Floor(0, 40, 200, 4);
            Floor(0, 20, 200, 2);
            T2DAnimationData jump = Anim(), runJump = Anim();
            Actor_PlayerComponent pc = new Actor_PlayerComponent();
            Ability_JumpComponent ability = new Ability_JumpComponent { JumpAnim = jump, RunJumpAnim = runJump, AllowJumpDown = true, Events = { "hop" } };
            bool jumping = false;
            // jumping mirrors #playerJump: OnTriggered sets it when the event fires and
            // UnTriggered clears it, and the asserts tie the clearing to landing.
            Event_ListenerComponent heard = new Event_ListenerComponent { Events = { "#playerJump" }, OnTriggered = l => jumping = true, UnTriggered = l => jumping = false };
            T2DAnimatedSprite hero = Actor("hero", 0, 10, pc, ability, heard);
            Func<bool> standing = () => State(pc) == "idle" && hero.Position.Y == 15;
            Assert.True(TickUntil(standing));

            // Button 0 with the stick centred gives the standing jump; rising above y 10 shows
            // upward motion, since world y grows downward.
            Assert.True(Drive(Keys(0, 0, 0), () => State(pc) == "jump" && hero.Position.Y < 10));
            Assert.Same(jump, hero.AnimationData);
            Assert.True(jumping);
            Assert.True(TickUntil(standing));
            // The #playerJump listener clears within 5 frames of standing again.
            Assert.True(TickUntil(() => !jumping, 5));

            // The same button with the stick pushed right picks the runJump state and its clip.
            Assert.True(Drive(Keys(1, 0, 0), () => State(pc) == "runJump"));
            Assert.Same(runJump, hero.AnimationData);
            Assert.True(TickUntil(standing));

            // Posting hop, one of the ability's Events, makes the hero jump without any button.
            Game.Instance.EventManager.PostEvent("hop");
            Assert.True(TickUntil(() => hero.Position.Y < 10));
            Assert.True(TickUntil(standing));

            // Stick down plus jump, with AllowJumpDown set, drops through the upper floor onto the
            // lower one.
            Assert.True(Drive(Keys(0, -1, 0), () => hero.Position.Y == 34));
            Assert.True(TickUntil(() => !jumping));

            // With AbilityJump off, 20 frames of the jump button neither lift the hero nor post
            // #playerJump.
            pc.AbilityJump = false;
            Assert.False(Drive(Keys(0, 0, 0), () => hero.Position.Y < 34 || jumping, 20));
        }

        [Fact]
        public void CrouchLowersTheCollisionTopCrouchWalksSlowlyAndStandsUp()
        {
            Floor(0, 20, 200, 4);
            T2DAnimationData crouch = Anim(0.5f, true), crouchWalk = Anim(0.5f, true);
            // A CrouchCollisionPercent y of 0.25 keeps a quarter of the height. The 8-high box
            // from -4 to 4 becomes 2 high with its bottom kept at 4, so its top moves to 2.
            Actor_PlayerComponent pc = new Actor_PlayerComponent { CrouchAnim = crouch, CrouchWalkAnim = crouchWalk, MaxCrouchWalkSpeed = 20, CrouchCollisionPercent = new Vector2(0, 0.25f) };
            // Built with Sprite so the square polygon can be installed before registration.
            T2DAnimatedSprite hero = Sprite("hero", 0, 14, pc);
            hero.Collision.InstallImage(new T2DPolyImage { CollisionPoly = new[] { new Vector2(-2, -4), new Vector2(2, -4), new Vector2(2, 4), new Vector2(-2, 4) } });
            TorqueObjectDatabase.Instance.Register(hero);
            Func<float> top = () => ((T2DPolyImage)hero.Collision.Images[0]).CollisionPoly[0].Y;
            Assert.True(TickUntil(() => State(pc) == "idle"));

            // AbilityCrouch is not yet set, so 10 frames of button 1 leave the top at -4 and the
            // state at idle.
            Assert.False(Drive(Keys(0, 0, 1), () => top() != -4, 10));
            Assert.Equal("idle", State(pc));

            pc.AbilityCrouch = true;
            Assert.True(Drive(Keys(0, 0, 1), () => State(pc) == "crouch" && hero.AnimationData == crouch));
            Assert.Equal(2, top());
            Assert.Equal(4, ((T2DPolyImage)hero.Collision.Images[0]).CollisionPoly[2].Y);
            // Stick right while crouching walks at no more than MaxCrouchWalkSpeed 20.
            Assert.True(Drive(Keys(1, 0, 1), () => hero.Position.X > 3));
            Assert.Equal("crouchWalk", State(pc));
            Assert.Same(crouchWalk, hero.AnimationData);
            Assert.InRange(hero.Physics.VelocityX, 1, 20);

            // Releasing the button stands the hero up and restores the top to -4.
            Assert.True(TickUntil(() => State(pc) == "idle" && top() == -4));
        }

        [Fact]
        public void ShootSpendsAmmoAtItsIntervalAndClonesAMovingProjectile()
        {
            Floor(0, 20, 200, 4);
            // The projectile template has no gravity and a top speed of 80, and it stays
            // unregistered.
            T2DAnimatedSprite bullet = Sprite("bullet", 0, 0, new Actor_WorldComponent { Gravity = 0, MaxMoveSpeed = 80 });
            Inventory_Manager inventory = new Inventory_Manager();
            // Two rounds of ammo, so exactly two shots can be fired.
            inventory.Inventory.Add(new Inventory_Manager.InventorySlot { ItemName = "ammo", InitialValue = 2, MaximumValue = 9 });
            Actor_PlayerComponent template = new Actor_PlayerComponent { AbilityShoot = true, ShootSpawnObject = bullet, ShootForce = 80, ShootDirection = new Vector2(1, 0), AmmoInventoryName = "ammo", TimeBetweenShots = 0.2f, ShootAnim = Anim() };
            // The hero is a clone of a template carrying the player and inventory components, so
            // the test reads the clone's own copies through Player and FindComponent.
            T2DAnimatedSprite hero = (T2DAnimatedSprite)Sprite("template", 0, 14, template, inventory).Clone();
            hero.Name = "hero";
            TorqueObjectDatabase.Instance.Register(hero);
            // Fired projectiles are found by the spawned-object type, not by name.
            Func<List<T2DSceneObject>> shots = () => TorqueObjectDatabase.Instance.FindObjects<T2DSceneObject>().Where(o => o.TestObjectType(PlatformerData.SpawnedObjectType)).ToList();
            // The stick alone fires nothing; pushing left turns the hero so later shots travel
            // left.
            Assert.False(Drive(Keys(-1), () => shots().Count > 0, 20));

            // One press fires one shot and spends one round, taking the ammo from 2 to 1.
            Assert.True(Drive(Keys(0, 0, 2), () => shots().Count == 1));
            Assert.Equal("shoot", State(Player(hero)));
            Assert.Equal(1, hero.Components.FindComponent<Inventory_Manager>().Inventory[0].CurrentValue);
            // The shot keeps moving left faster than 60, given a ShootForce of 80 along the
            // facing.
            Assert.True(TickUntil(() => shots()[0].Position.X < -5, 10));
            Assert.True(shots()[0].Physics.VelocityX < -60);

            // TimeBetweenShots of 0.2 s is 12 frames at 1/60, so holding the button for up to 30
            // frames fires a second shot. Ammo is then 0, and 30 more frames fire nothing.
            Assert.True(Drive(Keys(0, 0, 2), () => shots().Count == 2, 30));
            Assert.Equal(0, hero.Components.FindComponent<Inventory_Manager>().Inventory[0].CurrentValue);
            Assert.False(Drive(Keys(0, 0, 2), () => shots().Count > 2, 30));
        }

        [Fact]
        public void MeleeMountsAHitboxThatDamagesWhatItTouchesByButtonAndEvent()
        {
            Floor(0, 20, 200, 4);
            // The hitbox template is 4 x 4 and carries a melee damage of 10.
            T2DAnimatedSprite hitbox = Sprite("hitbox", 0, 0, new Actor_MeleeComponent { MeleeDamage = 10 });
            hitbox.Size = new Vector2(4, 4);
            Ability_MeleeAtackComponent melee = new Ability_MeleeAtackComponent { MeleeSpawnObject = hitbox, MeleeAnim = Anim(0.2f), TimeBetweenMeleeAttacks = 0.1f, Events = { "swing" } };
            melee.MeleeLinkPoint.Add(new Ability_MeleeAtackComponent.linkList { MeleeLinkPoint = "front" });
            T2DAnimatedSprite hero = Sprite("hero", 0, 14, new Actor_PlayerComponent(), melee);
            // The offset is scaled by half the hero's width of 4, so 1.5 gives x 3 and the
            // asserted position (3, 14). A hitbox there spans x 1 to 5 and overlaps the dummy at
            // 6, which spans 4 to 8.
            hero.LinkPoints.AddLinkPoint("front", new Vector2(1.5f, 0), 0);
            TorqueObjectDatabase.Instance.Register(hero);
            Actor_WorldComponent dummy = new Actor_WorldComponent();
            Actor("dummy", 6, 14, dummy);
            Func<List<T2DSceneObject>> hitboxes = () => TorqueObjectDatabase.Instance.FindObjects<T2DSceneObject>().Where(o => o.Components.FindComponent<Actor_MeleeComponent>() != null).ToList();
            // A neutral move spawns no hitbox.
            Assert.False(Drive(Keys(), () => hitboxes().Count > 0, 10));

            Assert.True(Drive(Keys(0, 0, 3), () => hitboxes().Count == 1));
            Assert.Equal("melee", State(Player(hero)));
            Assert.Equal(new Vector2(3, 14), hitboxes()[0].Position);
            // Holding button 3 keeps hitting the dummy until its health is 80 or below, with only
            // one hitbox existing at a time.
            Assert.True(Drive(Keys(0, 0, 3), () => dummy.Health <= 80, 10));
            Assert.Single(hitboxes());
            // After the attack the hitbox is gone and the hero's state is back to idle.
            Assert.True(TickUntil(() => hitboxes().Count == 0 && State(Player(hero)) == "idle"));

            // The swing event starts an attack without any button.
            Game.Instance.EventManager.PostEvent("swing");
            Assert.True(TickUntil(() => hitboxes().Count == 1));
            // Damaging the hitbox itself through its ActorComponent still lets the hero return to
            // idle and attack again within 20 frames.
            hitboxes()[0].Components.FindComponent<ActorComponent>().TakeDamage(100, null);
            Assert.True(TickUntil(() => State(Player(hero)) == "idle"));
            Assert.True(Drive(Keys(0, 0, 3), () => hitboxes().Count == 1, 20));
        }

        [Fact]
        public void GrabCarriesATouchedObjectAndDropsIt()
        {
            Floor(0, 20, 200, 4);
            // The new crate type serves both as the crate's ObjectType and as the hero's
            // GrabTypes.
            TorqueObjectType crates = TorqueObjectDatabase.Instance.GetObjectType("crate");
            // Another player-controlled actor, placed at x -50, well clear of the crate.
            Actor("bystander", -50, 14, new Actor_PlayerComponent());
            Actor_PlayerComponent pc = new Actor_PlayerComponent { GrabTypes = crates, GrabLinkPoint = "hand" };
            T2DAnimatedSprite hero = Sprite("hero", 0, 14, pc);
            hero.LinkPoints.AddLinkPoint("hand", new Vector2(0, -1), 0);
            TorqueObjectDatabase.Instance.Register(hero);
            // The crate spans x 1.5 to 3.5 and overlaps the hero's right edge at 2, so the hero
            // touches it while standing still.
            T2DSceneObject crate = new T2DSceneObject { Position = new Vector2(2.5f, 16), Size = new Vector2(2, 2), CollisionsEnabled = true, ObjectType = crates };
            TorqueObjectDatabase.Instance.Register(crate);
            // Without AbilityGrab, button 5 does not mount the crate.
            Assert.False(Drive(Keys(0, 0, 5), () => crate.IsMounted, 10));

            pc.AbilityGrab = true;
            // GrabCollide turns true once the touching crate is detected.
            Assert.True(TickUntil(() => pc.GrabCollide, 5));
            Assert.True(Drive(Keys(0, 0, 5), () => crate.MountedTo == hero));
            Assert.True(Drive(Keys(1), () => hero.Position.X > 10));
            // The crate follows the hand link point: (0, -1) scaled by half the hero's height of 8
            // puts it 4 units up.
            Assert.Equal(hero.Position + new Vector2(0, -4), crate.Position);

            // A second press drops the crate. Once GrabCollide is seen again, a further press
            // picks it back up.
            Assert.True(Drive(Keys(0, 0, 5), () => !crate.IsMounted));
            Assert.True(TickUntil(() => pc.GrabCollide));
            Assert.True(Drive(Keys(0, 0, 5), () => crate.MountedTo == hero));
        }

        [Fact]
        public void ReverseGravityFallsToTheCeilingAndBack()
        {
            Floor(0, 20, 200, 4);
            // A ceiling block at -20 whose bottom is at -18, so a flipped 8-high hero rests with
            // its centre at -14.
            Floor(0, -20, 200, 4);
            Actor_PlayerComponent pc = new Actor_PlayerComponent { GravityFlipY = true };
            T2DAnimatedSprite hero = Actor("hero", 0, 14, pc);
            Assert.True(TickUntil(() => State(pc) == "idle"));
            // Without AbilityReverseGravity, 10 frames of button 6 leave the hero on the floor.
            Assert.False(Drive(Keys(0, 0, 6), () => hero.Position.Y < 14, 10));

            pc.AbilityReverseGravity = true;
            Assert.True(Drive(Keys(0, 0, 6), () => hero.Position.Y == -14 && State(pc) == "idle"));
            Assert.True(hero.FlipY);
            // Gravity reads -300 after the flip, and FlipY is set.
            Assert.Equal(-300, pc.Gravity);
            // Running along the ceiling keeps the hero at y -14.
            Assert.True(Drive(Keys(1), () => hero.Position.X > 5));
            Assert.Equal(-14, hero.Position.Y);

            // A second press falls back to the floor at 14 and clears FlipY.
            Assert.True(Drive(Keys(0, 0, 6), () => hero.Position.Y == 14 && !hero.FlipY));
        }

        [Fact]
        public void BoostPushesForItsDurationByButtonOrEventAndWaitsOutItsTimeout()
        {
            Floor(0, 20, 400, 4);
            T2DAnimationData boost = Anim(1, true);
            Actor_PlayerComponent pc = new Actor_PlayerComponent();
            T2DAnimatedSprite hero = Actor("hero", 0, 14, pc, new Ability_BoostComponent { BoostForce = 75, VerticalBoostForce = 50, BoostDuration = 0.25f, BoostTimeout = 0.5f, BoostAnim = boost, Events = { "zoom" } });
            // TorqueTime counts milliseconds, so the waits below read 600 and 800 as 0.6 s and 0.8
            // s.
            Func<float> now = () => GarageGames.Torque.XNA.TorqueEngineComponent.Instance.TorqueTime;
            Assert.True(TickUntil(() => State(pc) == "idle" && now() > 600));

            Assert.True(Drive(Keys(0, 0, 7), () => State(pc) == "boost"));
            Assert.Same(boost, hero.AnimationData);
            // The horizontal velocity reaches BoostForce 75 within 3 frames.
            Assert.True(TickUntil(() => hero.Physics.VelocityX >= 75, 3));
            float start = now();
            Assert.True(TickUntil(() => State(pc) != "boost"));
            // The 0.25 s BoostDuration shows up as 180 to 300 ms of boost state.
            Assert.InRange(now() - start, 180, 300);

            // Still inside the timeout, 15 frames of the button start no boost. Duration 0.25 plus
            // BoostTimeout 0.5 is 750 ms after start, so past 800 the zoom event can boost again.
            Assert.False(Drive(Keys(0, 0, 7), () => State(pc) == "boost", 15));
            Assert.True(TickUntil(() => now() - start > 800));
            Game.Instance.EventManager.PostEvent("zoom");
            Assert.True(TickUntil(() => State(pc) == "boost"));
        }

        [Fact]
        public void SwapReplacesThePlayerWithAClonedSwapActor()
        {
            Floor(0, 20, 200, 4);
            // The swap template is 4 x 10 and names itself as its own SwapActor.
            T2DAnimatedSprite big = Sprite("big", 0, 0, new Actor_PlayerComponent { AbilitySwapActors = true });
            big.Size = new Vector2(4, 10);
            Player(big).SwapActor = big;
            Actor_PlayerComponent pc = new Actor_PlayerComponent { AbilitySwapActors = true, SwapActor = big, SwapActorsAnim = Anim(), Lives = 2 };
            T2DAnimatedSprite hero = Actor("hero", 0, 14, pc);
            Assert.True(TickUntil(() => State(pc) == "idle"));

            // The original hero is unregistered and replaced by a clone of big that takes the name
            // hero.
            Assert.True(Drive(Keys(0, 0, 4), () => !hero.IsRegistered));
            T2DAnimatedSprite swapped = TorqueObjectDatabase.Instance.FindObject<T2DAnimatedSprite>("hero");
            Assert.Equal(new Vector2(4, 10), swapped.Size);
            // The taller clone rests at 13: floor top 18 less half its height of 10.
            Assert.Equal(13, swapped.Position.Y);
            // Lives, the controller's movers and the game's player actor all pass to the clone.
            Assert.Equal(2, Player(swapped).Lives);
            Assert.Equal(new[] { Player(swapped) }, Controller.Movers);
            Assert.Same(swapped, Game.Instance.GetPlayerActor(false));

            Assert.True(TickUntil(() => State(Player(swapped)) == "idle"));
            // The clone's swap target is itself, and 10 frames of button 4 neither swap nor
            // unregister it.
            Assert.False(Drive(Keys(0, 0, 4), () => State(Player(swapped)) == "swapActors" || !swapped.IsRegistered, 10));
        }

        [Fact]
        public void ClimbsALadderUpAndDownHoldsOnItAndJumpsOff()
        {
            Floor(0, 20, 200, 4);
            // The ladder spans y -20 to 18, from well above the hero down to the floor top, and is
            // centred on the hero's x of 10.
            T2DSceneObject ladder = new T2DSceneObject { Position = new Vector2(10, -1), Size = new Vector2(2, 38) };
            ladder.Components.AddComponent(new LadderComponent());
            TorqueObjectDatabase.Instance.Register(ladder);
            T2DAnimationData up = Anim(0.5f, true), hold = Anim(0.5f, true), down = Anim(0.5f, true), jump = Anim();
            Actor_PlayerComponent pc = new Actor_PlayerComponent { ClimbUpAnim = up, ClimbIdleAnim = hold, ClimbDownAnim = down, ClimbJumpAnim = jump };
            T2DAnimatedSprite hero = Actor("hero", 10, 14, pc, new Ability_JumpComponent());
            Assert.True(TickUntil(() => State(pc) == "idle"));
            // Stick up does nothing before AbilityClimb is set.
            Assert.False(Drive(Keys(0, 1), () => hero.Position.Y < 14, 10));

            pc.AbilityClimb = true;
            Assert.True(Drive(Keys(0, 1), () => hero.Position.Y < 0));
            Assert.Equal("climbUp", State(pc));
            Assert.Same(up, hero.AnimationData);
            // Climbing up moves at a steady 30 upward, since negative y is up.
            Assert.Equal(-30, hero.Physics.VelocityY);
            Assert.True(TickUntil(() => State(pc) == "climbIdle"));
            float y = hero.Position.Y;
            // With the stick released the climber holds position for 10 frames instead of falling.
            Assert.False(TickUntil(() => hero.Position.Y != y, 10));
            Assert.Same(hold, hero.AnimationData);

            Assert.True(Drive(Keys(0, -1), () => State(pc) == "climbDown" && hero.AnimationData == down));
            // Climbing down reaches the floor and ends in idle at 14.
            Assert.True(Drive(Keys(0, -1), () => State(pc) == "idle" && hero.Position.Y == 14));

            Assert.True(Drive(Keys(0, 1), () => hero.Position.Y < 10));
            // The jump button on the ladder jumps off with an upward speed above 100.
            Assert.True(Drive(Keys(0, 0, 0), () => State(pc) == "climbJump" && hero.Physics.VelocityY < -100));
            Assert.Same(jump, hero.AnimationData);
            Assert.True(TickUntil(() => State(pc) == "idle" && hero.Position.Y == 14));
        }

        [Fact]
        public void DamageDeathPopRespawnAtCheckpointWithEventsEffectsLivesAndGodMode()
        {
            Floor(0, 20, 400, 4);
            // Armor 10 absorbs part of the first hit: 30 damage lowers health from 100 to 80 and
            // armor to 0.
            Actor_PlayerComponent pc = new Actor_PlayerComponent { Armor = 10, Lives = 2, DieAnim = Anim(0.3f), DamageAnim = Anim(), AbilityParticleFX = true, OnDamagedEffect = new T2DParticleEffect(), OnDeathEffect = new T2DParticleEffect(), OnSpawnEffect = new T2DParticleEffect() };
            pc.CallEvents.Add(new Actor_WorldComponent.callEvents { OnDamagedEvent = "hurt", OnDeathEvent = "died", OnSpawnedEvent = "born" });
            Func<int> hurt = Heard("hurt"), died = Heard("died"), born = Heard("born");
            Func<int> effects = () => TorqueObjectDatabase.Instance.FindObjects<T2DParticleEffect>().Count;
            T2DAnimatedSprite hero = Actor("hero", 0, 14, pc);
            Assert.True(TickUntil(() => State(pc) == "idle" && born() == 1));
            // The respawn point is set after the first spawn, so the respawned hero falls from
            // (50, 0) to rest at (50, 14).
            pc.RespawnPosition = new Vector2(50, 0);

            // In god mode TakeDamage returns false and Kill leaves health at 100.
            DevConsole.IsGodMode = true;
            Assert.False(pc.TakeDamage(30, null));
            pc.Kill(null);
            Assert.Equal(100, pc.Health);
            DevConsole.IsGodMode = false;

            int fx = effects();
            Assert.True(pc.TakeDamage(30, null));
            Assert.Equal(80, pc.Health);
            Assert.Equal(0, pc.Armor);
            Assert.Equal("damage", State(pc));
            // With AbilityParticleFX on, the damage adds one particle effect to the count taken
            // before it, and the death below adds another.
            Assert.Equal(fx + 1, effects());
            Assert.True(TickUntil(() => hurt() == 1));

            pc.Kill(null);
            Assert.False(pc.Alive);
            Assert.Equal(1, pc.Lives);
            Assert.Equal(fx + 2, effects());
            // The dying body rises above y 10 and the died event is dispatched.
            Assert.True(TickUntil(() => hero.Position.Y < 10 && died() == 1));
            Assert.Equal("die", State(pc));
            // Respawn restores health and dispatches born a second time; by then only one particle
            // effect remains.
            Assert.True(TickUntil(() => pc.Alive && born() == 2));
            Assert.Equal(100, pc.Health);
            Assert.Equal(1, effects());
            Assert.True(TickUntil(() => State(pc) == "idle"));
            Assert.Equal(new Vector2(50, 14), hero.Position);

            // On the last life the hero is unregistered, lives reach 0 and no further born event
            // comes.
            pc.Kill(null);
            Assert.True(TickUntil(() => !hero.IsRegistered));
            Assert.Equal(0, pc.Lives);
            Assert.Equal(2, born());
        }

        [Fact]
        public void LastDeathWithSceneChangeOnDeathFadesToTheDeathScene()
        {
            Floor(0, 20, 200, 4);
            Actor_PlayerComponent pc = new Actor_PlayerComponent { Lives = 2 };
            T2DAnimatedSprite hero = Actor("hero", 0, 14, pc, new Ability_SceneChangeOnDeathComponent { DeathScene = { "gameover" } });
            Assert.True(TickUntil(() => State(pc) == "idle"));
            // With 2 lives, the first death respawns the hero and starts no fade.
            pc.Kill(null);
            Assert.True(TickUntil(() => pc.Alive));
            Assert.False(GUIScreenMgr.Instance.IsFading());

            pc.Kill(null);
            try
            {
                // The second death leaves 0 lives and starts a fade toward the configured death
                // scene.
                Assert.True(TickUntil(() => GUIScreenMgr.Instance.IsFading()));
                Assert.Equal("gameover", GUIScreenMgr.Instance.NextScene);
                Assert.Equal(0, pc.Lives);
            }
            finally
            {
                // A fresh screen manager and zero fade alpha keep the pending fade from reaching
                // later tests.
                Game.Instance.GUIScreenMgr = new GUIScreenMgr();
                Game.Instance.FadeAlpha = 0;
            }
        }

        [Fact]
        public void EnemyPatrolsTurnsAtWallsAndLimitsThenFacesAndAttacksThePlayerByDistance()
        {
            Floor(0, 20, 400, 4);
            // A wall 4 wide spanning x 58 to 62; the 4-wide enemy stops with its centre at 56,
            // hence the wait for 55.9.
            Floor(60, 0, 4, 40);
            // The hero starts at x -150, far outside both attack distances, so the enemy patrols
            // undisturbed.
            T2DAnimatedSprite hero = Actor("hero", -150, 14, new Actor_PlayerComponent());
            T2DAnimatedSprite hitbox = Sprite("hitbox", 0, 0, new Actor_MeleeComponent { MeleeDamage = 10 });
            hitbox.Size = new Vector2(12, 4);
            T2DAnimatedSprite bullet = Sprite("bullet", 0, 0, new Actor_WorldComponent { Gravity = 0 });
            Actor_AIWalk ai = new Actor_AIWalk { InitialAIState = Actor_AIWalk._aiStatesList.Patrol, InitialDirection = Actor_AIComponent._enumAIDirection.Right, MaxMoveSpeed = 60, MeleeAttackDistance = 10, ShootAttackDistance = 30, AbilityShoot = true, ShootSpawnObject = bullet, ShootForce = 50, TimeBetweenShots = 1 };
            // World limits keep x between 20 and 100, so on the way back the patrol turns near the
            // minimum, checked as x 20 to 25.
            T2DAnimatedSprite enemy = Sprite("enemy", 40, 14, new T2DWorldLimitComponent { MoveLimitMin = new Vector2(20, -100), MoveLimitMax = new Vector2(100, 100) }, ai, new Ability_MeleeAtackComponent { MeleeSpawnObject = hitbox, MeleeAnim = Anim(0.2f) });
            TorqueObjectDatabase.Instance.Register(enemy);
            // Registering with Actor_AIWalk marks the sprite with the enemy object type.
            Assert.True(enemy.TestObjectType(PlatformerData.EnemyObjectType));

            Assert.True(TickUntil(() => enemy.Position.X >= 55.9f));
            Assert.True(TickUntil(() => enemy.FlipX && enemy.Position.X < 50));
            Assert.True(TickUntil(() => !enemy.FlipX && ai.CurrentDirection == Actor_AIComponent._enumAIDirection.Right, 120));
            Assert.InRange(enemy.Position.X, 20, 25);

            Func<int> spawned = () => TorqueObjectDatabase.Instance.FindObjects<T2DSceneObject>().Count(o => o.TestObjectType(PlatformerData.SpawnedObjectType));
            Assert.Equal(0, spawned());
            // 20 units to the left is inside ShootAttackDistance 30 but outside
            // MeleeAttackDistance 10, so the enemy faces left and fires once.
            hero.Position = new Vector2(enemy.Position.X - 20, 14);
            Assert.True(TickUntil(() => spawned() == 1));
            Assert.True(enemy.FlipX);

            // 7 units away is inside MeleeAttackDistance 10, so the enemy swings and the hero
            // loses health.
            hero.Position = new Vector2(enemy.Position.X - 7, 14);
            Assert.True(TickUntil(() => ai.AnimationManager.CurrentState.StateName == "melee" && Player(hero).Health < 100));

            ai.ShootAttackDistance = 0;
            DevConsole.IsGodMode = true;
            hero.Position = new Vector2(enemy.Position.X + 7, 14);
            // With shooting off and god mode on, 60 frames with the hero on the right never show
            // the melee animation while the controller is outside its attackmelee state.
            Assert.False(TickUntil(() => ai.AnimationManager.CurrentState.StateName == "melee" && ((ActorAIController)ai.Controller).CurrentState.StateName != "attackmelee", 60));

            // A Left initial direction flips the sprite as soon as it is registered.
            T2DAnimatedSprite left = Actor("left", -100, 14, new Actor_AIWalk { InitialAIState = Actor_AIWalk._aiStatesList.Patrol, InitialDirection = Actor_AIComponent._enumAIDirection.Left });
            Assert.True(left.FlipX);
        }

        [Fact]
        public void MelAurasMountByButtonsCombineIntoAcidAndDrainHealth()
        {
            Floor(0, 20, 200, 4);
            // Registers a template for every pairing of aura and part name, nine in all, before
            // mel is created.
            foreach (string aura in new[] { "Fire", "Ice", "Acid" })
                foreach (string part in new[] { "AuraTemplate", "AuraFore", "Particle" })
                    TorqueObjectDatabase.Instance.Register(new T2DSceneObject { Name = aura + part, IsTemplate = true });
            // Mel is a clone whose tick-down is off at the start, so her health stays at 100 for
            // the first 10 frames.
            T2DAnimatedSprite mel = (T2DAnimatedSprite)Sprite("template", 0, 14, new Actor_PlayerComponent(), new MelAuraComponent { AuraDownPerTick = 1, StartLevelWithTickDown = false }).Clone();
            mel.Name = "mel";
            TorqueObjectDatabase.Instance.Register(mel);
            MelAuraComponent auras = mel.Components.FindComponent<MelAuraComponent>();
            Actor_PlayerComponent pc = Player(mel);
            Assert.False(TickUntil(() => pc.Health < 100, 10));

            // Button 1 alone gives the fire aura and mounts its aura and particle objects.
            Assert.True(Drive(Keys(0, 0, 1), () => auras.currentAura == MelAuraComponent.Aura.Fire, 5));
            Assert.NotNull(mel.GetMountedObject("FireAuraLink"));
            Assert.NotNull(mel.GetMountedObject("FireLinkParticle"));
            // Buttons 1 and 2 held together combine into acid, replacing the fire mounts with acid
            // ones.
            Assert.True(Drive(Keys(0, 0, 1, 2), () => auras.currentAura == MelAuraComponent.Aura.Acid, 5));
            Assert.Null(mel.GetMountedObject("FireAuraLink"));
            Assert.NotNull(mel.GetMountedObject("AcidLinkFore"));
            // With nothing held, the aura returns to None within 5 frames and its mount is
            // removed.
            Assert.True(TickUntil(() => auras.currentAura == MelAuraComponent.Aura.None, 5));
            Assert.Null(mel.GetMountedObject("AcidLinkFore"));

            // Turning tick-down on drains AuraDownPerTick from health: 1 leaves 99, and 100 per
            // tick kills her.
            auras.ToggleTickDown();
            Assert.True(TickUntil(() => pc.Health < 100, 5));
            Assert.Equal(99, pc.Health);
            auras.AuraDownPerTick = 100;
            Assert.True(TickUntil(() => !pc.Alive, 5));
        }

        [Fact]
        public void CameraDummyLeadsMelByHerVelocityAndCarriesTheCamera()
        {
            T2DSceneCamera camera = (T2DSceneCamera)T2DSceneGraph.Instance.Camera;
            Vector2 home = camera.Position;
            // A CameraDummy registered before any object named mel exists only logs an error and
            // stays where it was placed, as the final assert checks.
            T2DSceneObject early = new T2DSceneObject { Position = new Vector2(7, 7) };
            early.Components.AddComponent(new CameraDummy());
            TorqueObjectDatabase.Instance.Register(early);
            Assert.Contains("CameraDummy: Couldn't Find Mel!!!", StartTests.ReadLog());

            // Mel carries a fixed velocity of 10 along x.
            T2DSceneObject mel = new T2DSceneObject { Name = "mel", Position = new Vector2(100, 0) };
            mel.Components.AddComponent(new T2DPhysicsComponent { Velocity = new Vector2(10, 0) });
            mel.Components.AddComponent(new MelAuraComponent());
            TorqueObjectDatabase.Instance.Register(mel);
            T2DSceneObject dummy = new T2DSceneObject();
            dummy.Components.AddComponent(new CameraDummy { MountForce = 10 });
            try
            {
                // On registration the dummy starts at mel's position and the scene camera is
                // mounted to it.
                TorqueObjectDatabase.Instance.Register(dummy);
                Assert.Equal(mel.Position, dummy.Position);
                Assert.Same(dummy, camera.MountedTo);
                // Within 30 frames the dummy leads mel by 20 to 25 units in the direction of her
                // velocity.
                Assert.True(TickUntil(() => dummy.Position.X - mel.Position.X > 20, 30));
                Assert.InRange(dummy.Position.X - mel.Position.X, 20, 25);
                // With a mount force set, the camera trails behind: it has left home but not yet
                // reached the dummy, and later closes to within 3 of it.
                Assert.InRange(camera.Position.X, home.X + 1, dummy.Position.X - 1);
                Assert.True(TickUntil(() => Math.Abs(camera.Position.X - dummy.Position.X) < 3));
                Assert.Equal(new Vector2(7, 7), early.Position);
            }
            finally
            {
                // The camera is shared by the whole game, so it is dismounted and returned home
                // for later tests.
                camera.Dismount();
                camera.UseMountForce = false;
                camera.Position = home;
            }
        }
    }
}
