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
        private readonly HashSet<TorqueObject> _before;

        public ActorTests(GameFixture game)
        {
            _game = game;
            _before = new HashSet<TorqueObject>(TorqueObjectDatabase.Instance.Objects);
        }

        /// <summary>Unregisters what the test and the game made (the player controller stays).</summary>
        public void Dispose()
        {
            foreach (TorqueObject o in TorqueObjectDatabase.Instance.Objects.ToList())
                if (!_before.Contains(o) && !(o is Actor_PlayerController))
                    TorqueObjectDatabase.Instance.Unregister(o);
            Game.Instance.EventManager.KillPermanentEvent("#playerJump");
            DevConsole.IsGodMode = false;
        }

        private static T2DAnimationData Anim(float duration = 0.1f, bool cycle = false)
        {
            T2DAnimationData a = new T2DAnimationData { AnimationDuration = duration, AnimationCycle = cycle };
            a.AnimationFramesList.Add(new RectangleF());
            a.AnimationFramesList.Add(new RectangleF());
            return a;
        }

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

        private static T2DAnimatedSprite Sprite(string name, float x, float y, params TorqueComponent[] components)
        {
            T2DAnimatedSprite actor = new T2DAnimatedSprite { Name = name, Position = new Vector2(x, y), Size = new Vector2(4, 8), CollisionsEnabled = true };
            actor.Components.AddComponent(new T2DPhysicsComponent());
            actor.Components.AddComponent(new T2DCollisionComponent());
            foreach (TorqueComponent c in components)
                actor.Components.AddComponent(c);
            return actor;
        }

        private static Actor_PlayerController Controller
        {
            get { return TorqueObjectDatabase.Instance.FindObject<Actor_PlayerController>("controller"); }
        }

        /// <summary>A move: stick 0 at (x, y) (y up) and the listed buttons pushed.</summary>
        private static Move Keys(float x = 0, float y = 0, params int[] buttons)
        {
            Move move = new Move();
            move.Sticks[0].X = x;
            move.Sticks[0].Y = y;
            foreach (int b in buttons)
                move.Buttons[b].Pushed = true;
            return move;
        }

        /// <summary>Runs game frames with the player controller ticked on this move instead of the keyboard's, until the condition holds.</summary>
        private bool Drive(Move move, Func<bool> until, int max = 90)
        {
            Actor_PlayerController c = Controller;
            ProcessList.Instance.RemoveObject(c);
            try
            {
                for (int i = 0; i < max && !until(); i++)
                {
                    c.ProcessTick(move, 1 / 60f);
                    _game.Tick();
                }
                return until();
            }
            finally
            {
                ProcessList.Instance.AddTickCallback(c, c);
            }
        }

        private bool Drive(Move move, int frames)
        {
            int n = 0;
            return Drive(move, () => n++ >= frames, frames + 1);
        }

        private bool TickUntil(Func<bool> until, int max = 90)
        {
            return Drive(Keys(), until, max);
        }

        private static Actor_PlayerComponent Player(T2DSceneObject o)
        {
            return o.Components.FindComponent<Actor_PlayerComponent>();
        }

        private static string State(ActorComponent a)
        {
            return a.AnimationManager.CurrentState.StateName;
        }

        [Fact]
        public void PlayerSpawnsFallsLandsRunsAndTurns()
        {
            Floor(0, 20, 200, 4);
            T2DAnimationData spawn = Anim(), land = Anim(), idle = Anim(0.5f, true), run = Anim(0.5f, true);
            Actor_PlayerComponent pc = new Actor_PlayerComponent { SpawnAnim = spawn, LandingAnim = land, IdleAnim = idle, RunAnim = run, FallAnim = Anim() };
            pc.CallEvents.Add(new Actor_WorldComponent.callEvents { OnSpawnedEvent = "heroSpawned" });
            bool spawned = false;
            Event_ListenerComponent heard = new Event_ListenerComponent { Events = { "heroSpawned" }, OnTriggered = l => spawned = true };
            T2DAnimatedSprite hero = Actor("hero", 0, 0, pc, heard);

            Assert.Same(hero, Game.Instance.GetPlayerActor(false));
            Assert.Contains(pc, Controller.Movers);
            Assert.Equal("spawn", State(pc));
            Assert.Same(spawn, hero.AnimationData);
            Assert.True(TickUntil(() => State(pc) == "idle" && hero.AnimationData == land));
            Assert.True(TickUntil(() => hero.AnimationData == idle));
            Assert.True(spawned);
            Assert.InRange(hero.Position.Y, 13f, 14.5f);

            Assert.True(Drive(Keys(1), () => hero.Position.X > 10));
            Assert.Equal("run", State(pc));
            Assert.Same(run, hero.AnimationData);
            Assert.False(hero.FlipX);
            Assert.True(Drive(Keys(-1), () => hero.FlipX && hero.Physics.VelocityX < -40));
            Assert.True(TickUntil(() => State(pc) == "idle" && Math.Abs(hero.Physics.VelocityX) < 1));
        }
    }
}
