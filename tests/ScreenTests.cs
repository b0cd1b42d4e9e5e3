/*
 * Checks the screen manager's fades, scene changes and menu buttons, driving them through the
 * shared GameFixture with the Host and KeyInput helpers. Each test writes a scene file with
 * Host.SceneFile, starts a screen or button that leads to that scene, then ticks until the fades
 * settle. FinishLoading waits for the load message in the log and for fading to stop, checks that
 * the fade alpha is back at 0 and deletes the file. The tests treat FadeAlpha 255 as fully covered
 * and 0 as clear.
 */
using System.IO;
using Xunit;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GarageGames.Torque.Core;
using GarageGames.Torque.Materials;
using GarageGames.Torque.Materials.DXEffects;
using GarageGames.Torque.T2D;

namespace PlatformerStarter.Tests
{
    [Collection("Game")]
    public class ScreenTests
    {
        private readonly GameFixture _game;
        /// <summary>
        /// The manager is a single shared instance, so a fade left running by one test would show
        /// in the next; each test waits for fading to end.
        /// </summary>
        private readonly GUIScreenMgr _screens = GUIScreenMgr.Instance;

        public ScreenTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>Ticks until the named scene has loaded and faded in, then deletes its file.</summary>
        private void FinishLoading(string file)
        {
            // The log message carries only the file name, so the directory is stripped before
            // comparing.
            Host.TickUntil(_game, () => Host.Logged("Loading new scene data\\levels\\" + Path.GetFileName(file)));
            Host.TickUntil(_game, () => !_screens.IsFading());
            Assert.Equal(0, Game.Instance.FadeAlpha);
            File.Delete(file);
        }

        [Fact]
        public void BeginSceneFadesInHoldsFadesOutSavesAndLoadsTheNextScene()
        {
            string file = Host.SceneFile("hscreen1");
            // The placed player's 5 lives are expected to be saved as "player-lives" when the
            // scene ends and the player is gone.
            Host.PlacePlayer(_game).Lives = 5;
            _screens.BeginScene("hscreen1.txscene", 0.2f, 0.1f, 0.1f, false);  // the extension is dropped
            Assert.Equal(255, Game.Instance.FadeAlpha);
            Host.TickUntil(_game, () => !_screens.IsFading());
            Assert.Equal(0, Game.Instance.FadeAlpha);
            _game.Tick(3);
            Assert.False(_screens.IsFading());  // holding

            // Waits for the fade-out to begin after the hold, then for the player actor to
            // disappear as the scene is torn down.
            Host.TickUntil(_game, () => Game.Instance.FadeAlpha > 0);
            Host.TickUntil(_game, () => Game.Instance.GetPlayerActor(false) == null);
            Assert.Equal(5, Game.Instance.PersistenceManager.GetIntValue("player-lives"));
            FinishLoading(file);
            Host.Remove();
        }

        [Fact]
        public void StartNextSceneFadesTheNextSceneIn()
        {
            string file = Host.SceneFile("hscreen2");
            Actor_PlayerComponent mel = Host.PlacePlayer(_game);
            mel.StartNextScene("hscreen2", 1f, 0.1f);
            Host.TickUntil(_game, () => Game.Instance.GetPlayerActor(false) == null);
            // One tick after the player is gone, the fade-in should be under way but not yet
            // complete.
            _game.Tick();
            Assert.InRange(Game.Instance.FadeAlpha, 1, 254);  // fading in over a second
            FinishLoading(file);
            Host.Remove();
        }

        private GUIScreenMgrComponent Screen(string next, float duration)
        {
            GUIScreenMgrComponent screen = new GUIScreenMgrComponent();
            screen.Duration = duration;
            screen.FadeInDuration = 0.1f;
            screen.FadeOutDuration = 0.1f;
            if (next != null)
                screen.NextScene.Add(new GUIScreenMgrComponent.stringList { NextScene = next });
            return screen;
        }

        [Fact]
        public void SplashScreenSkipsOnTheKeyAndSetsThePauseImage()
        {
            string file = Host.SceneFile("hsplash");
            RenderMaterial pause = new DefaultEffect();
            GUIScreenMgrComponent splash = Screen("hsplash", 60);
            splash.AllowSkipping = true;
            splash.PauseScreenMaterial = pause;
            T2DStaticSprite o = _game.Place<T2DStaticSprite>("splash", Vector2.Zero, splash);
            // Placing the splash sets the game's pause-screen material straight away; it is reset
            // to null at the end so later tests start without it.
            Assert.Same(pause, Game.Instance.PauseScreenMaterial);
            Host.TickUntil(_game, () => !_screens.IsFading());

            // With AllowSkipping, Enter ends the 60-second screen at once and starts the fade-out.
            KeyInput.Press(_game, Keys.Enter);
            Assert.True(_screens.IsFading());
            FinishLoading(file);
            Assert.False(o.IsRegistered);
            Game.Instance.PauseScreenMaterial = null;
        }

        [Fact]
        public void ScreenEndsOnItsEvent()
        {
            string file = Host.SceneFile("hevent");
            GUIScreenMgrComponent screen = Screen("hevent", 60);
            // The 60-second duration cannot run out during the test, so only the posted event can
            // end the screen.
            screen.Events.Add("hudLeave");
            _game.Place<T2DStaticSprite>("screen", Vector2.Zero, screen);
            Host.TickUntil(_game, () => !_screens.IsFading());
            Game.Instance.EventManager.PostEvent("hudLeave");
            FinishLoading(file);
        }

        [Fact]
        public void ScreenWithoutASceneWarnsAndStays()
        {
            T2DStaticSprite o = _game.Place<T2DStaticSprite>("screen", Vector2.Zero, Screen(null, 0.1f));
            Assert.True(Host.Logged("No scene associated with this GUIScreenMgrComponent!"));
            // With no NextScene the screen only logs a warning: 30 frames later, well past its 0.1
            // duration, there is still no fade and the object stays registered.
            _game.Tick(30);
            Assert.False(_screens.IsFading());
            Assert.Equal(0, Game.Instance.FadeAlpha);
            Assert.True(o.IsRegistered);
            Host.Remove(o);
        }

        [Fact]
        public void MenuButtonsGoInScreenOrderShowTheirStateAndClick()
        {
            string file = Host.SceneFile("hmenu");
            RenderMaterial idle = new DefaultEffect(), lit = new DefaultEffect(), pressed = new DefaultEffect();
            // a scene builds every button before registering them
            T2DStaticSprite[] buttons = new T2DStaticSprite[3];
            for (int i = 0; i < 3; i++)
            {
                GUIScreenBtnComponent button = new GUIScreenBtnComponent();
                button.OnSelect = lit;
                button.OnClick = pressed;
                // Only the third button leads to a scene; the second also resets the player, which
                // the test observes as the persistence manager being emptied.
                button.NextScene.Add(new GUIScreenBtnComponent.stringList { NextScene = i == 2 ? "hmenu" : null });
                button.ResetPlayer = i == 1;
                buttons[i] = new T2DStaticSprite();
                buttons[i].Material = idle;
                buttons[i].Position = new Vector2(0, 10 * i - 10);
                buttons[i].Components.AddComponent(button);
            }
            T2DAnimatedSprite animated = new T2DAnimatedSprite();  // no material to swap: not a button
            animated.Components.AddComponent(new GUIScreenBtnComponent());
            // Registered out of order, with a non-button in between; the first button selected is
            // still buttons[0], the top one at y -10, so selection follows screen position, not
            // registration.
            TorqueObjectDatabase.Instance.Register(buttons[1]);
            TorqueObjectDatabase.Instance.Register(animated);
            TorqueObjectDatabase.Instance.Register(buttons[2]);
            TorqueObjectDatabase.Instance.Register(buttons[0]);
            _game.Tick();
            Assert.Same(lit, buttons[0].Material);
            Assert.Same(idle, buttons[1].Material);

            KeyInput.Press(_game, Keys.Down);
            Assert.Same(idle, buttons[0].Material);
            Assert.Same(lit, buttons[1].Material);
            Game.Instance.PersistenceManager.SetStringValue("player-lives", "2");
            KeyInput.Press(_game, Keys.Enter);  // no scene: a warning, and the saved values go
            Assert.Same(pressed, buttons[1].Material);
            Assert.True(Host.Logged("No scene associated with this GUIScreenBtnComponent!"));
            Assert.True(Game.Instance.PersistenceManager.IsManagerEmpty());

            KeyInput.Press(_game, Keys.Up);
            KeyInput.Press(_game, Keys.Up);  // wraps round to the bottom button
            Assert.Same(pressed, buttons[2].Material);
            Assert.Same(idle, buttons[1].Material);
            KeyInput.Press(_game, Keys.Enter);
            FinishLoading(file);
            // Clicking the scene button ends the menu, and its object is unregistered once the new
            // scene has loaded.
            Assert.False(buttons[2].IsRegistered);
        }
    }
}
