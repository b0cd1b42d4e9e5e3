using System;
using GarageGames.Torque.Core;
using GarageGames.Torque.Core.Xml;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.Sim;
using GarageGames.Torque.XNA;
using GarageGames.Torque.T2D;
using GarageGames.Torque.PlatformerFramework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Forms;
using PlatformerStarter;

namespace PlatformerStarter
{
    public partial class GUIScreenMgr
    {
        /// <summary>
        /// Set by the constructor, so it points at the most recently constructed manager; static
        /// button code reaches the manager through it.
        /// </summary>
        private static GUIScreenMgr s_instance = null;
        public static GUIScreenMgr Instance
        {
            get { return s_instance; }
        }
        // used to fade in and out graphics
        protected float _fadeOutEndTime = float.MaxValue;
        protected float _durationEndTime;
        protected float _fadeInStartTime;
        protected float _fadeOutStartTime;
        string _nextScene;
        float _duration;
        float _fadeInDuration;
        float _fadeOutDuration;
        bool _bLoadNewScene = false;
        bool _bBetweenScenes = false;
        bool _exitGame = false;

        InputMap _guiScreenMgrInputMap = new InputMap();
        InputMap _guiScreenBtnInputMap = new InputMap();

        public string NextScene
        {
            get { return _nextScene; }
            set { _nextScene = value; }
        }
        public float Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
        public float FadeInDuration
        {
            get { return _fadeInDuration; }
            set { _fadeInDuration = value; }
        }
        public float FadeOutDuration
        {
            get { return _fadeOutDuration; }
            set { _fadeOutDuration = value; }
        }

        /// <summary>
        /// Hooks the scene loader callbacks, so this must run after the game and its scene loader
        /// exist; a second instance replaces both the callbacks and Instance.
        /// </summary>
        public GUIScreenMgr()
        {
            s_instance = this;
            Game.Instance.SceneLoader.OnSceneUnloaded = OnSceneUnloaded;
            Game.Instance.SceneLoader.OnSceneLoaded = OnSceneLoaded;
            CreateInputMaps();
        }
        
        /// <summary>
        /// Runs a fixed order each frame: load a pending scene, unload once the fade-out has ended,
        /// step any fades, start the fade-out when the hold time has passed, then force black while
        /// between scenes.
        /// </summary>
        public void Update()
        {
            // Load the new scene after the fade to black is complete
            if (_bLoadNewScene)
            {
                // Cleared before the load so that a throwing load is not retried every frame.
                _bLoadNewScene = false;
                if (_exitGame)
                {
                    Game.Instance.Exit();
                    return;
                }
                else
                {
                    try
                    {
                        //first, see if the .txscene extension is at the end of the data and remove it
                        //since we already concat that part when we do the load (make sure there
                        //is a substring to extract first)
                        if (_nextScene.ToUpper().EndsWith(".TXSCENE"))
                        {
                            // Eight is the length of ".txscene", so a name like "level1.txscene"
                            // becomes "level1" before the extension is added back.
                            _nextScene = _nextScene.Substring(0, _nextScene.Length - 8);
                        }

                        DevConsole.Log("Loading new scene " + ("data\\levels\\" + _nextScene + ".txscene"));
                        Game.Instance.SceneLoader.Load("data\\levels\\" + _nextScene + ".txscene");
                    }
                    catch (Exception e)
                    {
                        e.ToString();
                        DevConsole.Error(e.ToString());
                        // Also shown in a dialog box, which blocks the game until it is dismissed.
                        MessageBox.Show(e.ToString()); // so we see the warning if the player is running with the console off
                    }
                }
            }
            // At this point the scene has been unloaded
            if (_fadeOutEndTime <= Game.Instance.Time)
            {
                DevConsole.Log("Unloading scene");
                // Saves state before the actors are deleted, while the player objects still exist.
                Game.Instance.SaveForLevelTransition();
                // clear all existing players
                foreach (TorqueObject obj in TorqueObjectDatabase.Instance.CurrentFolder)
                {
                    // Only actor objects are deleted here; everything else in the folder is left
                    // for the scene unload.
                    if (obj.TestObjectType(PlatformerData.ActorObjectType))
                        obj.MarkForDelete = true;
                }
                TorqueObjectDatabase.Instance.DeleteMarkedObjects();
                // Unloading raises OnSceneUnloaded, which resets _fadeOutEndTime to float.MaxValue
                // so this block runs only once per transition.
                Game.Instance.SceneLoader.UnloadLastScene();
            }
            if (_fadeOutStartTime != 0)
            {
                FadeOutScreen();
                T2DSceneObject player = Game.Instance.GetPlayerActor(false);
                if(player != null)
                {
                    // Stops the player sliding while the screen fades out.
                    player.Components.FindComponent<Actor_PlayerComponent>().HorizontalStop();
                }
            }
            if (_fadeInStartTime != 0)
            {
                FadeInScreen();
            }
            // Time != 0 stops the fade-out from starting before the game clock has begun; clearing
            // _duration makes this fire once per StartFade.
            if (_durationEndTime < Game.Instance.Time && _duration != 0 && Game.Instance.Time != 0)
            {
                EndFade();
                _duration = 0;
            }
            // Keep the screen black until a new scene is drawn
            if (_bBetweenScenes)
            {
                // Overrides whatever alpha the fades set this frame, until OnSceneLoaded clears
                // the flag.
                Game.Instance.FadeAlpha = 255;
            }
        }
        // Called from other methods to begin a scene change
        public void BeginScene(string nextScene, float duration, float fadeInDuration, float fadeOutDuration, bool exitGame)
        {
            _nextScene= nextScene;
            _duration = duration;
            _fadeInDuration = fadeInDuration;
            _fadeOutDuration = fadeOutDuration;
            _exitGame= exitGame;
            // Calls StartFade on the shared instance, which may not be this object if several
            // managers were created.
            Instance.StartFade();
            Game.Instance.BeginLevelEvent();
        }
        // Called from Game screen manager once a loaded scene begins
        public void StartFade()
        {
            // The extra one millisecond keeps the start time nonzero, since zero means no fade-in
            // is running.
            _fadeInStartTime = Game.Instance.Time + 1.0f;
            // Durations are in seconds and game time is in milliseconds; a 1 s fade-in with a 2 s
            // hold gives an end time 3000 ms from now.
            _durationEndTime = Game.Instance.Time + (_fadeInDuration + _duration) * 1000; // convert seconds to milliseconds
            FadeInScreen();
        }
        // This function plays the fade to black animation. It is called during the Game screen draw method
        public void EndFade()
        {
            // A fade already running is left to finish, so repeated clicks do not restart the
            // fade-out.
            if (IsFading())
                return;
            _fadeOutEndTime = Game.Instance.Time + _fadeOutDuration * 1000;
            _fadeOutStartTime = Game.Instance.Time;
            FadeOutScreen();
        }
        
        public bool IsFading()
        {
            return (_fadeOutStartTime != 0 || _fadeInStartTime != 0);
        }
        public void SetInputMap(string inputMapType)
        {
            // Popping first keeps the map from being pushed twice, so it ends up once and on top.
            if (inputMapType == "MGR")
            {
                InputManager.Instance.PopInputMap(_guiScreenMgrInputMap);
                InputManager.Instance.PushInputMap(_guiScreenMgrInputMap);
            }
            else if (inputMapType == "BTN")
            {
                InputManager.Instance.PopInputMap(_guiScreenBtnInputMap);
                InputManager.Instance.PushInputMap(_guiScreenBtnInputMap);
            }
        }
        private void OnSceneLoaded(string sceneFile, TorqueSceneData scene)
        {
            _bBetweenScenes = false;
        }
        private void OnSceneUnloaded(string sceneFile, TorqueSceneData scene)
        {
            // Resets the fade fields so the next scene starts with no fade-out pending and no
            // hold; the fade-in duration is kept for the next scene's fade-in.
            _duration = 0;
            _fadeOutDuration = 0;
            _fadeOutStartTime = 0;
            _fadeOutEndTime = float.MaxValue;
            _fadeInStartTime = 0;
            InputManager.Instance.PopInputMap(_guiScreenBtnInputMap);
            InputManager.Instance.PopInputMap(_guiScreenMgrInputMap);

            // trigger the new scene to load
            _bLoadNewScene = true;
            // Starts the fade-in timing here, with the fade-in duration the caller last set.
            StartFade();
            _bBetweenScenes = true;
        }
        private void FadeInScreen()
        {
            float time = Game.Instance.Time;
            // With a zero duration this divides by zero; the result is infinity or NaN, not an
            // exception. The start lies a millisecond ahead, so the first ratio is held at 0
            // (black) rather than going negative and wrapping the alpha byte to 1.
            float ratio= Math.Max(0f, (time-_fadeInStartTime) / (1000.0f * _fadeInDuration));
            if (ratio > 1)
            {
                Game.Instance.FadeAlpha = 0;
                _fadeInStartTime = 0;
                return;
            }
            
            // Alpha goes from 255 down toward 0; halfway through, ratio 0.5 gives 128.
            Game.Instance.FadeAlpha = (byte)(255 - (ratio * 255));
        }

        private void FadeOutScreen()
        {
            float time = Game.Instance.Time;
            float ratio = ((time - _fadeOutStartTime) / (1000.0f * _fadeOutDuration));
            if (ratio > 1)
            {
                // Alpha is set to 0 once the fade-out passes its end, not left at 255; the
                // between-scenes flag keeps the screen black after that.
                Game.Instance.FadeAlpha = 0;
                _fadeOutStartTime = 0;
                return;
            }
            // Alpha goes from 0 up toward 255 as the fade-out proceeds.
            Game.Instance.FadeAlpha = (byte)(ratio * 255);
        }
    }
}
