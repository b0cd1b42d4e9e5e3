using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace PlatformerStarter
{
    /// <summary>
    /// Game component that measures how many frames are drawn per second of real time. The rate
    /// is recomputed every UpdateFrequency milliseconds from the frames drawn in that span.
    /// </summary>
    public class Framerate : DrawableGameComponent
    {
        #region Private Members

        private Stopwatch _stopwatch = new Stopwatch();
        private int _frames;
        private int _updateFrequency = 1000;
        private double _currentFramerate;

        #endregion

        #region Constructor

        public Framerate(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Milliseconds between two measurements.
        /// </summary>
        public int UpdateFrequency
        {
            get { return _updateFrequency; }
            set { _updateFrequency = value; }
        }

        /// <summary>
        /// Frames drawn per second over the last finished measurement; 0 until the first one ends.
        /// </summary>
        public double CurrentFramerate
        {
            get { return _currentFramerate; }
        }

        #endregion

        #region DrawableGameComponent Overrides

        /// <summary>
        /// Counts the frame. The first frame drawn only starts the clock.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!_stopwatch.IsRunning)
            {
                _stopwatch.Start();
            }
            else
            {
                _frames++;
                double elapsed = _stopwatch.Elapsed.TotalMilliseconds;
                if (elapsed >= _updateFrequency)
                {
                    // For example 6 frames drawn in 100 ms give 60 frames per second.
                    _currentFramerate = _frames * 1000.0 / elapsed;
                    _frames = 0;
                    _stopwatch.Restart();
                }
            }

            base.Draw(gameTime);
        }

        #endregion
    }
}
