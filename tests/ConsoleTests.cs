/*
 * Drives the game's developer console the way a player would and checks what it shows and does.
 * KeyInput puts keys into MonoGame's keyboard list and sets SDL's modifier state, and each tick of
 * the shared GameFixture lets the console read them. Screen reads the console window's text lines
 * back off the GUI canvas. Many tests run commands through DevConsole.ExecuteCommand and check the
 * newest history lines. Because every test shares one game, each one toggles state back, unbinds
 * its keys or clears the static objects it made before it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using GarageGames.Torque.Core;
using GarageGames.Torque.GUI;
using GarageGames.Torque.T2D;

namespace PlatformerStarter.Tests
{
    /// <summary>
    /// Presses keys headless: MonoGame's Keyboard.GetState() reads the list that SDL's key events
    /// fill, so keys put in it reach the game as a player's would. Caps Lock is SDL's key modifier.
    /// </summary>
    internal static class KeyInput
    {
        /// <summary>
        /// Reads MonoGame's private static key list by reflection, so a renamed or missing field
        /// makes GetField return null and the class initializer throw. Adding and removing entries
        /// changes what the next Keyboard.GetState sees.
        /// </summary>
        private static readonly List<Keys> _down = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        /// <summary>
        /// The tests need this SDL2 shared library to be loadable at run time. CapsLock calls into
        /// it.
        /// </summary>
        [DllImport("libSDL2-2.0.so.0")]
        private static extern void SDL_SetModState(int modState);

        /// <summary>
        /// Hold and Release leave the key in its state across any number of ticks. A held modifier
        /// such as LeftShift stays down while Press taps other keys.
        /// </summary>
        public static void Hold(Keys key) { _down.Add(key); }
        public static void Release(Keys key) { _down.Remove(key); }
        /// <summary>
        /// Passing 0 clears every SDL key modifier, not just Caps Lock.
        /// </summary>
        public static void CapsLock(bool on) { SDL_SetModState(on ? 0x2000 : 0); }

        /// <summary>Each key down for a frame, then up for a frame.</summary>
        public static void Press(GameFixture game, params Keys[] keys)
        {
            // Keys go down and up one at a time, never together, so Press(game, Keys.Left,
            // Keys.Left) is two separate presses and not a chord.
            foreach (Keys key in keys)
            {
                _down.Add(key);
                game.Tick();
                _down.Remove(key);
                // The up tick lets the game see the release, so pressing the same key twice in a
                // row counts as two presses.
                game.Tick();
            }
        }
    }

    /// <summary>
    /// xUnit runs classes that share the "Game" collection one after another and gives them the
    /// same fixture. State left by one test is seen by the next.
    /// </summary>
    [Collection("Game")]
    public class ConsoleTests
    {
        private readonly GameFixture _game;
        /// <summary>
        /// This name hides System.Console inside the class, which is why the log test writes
        /// System.Console in full.
        /// </summary>
        private DevConsole Console { get { return DevConsole.Instance; } }

        public ConsoleTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>The text the console shows on a line: "history0".."history9" (newest last) or "command".</summary>
        private static string Screen(string line)
        {
            // Finds the window named "DevConsole" among the canvas's children, then the child text
            // named by line. It returns null when the console window or that line is missing.
            foreach (TorqueObject window in GUICanvas.Instance)
                if (window.Name == "DevConsole")
                    foreach (TorqueObject text in (GUIControl)window)
                        if (text.Name == line)
                            return ((GUIText)text).Text;
            return null;
        }

        /// <summary>
        /// history9 holds the newest history line, so Last is whatever the console printed most
        /// recently.
        /// </summary>
        private static string Last { get { return Screen("history9"); } }

        // S4
        [Fact]
        public void TildeOpensAndClosesTheConsoleUnlessDisabled()
        {
            // Tilde is pressed and released across two ticks, and opening or closing happens on
            // that press.
            KeyInput.Press(_game, Keys.OemTilde);
            Assert.True(DevConsole.IsProcessingInput);
            KeyInput.Press(_game, Keys.OemTilde);
            Assert.False(DevConsole.IsProcessingInput);

            Console.IsConsoleEnabled = false; // what DisableConsole "true" sets in BeginRun
            KeyInput.Press(_game, Keys.OemTilde);
            // The console is enabled again before the assert, so a failing assert still leaves it
            // usable for later tests.
            Console.IsConsoleEnabled = true;
            Assert.False(DevConsole.IsProcessingInput);
        }

        // S5
        [Fact]
        public void TypingUsesShiftCapsLockAndTheCursorKeys()
        {
            // Worked example: Shift gives "A!:", Caps Lock changes letters but not digits ("B2"),
            // and plain keys give "c.", so the line reads "> A!:B2c.".
            KeyInput.Press(_game, Keys.OemTilde);
            KeyInput.Hold(Keys.LeftShift);
            KeyInput.Press(_game, Keys.A, Keys.D1, Keys.OemSemicolon);
            KeyInput.Release(Keys.LeftShift);
            KeyInput.CapsLock(true);
            KeyInput.Press(_game, Keys.B, Keys.D2);
            KeyInput.CapsLock(false);
            KeyInput.Press(_game, Keys.C, Keys.OemPeriod);
            Assert.Equal("> A!:B2c.", Screen("command"));

            // Trace from "A!:B2c." with the cursor at the end. Two Lefts put it before "c". Back
            // removes "2" and Delete removes "c", leaving "A!:B.". Right moves past "." and X
            // appends "x", giving "A!:B.x".
            KeyInput.Press(_game, Keys.Left, Keys.Left, Keys.Back, Keys.Delete, Keys.Right, Keys.X);
            Assert.Equal("> A!:B.x", Screen("command"));

            // Down empties the line and tilde closes the console, so the next test starts with it
            // shut.
            KeyInput.Press(_game, Keys.Down, Keys.OemTilde);
            Assert.Equal("> ", Screen("command"));
        }

        [Fact]
        public void EnterRunsTheLineUpRecallsItAndTabListsCompletions()
        {
            bool god = DevConsole.IsGodMode;
            // Typing "god" and Enter runs the line and leaves an empty prompt. The assert only
            // checks that god mode flipped, whatever it was before.
            KeyInput.Press(_game, Keys.OemTilde, Keys.G, Keys.O, Keys.D, Keys.Enter);
            Assert.NotEqual(god, DevConsole.IsGodMode);
            Assert.Equal("> ", Screen("command"));

            KeyInput.Press(_game, Keys.Up);
            Assert.Equal("> god", Screen("command"));
            // Enter runs the recalled "god" again, which flips god mode back. "sa" plus Tab then
            // prints the matching commands with their usage as the newest history line.
            KeyInput.Press(_game, Keys.Enter, Keys.S, Keys.A, Keys.Tab);
            Assert.Equal(god, DevConsole.IsGodMode);
            Assert.Equal("\tsafeframe [no arguments]", Last);

            // Down clears the partly typed "sa" before tilde closes the console.
            KeyInput.Press(_game, Keys.Down, Keys.OemTilde);
            Assert.False(DevConsole.IsProcessingInput);
        }

        [Fact]
        public void AHeldKeyRepeatsAfterFourTenthsOfASecond()
        {
            KeyInput.Press(_game, Keys.OemTilde);
            // The stopwatch measures real time while the loop ticks the game, so the repeat delay
            // is checked against wall-clock seconds and not a tick count.
            System.Diagnostics.Stopwatch held = System.Diagnostics.Stopwatch.StartNew();
            KeyInput.Hold(Keys.K);
            // A limit of 60 ticks ends the loop if the repeat never comes, and the following
            // assert then fails instead of hanging.
            for (int i = 0; i < 60 && Screen("command") != "> kk"; i++)
                _game.Tick();
            KeyInput.Release(Keys.K);
            Assert.Equal("> kk", Screen("command"));
            Assert.True(held.Elapsed.TotalSeconds >= 0.4);
            // Two Backs erase "kk" before the console closes, so the command line is empty again.
            KeyInput.Press(_game, Keys.Back, Keys.Back, Keys.OemTilde);
        }

        [Fact]
        public void ABarRunsBothCommands()
        {
            DevConsole.IsGodMode = false;
            // The bar splits the line into two commands that run in order. Starting from false,
            // the first output lands in history8 and the second, newest one in history9.
            Console.ExecuteCommand("god | god");
            Assert.Equal("Player is in GOD mode.", Screen("history8"));
            Assert.Equal("Player is NOT in GOD mode.", Last);
        }

        // S6
        [Fact]
        public void QuitAndExitEndTheGame()
        {
            int exits = 0;
            EventHandler<ExitingEventArgs> count = (s, e) => exits++;
            // Counts Exiting events without cancelling them. The handler is detached before the
            // asserts.
            Game.Instance.Exiting += count;
            Console.ExecuteCommand("quit");
            // The tick after each command gives the game a frame to act on the exit request and
            // raise Exiting.
            _game.Tick();
            Console.ExecuteCommand("exit");
            _game.Tick();
            Game.Instance.Exiting -= count;
            Assert.Equal(2, exits);
            Assert.Equal("QUITTING...", Last);
        }

        [Fact]
        public void HelpDescribesACommand()
        {
            // Without an argument, help fails and then prints its own usage, which gives an error
            // line followed by the usage line.
            Console.ExecuteCommand("help");
            Assert.Equal("ERROR: help failed.", Screen("history8"));
            Assert.Equal("help: Gives usage information for any command. USAGE: help <command>", Last);
            Console.ExecuteCommand("help bind");
            Assert.Equal("bind: Binds keys to console commands. USAGE: bind <key> <command>", Last);
        }

        private class Leaf : ICommandListener
        {
            public string Heard;
            /// <summary>
            /// The argument after the listener's own keyword is recorded. In the nested call below,
            /// startArgument points at "leaf", so Heard becomes "hi".
            /// </summary>
            public bool OnCommand(string[] arguments, int startArgument) { Heard = arguments[startArgument + 1]; return true; }
            public string GetDescription() { return "Leaf."; }
            public string GetUsage() { return "<word>"; }
        }

        [Fact]
        public void NestedProcessorsRunTheirCommandsOrShowTheirHelp()
        {
            Leaf leaf = new Leaf();
            CommandProcessor inner = new CommandProcessor("inner");
            inner.AddCommandListener("leaf", leaf);
            CommandProcessor outer = new CommandProcessor("outer");
            outer.AddCommandListener("inner", inner);
            CommandProcessor root = new CommandProcessor(null);
            root.AddCommandListener("outer", outer);

            // The root processor passes the words down one level per keyword: "outer", then
            // "inner", then "leaf" with "hi" left over.
            Assert.True(root.OnCommand(new[] { "outer", "inner", "leaf", "hi" }));
            Assert.Equal("hi", leaf.Heard);

            // a processor's keyword alone: its failure and its help, no exception
            Assert.False(root.OnCommand(new[] { "outer", "inner" }));
            // Usage is built from the keyword and the leaf's usage wrapped in angle brackets. The
            // leaf's description is empty here, which leaves two spaces after the colon.
            Assert.Equal("inner:  USAGE: inner <<word>>", Screen("history7"));
            Assert.Equal("ERROR: outer failed.", Screen("history8"));
            Assert.Equal("inner:  USAGE: inner <<word>>", Last);
        }

        [Fact]
        public void ExecRunsAFileUpToItsFirstBlankLine()
        {
            bool god = DevConsole.IsGodMode;
            // Two "god" lines flip god mode and flip it back, so it ends unchanged. If the third
            // "god" after the blank line ran, the value would differ and the assert would fail.
            File.WriteAllText("s6exec.txt", "god\ngod\n\ngod\n");
            Console.ExecuteCommand("exec s6exec.txt");
            File.Delete("s6exec.txt");
            Assert.Equal(god, DevConsole.IsGodMode);

            // The file was deleted, so the second exec reaches the error path and logs the
            // exception.
            Console.ExecuteCommand("exec s6exec.txt");
            Assert.StartsWith("ERROR: DevConsole.ExecuteFile( 's6exec.txt' ) failed with exception:", Last);
        }

        [Fact]
        public void ToggleLogShowsAndHidesTheHistory()
        {
            Console.ExecuteCommand("togglelog");
            Assert.True(DevConsole.IsLogVisible);
            Assert.Equal("togglelog: now showing log.", Last);
            Console.ExecuteCommand("togglelog");
            Assert.False(DevConsole.IsLogVisible);
        }

        [Fact]
        public void BoundKeysFireWhileTheConsoleIsClosed()
        {
            bool god = DevConsole.IsGodMode;
            // A plain key name binds to the press and a leading minus binds to the release.
            // Holding F9 flips god mode and releasing it flips it back.
            Console.ExecuteCommand("bind F9 god");
            Console.ExecuteCommand("bind -F9 god");
            KeyInput.Hold(Keys.F9);
            _game.Tick();
            Assert.NotEqual(god, DevConsole.IsGodMode);
            KeyInput.Release(Keys.F9);
            _game.Tick();
            Assert.Equal(god, DevConsole.IsGodMode);

            // Lower-case "-f9" still removes the release binding, so key names are matched without
            // regard to case.
            Console.ExecuteCommand("unbind -f9");
            Console.ExecuteCommand("bind F9 god"); // a second binding of a key runs after the first
            // Both press bindings of F9 run, which flips god mode twice and leaves it where it
            // started.
            KeyInput.Press(_game, Keys.F9);
            Assert.Equal(god, DevConsole.IsGodMode);
            Console.ExecuteCommand("unbind f9");
        }

        [Fact]
        public void BoundPadButtonsFireFromMonoGamesStateText()
        {
            bool god = DevConsole.IsGodMode;
            // Calls the console's private pad-binding method directly by reflection, with the same
            // kind of text its input update passes. No gamepad is needed.
            MethodInfo trigger = typeof(DevConsole).GetMethod("TriggerXBoxControlBinding", BindingFlags.Instance | BindingFlags.NonPublic);
            Console.ExecuteCommand("bind shoulder_left god");
            Console.ExecuteCommand("bind dpad_up god");
            // UpdateInput hands over the ToString() of the pad's buttons and D-pad.
            trigger.Invoke(Console, new object[] { new GamePadButtons(Buttons.LeftShoulder).ToString() });
            Assert.NotEqual(god, DevConsole.IsGodMode);
            // The D-pad text with Up pressed fires the dpad_up binding, the second flip, which
            // brings god mode back to its starting value.
            trigger.Invoke(Console, new object[] { new GamePadDPad(ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released).ToString() });
            Assert.Equal(god, DevConsole.IsGodMode);
            Console.ExecuteCommand("unbind shoulder_left");
            Console.ExecuteCommand("unbind dpad_up");
        }

        private class Listener : IEvent_ListenerComponent
        {
            public List<string> Heard = new List<string>();
            /// <summary>
            /// Records every event handed to it. The test below counts how many start with "s6" to
            /// see whether the permanent event stops.
            /// </summary>
            public void RespondToEvents(Queue<string> raisedEvents) { Heard.AddRange(raisedEvents); }
            public string[] GetRespondingEvents() { return new string[0]; }
        }

        [Fact]
        public void EventPostsOneOffAndPermanentEvents()
        {
            Listener listener = new Listener();
            Game.Instance.EventManager.RegisterListener(listener);
            Console.ExecuteCommand("event s6once");
            Console.ExecuteCommand("event s6perm perm");
            // Two ticks deliver the one-off event once and the permanent one again on each tick.
            _game.Tick(2);
            Console.ExecuteCommand("event s6perm killperm");
            // Snapshot taken right after killperm. One more tick must add no "s6" events if the
            // kill took effect.
            int heard = listener.Heard.FindAll(e => e.StartsWith("s6")).Count;
            _game.Tick();
            // "event" with no name fails and logs an error. The listener is removed before the
            // asserts so it never outlives this test.
            Console.ExecuteCommand("event");
            Game.Instance.EventManager.UnregisterListener(listener);
            Assert.Single(listener.Heard.FindAll(e => e == "s6once"));
            Assert.True(listener.Heard.FindAll(e => e == "s6perm").Count >= 2);
            Assert.Equal(heard, listener.Heard.FindAll(e => e.StartsWith("s6")).Count);
            Assert.Equal("ERROR: event failed.", Screen("history8"));
        }

        [Fact]
        public void SafeFrameTogglesTheCanvasSafeFrame()
        {
            Console.ExecuteCommand("safeframe");
            Assert.Equal(GUICanvas.SafeAreas.SafeFrame, GUICanvas.Instance.SafeAreaRendering);
            Console.ExecuteCommand("safeframe");
            Assert.Equal(GUICanvas.SafeAreas.None, GUICanvas.Instance.SafeAreaRendering);
        }

        [Fact]
        public void FpsMemAndDevToggleOneDevModeComponent()
        {
            // The first "fps" creates the shared component. The tick lets it attach its readout
            // GUI to the canvas.
            Console.ExecuteCommand("fps");
            DevModeComponent dev = DevConsole.DevModeComponentObject;
            _game.Tick();
            Assert.Same(GUICanvas.Instance, dev.GUI.Folder);
            Assert.Equal("Development mode (FPS/Memory/Safeframe) display has been ENABLED.", Last);
            // Five toggles starting from enabled give an odd count, so the display ends disabled.
            // The same component is reused rather than created again.
            Console.ExecuteCommand("mem | memory | dev | devmode | fps");
            Assert.Same(dev, DevConsole.DevModeComponentObject);
            Assert.Equal("Development mode (FPS/Memory/Safeframe) display has been DISABLED.", Last);
            _game.Tick();
            // The static reference is removed and cleared so later tests, such as the
            // DevModeComponent one, start without it.
            TorqueObjectDatabase.Instance.Unregister(dev.Owner);
            DevConsole.DevModeComponentObject = null;
        }

        [Fact]
        public void LoadGoesThroughTheScreenManagerToTheNextScene()
        {
            // The name given gets ".txscene" appended when the file is looked up.
            Console.ExecuteCommand("load s6nowhere");
            Assert.Equal("ERROR: Could not load 's6nowhere.txscene'.  The scene file could not be found.", Last);

            Directory.CreateDirectory("data/levels");
            File.WriteAllText("data/levels/s6level.txscene", "");
            T2DSceneObject old = _game.Place<T2DSceneObject>("s6old", Vector2.Zero);
            // A fade of zero length lets the switch and fade finish within the three ticks, so
            // FadeAlpha is back to 0 when checked.
            Game.Instance.GUIScreenMgr.FadeInDuration = 0;
            Console.ExecuteCommand("loadscene s6level");
            _game.Tick(3);
            File.Delete("data/levels/s6level.txscene");
            Assert.False(old.IsRegistered);
            // The logged path joins folder and file with backslashes.
            Assert.Contains("Loading new scene data\\levels\\s6level.txscene", StartTests.ReadLog());
            Assert.Equal(0, Game.Instance.FadeAlpha);
        }

        [Fact]
        public void KillDeletesANamedObject()
        {
            T2DSceneObject victim = _game.Place<T2DSceneObject>("s6victim", Vector2.Zero);
            Console.ExecuteCommand("kill s6victim");
            // The tick lets the deletion take effect before IsRegistered is read.
            _game.Tick();
            Assert.False(victim.IsRegistered);
            Console.ExecuteCommand("kill s6victim");
            Assert.Equal("ERROR: Could not find scene object 's6victim'.", Last);
        }

        [Fact]
        public void GodTogglesGodMode()
        {
            bool god = DevConsole.IsGodMode;
            Console.ExecuteCommand("god");
            Assert.NotEqual(god, DevConsole.IsGodMode);
            Console.ExecuteCommand("god");
            Assert.Equal(god, DevConsole.IsGodMode);
        }

        [Fact]
        public void AnUnknownWordLogsAnError()
        {
            Console.ExecuteCommand("s6xyzzy now");
            Assert.Equal("ERROR: Invalid argument 's6xyzzy'", Last);
        }

        // S7
        [Fact]
        public void LogLinesGoToTheHistoryTheColouredFileAndStdout()
        {
            TextWriter stdout = System.Console.Out;
            StringWriter echo = new StringWriter();
            // Standard output is captured only around the three log calls and restored before
            // anything else runs.
            System.Console.SetOut(echo);
            DevConsole.Log("s7 plain");
            DevConsole.Warning("s7 warn");
            DevConsole.Error("s7 bad");
            System.Console.SetOut(stdout);
            // Logging is switched back on right after, so later tests still log even if an assert
            // below fails.
            Console.IsLoggingEnabled = false; // what DisableLog "true" sets in BeginRun
            DevConsole.Log("s7 dropped");
            Console.IsLoggingEnabled = true;

            Assert.Equal("ERROR: s7 bad", Last);
            Assert.Contains("s7 plain", echo.ToString());
            string log = StartTests.ReadLog();
            // Each level is written to the log file as an HTML div with its own colour, and
            // warnings and errors get a prefix.
            Assert.Contains("<div class='history' style='color: #FFFFFF'>s7 plain</div>", log);
            Assert.Contains("<div class='history' style='color: #FFA500'>WARNING: s7 warn</div>", log);
            Assert.Contains("<div class='history' style='color: #FF0000'>ERROR: s7 bad</div>", log);
            Assert.DoesNotContain("s7 dropped", log);
        }

        // S8
        [Fact]
        public void DevModeComponentShowsReadoutsEverySixtyTicks()
        {
            DevModeComponent dev = new DevModeComponent();
            dev.IsDevMode = true;
            dev.ShowFPS = true;
            dev.ShowMemory = true;
            dev.ShowSafeAreas = true;
            // Setting WindowSize resizes the readout GUI, as the next assert checks.
            dev.WindowSize = new Vector2(700, 600);
            Assert.Equal(new GarageGames.Torque.MathUtil.SizeF(700, 600), dev.GUI.Size);
            TorqueObject owner = new TorqueObject();
            owner.Components.AddComponent(dev);
            TorqueObjectDatabase.Instance.Register(owner);
            // Sixty ticks give the component one full refresh, so the FPS and memory texts have
            // been filled in.
            _game.Tick(60);

            Assert.Matches(@"^FPS: \d+ \(\d+ avg\)$", Readouts(dev)[0]);
            Assert.Matches(@"^UsedMem: \d+kb \(\d+kb, \d+kb\)$", Readouts(dev)[1]);
            Assert.Equal(GUICanvas.SafeAreas.All, GUICanvas.Instance.SafeAreaRendering);

            dev.IsDevMode = false;
            _game.Tick();
            TorqueObjectDatabase.Instance.Unregister(owner);
            DevConsole.DevModeComponentObject = null;
            // With dev mode off, the FPS readout is empty and safe-area drawing goes back to None.
            Assert.Equal("", Readouts(dev)[0]);
            Assert.Equal(GUICanvas.SafeAreas.None, GUICanvas.Instance.SafeAreaRendering);
        }

        private static List<string> Readouts(DevModeComponent dev)
        {
            // Every child of the readout GUI is cast to GUIText. Index 0 is the FPS line and index
            // 1 is the memory line.
            List<string> texts = new List<string>();
            foreach (TorqueObject text in dev.GUI)
                texts.Add(((GUIText)text).Text);
            return texts;
        }
    }
}
