using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.T2D;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.Core;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Util;
using GarageGames.Torque.XNA;
using GarageGames.Torque.Materials;
using GarageGames.Torque.Materials.DXEffects;
namespace PlatformerStarter
{
	/// <summary>
	/// Only one Game may exist: the constructor asserts this, and Instance returns that single
	/// object.
	/// </summary>
	public class Game : TorqueGame
	{
        //---------------------------------------------------------------------
        // Fields
        //---------------------------------------------------------------------

        private static TorqueGame _game = null;

        public PlatformDetails thisPlatform;

        private EventManager _eventManager = new EventManager();
        private PersistenceManager _persistenceManager = new PersistenceManager();
        private GameSettingsManager _gameSettingsManager = new GameSettingsManager();

        private Random _random = null;
        /// <summary>Number of milliseconds since the game started.</summary>
        private float totalTime = 0;
        /// <summary>Amount of time which has elapsed since the game started</summary>
        private float _gameStart = 0;
        
        /// <summary>
        /// List of the saved player in case we have multiplayer.
        /// The list should exist from scene to scene so we can save data about the player.
        /// </summary>
        private List<T2DSceneObject> _savedPlayers = new List<T2DSceneObject>();
        /// <summary>
        /// List of the players in the scene that the player can control.
        /// </summary>
        private List<TorqueObject> _players = new List<TorqueObject>();
        
        /// <summary>
        /// This will be changed upon levelLoading to true, the default game state is false since they would have HUD running when enterting lvl1.
        /// </summary>
        public bool _hudIsAlive;

        /// <summary>
        /// Sets the bounds of the HUD so that components know if they can be rendered or not.
        /// </summary>
        public HUDLoader _hudLoader = new HUDLoader();

        private DevConsole _devConsole;

        #region Music Behaviors
        /// <summary>
        /// A single space means no cue is playing. StopMusic resets the name to it, so the next
        /// PlayMusic call is not skipped as a repeat.
        /// </summary>
        protected string _currentMusicCueName = " ";
        private Cue _music;
        protected string _musicSoundGroup;
        #endregion

        /// <summary>Category for most sounds except music.</summary>
        private AudioCategory _soundEffectsCategory;

        /// <summary>Category for music sounds. This is so we can stop the ambient sound when changing levels and not also
        /// stop sound effects.</summary>
        private AudioCategory _musicCategory;

        private GUIScreenMgr _guiScreenMgr;
        private byte _fadeAlpha;
        bool _sceneLoaded = true;
        #region Pause Game Data
        bool _bGamePaused = false;
        KeyboardState _oldState;
        GamePadState _previousGamePadState;
        private RenderMaterial _pauseScreenMaterial;
        #endregion

        private float _eventTriggerTime;
        public bool RecheckInventories;

        public static Game Instance
        {
            get { return _game as Game; }
        }
        public EventManager EventManager
        {
            get { return _eventManager; }
        }
        public GameSettingsManager GameSettings
        {
            get { return _gameSettingsManager; }
        }
        public DevConsole DevConsole
        {
            get { return _devConsole; }
        }
        public Random Random
        {
            get { return _random; }
        }
        public float Time
        {
            get { return totalTime; }
        }
        public float GameStart
        {
            get { return _gameStart; }
        }
        public List<TorqueObject> Players
        {
            get { return _players; }
        }
        public List<T2DSceneObject> SavedPlayers
        {
            get { return _savedPlayers; }
        }
        public byte FadeAlpha
        {
            get { return _fadeAlpha; }
            set { _fadeAlpha = value; }
        }
        public GUIScreenMgr GUIScreenMgr
        {
            get { return _guiScreenMgr; }
            set { _guiScreenMgr = value; }
        }
        public PersistenceManager PersistenceManager
        {
            get { return _persistenceManager; }
        }
        public RenderMaterial PauseScreenMaterial
        {
            get { return _pauseScreenMaterial; }
            set { _pauseScreenMaterial = value; }
        }

        #region Music Behaviors
        /// <summary>
        /// Checks if we are playing music already, if not, play the music that was passed in.
        /// </summary>
        public void ChangeMusic(string _musicCueName)
        {
            //check if we want to change music
            if (_musicCueName != _currentMusicCueName)
            {
                // StopMusic must run first. It clears _currentMusicCueName, and PlayMusic returns
                // early when the name matches.
                StopMusic();
                PlayMusic(_musicCueName);
            }
        }

        public void StopMusic()
        {
            try
            {
                if (_music != null)
                    _music.Stop(AudioStopOptions.AsAuthored);
            }
            catch (Exception ex)
            {
                DevConsole.Error("Tried to stop current music: " + _currentMusicCueName + ". Check your Music_TriggerComponents for valid file names." + ex.Message);
            }
            // The name is reset even when Stop throws, so the next PlayMusic still starts the new
            // cue.
            _currentMusicCueName = " ";
        }

        public void PlayMusic(string _musicCueName)
        {
            if (_currentMusicCueName == _musicCueName)
                return;
            
            _currentMusicCueName = _musicCueName;
            _music = SoundManager.Instance.PlaySound(_musicSoundGroup, _musicCueName);
        }
        #endregion

        /// <summary>
        /// Fetches the actor the player has control over. If no players exist, returns null.
        /// </summary>
        /// <param name="iPlayer">The player's index. For now we only deal with players 0-3.</param>
        /// <returns></returns>
        public T2DSceneObject GetPlayerActor(bool savedPlayer)
        {
            return GetPlayerActor(0, savedPlayer);
        }
        public T2DSceneObject GetPlayerActor(int iPlayer, bool savedPlayer)
        {
            // An index outside SavedPlayers, for example any index of an empty list, yields null.
            if (iPlayer >= SavedPlayers.Count || iPlayer < 0)
                return null;

            if (savedPlayer)
                return SavedPlayers[iPlayer];

            // With savedPlayer false, the saved entry's ObjectId is looked up in the object
            // database. The 'as' cast gives null if the result is not a T2DSceneObject.
            return TorqueObjectDatabase.Instance.FindObject(this.SavedPlayers[iPlayer].ObjectId) as T2DSceneObject;
        }
        
        /// <summary>
        /// Fectches the inventory of the player the user has control over. If no player, returns null.
        /// </summary>
        /// <param name="iPlayer">The player's index. For now we only deal with players 0-3</param>
        /// <returns></returns>
        public Inventory_Manager GetPlayerInventory(bool savedPlayer)
        {
            return this.GetPlayerInventory(0, savedPlayer);
        }
        public Inventory_Manager GetPlayerInventory(int iPlayer, bool savedPlayer)
        {
            if (iPlayer >= SavedPlayers.Count || iPlayer < 0)
                return null;

            // This reads the live or saved actor, depending on savedPlayer.
            Inventory_Manager tempInventory = this.GetPlayerActor(iPlayer, savedPlayer).Components.FindComponent<Inventory_Manager>();
            if (tempInventory == null) { return null; }
            return tempInventory;
        }

        public void SetPlayerActor(T2DSceneObject player)
        {
            if (player == null)
                return;
            SetPlayerActor(player, 0);
        }
        public void SetPlayerActor(T2DSceneObject player, int iPlayer)
        {
            if (player == null || iPlayer < 0)
                return;


            //if we already have a saved player, replace it
            if (SavedPlayers.Count != 0)
            {
                if(iPlayer < SavedPlayers.Count)
                    SavedPlayers[iPlayer] = player;
                else
                    SavedPlayers.Add(player);
            }
            else //add the player to start the list
            {
                SavedPlayers.Add(player);
            }

            // in case this is a "late" assignment which happens during scene transitions
            // the actor is not yet loaded so this information will be lost unless we refresh it now
            if (_sceneLoaded == false)
                LoadForLevelTransition();
        }

        /// <summary>
        /// Saves user data. Should always be called before a loadLevel event.
        /// </summary>
        public void SaveForLevelTransition()
        {
            // Listeners are cleared before anything is saved, so handlers from the scene being
            // left receive no more events.
            Instance.EventManager.ClearAllListeners();

            if (GetPlayerActor(false) != null) // if it's not null, we have a player on the scene we are leaving
            {
                // This refreshes slot 0 with the live actor, so the saved entry points at the
                // current object.
                this.SetPlayerActor(this.GetPlayerActor(false));
                Actor_PlayerComponent tempPlayerComp = this.GetPlayerActor(false).Components.FindComponent<Actor_PlayerComponent>();
                // Returning here leaves _sceneLoaded unchanged and skips saving the level time and
                // inventory.
                if (tempPlayerComp == null) { return; }

                this.PersistenceManager.SetStringValue("player-health", tempPlayerComp.Health.ToString());
                this.PersistenceManager.SetStringValue("player-armor", tempPlayerComp.Armor.ToString());
                this.PersistenceManager.SetStringValue("player-lives", tempPlayerComp.Lives.ToString());

                TorqueComponent toHUDComp;
                // Only the first HUD_Timer with TimerCarriesOver set stores its current time. The
                // others are ignored.
                foreach (TorqueObject obj in TorqueObjectDatabase.Instance.CurrentFolder)
                {
                    //care to have hudtimerstuff first if it exists.
                    toHUDComp = obj.Components.FindComponent<HUD_Timer>();
                    if (toHUDComp != null && (toHUDComp as HUD_Timer).TimerCarriesOver)
                    {
                        this.PersistenceManager.SetStringValue("leveltime", (toHUDComp as HUD_Timer).CurrentTime.ToString());
                        break;
                    }
                }

               

                // transfer inventory, de data is stored in the base class with these arrays
                Inventory_Manager inventory;
                if (GetPlayerInventory(false) != null)
                {
                    inventory = this.GetPlayerInventory(false);
                    foreach (Inventory_Manager.InventorySlot tempInventorySlot in inventory.Inventory)
                    {
                        // Inventory values are keyed by item name, in the same key space as
                        // "player-health", "player-armor", "player-lives" and "leveltime".
                        PersistenceManager.SetStringValue(tempInventorySlot.ItemName, tempInventorySlot.CurrentValue.ToString());
                    }
                }
            }

            // A SetPlayerActor call that arrives while the next scene loads will trigger
            // LoadForLevelTransition.
            this._sceneLoaded = false;
        }

        /// <summary>
        /// Loads the PersistenceManagers data onto the player.
        /// </summary>
        public void LoadForLevelTransition()
        {
            //load player stuff we want to keep between levels here
            if (GetPlayerActor(true) != null) // if it's not null, we have a player on the scene we are leaving
            {
                // An empty store, for example before any save, leaves the actor's values as they
                // were loaded.
                if (PersistenceManager.IsManagerEmpty() == false)
                {
                    // The check above uses the saved entry, but the values are applied to the live
                    // actor. That actor must have an Actor_PlayerComponent and an
                    // Inventory_Manager.
                    Actor_PlayerComponent tempPlayerComp = this.GetPlayerActor(false).Components.FindComponent<Actor_PlayerComponent>();
                    tempPlayerComp.SetHealth(PersistenceManager.GetFloatValue("player-health"));
                    tempPlayerComp.Armor = PersistenceManager.GetFloatValue("player-armor");
                    tempPlayerComp.Lives = PersistenceManager.GetIntValue("player-lives");

                    Inventory_Manager _playerInventory = this.GetPlayerInventory(false);

                    foreach(Inventory_Manager.InventorySlot _iSlot in _playerInventory.Inventory)
                    {
                        // Every slot is overwritten from the store, keyed by ItemName, the same
                        // key SaveForLevelTransition wrote.
                        _iSlot.CurrentValue = this.PersistenceManager.GetFloatValue(_iSlot.ItemName);
                    }
                }
            }
            this._sceneLoaded = true;
        }

        public void BeginLevelEvent()
        {
            DevConsole.Log("Starting BeginLevelEvent");
            TorqueComponent toHUDComp;
            foreach (TorqueObject obj in TorqueObjectDatabase.Instance.CurrentFolder)
            {
                toHUDComp = obj.Components.FindComponent<HUD_Timer>();
                if (toHUDComp != null && (toHUDComp as HUD_Timer).TimerCarriesOver)
                {
                    // The carrying timer's StartTime is stored under "leveltime" before
                    // "#beginLevel" is posted.
                    this.PersistenceManager.SetStringValue("leveltime", (toHUDComp as HUD_Timer).StartTime.ToString());
                    break;
                }
            }
            EventManager.PostEvent("#beginLevel");
        }

        //---------------------------------------------------------------------
        // TorqueGame Methods
        //---------------------------------------------------------------------

		public Game()
		{
            // Allow only one game
            Assert.Fatal( _game == null, "doh" );
            _game = this;

            _random = new Random();
            thisPlatform = new PlatformDetails(Instance);

		}

        protected override void SetupEngineComponent()
        {
            base.SetupEngineComponent();

            //include the platformer framework
            _engineComponent.RegisterAssembly(typeof(PlatformerData).Assembly);
        }

        protected override void Update(GameTime gameTime)
        {

            // If console is up, only process the console.
            if (DevConsole.IsProcessingInput)
            {
                // While the console takes input, nothing else updates: game time, the GUI screens
                // and pause handling all stay frozen.
                DevConsole.Update(false);
            }
            else
            {
                #region Freeze Game if Pause State
                if (GamePaused() == false)
                {
                    base.Update(gameTime);
                    DevConsole.Update(true);
                    //Control the HUD/GUI Systems
                    GUIScreenMgr.Update();
                    // The whole elapsed time in milliseconds, fractions included: about 16.67 per
                    // frame at the fixed step.
                    totalTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                }
                #endregion
            }

            // The fixed time step is forced back on every frame.
            if (!IsFixedTimeStep)
                IsFixedTimeStep = true;

        }

        protected override void EndDraw()
        {
            // The fade is drawn first, so the pause image appears on top of the dimmed scene.
            ApplyFade();
            if (_bGamePaused)
            {
                DrawPauseScreen();
            }
            base.EndDraw();
        }
        private void ApplyFade()
        {
            if (FadeAlpha != 0)
            {
                Color fadeColor = new Color((byte)0, (byte)0, (byte)0, FadeAlpha);
                Rectangle screen = thisPlatform.Screen;

                DrawUtil.RectFill(new Vector2(screen.Left, screen.Top), new Vector2(
                    Instance.thisPlatform.Screen.Right, Instance.thisPlatform.Screen.Bottom), fadeColor);
            }
        }

        private void DrawPauseScreen()
        {
            DefaultEffect tempMaterial = PauseScreenMaterial as DefaultEffect;

            // With no pause material set, pausing only dims the screen.
            if (tempMaterial == null) { return; }

            Texture2D tempTexture = tempMaterial.Texture.Instance as Texture2D;

            // This centres the texture. A 1280-pixel viewport and a 400-pixel texture give x =
            // 440. The subtraction and halving use integers before the conversion to float.
            float x = (this.GraphicsDeviceManager.GraphicsDevice.Viewport.Width - tempTexture.Width) / 2;
            float y = (GraphicsDeviceManager.GraphicsDevice.Viewport.Height - tempTexture.Height) / 2;

            DrawUtil.Bitmap(PauseScreenMaterial, new Vector2(x, y), BitmapFlip.None);
        }

        protected override void BeginRun()
		{
            base.BeginRun();

            // The console is created first because everything later in this method logs through
            // DevConsole.
            _devConsole = new DevConsole(GameSettings.GetStringValue("LogFile"),
                GameSettings.GetStringValue("EchoLogToDebugger") == "true", GameSettings.GetStringValue("ExecFile"));

            string startLevelString = GameSettings.GetStringValue("StartLevel");
            _guiScreenMgr = new GUIScreenMgr();



            // The start level loads before the scene view becomes the canvas content.
            Instance.SceneLoader.Load("data\\levels\\" + startLevelString);
            GUIStyle sceneStyle = new GUIStyle();
            GUISceneview scene = new GUISceneview();
            scene.Name = "PlayScreen";
            scene.Style = sceneStyle;
            GUICanvas.Instance.SetContentControl(scene);

            if (GameSettings.GetStringValue("DisableLog") == "true")
            {
                _devConsole.IsLoggingEnabled = false;
            }

            if (GameSettings.GetStringValue("DisableConsole") == "true")
            {
                _devConsole.IsConsoleEnabled = false;
            }

            //initialize the music and sounds
            DevConsole.Log("Initializing sounds");
            // This must be registered before any PlayMusic call, which plays cues from
            // _musicSoundGroup.
            SoundManager.Instance.RegisterSoundGroup("data\\sounds\\music");
            SoundManager.Instance.RegisterSoundGroup("data\\sounds\\general");
            _soundEffectsCategory = Engine.SFXDevice.GetCategory("Default");
            _musicCategory = Engine.SFXDevice.GetCategory("Music");
            _musicSoundGroup = "data\\sounds\\music";

            _hudLoader.LoadHUDScene(Instance.GameSettings.GetStringValue("HUDFilename"));
            _hudLoader.MountHUDToCamera();
            // The HUD is loaded and mounted but starts hidden.
            _hudLoader.HUDIsActive(false);
            _hudIsAlive = false; //is set by listener in HUD_Timer
            //since we are not yet set in the static timer, we set it to the game's time
            _gameStart = Time;
            DevConsole.Log("BeginRun() finished. Starting game.");

            //post the game's start event
            BeginLevelEvent();
        }
        #region PauseFunction
        private bool GamePaused()
        {
            //Get the Current Keyboard/GamePad States
            #region Obtain KB/GP States
            KeyboardState keyboardState = Keyboard.GetState();
            GamePadState gamepadState = GamePad.GetState(PlayerIndex.One);
            #endregion

            // With no live player actor, the game never pauses. This return also skips saving the
            // key state and setting FadeAlpha.
            if (Game.Instance.GetPlayerActor(false) == null)
            {
                
                return false;
            }
                
            #region Check for User Wanting Pause/Start
            if(keyboardState.IsKeyDown(Keys.Escape) == false)
            {
                // Pause toggles on the release of Escape: down last frame and up now.
                if(_oldState.IsKeyDown(Keys.Escape))
                {
                    _bGamePaused = !_bGamePaused;
                }
                else if(gamepadState.IsConnected == true)
                {
                    //check states
                    if(gamepadState.PacketNumber != _previousGamePadState.PacketNumber)//this means the button was released and pressed
                    {
                        //check the button state
                        if (gamepadState.Buttons.Start == ButtonState.Pressed && _previousGamePadState.Buttons.Start == ButtonState.Released)
                        {
                            _bGamePaused = !_bGamePaused;
                        }
                        
                        _previousGamePadState = gamepadState;
                                                
                    }
                }
            }
            #endregion

            //Save the Last KB/GP State
            #region Save KB/GP State
            _oldState = keyboardState;
            #endregion

            #region Show Fade To Black Effect if Paused
            // An alpha of 150 out of 255 dims the screen while paused. ApplyFade skips drawing at
            // 0.
            if (_bGamePaused)
                FadeAlpha = 150;
            else
                FadeAlpha = 0;
            
            #endregion

            return _bGamePaused;
        }
        #endregion

        #region Utility

        

        public class PlatformDetails
        {
            GraphicsDeviceManager graphics;
            public float SafeFramePercent = 0.8f; // What area of the viewport is safe to draw in (to account for TVs with overscan)

            public PlatformDetails(Game game)
            {

            }

            public Rectangle Screen
            {
                get
                {
                    graphics = Game.Instance.GraphicsDeviceManager;
                    // This is rebuilt from the current viewport on each call, so it follows
                    // resolution changes.
                    return new Rectangle(graphics.GraphicsDevice.Viewport.X, graphics.GraphicsDevice.Viewport.Y, graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height);
                }
            }
            /// <summary>
            /// Get the aspect ratio of the screen (ScreenWidth/ScreenHeight in pixels)
            /// </summary>
            public float AspectRatio
            {
                get 
                {
                    T2DSceneCamera camera = T2DSceneGraph.Instance.Camera as T2DSceneCamera;
                    return camera.CameraAspectRatio; 
                }
            }

            /// <summary>
            /// Get the size of the camera screen in world coordinates.
            /// </summary>
            public Vector2 CameraScreenSize
            {
                get
                {
                    T2DSceneCamera camera = T2DSceneGraph.Instance.Camera as T2DSceneCamera;
                    return camera.Extent;
                }
            }

            /// <summary>
            /// Converts a vector coordinate from screen space to world space. Use for mouse or item positioning on screen.
            /// </summary>
            /// <param name="_inputVec">The vector to move from screen space to world space.</param>
            public Vector2 ConvertScreenToWorldCoords(Vector2 _inputVec)
            {
                Vector2 _newVec = new Vector2();
                // Screen centre plus camera units scaled to pixels. A 1280-pixel-wide screen with
                // an extent of 100 maps x = 10 to 640 + 128 = 768.
                _newVec.X = (Game.Instance.thisPlatform.Screen.Width / 2f) + (Game.Instance.thisPlatform.Screen.Width / Game.Instance.thisPlatform.CameraScreenSize.X * _inputVec.X);
                _newVec.Y = (Game.Instance.thisPlatform.Screen.Height / 2f) + (Game.Instance.thisPlatform.Screen.Height / Game.Instance.thisPlatform.CameraScreenSize.Y * _inputVec.Y);

                return _newVec;
            }
            /// <summary>
            /// Converts from a world space into a screen space vector.
            /// </summary>
            /// <param name="_inputVec">The vector to process.</param>
            public Vector2 ConvertWorldToScreenCoords(Vector2 _inputVec)
            {
                Vector2 _newVec = new Vector2();

                _newVec.X = (Game.Instance.thisPlatform.Screen.Width / 2f) + (Game.Instance.thisPlatform.Screen.Width / Game.Instance.thisPlatform.CameraScreenSize.X * _inputVec.X);
                _newVec.Y = (Game.Instance.thisPlatform.Screen.Height / 2f) + (Game.Instance.thisPlatform.Screen.Height / Game.Instance.thisPlatform.CameraScreenSize.Y * _inputVec.Y);

                return _newVec;
            }
            /// <summary>
            /// Gets the center of the title safe frame.
            /// </summary>
            /// <param name="_inputVec">The position at the center of the frame</param>
            public Vector2 ConvertCoordsToSafeFrame(Vector2 _inputVec)
            {
                return _inputVec;
            }
        }
        #endregion
    }
}
