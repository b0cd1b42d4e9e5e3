using System;
using System.IO;
using Xunit;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlatformerStarter.Tests
{
    /// <summary>The one Game of the test run, started headless (BeginRun) and ticked by the tests.</summary>
    public class GameFixture
    {
        public Game Game { get; private set; }

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("SDL_VIDEODRIVER", "offscreen");
            Environment.SetEnvironmentVariable("ALSOFT_DRIVERS", "null");
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Game = new Game();
            // one update per Tick even when the machine stalls (no catching up on lost time)
            Game.MaxElapsedTime = Game.TargetElapsedTime;
            Game.RunOneFrame();
        }

        /// <summary>Advances the running game by a number of frames: one update of 1/60 s each
        /// (the clock is reset first, so time spent between ticks is not caught up).</summary>
        public void Tick(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Game.ResetElapsedTime();
                Game.Tick();
            }
        }

        /// <summary>Does the host's part: names the object, adds the components and registers it.</summary>
        public T Place<T>(string name, Microsoft.Xna.Framework.Vector2 position, params TorqueComponent[] components) where T : T2DSceneObject, new()
        {
            T obj = new T();
            obj.Name = name;
            obj.Position = position;
            foreach (TorqueComponent c in components)
                obj.Components.AddComponent(c);
            TorqueObjectDatabase.Instance.Register(obj);
            return obj;
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
