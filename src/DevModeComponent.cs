/*
 * Shows a developer overlay with frame rate and memory statistics and switches the canvas's
 * safe-area rendering, driven by Torque's tick loop. The constructor builds a window control
 * holding the text lines and adds a Framerate game component. Registering the component adds its
 * tick callback, places the text lines near the screen's right edge, and hands the instance to
 * DevConsole. Each tick, ProcessTick attaches the window to the canvas while IsDevMode is set and
 * refreshes the statistics in blocks of 60 ticks. Unregistering removes the Framerate component
 * and marks the window for deletion.
 */
using System;
using GarageGames.Torque.Core;
using GarageGames.Torque.GUI;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.Sim;
using Microsoft.Xna.Framework;

namespace PlatformerStarter
{
    [TorqueXmlSchemaType]
    public class DevModeComponent : TorqueComponent, ITickObject
    {

        private static DevModeComponent _instance;
        /// <summary>
        /// Creates an instance on first access if none exists; the constructor also assigns
        /// _instance, so the most recently constructed component is the one returned.
        /// </summary>
        public static DevModeComponent Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DevModeComponent();
                }
                return _instance;
            }
        }
        
        protected GUIControl _devWindow;
        public GUIControl GUI
        {
            get 
            { 
                return _devWindow;
            }
        }
        protected GUIControl _owner;
        protected GameTime _gameTime = new GameTime();
        Framerate framerate;

        public DevModeComponent()
        {
            _instance = this;

            // Each construction adds a Framerate component to the game; unregistering removes it.
            framerate = new Framerate(Game.Instance);
            // Keep the counter's sampling interval fixed, since the FPS average reads
            // CurrentFramerate once per tick.
            framerate.UpdateFrequency = 100;
            Game.Instance.Components.Add(framerate);

            GUIStyle DevWindowStyle = new GUIStyle();
            DevWindowStyle.IsOpaque = false;
            DevWindowStyle.Anchor = AnchorFlags.None;

            _devWindow = new GUIControl();
            _devWindow.Style = DevWindowStyle;
            _devWindow.Name = "DevWindow";
            _devWindow.SetPosition(new Vector2(0, 0)); 
            _devWindow.Size = new SizeF(_devWindowSize.X, _devWindowSize.Y);

            // A single style object is assigned to every text line below, so a TextColor change
            // made through any one line's Style applies to all of them.
            GUITextStyle DevWindowText = new GUITextStyle();
            DevWindowText.FontType = "arial12";
            DevWindowText.TextColor = Color.White;
            DevWindowText.SizeToText = true;
            DevWindowText.Alignment = TextAlignment.Left;

            _showFPSText = new GUIText();
            _showFPSText.Name = "FPS";
            _showFPSText.Style = DevWindowText;
            _showFPSText.SetPosition(new Vector2(0, 0));
            _showFPSText.Text = "";
            _showFPSText.Visible = true;
            _showFPSText.Folder = _devWindow;

            _lastFrameRate = framerate.CurrentFramerate;
            _previousAverageFrameRate = 0;
            _frameCounter = 0;

            _showMemText = new GUIText();
            _showMemText.Name = "Memory:";
            _showMemText.Style = DevWindowText;
            _showMemText.SetPosition(new Vector2(0, 0));
            _showMemText.Text = "";
            _showMemText.Visible = true;
            _showMemText.Folder = _devWindow;

            _showAvgMemText = new GUIText();
            _showAvgMemText.Name = "Memory:";
            _showAvgMemText.Style = DevWindowText;
            _showAvgMemText.SetPosition(new Vector2(0, 0));
            _showAvgMemText.Text = "";
            _showAvgMemText.Visible = true;
            _showAvgMemText.Folder = _devWindow;

            _averageMemory = _previousAverageMemory = 0;
            _memCounter = 0;
            // Min and max both start at the usage measured at construction and only widen from
            // there as blocks of 60 ticks complete.
            _minUsedMem = _maxUsedMem = UsedMemory;

            Version osInfo = new Version();
            PlatformID osType = new PlatformID();
            OperatingSystem thisOS = new OperatingSystem(osType, osInfo);

            _thisOSText = new GUIText();
            _thisOSText.Name = "OS";
            _thisOSText.Style = DevWindowText;
            _thisOSText.Text = "";
            _thisOSText.SetPosition(new Vector2(0, 0));
            _thisOSText.Visible = true;
            _thisOSText.Folder = _devWindow;
            _thisOSText2 = new GUIText();
            _thisOSText2.Name = "OS2";
            _thisOSText2.Style = DevWindowText;
            _thisOSText2.SetPosition(new Vector2(0, 0));
            _thisOSText2.Text = "";
            _thisOSText2.Visible = true;
            _thisOSText2.Folder = _devWindow;
        }


        /// <summary>
        /// Reads the GC's current managed-heap total without forcing a collection and converts
        /// bytes to KB with integer division, e.g. 5,000,000 bytes gives 4882.
        /// </summary>
        public long UsedMemory
        {
            get
            {
                long meminfo = GC.GetTotalMemory(false);
                meminfo = meminfo / 1024; 
                return meminfo;
            }
        }


        [TorqueXmlSchemaType(DefaultValue = "false")]
        public bool IsDevMode
        {
            set
            {
                _isDevMode = value;
            }
            get
            {
                return _isDevMode;
            }
        }
       
        [TorqueXmlSchemaType(DefaultValue = "700 0")]
        public Vector2 WindowPosition
        {
            set
            {
                _devWindowPosition = value;
            }
            get
            {
                return _devWindowPosition;
            }
        }

        [TorqueXmlSchemaType(DefaultValue = "700 600")]
        public Vector2 WindowSize
        {
            // Resizes the window immediately; the stored X is also used later by _OnRegister to
            // place the text lines left of the screen's right edge.
            set
            {
                _devWindowSize = value;
                _devWindow.Size = new SizeF(_devWindowSize.X, _devWindowSize.Y);
            }
            get
            {
                return _devWindowSize;
            }
        }

        [TorqueXmlSchemaType(DefaultValue = "false")]
        public bool ShowFPS
        {
            set
            {
                _showFPS = value;
            }
            get
            {
                return _showFPS;
            }
        }

        [TorqueXmlSchemaType(DefaultValue = "false")]
        public bool ShowMemory
        {
            set
            {
                _showMemory = value;
            }
            get
            {
                return _showMemory;
            }
        }

        [TorqueXmlSchemaType(DefaultValue = "false")]
        public bool ShowSafeAreas
        {
            set
            {
                _showSafeAreas = value;
            }
            get
            {
                return _showSafeAreas;
            }
        }

        protected bool _isDevMode;
        protected Vector2 _devWindowPosition;
        protected Vector2 _devWindowSize;
        protected bool _showSafeAreas;
        protected bool _showFPS;
        protected bool _showMemory;
        protected bool _isRunningSafeAreas;
        protected GUIText _showFPSText;
        protected GUIText _showMemText;
        protected GUIText _showAvgMemText;
        protected GUIText _thisOSText;
        protected GUIText _thisOSText2;
        protected GUITextStyle _memOutput;
        protected GUITextStyle _fpsOutput;
        protected long _minUsedMem;
        protected long _maxUsedMem;
        protected double _lastFrameRate;
        protected double _averageFrameRate;
        protected double _previousAverageFrameRate;
        protected double _sumLastSixtyFrames;
        protected int _frameCounter;
        protected double _averageMemory;
        protected double _previousAverageMemory;
        protected double _sumMemory;
        protected int _memCounter;

        #region ITickObject Members

        public void InterpolateTick(float k)
        {
        }

        public void FunctionName(float _VarName1)
        {

        }

        /// <summary>
        /// Runs once per tick after _OnRegister adds the callback; the statistics advance only
        /// while IsDevMode and the matching Show flag are true.
        /// </summary>
        public void ProcessTick(GarageGames.Torque.Sim.Move move, float elapsed)
        {
            if (IsDevMode)
            {
                // The window is attached to the canvas only once; leaving dev mode clears the
                // texts but does not detach the window.
                if (GUI.Folder == null)
                {
                    GUI.Folder = GUICanvas.Instance;
                }
            }

            if (IsDevMode)
            {


                if (ShowFPS)
                {
                    // Adds one framerate sample per tick; on the 60th the sum is averaged and
                    // reset, e.g. samples totalling 3540 give 59.
                    _sumLastSixtyFrames += framerate.CurrentFramerate;
                    _frameCounter++;
                    if (_frameCounter == 60)
                    {
                        _averageFrameRate = _sumLastSixtyFrames / 60;
                        _sumLastSixtyFrames = 0;
                        _frameCounter = 0;

                        // Yellow when the block's average held or rose, red when it fell; the
                        // first block compares against 0, so it starts yellow.
                        if (_averageFrameRate >= _previousAverageFrameRate)
                        {
                            ((_showFPSText.Style as GUITextStyle)).TextColor = Color.Yellow;
                        }
                        if (_averageFrameRate < _previousAverageFrameRate)
                        {
                            ((_showFPSText.Style as GUITextStyle)).TextColor = Color.Red;
                        }
                            
                        
                        _previousAverageFrameRate = _averageFrameRate;
                        // The text is rebuilt only when a block completes, so the shown values can
                        // lag by up to 60 ticks.
                        _showFPSText.Text = "FPS: " + framerate.CurrentFramerate.ToString("F0") + " (" +
                           _averageFrameRate.ToString("F0") + " avg)";
                    }
                }

                if (ShowMemory)
                {
                    // Memory samples are in KB and are averaged over 60 ticks the same way as the
                    // frame rate.
                    _sumMemory += UsedMemory;
                    _memCounter++;
                    if (_memCounter == 60)
                    {
                        _averageMemory = _sumMemory / 60;
                        _sumMemory = 0;
                        _memCounter = 0;

                        // Colours are the reverse of the FPS line: a rising average memory shows
                        // red, a falling one yellow.
                        if (_averageMemory >= _previousAverageMemory)
                        {
                            ((_showAvgMemText.Style as GUITextStyle)).TextColor = Color.Red;
                        }
                        if (_averageMemory < _previousAverageMemory)
                        {
                            ((_showAvgMemText.Style as GUITextStyle)).TextColor = Color.Yellow;
                        }

                        // Low and high are sampled only when a block ends, not on every tick.
                        // UsedMemory is read once, so the current value shown lies between them.
                        long usedMemory = UsedMemory;
                        if (usedMemory < _minUsedMem)
                        {
                            _minUsedMem = usedMemory;
                        }
                        if (usedMemory >= _maxUsedMem)
                        {
                            _maxUsedMem = usedMemory;
                        }

                        _showMemText.Text = "UsedMem: " + usedMemory.ToString("F0") + "kb (" +
                                                _minUsedMem.ToString("F0") + "kb, " +
                                                _maxUsedMem.ToString("F0") + "kb)";

                        // Shows this block's average followed by the previous block's;
                        // _previousAverageMemory is updated only after the text is built.
                        _showAvgMemText.Text = "Avg UsedMem: " + _averageMemory.ToString("F0") + "kb (" +
                                                _previousAverageMemory.ToString("F0") + "kb)";
                        _previousAverageMemory = _averageMemory;
                    }
                }
            
            
                // The flag makes the canvas setting happen once; clearing ShowSafeAreas while dev
                // mode stays on does not switch it back, and only the branch below resets it to
                // None.
                if ((ShowSafeAreas) && (!_isRunningSafeAreas))
                {
                    _isRunningSafeAreas = true;
                    GUICanvas.Instance.SafeAreaRendering = GUICanvas.SafeAreas.All;
                }
            }
            else
            {

                // Runs every tick while dev mode is off, blanking the texts and switching
                // safe-area rendering off; partial FPS and memory sums are kept for later.
                _showFPSText.Text = "";
                _showMemText.Text = "";
                _showAvgMemText.Text = "";
                
                GUICanvas.Instance.SafeAreaRendering = GUICanvas.SafeAreas.None;
                _isRunningSafeAreas = false;
            }
        }

        #endregion

        /// <summary>
        /// Returns false and skips all setup if the base registration fails.
        /// </summary>
        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
            {
                return false;
            }

            // Registers ProcessTick with the process list for the owning object; without it the
            // overlay never updates.
            ProcessList.Instance.AddTickCallback(Owner, this);

            // Each line sits 10 pixels left of the window width from the screen's right edge and
            // 15 pixels below the previous one, starting 100 below the top; e.g. Right 1280 and
            // width 700 put x at 570.
            _showFPSText.SetPosition(new Vector2(Game.Instance.thisPlatform.Screen.Right - _devWindowSize.X - 10, Game.Instance.thisPlatform.Screen.Top + 100));
            _showMemText.SetPosition(new Vector2(Game.Instance.thisPlatform.Screen.Right - _devWindowSize.X - 10, Game.Instance.thisPlatform.Screen.Top + 115));
            _showAvgMemText.SetPosition(new Vector2(Game.Instance.thisPlatform.Screen.Right - _devWindowSize.X - 10, Game.Instance.thisPlatform.Screen.Top + 130));
            _thisOSText.SetPosition(new Vector2(Game.Instance.thisPlatform.Screen.Right - _devWindowSize.X - 10, Game.Instance.thisPlatform.Screen.Top + 145));
            _thisOSText2.SetPosition(new Vector2(Game.Instance.thisPlatform.Screen.Right - _devWindowSize.X - 10, Game.Instance.thisPlatform.Screen.Top + 160));
            
            DevConsole.DevModeComponentObject = this;

            return true;
        }

        protected override void _OnUnregister()
        {
            base._OnUnregister();
            // The frame rate counter added at construction goes with the component.
            Game.Instance.Components.Remove(framerate);
            // The window is marked for deletion only when it is registered; otherwise it is left
            // as is.
            if (_devWindow.IsRegistered)
            {
                _devWindow.MarkForDelete = true;
            }
        }
    }
}
