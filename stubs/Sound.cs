// Stand-in for the engine's sound manager and sound device: nothing is played. PlaySound writes
// `sound: <group> <cue>` to standard output and returns null, as MonoGame's Cue (used with its
// AudioCategory and AudioStopOptions from Microsoft.Xna.Framework.Audio) cannot be constructed.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;

namespace GarageGames.Torque.Core
{
    public class SoundManager
    {
        private static readonly SoundManager _instance = new SoundManager();
        private readonly HashSet<string> _soundGroups = new HashSet<string>();

        public static SoundManager Instance
        {
            get { return _instance; }
        }

        public void RegisterSoundGroup(string soundGroup)
        {
            _soundGroups.Add(soundGroup);
        }

        public Cue PlaySound(string soundGroup, string cueName)
        {
            Console.WriteLine("sound: " + soundGroup + " " + cueName);
            return null;
        }

        /// <summary>As PlaySound; the distance to the listener would only attenuate it.</summary>
        public Cue PlaySound(string soundGroup, string cueName, float distance)
        {
            return PlaySound(soundGroup, cueName);
        }
    }

    public static class Engine
    {
        public static class SFXDevice
        {
            /// <summary>The default (empty) category: MonoGame's AudioCategory has no public
            /// constructor, and the game only keeps it.</summary>
            public static AudioCategory GetCategory(string name)
            {
                return default(AudioCategory);
            }
        }
    }
}

namespace GarageGames.Torque.Sound
{
    // Nothing from this namespace is used; the type only lets `using` it compile.
    internal class SoundNamespace
    {
    }
}
