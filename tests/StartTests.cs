/*
 * Checks that game startup has already run, by searching the shared log file for expected lines
 * and inspecting state on the static game instance.
 */
using System.IO;
using Xunit;

namespace PlatformerStarter.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture _game;

        public StartTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void BeginRunReadsTheSettingsBuildsTheConsoleAndRunsTheExecFile()
        {
            string log = ReadLog();
            // Turning every ">" into "&gt;" lets this match whether the log wrote the arrow raw or
            // HTML-escaped.
            Assert.Contains("f1 -&gt; fps", log.Replace(">", "&gt;"));
            Assert.Contains("Could not load hud scene", log);
            Assert.Contains("BeginRun() finished. Starting game.", log);
            Assert.NotNull(Game.Instance.GUIScreenMgr);
            Assert.Equal(0, Game.Instance.FadeAlpha);
        }

        internal static string ReadLog()
        {
            // FileShare.ReadWrite lets the log open even while another handle still holds it for
            // writing.
            using (FileStream f = new FileStream("log.html", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader r = new StreamReader(f))
                return r.ReadToEnd();
        }
    }
}
