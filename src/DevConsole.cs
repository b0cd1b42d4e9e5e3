/*
 * Runs an in-game developer console on the Torque GUI. A single instance, reached through the
 * static Instance, owns an on-screen panel of ten history lines and a prompt, a typed-command
 * history, and one table of key and gamepad bindings. Each frame Update polls the keyboard and the
 * first gamepad. While the console is open, key presses edit the prompt and Enter sends the text
 * to ExecuteCommand, which splits it on '|' and passes space-separated words to the inherited
 * OnCommand dispatcher; in bindings-only mode, presses and releases run bound command lines
 * instead. Log, Warning and Error push coloured messages onto a stack drawn on screen and,
 * optionally, write them to an HTML log file and standard output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GarageGames.Torque.Sim;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Core;
using GarageGames.Torque.XNA;


namespace PlatformerStarter
{
    public class DevConsole : CommandProcessor
    {
        /// <summary>
        /// Height in pixels of one text row. The panel layout, the command-line position and the
        /// background height are all derived from it.
        /// </summary>
        private const int _lineHeight = 30;
        /// <summary>
        /// Number of on-screen history rows. Only the newest this many messages are visible at
        /// once.
        /// </summary>
        private const int _maxConsoleHistoryLines = 10;

        /// <summary>
        /// When true, Log also writes each message that is not screen-only to standard output.
        /// </summary>
        private bool _doEchoToDebugger = true;

        private bool _isLoggingEnabled = true;
        /// <summary>
        /// When false, ShowConsole and ShowLog do nothing, but the hide methods still work, so an
        /// open panel can always be closed.
        /// </summary>
        private bool _isConsoleEnabled = true;

        private GUIDevConsole _window;

        public bool HasLogFile
        {
            get
            {
                return ( _fileLog != null );
            }
        }
        public bool DoEchoToDebugger { get { return _doEchoToDebugger; } }
        public bool IsLoggingEnabled { get { return _isLoggingEnabled; } set { _isLoggingEnabled = value; } }
        public bool IsConsoleEnabled { get { return _isConsoleEnabled; } set { _isConsoleEnabled = value; } }

        private Vector2 _windowPosition = new Vector2( 0f, 0f );

        private StreamWriter _fileLog;

        /// <summary>
        /// Set by the constructor. Every static member and every nested command goes through it, so
        /// the most recently built console receives all of them.
        /// </summary>
        private static DevConsole s_instance;

        public static DevConsole Instance { get { return s_instance; } }

        private bool _isLogVisible = false;
        private bool _isSafeFrameVisible = false;
        private bool _isProcessingInput = false;
        private bool _isGodMode = false;
        /// <summary>
        /// These static accessors dereference Instance and throw if no console has been constructed
        /// yet.
        /// </summary>
        public static bool IsLogVisible { get { return Instance._isLogVisible; } }
        public static bool IsSafeFrameVisible { get { return Instance._isSafeFrameVisible; } }
        public static bool IsProcessingInput { get { return Instance._isProcessingInput; } }
        public static bool IsGodMode {
            get { return Instance._isGodMode; }
            set { Instance._isGodMode = value; }
        }

        /// <summary>
        /// Seconds a key must stay held before WhileKeyPressed repeats it, and the gap between
        /// later repeats.
        /// </summary>
        private double _keyboardRepeatRate = 0.4;
        private Stack<InputMap> _relegatedInputMaps = new Stack<InputMap>();
        /// <summary>
        /// One entry per key held on the keyboard, created when UpdateInput sees the press and
        /// removed when it sees the release. WhileKeyPressed reads the entry's timestamp.
        /// </summary>
        private Dictionary<Keys, KeyData> _keysDown = new Dictionary<Keys, KeyData>();

        /// <summary>
        /// Cache of one text style per colour, filled by GetTextStyleForColor.
        /// </summary>
        private Dictionary<Color, GUITextStyle> _mapStyles = new Dictionary<Color, GUITextStyle>();
        /// <summary>
        /// Text being typed at the prompt. _incomingTextPosition is the cursor index into it and is
        /// kept within 0 to its length.
        /// </summary>
        private string _incomingText = "";
        private List<string> _commandHistory = new List<string>();
        /// <summary>
        /// Stays -1 until the first Enter; after that it points into _commandHistory, and
        /// OnEnterKey resets it to one past the last entry.
        /// </summary>
        private int _commandHistoryIndex = -1;
        private int _incomingTextPosition = 0;
        /// <summary>
        /// Every logged message, with the newest on top. Enumerating the stack yields newest first,
        /// which UpdateHistory relies on.
        /// </summary>
        private Stack<HistoryItem> _consoleHistory = new Stack<HistoryItem>();
        private List<GUIText> _consoleTextLines = new List<GUIText>();
        private GUIText _commandLine;

        /// <summary>
        /// Top-left offset of the first history row inside the panel.
        /// </summary>
        private Vector2 _textBasePos = new Vector2( 10, 15 );

        private DevModeComponent _devModeComponentObject;
        public static DevModeComponent DevModeComponentObject
        {
            get { return Instance._devModeComponentObject; }
            set { Instance._devModeComponentObject = value; }
        }

        /// <summary>
        /// Keyboard state from the previous UpdateInput. It starts with no keys down, so any key
        /// held at the first update counts as a new press.
        /// </summary>
        private KeyboardState _priorState;

        /// <summary>
        /// Maps lower-cased key or gamepad names to command lines. Names prefixed with '-' fire on
        /// key release.
        /// </summary>
        private Dictionary<string, string> _keyBindings = new Dictionary<string, string>();

        public DevConsole( string fileNameLog, bool echoToDebugger, string fileNameExec ) : base( null )
        {
            // Assigned before anything else, because Log, Error and the registered command classes
            // all reach the console through the static Instance, and ExecuteFile below may already
            // use them.
            s_instance = this;

            _doEchoToDebugger = echoToDebugger;

            // An empty name means no log file is opened, so HasLogFile stays false and logging
            // goes only to the screen and the debugger echo.
            if ( fileNameLog.Length > 0 )
            {
                _fileLog = new StreamWriter( fileNameLog );
                // Opens an HTML page with a black background. AppendToLogFile then adds one
                // coloured div per message.
                _fileLog.WriteLine( "<html><body style='background: #000000'>" );
            }

            GUIStyle backgroundStyle = new GUIStyle();
            backgroundStyle.IsOpaque = false;

            _window = new GUIDevConsole();
            _window.Style = backgroundStyle;
            _window.Name = "DevConsole";
            _window.SetPosition( _windowPosition );

            // The panel spans the client width, and its height is the smaller of the client height
            // and 15 + 10*30 + 30 = 345 pixels: the history rows plus one row for the prompt.
            _window.Size = new GarageGames.Torque.MathUtil.SizeF( Game.Instance.Window.ClientBounds.Width, Math.Min( Game.Instance.Window.ClientBounds.Height, _textBasePos.Y + ( _maxConsoleHistoryLines * _lineHeight ) + _lineHeight ) );

            SetupWindowInputMap( _window );

            // Pre-fills the style cache for the colours that logging and the prompt use, so later
            // lookups return shared instances.
            GetTextStyleForColor( Color.White );
            GetTextStyleForColor( Color.Red );
            GetTextStyleForColor( Color.Orange );
            GetTextStyleForColor( Color.Yellow );
            GetTextStyleForColor( Color.LightGreen );
            GetTextStyleForColor( Color.Blue );

            int i;
            // Places the history rows at y = 15, 45, ..., 285. After the loop i equals 10, which
            // puts the prompt below them at y = 315.
            for ( i = 0; i < _maxConsoleHistoryLines; i++ )
            {
                GUIText txt = new GUIText();
                txt.Name = "history" + i;
                txt.Style = GetTextStyleForColor( Color.White ); ;
                txt.SetPosition( _textBasePos + new Vector2( 0, i * _lineHeight ) );
                txt.Text = "";
                txt.Visible = true;
                txt.Folder = _window;

                _consoleTextLines.Add( txt );
            }

            _commandLine = new GUIText();
            _commandLine.Name = "command";
            _commandLine.Style = GetTextStyleForColor( Color.LightGreen );
            _commandLine.SetPosition( _textBasePos + new Vector2( 0, i * _lineHeight ) );
            _commandLine.Text = "";
            _commandLine.Visible = true;
            _commandLine.Folder = _window;

            // One listener object serves both quit and exit. Each later name gets its own
            // listener, but the five dev-mode aliases all act on the same static
            // DevModeComponentObject.
            ICommandListener cmdQuit = new Cmd_Quit();
            Instance.AddCommandListener( "quit", cmdQuit );
            Instance.AddCommandListener( "exit", cmdQuit );
            Instance.AddCommandListener( "help", new Cmd_Help() );
            Instance.AddCommandListener( "exec", new Cmd_Exec() );
            Instance.AddCommandListener( "togglelog", new Cmd_ToggleLog() );
            Instance.AddCommandListener( "bind", new Cmd_Bind() );
            Instance.AddCommandListener( "unbind", new Cmd_Unbind() );
            Instance.AddCommandListener( "event", new Cmd_Event() );
            Instance.AddCommandListener("safeframe", new Cmd_SafeFrame());
            Instance.AddCommandListener("fps", new Cmd_DevMode());
            Instance.AddCommandListener("mem", new Cmd_DevMode());
            Instance.AddCommandListener("memory", new Cmd_DevMode());
            Instance.AddCommandListener("dev", new Cmd_DevMode());
            Instance.AddCommandListener("devmode", new Cmd_DevMode());
            Instance.AddCommandListener("loadscene", new Cmd_LoadScene());
            Instance.AddCommandListener("load", new Cmd_LoadScene());
            Instance.AddCommandListener("kill", new Cmd_Kill());
            Instance.AddCommandListener("god", new Cmd_GodMode());

            // The processing flag is still false here, so this returns at once. The visible state
            // is applied by UpdateControlVisibility after the exec file runs, so startup commands
            // such as togglelog take effect first.
            HideConsole();

            if ( fileNameExec.Length > 0 )
                ExecuteFile( fileNameExec );

            UpdateControlVisibility();
        }

        /// <summary>
        /// Runs a script one line at a time, and each line may hold several '|'-separated commands.
        /// Reading stops at end of file or at the first empty line, so later lines are skipped. Any
        /// exception, such as a missing file, is reported through Error and not rethrown.
        /// </summary>
        public void ExecuteFile( string filename )
        {
            try
            {
                using StreamReader reader = new StreamReader( filename );
                string line = reader.ReadLine();

                while ( line != null && line.Length > 0 )
                {
                    ExecuteCommand( line );
                    line = reader.ReadLine();
                }
            }
            catch ( Exception e )
            {
                Error( "DevConsole.ExecuteFile( '" + filename + "' ) failed with exception: " + e.Message );
            }
        }

        /// <summary>
        /// Text is split on '|' first. Each segment but the last goes back through this method on
        /// its own, and the last is handled here, so "fps | god" runs fps and then god. The split
        /// happens before any listener sees the words, so a '|' typed after bind ends the bound
        /// text there and the rest runs at once.
        /// </summary>
        public void ExecuteCommand( string command )
        {
            command = command.Trim();

            if ( command.Length == 0 )
                return;

            string[] cmds = command.Split( '|' );
            int i;

            for ( i = 0; i < cmds.Length - 1; i++ )
                ExecuteCommand( cmds[i] );

            command = cmds[cmds.Length - 1];

            command = command.Trim();

            if ( command.Length == 0 )
                return;

            // Splitting on single spaces means two spaces in a row produce an empty word among the
            // arguments.
            string[] args = command.Split( ' ' );
            if ( args.Length == 0 )
                return;

            OnCommand( args );
        }

        /// <summary>
        /// Opens the prompt if closed, or closes it if open. The tilde key reaches this from the
        /// window's input map.
        /// </summary>
        public void ToggleShowConsole()
        {
            if ( IsProcessingInput == true )
                HideConsole();
            else
                ShowConsole();
        }

        /// <summary>
        /// The guard makes repeated calls harmless and keeps a disabled console from opening.
        /// </summary>
        public void ShowConsole()
        {
            if ( IsProcessingInput == true )
                return;

            if ( _isConsoleEnabled == false )
                return;

            _isProcessingInput = true;

            UpdateControlVisibility();
        }

        public void HideConsole()
        {
            if ( IsProcessingInput == false )
                return;

            _isProcessingInput = false;

            UpdateControlVisibility();
        }

        public void ToggleShowLog()
        {
            if ( IsLogVisible == true )
                HideLog();
            else
                ShowLog();
        }

        /// <summary>
        /// Switches the canvas between drawing the safe-frame overlay and drawing none. The console
        /// panel is not touched.
        /// </summary>
        public void ToggleSafeFrame()
        {
            if ( IsSafeFrameVisible == true )
                HideSafeFrame();
            else
                ShowSafeFrame();
        }

        public void ShowLog()
        {
            if ( IsLogVisible == true )
                return;

            if ( _isConsoleEnabled == false )
                return;

            _isLogVisible = true;

            UpdateControlVisibility();
        }

        public void ShowSafeFrame()
        {
            if (IsSafeFrameVisible == true)
                return;

            _isSafeFrameVisible = true;

            GUICanvas.Instance.SafeAreaRendering = GUICanvas.SafeAreas.SafeFrame;
        }

        public void HideLog()
        {
            if ( IsLogVisible == false )
                return;

            _isLogVisible = false;

            UpdateControlVisibility();
        }

        public void HideSafeFrame()
        {
            if (IsSafeFrameVisible == false)
                return;

            _isSafeFrameVisible = false;

            GUICanvas.Instance.SafeAreaRendering = GUICanvas.SafeAreas.None;
        }

        /// <summary>
        /// The prompt shows only while input is being processed. The history rows and the panel
        /// show in either mode, so log-only mode shows messages with no prompt.
        /// </summary>
        protected void UpdateControlVisibility()
        {
            _commandLine.Visible = _isProcessingInput;

            foreach ( GUIText line in _consoleTextLines )
                line.Visible = _isProcessingInput || _isLogVisible;

            _window.Visible = ( _isProcessingInput || _isLogVisible );
        }

        /// <summary>
        /// Draws the translucent backdrop before the base control renders its children, so the text
        /// appears on top of it.
        /// </summary>
        protected class GUIDevConsole : GUIControl
        {
            public override void OnRender( Vector2 offset, GarageGames.Torque.MathUtil.RectangleF updateRect )
            {
                DevConsole.Instance.DrawBackground();

                base.OnRender( offset, updateRect );
            }
        }

        /// <summary>
        /// Binds the tilde key on the first keyboard device to ToggleShowConsole as a break
        /// delegate, then pushes this map onto the input manager so the binding works while the
        /// console is closed.
        /// </summary>
        protected void SetupWindowInputMap( GUIControl control )
        {
            InputMap inputMap = control.InputMap;

            int keyboard = InputManager.Instance.FindDevice( "keyboard0" );
            inputMap.BindCommand( keyboard, (int)Keys.OemTilde, null, new InputMap.BreakDelegate( ToggleShowConsole ) );

            InputManager.Instance.PushInputMap( inputMap );
        }

        /// <summary>
        /// Tracks a held key and, in seconds, the time of its last press or repeat.
        /// </summary>
        protected class KeyData
        {
            public Keys key;
            public double timeDown;
        }

        /// <summary>
        /// Fills half-transparent black (alpha 128 of 255) over the same 345-pixel-or-less height
        /// as the panel, sized to the platform screen. It draws only while the prompt is open, so
        /// log-only mode has no backdrop.
        /// </summary>
        protected void DrawBackground()
        {
            if ( IsProcessingInput == true )
            {
                Color c = new Color( (byte)0, (byte)0, (byte)0, (byte)128 );
                DrawUtil.RectFill( Vector2.Zero, new Vector2( Game.Instance.thisPlatform.Screen.Width, Math.Min( Game.Instance.thisPlatform.Screen.Height, _textBasePos.Y + ( _maxConsoleHistoryLines * _lineHeight ) + _lineHeight ) ), c );
            }

        }

        /// <summary>
        /// Total real elapsed time in seconds. Key repeat timing is measured with it.
        /// </summary>
        protected double GetCurrentTime()
        {
            return TorqueEngineComponent.Instance.GameTime.TotalRealTime.TotalSeconds;
        }

        /// <summary>
        /// Inserts at the cursor and moves the cursor past the insert. With "ab" and cursor 1,
        /// typing 'x' gives "axb" with cursor 2.
        /// </summary>
        protected void OnChar( char c )
        {
            _incomingText = _incomingText.Insert( _incomingTextPosition, c.ToString() );
            _incomingTextPosition++;
        }

        protected void OnChar( string str )
        {
            _incomingText = _incomingText.Insert( _incomingTextPosition, str );
            _incomingTextPosition += str.Length;
        }

        /// <summary>
        /// Splits the prompt on spaces and passes the words to the inherited ListCompletionOptions;
        /// the typed text itself is not changed here.
        /// </summary>
        protected void OnTab()
        {
            string[] args = _incomingText.Split( ' ' );

            ListCompletionOptions( args );
        }

        protected void OnArrow( Keys key )
        {
            switch ( key )
            {
                case Keys.Left:
                    // Left and Right clamp the cursor to the range 0 through the text length.
                    _incomingTextPosition = Math.Max( 0, _incomingTextPosition - 1 );
                    break;
                case Keys.Right:
                    _incomingTextPosition = Math.Min( _incomingText.Length, _incomingTextPosition + 1 );
                    break;
                // Walks back through typed commands. With history ["a","b"] the index starts at 2,
                // and Up gives "b" at 1, then "a" at 0; one more Up clears the prompt and the
                // index stays at 0.
                case Keys.Up:
                    if ( _commandHistory.Count > 0 && _commandHistoryIndex > 0 )
                    {
                        _commandHistoryIndex--;
                        _incomingText = _commandHistory[ _commandHistoryIndex ];
                        _incomingTextPosition = _incomingText.Length;
                    }
                    else
                    {
                        _incomingText = "";
                        _incomingTextPosition = 0;
                    }
                    break;
                // Walks forward. From index 0 in ["a","b"], Down gives "b" at 1; Down again at the
                // last entry clears the prompt and leaves the index at 1.
                case Keys.Down:
                    if ( _commandHistory.Count > 0 && _commandHistoryIndex < _commandHistory.Count - 1 )
                    {
                        _commandHistoryIndex++;
                        _incomingText = _commandHistory[ _commandHistoryIndex ];
                        _incomingTextPosition = _incomingText.Length;
                    }
                    else
                    {
                        _incomingText = "";
                        _incomingTextPosition = 0;
                    }
                    break;
            }
        }

        protected void OnBackspace()
        {
            // The cursor moves left first and then the character under it is removed, which
            // deletes the character before the old cursor. At position 0 there is none to delete.
            if ( _incomingTextPosition == 0 )
                return;

            OnArrow( Keys.Left );

            // The cursor has already moved left, so this removes the character that was just
            // before it: "abc" with cursor 3 becomes "ab" with cursor 2.
            if ( _incomingText.Length > _incomingTextPosition )
            {
                _incomingText = _incomingText.Remove( _incomingTextPosition, 1 );
            }
        }

        /// <summary>
        /// Removes the character at the cursor and leaves the cursor in place. At the end of the
        /// text nothing happens.
        /// </summary>
        protected void OnDeleteKey()
        {
            if ( _incomingText.Length > _incomingTextPosition )
                _incomingText = _incomingText.Remove( _incomingTextPosition, 1 );
        }

        /// <summary>
        /// The text is executed first and then stored, even when empty. The index is set one past
        /// the last entry, so the next Up recalls the command just entered.
        /// </summary>
        protected void OnEnterKey()
        {
            ExecuteCommand( _incomingText );
            _commandHistory.Add( _incomingText );
            _commandHistoryIndex = _commandHistory.Count;

            _incomingText = "";
            _incomingTextPosition = 0;
        }

        /// <summary>
        /// Letters use this check, so Caps Lock or either Shift gives upper case, and both together
        /// still give upper case. Digits and punctuation check only Shift.
        /// </summary>
        protected bool IsUpperCaseRequested()
        {
            KeyboardState state = Keyboard.GetState();

            return ( state.CapsLock || state.IsKeyDown( Keys.LeftShift ) || state.IsKeyDown( Keys.RightShift ) );
        }

        protected bool IsShiftDown()
        {
            KeyboardState state = Keyboard.GetState();

            return ( state.IsKeyDown( Keys.LeftShift ) || state.IsKeyDown( Keys.RightShift ) );
        }

        /// <summary>
        /// Turns one key press into a prompt edit using a US keyboard layout. Keys not handled by
        /// any branch are ignored.
        /// </summary>
        protected void OnKeyDown( Keys key )
        {
            if ( ( key >= Keys.A ) && ( key <= Keys.Z ) )
            {
                // XNA's Keys.A to Keys.Z have the same values as 'A' to 'Z', so the cast yields
                // the upper-case letter.
                char c = (char)(int)key;

                if ( IsUpperCaseRequested() == false )
                    c = char.ToLower( c );

                OnChar( c );
            }
            else if ( ( key >= Keys.D0 ) && ( key <= Keys.D9 ) )
            {
                // Keys.D0 to Keys.D9 have the same values as '0' to '9'. With Shift held, the
                // switch swaps in the symbol on that digit key.
                char c = (char)(int)key;

                if ( IsShiftDown() )
                {
                    switch ( c )
                    {
                        case '0': c = ')'; break;
                        case '1': c = '!'; break;
                        case '2': c = '@'; break;
                        case '3': c = '#'; break;
                        case '4': c = '$'; break;
                        case '5': c = '%'; break;
                        case '6': c = '^'; break;
                        case '7': c = '&'; break;
                        case '8': c = '*'; break;
                        case '9': c = '('; break;
                    }
                }

                OnChar( c );
            }
            else if ( key == Keys.OemSemicolon )
            {
                if ( IsShiftDown() )
                    OnChar( ':' );
                else
                    OnChar( ';' );
            }
            else if ( key == Keys.OemQuotes )
            {
                if ( IsShiftDown() )
                    OnChar( '"' );
                else
                    OnChar( '\'' );
            }
            else if ( key == Keys.OemQuestion )
            {
                if ( IsShiftDown() )
                    OnChar( '?' );
                else
                    OnChar( '/' );
            }
            else if ( key == Keys.OemPlus )
            {
                if ( IsShiftDown() )
                    OnChar( '+' );
                else
                    OnChar( '=' );
            }
            else if ( key == Keys.OemMinus )
            {
                if ( IsShiftDown() )
                    OnChar( '_' );
                else
                    OnChar( '-' );
            }
            else if ( key == Keys.OemComma )
            {
                if ( IsShiftDown() )
                    OnChar( '<' );
                else
                    OnChar( ',' );
            }
            else if ( key == Keys.OemPeriod )
            {
                if ( IsShiftDown() )
                    OnChar( '>' );
                else
                    OnChar( '.' );
            }
            else if ( key == Keys.OemOpenBrackets )
            {
                // Shifted bracket keys type nothing, so '{' and '}' cannot be entered.
                if ( IsShiftDown() )
                    return;

                OnChar( '[' );
            }
            else if ( key == Keys.OemCloseBrackets )
            {
                if ( IsShiftDown() )
                    return;

                OnChar( ']' );
            }
            else if ( key == Keys.OemPipe )
            {
                if ( IsShiftDown() )
                    OnChar( '|' );
                else
                    OnChar( '\\' );
            }
            else if ( ( key >= Keys.Left ) && ( key <= Keys.Down ) )
                OnArrow( key );
            else if ( key == Keys.Space )
                OnChar( ' ' );
            else if ( key == Keys.Tab )
                OnTab();
            else if ( key == Keys.Back )
                OnBackspace();
            else if ( key == Keys.Delete )
                OnDeleteKey();
            else if ( key == Keys.Enter )
                OnEnterKey();
        }

        /// <summary>
        /// Releasing tilde closes the console. This runs only in console input mode, not in
        /// bindings-only mode.
        /// </summary>
        protected void OnKeyUp( Keys key )
        {
            if ( key == Keys.OemTilde )
                ToggleShowConsole();
        }

        /// <summary>
        /// Repeats a held key. A key pressed at t = 10.0 fires again at the first update with t ≥
        /// 10.4, then at about 10.8 and so on, because each repeat resets the timestamp. The key's
        /// entry must already exist in _keysDown.
        /// </summary>
        protected void WhileKeyPressed( Keys key )
        {
            if ( ( GetCurrentTime() - _keysDown[ key ].timeDown ) >= _keyboardRepeatRate )
            {
                _keysDown[ key ].timeDown = GetCurrentTime();
                OnKeyDown( key );
            }
        }

        /// <summary>
        /// Key names come from Keys.ToString, such as "F1", and are lower-cased to match the stored
        /// bindings. Releases arrive with a leading '-', so a binding on "-f1" runs when F1 is let
        /// go.
        /// </summary>
        protected void TriggerKeyBinding( string keyName )
        {
            keyName = keyName.ToLower();

            if ( _keyBindings.ContainsKey( keyName ) == true )
                ExecuteCommand( _keyBindings[ keyName ] );
        }

        /// <summary>
        /// Brings gamepad text to one binding name. For example, "[gamepadbuttons: a=0, b=1, ...]"
        /// matches with "b" and becomes "buttons:b", then "button_b". D-pad text "0100" has its
        /// first '1' at index 1, giving "dpad:up" and then "dpad_up".
        /// </summary>
        protected void TriggerXBoxControlBinding(string keyName)
        {
            keyName = keyName.ToLower();

            keyName = keyName.TrimStart('{');
            keyName = keyName.TrimEnd('}');
            // MonoGame's text is "[GamePadButtons: A=1, B=0, ...]" for the buttons and four digits
            // (Left, Up, Right, Down) for the D-pad; the first pressed item is put in XNA's form.
            Match pressed = Regex.Match(keyName, @"^\[gamepadbuttons:.*?(\w+)=1");
            if (pressed.Success)
                keyName = "buttons:" + pressed.Groups[1].Value;
            else if (Regex.IsMatch(keyName, "^[01]{4}$"))
                keyName = "dpad:" + new string[] { "left", "up", "right", "down" }[keyName.IndexOf('1')];

            // Names passed in already final, such as "trigger_left", contain no ':', so neither
            // branch applies and they are looked up as given.
            string[] keyArgs = keyName.Split(':');

                 if (keyArgs[0] == "buttons")
                 {
                     // Stick clicks and shoulders get their own names. Every other button becomes
                     // "button_" plus its lower-cased name, such as "button_a".
                     if      (keyArgs[1] == "leftstick")      keyName = "leftthumb_click";
                     else if (keyArgs[1] == "rightstick")     keyName = "rightthumb_click";
                     else if (keyArgs[1] == "leftshoulder")   keyName = "shoulder_left";
                     else if (keyArgs[1] == "rightshoulder")  keyName = "shoulder_right";
                     else keyName = "button_" + keyArgs[1];
                 }
                 else if (keyArgs[0] == "dpad")
                 {
                     keyName = "dpad_" + keyArgs[1];
                 }


            if (_keyBindings.ContainsKey(keyName) == true)
                ExecuteCommand(_keyBindings[keyName]);
        }

        /// <summary>
        /// Polls player one's gamepad and the keyboard. Gamepad bindings fire on every call while
        /// the control is held, not only when it is first pressed. Keyboard presses and releases
        /// are found by comparing against the state from the previous call.
        /// </summary>
        protected void UpdateInput(bool bindingsOnly)
        {
            GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
            if (gamePadState.IsConnected)
            {
                GamePadButtons buttonsState = gamePadState.Buttons;
                GamePadDPad dpadState = gamePadState.DPad;
                GamePadThumbSticks stickState = gamePadState.ThumbSticks;
                GamePadTriggers triggerState = gamePadState.Triggers;

                if (buttonsState.A == ButtonState.Pressed ||
                    buttonsState.B == ButtonState.Pressed ||
                    buttonsState.LeftShoulder == ButtonState.Pressed ||
                    buttonsState.LeftStick == ButtonState.Pressed ||
                    buttonsState.RightShoulder == ButtonState.Pressed ||
                    buttonsState.RightStick == ButtonState.Pressed ||
                    buttonsState.X == ButtonState.Pressed ||
                    buttonsState.Y == ButtonState.Pressed)
                {
                    // Only the first pressed button in the state text is resolved, so with A and B
                    // held together only one binding runs per call.
                    TriggerXBoxControlBinding(buttonsState.ToString());
                }

                if (dpadState.Left == ButtonState.Pressed ||
                    dpadState.Right == ButtonState.Pressed ||
                    dpadState.Up == ButtonState.Pressed ||
                    dpadState.Down == ButtonState.Pressed)
                {
                    TriggerXBoxControlBinding(dpadState.ToString());
                }


                // Check for joystick rest state.
                if (!stickState.Left.Equals(Vector2.Zero) || !stickState.Right.Equals(Vector2.Zero))
                {
                    // Each stick axis that is off zero fires its direction binding. A diagonal
                    // fires both directions, for example left and up.
                    if (stickState.Left.X < 0) TriggerXBoxControlBinding("leftthumb_left");
                    if (stickState.Left.X > 0) TriggerXBoxControlBinding("leftthumb_right");
                    if (stickState.Left.Y > 0) TriggerXBoxControlBinding("leftthumb_up");
                    if (stickState.Left.Y < 0) TriggerXBoxControlBinding("leftthumb_down");
                    if (stickState.Right.X < 0) TriggerXBoxControlBinding("rightthumb_left");
                    if (stickState.Right.X > 0) TriggerXBoxControlBinding("rightthumb_right");
                    if (stickState.Right.Y > 0) TriggerXBoxControlBinding("rightthumb_up");
                    if (stickState.Right.Y < 0) TriggerXBoxControlBinding("rightthumb_down");
                }

                // Any nonzero analog pull on a trigger fires its binding.
                if (triggerState.Left != 0) TriggerXBoxControlBinding("trigger_left");
                if (triggerState.Right != 0) TriggerXBoxControlBinding("trigger_right");
            }

            KeyboardState keyboardState = Keyboard.GetState();

            Keys[] keys = keyboardState.GetPressedKeys();

            foreach ( Keys key in keys )
            {
                // A key that was up last call is a new press. It gets a fresh KeyData, then runs
                // its binding or edits the prompt, depending on the mode.
                if ( _priorState.IsKeyDown( key ) == false )
                {
                    _keysDown[ key ] = new KeyData();
                    _keysDown[ key ].key = key;
                    _keysDown[ key ].timeDown = GetCurrentTime();

                    if ( bindingsOnly == true )
                        TriggerKeyBinding( key.ToString() );
                    else
                        OnKeyDown( key );
                }
                else if ( bindingsOnly == false )
                    WhileKeyPressed( key );
            }

            Keys[] priorKeys = _priorState.GetPressedKeys();

            // Keys down last call but not now have been released. Their tracking entry is dropped
            // before the release binding or OnKeyUp runs.
            foreach ( Keys key in priorKeys )
            {
                if ( keyboardState.IsKeyDown( key ) == false )
                {
                    _keysDown.Remove( key );

                    if ( bindingsOnly == true )
                        TriggerKeyBinding( "-" + key.ToString() );
                    else
                        OnKeyUp( key );
                }
            }

            // Refreshes the prompt display each call, so edits from this frame's keys appear at
            // once.
            _commandLine.Text = "> " + _incomingText;

            // Must be stored last, so the next call compares against this frame's keys.
            _priorState = keyboardState;
        }

        /// <summary>
        /// Names are lower-cased so lookups match regardless of typed case. Binding a name that
        /// already has a command appends the new one with " | ", so "bind f1 fps" then "bind f1
        /// god" stores "fps | god", and ExecuteCommand runs both in order.
        /// </summary>
        public void BindKeyToCommand( string keyName, string commandLine )
        {
            keyName = keyName.ToLower();

            if ( _keyBindings.ContainsKey( keyName ) == true )
                _keyBindings[ keyName ] = _keyBindings[ keyName ] + " | " + commandLine;
            else
                _keyBindings[ keyName ] = commandLine;

            Log( keyName + " -> " + commandLine );
        }

        /// <summary>
        /// Stores into the same table as keyboard bindings, so a gamepad name such as "button_a"
        /// and a key name share one namespace. Only the log line differs.
        /// </summary>
        public void BindXBoxControlToCommand(string keyName, string commandLine)
        {
            keyName = keyName.ToLower();
            string xKeyName = keyName;

            if (_keyBindings.ContainsKey(keyName) == true)
                _keyBindings[keyName] = _keyBindings[keyName] + " | " + commandLine;
            else
                _keyBindings[keyName] = commandLine;

            Log("XBOX:" + xKeyName + " -> " + commandLine);

            xKeyName = null;
        }

        /// <summary>
        /// Removes the whole stored line, including every command appended to it.
        /// </summary>
        public void UnbindKey( string keyName )
        {
            keyName = keyName.ToLower();

            if ( _keyBindings.ContainsKey( keyName ) == true )
                _keyBindings.Remove( keyName );
        }

        public void ListBindings()
        {
            Log( "Current bindings:", Color.Yellow );

            foreach ( KeyValuePair<string,string> kvp in _keyBindings )
                Log( kvp.Key + " -> " + kvp.Value, Color.Yellow );
        }

        /// <summary>
        /// In bindings-only mode this runs even while the console is closed, so bound keys work
        /// during play. Otherwise it does nothing unless the prompt is open. The panel is attached
        /// to the canvas on the first call that gets past that check.
        /// </summary>
        public void Update(bool bindingsOnly)
        {
            if ( bindingsOnly == false && IsProcessingInput == false )
                return;

            if ( _window.Folder == null )
                _window.Folder = GUICanvas.Instance;

            UpdateInput( bindingsOnly );
        }

        /// <summary>
        /// Writes the colour as six hex digits: Color.Orange (255, 165, 0) gives "FFA500". Each
        /// line is flushed at once, so the file holds every message written so far. Callers must
        /// check HasLogFile first.
        /// </summary>
        protected void AppendToLogFile( string line, Color textColor )
        {
            string color = textColor.R.ToString( "X2" ) + textColor.G.ToString( "X2" ) + textColor.B.ToString( "X2" );

            _fileLog.WriteLine( "<div class='history' style='color: #" + color + "'>" + line + "</div>" );
            _fileLog.Flush();
        }

        /// <summary>
        /// Safe to call before a console exists or with an empty string: both cases are ignored.
        /// </summary>
        public static void Command( string msg )
        {
            DevConsole Instance = DevConsole.Instance;

            if ( Instance == null )
                return;

            if ( msg == "" )
                return;

            Instance.ExecuteCommand( msg );
        }

        public static void Error( string msg )
        {
            Log( "ERROR: " + msg, Color.Red );
        }

        public static void Warning( string msg )
        {
            Log( "WARNING: " + msg, Color.Orange );
        }

        /// <summary>
        /// When logging is disabled or no console exists, the message is dropped entirely,
        /// including from the screen. With onScreenOnly set, it skips the log file and the
        /// standard-output echo.
        /// </summary>
        public static void Log( string msg, Color textColor, bool onScreenOnly )
        {
            DevConsole Instance = DevConsole.Instance;

            if ( Instance == null || Instance.IsLoggingEnabled == false )
                return;

            HistoryItem item;
            item.msg = msg;
            item.color = textColor;

            Instance._consoleHistory.Push( item );

            Instance.UpdateHistory();

            if ( onScreenOnly == false )
            {
                if ( Instance.HasLogFile )
                    Instance.AppendToLogFile( msg, textColor );

                if ( Instance.DoEchoToDebugger )
                    Console.WriteLine( msg );
            }
        }

        public static void Log( string msg )
        {
            Log( msg, Color.White, false );
        }

        public static void Log( string msg, Color textColor )
        {
            Log( msg, textColor, false );
        }

        /// <summary>
        /// Fills rows from the bottom up with the newest messages. After logging m1, m2 and m3, row
        /// 9 shows m3, row 8 m2 and row 7 m1. Rows above keep their previous text, and anything
        /// older than ten messages is not shown.
        /// </summary>
        protected void UpdateHistory()
        {
            int i = _consoleTextLines.Count - 1;

            foreach ( HistoryItem hist in _consoleHistory )
            {
                if ( i < 0 )
                    break;

                _consoleTextLines[ i ].Text = hist.msg.ToString();
                _consoleTextLines[ i ].Style = GetTextStyleForColor( hist.color );
                i--;
            }
        }

        /// <summary>
        /// Returns the cached style for a colour, or builds one and caches it. All styles are
        /// left-aligned arial12 text that differ only in colour.
        /// </summary>
        protected GUITextStyle GetTextStyleForColor( Color color )
        {
            if ( _mapStyles.ContainsKey( color ) )
                return _mapStyles[ color ];

            GUITextStyle style = new GUITextStyle();
            style.FontType = "arial12";
            style.SizeToText = true;
            style.Alignment = TextAlignment.Left;
            style.Relative = true;
            style.Anchor = AnchorFlags.Left | AnchorFlags.Top;
            style.HasBorder = false;
            style.TextColor = color;

            _mapStyles[ color ] = style;

            return style;
        }

        /// <summary>
        /// One logged message and the colour it is drawn and written in.
        /// </summary>
        private struct HistoryItem
        {
            public string msg;
            public Color color;
        }

        protected class Cmd_Quit : ICommandListener
        {
            public bool OnCommand( string[] arguments, int startArgument )
            {
                DevConsole.Log( "QUITTING..." );
                Game.Instance.Exit();

                return true;
            }

            public string GetDescription()
            {
                return "Exits the game.";
            }

            public string GetUsage()
            {
                return "[no arguments]";
            }
        }

        protected class Cmd_Help : ICommandListener
        {
            /// <summary>
            /// Returns false when no command name follows "help". Otherwise it passes the arguments
            /// and the index of the first one to the inherited ShowHelp.
            /// </summary>
            public bool OnCommand( string[] arguments, int startArgument )
            {
                if ( arguments.Length <= startArgument + 1 )
                    return false;

                DevConsole.Instance.ShowHelp( arguments, startArgument + 1 );

                return true;
            }

            public string GetDescription()
            {
                return "Gives usage information for any command.";
            }

            public string GetUsage()
            {
                return "<command>";
            }
        }

        protected class Cmd_Exec : ICommandListener
        {
            public bool OnCommand( string[] arguments, int startArgument )
            {
                // Needs a file name. The named file is run through ExecuteFile, which reports its
                // own failures.
                if ( arguments.Length <= startArgument + 1 )
                    return false;

                DevConsole.Instance.ExecuteFile( arguments[ startArgument + 1 ] );

                return true;
            }

            public string GetDescription()
            {
                return "Executes the specified file.";
            }

            public string GetUsage()
            {
                return "<filename>";
            }
        }

        protected class Cmd_ToggleLog : ICommandListener
        {
            public bool OnCommand( string[] arguments, int startArgument )
            {
                DevConsole.Instance.ToggleShowLog();

                // Runs after the toggle, so the message reports the new state. It is logged even
                // when the log has just been hidden.
                DevConsole.Log( "togglelog: now " + ( DevConsole.IsLogVisible ? "showing" : "hiding" ) + " log." );

                return true;
            }

            public string GetDescription()
            {
                return "Hides or shows the on-screen log.";
            }

            public string GetUsage()
            {
                return "[no arguments]";
            }
        }

        protected class Cmd_Bind : ICommandListener
        {
            /// <summary>
            /// Needs a key name plus at least one word of command. With startArgument 0, "bind f1
            /// load level2" binds "f1" to "load level2", rejoining the remaining words with single
            /// spaces.
            /// </summary>
            public bool OnCommand( string[] arguments, int startArgument )
            {
                if ( arguments.Length < 3 + startArgument )
                    return false;

                string strCmd = "";

                for ( int i = startArgument + 2; i < arguments.Length; i++ )
                {
                    strCmd += arguments[ i ];

                    if ( i < arguments.Length - 1 )
                        strCmd += " ";
                }

                DevConsole.Instance.BindKeyToCommand( arguments[ startArgument + 1 ], strCmd );

                return true;
            }

            public string GetDescription()
            {
                return "Binds keys to console commands.";
            }

            public string GetUsage()
            {
                return "<key> <command>";
            }
        }

        protected class Cmd_Unbind : ICommandListener
        {
            public bool OnCommand( string[] arguments, int startArgument )
            {
                if ( arguments.Length < 2 + startArgument )
                    return false;

                DevConsole.Instance.UnbindKey( arguments[ startArgument + 1 ] );

                return true;
            }

            public string GetDescription()
            {
                return "Unbinds a key.";
            }

            public string GetUsage()
            {
                return "<key>";
            }
        }

        protected class Cmd_Event : ICommandListener
        {
            public bool OnCommand( string[] arguments, int startArgument )
            {
                if ( arguments.Length < 2 + startArgument )
                    return false;

                // "killperm" in either of the two positions after the event name takes priority
                // over "perm". So "event door x killperm" kills the permanent event "door", and
                // "event door perm" posts it as permanent.
                if ( ( arguments.Length > 2 + startArgument && arguments[ startArgument + 2 ] == "killperm" ) ||
                    ( arguments.Length > 3 + startArgument && arguments[ startArgument + 3 ] == "killperm" ) )
                {
                    Game.Instance.EventManager.KillPermanentEvent( arguments[ startArgument + 1 ] );
                    return true;
                }

                bool isPermanent = ( arguments.Length > 2 + startArgument && arguments[ startArgument + 2 ] == "perm" ) ||
                    ( arguments.Length > 3 + startArgument && arguments[ startArgument + 3 ] == "perm" );

                Game.Instance.EventManager.PostEvent( arguments[ startArgument + 1 ], isPermanent );

                return true;
            }

            public string GetDescription()
            {
                return "Posts an event to the system. Specify 'perm' or 'killperm' to post or kill a permanent event.";
            }

            public string GetUsage()
            {
                return "<eventName> [perm|killperm]";
            }
        }

        protected class Cmd_SafeFrame : ICommandListener
        {
            public bool OnCommand(string[] arguments, int startArgument)
            {
                DevConsole.Instance.ToggleSafeFrame();

                return true;
            }

            public string GetDescription()
            {
                return "Toggles the XBox safeframe.";
            }

            public string GetUsage()
            {
                return "[no arguments]";
            }
        }

        protected class Cmd_DevMode : ICommandListener
        {
            public bool OnCommand(string[] arguments, int startArgument)
            {
                // The dev-mode component is created once, with FPS, memory and safe-area display
                // switched on, attached to a new registered object and stored in the static slot.
                // Every later call only flips IsDevMode.
                if (DevConsole.DevModeComponentObject == null)
                {
                    TorqueObject o = new TorqueObject();

                    DevConsole.DevModeComponentObject = new DevModeComponent();
                    DevConsole.DevModeComponentObject.ShowFPS = true;
                    DevConsole.DevModeComponentObject.ShowMemory = true;
                    DevConsole.DevModeComponentObject.ShowSafeAreas = true;
                    DevConsole.DevModeComponentObject.WindowPosition = new Vector2(700, 0);
                    DevConsole.DevModeComponentObject.WindowSize = new Vector2(700, 600);

                    o.Components.AddComponent(DevConsole.DevModeComponentObject);

                    TorqueObjectDatabase.Instance.Register(o);
                }

                DevConsole.DevModeComponentObject.IsDevMode = !DevConsole.DevModeComponentObject.IsDevMode;

                if (DevConsole.DevModeComponentObject.IsDevMode) 
                    DevConsole.Log("Development mode (FPS/Memory/Safeframe) display has been ENABLED.");
                else
                    DevConsole.Log("Development mode (FPS/Memory/Safeframe) display has been DISABLED.");

                return true;
            }

            public string GetDescription()
            {
                return "Displays frames per second (FPS), memory usage, and XBOX safeframe.";
            }

            public string GetUsage()
            {
                return "[no arguments]";
            }
        }

        protected class Cmd_LoadScene : ICommandListener
        {
            public bool OnCommand(string[] arguments, int startArgument)
            {
                // Reads the scene name at index 1 and requires exactly two words, so "load level1"
                // works and extra words are rejected.
                if (arguments.Length != 2 || arguments[1] == null)
                    return false;

                // Adds the extension unless the name already ends with it in any case: "level1"
                // becomes "level1.txscene".
                if (!arguments[1].ToUpper().EndsWith(".TXSCENE"))
                    arguments[1] += ".txscene";

                bool goodScene = false;

                try
                {
                    // Looks for the file under ./data/levels relative to the working directory. An
                    // exception from the path check counts as not found.
                    FileInfo fileInformation = new FileInfo("./data/levels/" + arguments[1]);

                    if (fileInformation.Exists)
                        goodScene = true;
                }
                catch (Exception ex)
                {
                    // No exception expected, just need to initialize the bool.
                    ex.ToString();
                    goodScene = false;
                }

                if (goodScene)
                {
                    // Sets the next scene before unloading the current one, so the screen manager
                    // has its target when the unload happens.
                    Game.Instance.GUIScreenMgr.NextScene = arguments[1];
                    Game.Instance.SceneLoader.UnloadLastScene();
                    DevConsole.Log("The '" + arguments[1] + "' has been loaded.");
                }
                else
                {
                    DevConsole.Error("Could not load '" + arguments[1] + "'.  The scene file could not be found.");
                }
                return true;
            }

            public string GetDescription()
            {
                return "Loads the specified scene.";
            }

            public string GetUsage()
            {
                return "<scene>";
            }
        }

        protected class Cmd_Kill : ICommandListener
        {
            public bool OnCommand(string[] arguments, int startArgument)
            {
                // Needs exactly the object name at index 1. The lookup is by registered name in
                // the object database.
                if (arguments.Length != 2 || arguments[1] == null)
                    return false;

                TorqueBase found = TorqueObjectDatabase.Instance.FindObject(arguments[1]);

                if (found != null)
                {
                    (found as TorqueObject).MarkForDelete = true;
                    DevConsole.Log("Scene object '" + arguments[1] + "' has been killed.");
                }
                else
                {
                    DevConsole.Error("Could not find scene object '" + arguments[1] + "'.");
                }
                return true;
            }

            public string GetDescription()
            {
                return "Kills the specified object.";
            }

            public string GetUsage()
            {
                return "<name>";
            }
        }

        protected class Cmd_GodMode : ICommandListener
        {
            public bool OnCommand(string[] arguments, int startArgument)
            {
                // Flips the shared static flag and reports the new state.
                DevConsole.IsGodMode = !DevConsole.IsGodMode;

                if ( DevConsole.IsGodMode ) 
                    DevConsole.Log( "Player is in GOD mode." );
                else
                    DevConsole.Log("Player is NOT in GOD mode.");

                return true;
            }

            public string GetDescription()
            {
                return "Toggles on/off GOD mode.";
            }

            public string GetUsage()
            {
                return "[no arguments]";
            }
        }
    }
}
