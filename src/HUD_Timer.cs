/*
 * Shows a minutes:seconds game timer in the GUI as a component of a scene object, counting whole
 * seconds up or down while a player actor exists. Registration reads the TimerListensFor list and
 * creates one internal listener per entry. When its named event is raised, that listener finds the
 * object named "hud" and starts its timer, toggles its pause or ends it. Registration also adds
 * the component to the tick list and builds the GUI text; each tick then attaches the GUI to the
 * canvas, checks the end condition, posts the TimerCallsEvents names on state edges, and advances
 * the count. TimerState and LastTimerState are the shared state: listeners write TimerState, and
 * the tick compares it with LastTimerState so each edge is posted once.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GarageGames.Torque.Core;
using GarageGames.Torque.Materials;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque;
using GarageGames.Torque.Sim;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Util;
using GarageGames.Torque.T2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GarageGames.Torque.XNA;

namespace PlatformerStarter
{
    /// <summary>
    /// Keeps the inherited listener fields out of the exported schema, so editors set up the timer
    /// through its own properties and its two event lists.
    /// </summary>
    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField(Name = "Events", Export = false)]
    [TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]
    [TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
    public class HUD_Timer : Event_ListenerComponent, ITickObject
    {
        private static HUD_Timer _instance;

        /// <summary>
        /// Created lazily on first read; the instance made here is a new component of its own, not
        /// one of the registered timers that GetTimerValue and the listeners find by searching the
        /// current folder.
        /// </summary>
        public static HUD_Timer Instance
        {
            get
            {
               
                
                    if ( _instance == null )
                    {
                        _instance = new HUD_Timer( );
                    }
                
                return ( _instance );
                
            }
        }
        
        #region HUD_Timer Members

        /// <summary>
        /// Up adds and Down subtracts one per whole-second step in ProcessTick, and the two
        /// directions use different end tests there.
        /// </summary>
        public enum _enumCounterDirection : int
        {
            Up = 1,
            Down = 2
        }

        /// <summary>
        /// CreateHUDTimerGUI maps each value to a font name, and Custom to a font path; the numeric
        /// values are not read elsewhere in this class.
        /// </summary>
        public enum _textSize : int
        {
            Arial12 = 0,
            Arial14 = 1,
            Arial16 = 2,
            Arial18 = 3,
            Arial20 = 4,
            Arial22 = 5,
            Custom = 6
        }


        // GUI Vars
        protected bool _autorunTimer;
        protected _enumCounterDirection _counterBehavior;
        protected bool _counterCarries;
        protected float _counterStartTime;
        protected float _counterEndTime;
        protected string _counterStartedEvent;
        protected string _counterPausedEvent;
        protected string _counterEndedEvent;
        protected _textSize _tSize;
        /// <summary>
        /// The shown count in seconds; set from StartTime in CreateHUDTimerGUI and moved by one on
        /// each whole-second step in ProcessTick.
        /// </summary>
        protected float _counterCurrentTime;

        // Timer State Variables
        protected _enumTimerState _timerState;
        /// <summary>
        /// The state whose events have already been posted; ProcessTick moves it to match
        /// TimerState right after posting each edge.
        /// </summary>
        protected _enumTimerState _timerLastState;

        // Misc Other Variables
        protected float _elapsed;
        /// <summary>
        /// The owner's position and size, captured when the GUI is built and used only to place and
        /// size the text.
        /// </summary>
        protected Vector2 _pos;
        protected Vector2 _size;

        /// <summary>
        /// Null until CreateHUDTimerGUI gets past its actor check; ProcessTick reads a null window
        /// as not ready and returns.
        /// </summary>
        protected GUIControl _GUIHUDTimerWindow;
        protected GUIBitmapStyle _GUIHUDTimerBitmapStyle;
        protected GUITextStyle _GUIHUDTimerTextStyle;
        protected GUIText _GUIHUDTimerText;

        /// <summary>
        /// Each entry becomes one listener in _OnRegister; changing the list after registration
        /// adds no listeners.
        /// </summary>
        protected List<HUD_TimerControlEvents> _timerControlEvents = new List<HUD_TimerControlEvents>();
        /// <summary>
        /// Entries whose Calls value matches a state edge have their EventName posted by
        /// ProcessTick; entries with an empty name are skipped.
        /// </summary>
        protected List<HUD_TimerCallsEvents> _timerCallsEvents = new List<HUD_TimerCallsEvents>();

        /// <summary>
        /// Null until CreateHUDTimerGUI has run with a player actor present; ProcessTick checks it
        /// before doing anything else.
        /// </summary>
        public GUIControl GUI
        {
            get
            {
                return _GUIHUDTimerWindow;
            }
        }

        
        /// <summary>
        /// When true, CreateHUDTimerGUI leaves the timer Running, so the first tick with an actor
        /// posts the start events; otherwise a start listener must set Running.
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue = "0")]
        public bool AutoRun
        {
            get
            {
                return _autorunTimer;
            }
            set
            {
                _autorunTimer = value;
            }
        }
        /// <summary>
        /// Whether the time carries over from the previous level
        /// instead of starting again at the start time.
        /// </summary>
        [TorqueXmlSchemaType( DefaultValue = "true" )]
        public bool TimerCarriesOver
        {
            get
            {
                return ( _counterCarries );
            }
            set
            {
                _counterCarries = value;
            }
        }
        /// <summary>
        /// Counter direction: Up or Down
        /// </summary>
        [TorqueXmlSchemaType( DefaultValue = "Up" )]
        public _enumCounterDirection Behavior
        {
            get
            {
                return ( _counterBehavior );
            }
            set
            {
                _counterBehavior = value;
            }
        }

        /// <summary>
        /// Size of the timer text.
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue="Arial12")]
        public _textSize TextSize
        {
            get { return _tSize; }
            set
            {
                _tSize = value;
            }
        }

        /// <summary>
        /// Seconds shown first; when TimerCarriesOver is on and persisted data exists,
        /// CreateHUDTimerGUI overwrites this value with the stored "leveltime" integer.
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue="0")]
        public float StartTime
        {
            get
            {
                return ( _counterStartTime );
            }
            set
            {
                _counterStartTime = value;
            }
        }
        /// <summary>
        /// -1 means no end for an Up timer; for Down, CreateHUDTimerGUI replaces any value at or
        /// below -1 with 0, so a Down timer ends at zero by default.
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue="-1")]
        public float EndTime
        {
            get
            {
                return ( _counterEndTime );
            }
            set
            {
                _counterEndTime = value;
            }
        }

        /// <summary>
        /// The setter swaps the whole list; entries are read only once, in _OnRegister.
        /// </summary>
        public List<HUD_TimerControlEvents> TimerListensFor
        {
            get { return _timerControlEvents; }
            set
            {
                _timerControlEvents = value;
            }
        }

        public List<HUD_TimerCallsEvents> TimerCallsEvents
        {
            get { return _timerCallsEvents; }
            set
            {
                _timerCallsEvents = value;
            }
        }

        /// <summary>
        /// Left out of XML and cloning; CreateHUDTimerGUI sets it from StartTime each time the GUI
        /// is built.
        /// </summary>
        [XmlIgnore]
        [TorqueCloneIgnore]
        public float CurrentTime
        {
            get
            {
                return ( _counterCurrentTime );
            }
            set
            {
                _counterCurrentTime = value;
            }
        }

        /// <summary>
        /// State of the timer. This property is
        /// not save to file, so states must be
        /// set manually.
        /// </summary>
        [XmlIgnore]
        public _enumTimerState TimerState
        {
            get { return _timerState; }
            set
            {
                _timerState = value;
            }
        }

        /// <summary>
        /// Helps us to work with the TimerState
        /// properly.
        /// </summary>
        [XmlIgnore]
        public _enumTimerState LastTimerState
        {
            get
            {
                return _timerLastState;
            }
            set
            {
                _timerLastState = value;
            }
        }
        #endregion

        #region ITickObject Members

        /// <summary>
        /// Empty: the count and text change only in whole-second steps inside ProcessTick, so there
        /// is nothing to blend between ticks.
        /// </summary>
        public void InterpolateTick( float k )
        {
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Gets the value of the timer
        /// </summary>
        /// <returns>Current value of the timer</returns>
        public static float GetTimerValue()
        {
            // Walks the current folder in order, skips objects whose exact type name is
            // T2DSceneGraph, and returns the count of the first remaining object that carries a
            // HUD_Timer.
            foreach (TorqueObject t in TorqueObjectDatabase.Instance.CurrentFolder)
            {
                if (t.GetType().Name != "T2DSceneGraph")
                {
                    if (t.Components.FindComponent<HUD_Timer>() != null)
                    {
                        // Reads the field directly, the same value the CurrentTime property
                        // returns.
                        return t.Components.FindComponent<HUD_Timer>()._counterCurrentTime;
                    }
                }
            }
            // Returned when no object in the folder holds a timer.
            return -1f;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Resets the timer to 0
        /// </summary>
        public void ResetTimer()
        {
            // Only the count changes; state, _elapsed and the text are untouched, so the text
            // updates at the next whole-second step, which also moves the count by one, for
            // example to "00:01" on an Up timer.
            CurrentTime = 0f;
        }

        //--------------------------------------------------------------------------------
        public void ProcessTick(Move move, float elapsed)
        {
            // Until a player actor exists, the timer does not attach its GUI, count, end or post
            // events. The GUI is put on the canvas on the first tick that has an actor. A timer
            // registered before the player has no GUI and stays idle, as HUD_Numbers does.
            T2DSceneObject actor = Game.Instance.GetPlayerActor(false);
            if (actor != null && GUI != null)
            {
                if (GUI.Folder == null)
                {
                    // Attaching the window to the canvas happens once; on later ticks the folder
                    // is already set and this is skipped.
                    GUI.Folder = GUICanvas.Instance;
                }
            }
            else
                return;

            // Up with EndTime -1 never ends here. Up with EndTime 60 ends on the tick after the
            // count reaches 60, and Down with EndTime 0 ends once the count is 0 or below. The
            // test also runs while Created or Paused, so a start count already past the end ends
            // the timer at once.
            if ((Behavior == _enumCounterDirection.Up && EndTime != -1f && CurrentTime >= EndTime) ||
                (Behavior == _enumCounterDirection.Down && CurrentTime <= EndTime))
            {
                TimerState = _enumTimerState.Ended;
            }

            // check for end state
            if (TimerState == _enumTimerState.Ended && LastTimerState != _enumTimerState.Ended)
            {
                // End edge: the whenTimerEnded names are posted once, because LastTimerState then
                // becomes Ended and this test fails on every later tick.
                foreach (HUD_TimerCallsEvents s in TimerCallsEvents)
                {
                    if (s.Calls == HUD_TimerCallsEvents._enumTimerEvents.whenTimerEnded)
                    {
                        if (s.EventName.Length != 0)
                        {
                            Game.Instance.EventManager.PostEvent(s.EventName, false);
                        }
                    }
                }
                // Done before the start and pause tests below, so once Ended neither can pass
                // again: they need LastTimerState to be Created, Paused or Running.
                LastTimerState = _enumTimerState.Ended;
            }
            // check for start state
            if (((TimerState == _enumTimerState.Running && LastTimerState == _enumTimerState.Created))
                || (TimerState == _enumTimerState.Running && LastTimerState == _enumTimerState.Paused))
            {
                // Start edge: reached from Created or from Paused, so resuming after a pause posts
                // whenTimerStarted again. A timer paused straight from Created posts nothing and
                // keeps LastTimerState at Created, so its later start still posts.
                foreach (HUD_TimerCallsEvents s in TimerCallsEvents)
                {
                    if (s.Calls == HUD_TimerCallsEvents._enumTimerEvents.whenTimerStarted)
                    {
                        if (s.EventName.Length != 0)
                        {
                            Game.Instance.EventManager.PostEvent(s.EventName, false);
                        }
                    }
                }
                LastTimerState = _enumTimerState.Running;
            }
            // check for pause state
            if (TimerState == _enumTimerState.Paused && LastTimerState == _enumTimerState.Running)
            {
                // Pause edge: only from Running, so a pause toggled on and off again between two
                // ticks posts nothing.
                foreach (HUD_TimerCallsEvents s in TimerCallsEvents)
                {
                    if (s.Calls == HUD_TimerCallsEvents._enumTimerEvents.whenTimerPaused)
                    {
                        if (s.EventName.Length != 0)
                        {
                            Game.Instance.EventManager.PostEvent(s.EventName, false);
                        }
                    }
                }
                LastTimerState = _enumTimerState.Paused;
            }
            
            // The count moves only while Running; Created, Paused and Ended freeze it.
            if (TimerState == _enumTimerState.Running)
            {
                if (actor != null)
                {
                    // Tick time is summed, and on reaching one second it is reset to 0 rather than
                    // reduced by 1, so the remainder is dropped. Ticks of 0.3 give 0.3, 0.6, 0.9
                    // and 1.2, then one step and a restart from 0. A single tick of 2.5 also gives
                    // only one step.
                    _elapsed += elapsed;
                    if (_elapsed >= 1f)
                    {
                        _elapsed = 0;
                        if (Behavior == _enumCounterDirection.Up)
                        {
                            CurrentTime += 1f;
                        }
                        else
                        {
                            CurrentTime -= 1f;
                        }

                        //minutes calculation
                        float seconds = CurrentTime % 60f;
                        // Minutes are counted by taking off 60 while the rest stays non-negative.
                        // For 125, the loop gives 65 and 5 (two minutes), then -55 ends it, and
                        // seconds is 125 % 60 = 5, so the text reads "02:05". A negative count
                        // skips the loop and leaves minutes at 0.
                        float minutes = 0;
                        float i = CurrentTime;
                        while (i >= 0)
                        {
                            i -= 60;
                            if (i >= 0)
                            {
                                minutes++;
                            }
                        }
                        string minutesText = "";
                        // Only 0 to 9 minutes get a leading zero; 600 seconds shows as "10:00".
                        if (minutes <= 9)
                        {
                            minutesText = "0" + minutes.ToString();
                        }
                        else
                        {
                            minutesText = minutes.ToString();
                        }

                        //seconds calculation
                        string secondsText = "";
                        // seconds holds the seconds part; values 0 to 9 get a leading zero, so 7
                        // becomes "07".
                        if (seconds <= 9)
                        {
                            secondsText = "0" + seconds.ToString();
                        }
                        else
                        {
                            secondsText = seconds.ToString();
                        }

                        // The text is rewritten only on whole-second steps, so between steps it
                        // keeps its last value.
                        _GUIHUDTimerText.Text = minutesText + ":" + secondsText;
                    }
                }
            }
        }

        // Create the GUI object
        public void CreateHUDTimerGUI()
        {
            // Without a player actor the method stops here, leaving the GUI fields null and the
            // state unchanged, and ProcessTick then returns early on each tick.
            T2DSceneObject actor = Game.Instance.GetPlayerActor(false);
            if (actor == null)
                return;

            // Basic Default Values if not editied in XML
            if (Behavior == _enumCounterDirection.Down && EndTime <= -1f)
            {
                EndTime = 0;
            }

            //HUD!!!WINDOW!!!
            GUIStyle guiWindow = new GUIStyle();
            guiWindow.IsOpaque = false;
            guiWindow.Anchor = AnchorFlags.NONE;
            //Bitmap Style
            _GUIHUDTimerBitmapStyle = new GUIBitmapStyle();
            _GUIHUDTimerBitmapStyle.HasBorder = true;
            _GUIHUDTimerBitmapStyle.Anchor = AnchorFlags.TOP | AnchorFlags.RIGHT;


            // A zero-size, non-opaque container at the origin; it is the control ProcessTick puts
            // on the canvas, with the text as its child.
            _GUIHUDTimerWindow = new GUIControl();
            _GUIHUDTimerWindow.Style = guiWindow;
            _GUIHUDTimerWindow.Name = "TheHUD";
            _GUIHUDTimerWindow.SetPosition(new Vector2(0, 0));
            _GUIHUDTimerWindow.Size = new GarageGames.Torque.MathUtil.SizeF(0, 0);

            // Text GUITextStyle
            _GUIHUDTimerTextStyle = new GUITextStyle();
            // The TextSize switch below overwrites this for every listed value; it stays only for
            // a value outside the enum.
            _GUIHUDTimerTextStyle.FontType = "arial12";

            _GUIHUDTimerTextStyle.TextColor = Color.White;
            _GUIHUDTimerTextStyle.SizeToText = true;
            _GUIHUDTimerTextStyle.Alignment = TextAlignment.LEFT;

            _GUIHUDTimerText = new GUIText();
            _GUIHUDTimerText.Name = "HUDWindow1";
            _GUIHUDTimerText.Style = _GUIHUDTimerTextStyle;
            _GUIHUDTimerText.Visible = true;
            // Makes the text a child of the window, the only control ProcessTick places on the
            // canvas.
            _GUIHUDTimerText.Folder = _GUIHUDTimerWindow;

            switch (_tSize)
            {
                case _textSize.Arial12:
                    _GUIHUDTimerTextStyle.FontType = "arial12";
                    break;
                case _textSize.Arial14:
                    _GUIHUDTimerTextStyle.FontType = "arial14";
                    break;
                case _textSize.Arial16:
                    _GUIHUDTimerTextStyle.FontType = "arial16";
                    break;
                case _textSize.Arial18:
                    _GUIHUDTimerTextStyle.FontType = "arial18";
                    break;
                case _textSize.Arial20:
                    _GUIHUDTimerTextStyle.FontType = "arial20";
                    break;
                case _textSize.Arial22:
                    _GUIHUDTimerTextStyle.FontType = "arial22";
                    break;
                case _textSize.Custom:
                    _GUIHUDTimerTextStyle.FontType = "data\\fonts\\BPNumbers";
                    break;
                default:
                    break;
            }

            // Carry-over needs both the flag and non-empty persisted data. The stored "leveltime"
            // integer replaces StartTime itself, so a later CopyTo passes the carried value on.
            if (TimerCarriesOver == true && Game.Instance.PersistenceManager.IsManagerEmpty() == false)
            {
                StartTime = Game.Instance.PersistenceManager.GetIntValue("leveltime");
            }
            // The count begins at StartTime here, whether or not that value was carried over.
            CurrentTime = StartTime;


            // Matches the exact type name only; any other owner is read as the scene object it is.
            if (Owner.GetType().Name == "T2DSceneObject")
            {
                T2DSceneObject owner = (T2DSceneObject)Owner;

                _pos = new Vector2(owner.Position.X, owner.Position.Y);
                _size = new Vector2(owner.Size.X, owner.Size.Y);
            }
            else
            {
                T2DSceneObject owner = Owner as T2DSceneObject;

                _pos = new Vector2(owner.Position.X, owner.Position.Y);
                _size = new Vector2(owner.Size.X, owner.Size.Y);
            }

            // The text goes at the owner's top-left corner, which is its position minus half its
            // size. An owner at (10, 20) sized (8, 4) gives (6, 18), which then goes through
            // ConvertScreenToWorldCoords.
            Vector2 spos = Game.Instance.thisPlatform.ConvertScreenToWorldCoords(new Vector2(_pos.X - _size.X / 2f, _pos.Y - _size.Y / 2f));
            _GUIHUDTimerText.SetPosition(new Vector2(spos.X, spos.Y));
            // The text box takes the owner's size.
            _GUIHUDTimerText.Size = new GarageGames.Torque.MathUtil.SizeF(_size.X, _size.Y);

            //minutes calculation
            float seconds = CurrentTime % 60f;
            float minutes = 0;
            // This loop reads StartTime, which equals CurrentTime at this point, so the first text
            // follows the same minutes:seconds format that ProcessTick writes.
            float i = StartTime;
            while (i >= 0)
            {
                i -= 60;
                if (i >= 0)
                {
                    minutes++;
                }
            }
            string minutesText = "";
            if (minutes <= 9)
            {
                minutesText = "0" + minutes.ToString();
            }
            else
            {
                minutesText = minutes.ToString();
            }

            //seconds calculation
            string secondsText = "";
            if (seconds <= 9)
            {
                secondsText = "0" + seconds.ToString();
            }
            else
            {
                secondsText = seconds.ToString();
            }

            // Set before any tick, so the start count is shown as soon as the window reaches the
            // canvas.
            _GUIHUDTimerText.Text = minutesText + ":" + secondsText;

            // Created goes into both fields so no edge is pending; with AutoRun, the switch to
            // Running makes the first tick with an actor post the start events.
            TimerState = _enumTimerState.Created;
            LastTimerState = TimerState;
            if (AutoRun)
            {
                TimerState = _enumTimerState.Running;
            }
        }

        #endregion

        #region HUD_TimerControlEvents Members

        /// <summary>
        /// An editor-set pair naming an event and the timer action it triggers; _OnRegister turns
        /// each pair into a listener.
        /// </summary>
        public class HUD_TimerControlEvents
        {
            public enum _enumTimerEvents : int
            {
                TimerStartEvent = 0,
                TimerPauseEvent = 1,
                TimerEndEvent = 2
            }


            protected _enumTimerEvents _timerListensFor;
            protected string _eventName;

            public _enumTimerEvents ListenFor
            {
                get { return _timerListensFor; }
                set { _timerListensFor = value; }
            }

            public string EventName
            {
                get { return _eventName; }
                set { _eventName = value; }
            }

        }

        #endregion

        #region HUD_TimerCallsEvents Members

        /// <summary>
        /// An editor-set pair naming an event for ProcessTick to post when the timer reaches the
        /// given state.
        /// </summary>
        public class HUD_TimerCallsEvents
        {
            public enum _enumTimerEvents : int
            {
                whenTimerStarted = 0,
                whenTimerPaused = 1,
                whenTimerEnded = 2
            }


            protected _enumTimerEvents _timerCalls;
            protected string _eventName;

            public _enumTimerEvents Calls
            {
                get { return _timerCalls; }
                set { _timerCalls = value; }
            }

            public string EventName
            {
                get { return _eventName; }
                set { _eventName = value; }
            }

        }

        /// <summary>
        /// The start and pause listeners never move a timer out of Ended; only code that writes
        /// TimerState directly can.
        /// </summary>
        public enum _enumTimerState : int
        {
            Created = 0,
            Running = 1,
            Paused = 2,
            Ended = 3
        }


        #endregion

        /// <summary>
        /// A listener created in _OnRegister for each start entry; its response ignores the
        /// component passed in and acts on the object named "hud".
        /// </summary>
        [TorqueXmlSchemaType]
        [TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
        [TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]
        [TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
        [TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
        private class Event_TimerStartListener : Event_ListenerComponent
        {
            /// <summary>
            /// Returns a new delegate on each read.
            /// </summary>
            public static EventResponseDelegate TimerStart
            {
                get { return new EventResponseDelegate(StartTimer); }
            }

            /// <summary>
            /// Sets Running on the HUD_Timer of each object named "hud" in the current folder,
            /// skipping scene graphs and any timer already Ended, so a Paused timer resumes too.
            /// The change only posts events and moves the count on that timer's next tick.
            /// </summary>
            public static void StartTimer(IEvent_ListenerComponent self)
            {
                foreach (TorqueObject t in TorqueObjectDatabase.Instance.CurrentFolder)
                {
                    if (t.GetType().Name != "T2DSceneGraph")
                    {
                        if (t.Name == "hud")
                        {
                            if (t.Components.FindComponent<HUD_Timer>() != null)
                            {
                                if (t.Components.FindComponent<HUD_Timer>().TimerState != HUD_Timer._enumTimerState.Ended)
                                {
                                    t.Components.FindComponent<HUD_Timer>().TimerState = HUD_Timer._enumTimerState.Running;
                                }
                            }
                        }
                    }
                }
            }

            public virtual void InitTimerStart(TorqueObject owner)
            {
                OnTriggered = new EventResponseDelegate(Event_TimerStartListener.StartTimer);
                // Registers straight with the event manager, so the listener works without being
                // added to an object's components.
                Game.Instance.EventManager.RegisterListener(this);
            }

            public override void CopyTo(TorqueComponent obj)
            {
                base.CopyTo(obj);
            }

            protected override bool _OnRegister(TorqueObject owner)
            {
                // Sets the response again on component registration, so it is in place whether the
                // listener is registered this way or through InitTimerStart.
                OnTriggered = new EventResponseDelegate(Event_TimerStartListener.StartTimer);
                return base._OnRegister(owner);
            }
        }

        [TorqueXmlSchemaType]
        [TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
        [TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]
        [TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
        [TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
        private class Event_TimerPauseListener : Event_ListenerComponent
        {
            public static EventResponseDelegate TimerPause
            {
                get { return new EventResponseDelegate(PauseTimer); }
            }

            /// <summary>
            /// Toggles each "hud" timer between Paused and Running unless it is Ended; a Created
            /// timer becomes Paused, not Running.
            /// </summary>
            public static void PauseTimer(IEvent_ListenerComponent self)
            {
                foreach (TorqueObject t in TorqueObjectDatabase.Instance.CurrentFolder)
                {
                    if (t.GetType().Name != "T2DSceneGraph")
                    {
                        if (t.Name == "hud")
                        {
                            if (t.Components.FindComponent<HUD_Timer>() != null)
                            {
                                if (t.Components.FindComponent<HUD_Timer>().TimerState != HUD_Timer._enumTimerState.Ended)
                                {
                                    if (t.Components.FindComponent<HUD_Timer>().TimerState == HUD_Timer._enumTimerState.Paused)
                                    {
                                        t.Components.FindComponent<HUD_Timer>().TimerState = HUD_Timer._enumTimerState.Running;
                                    }
                                    else
                                    {
                                        t.Components.FindComponent<HUD_Timer>().TimerState = HUD_Timer._enumTimerState.Paused;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            public virtual void InitTimerPause(TorqueObject owner)
            {
                OnTriggered = new EventResponseDelegate(Event_TimerPauseListener.PauseTimer);
                Game.Instance.EventManager.RegisterListener(this);
            }

            public override void CopyTo(TorqueComponent obj)
            {
                base.CopyTo(obj);
            }

            protected override bool _OnRegister(TorqueObject owner)
            {
                OnTriggered = new EventResponseDelegate(Event_TimerPauseListener.PauseTimer);
                return base._OnRegister(owner);
            }
        }

        [TorqueXmlSchemaType]
        [TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
        [TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]
        [TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
        [TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
        private class Event_TimerStopListener : Event_ListenerComponent
        {
            public static EventResponseDelegate TimerStop
            {
                get { return new EventResponseDelegate(StopTimer); }
            }

            /// <summary>
            /// Ends each "hud" timer with no state check, so a Created or Paused timer ends too;
            /// ProcessTick then posts the end events once.
            /// </summary>
            public static void StopTimer(IEvent_ListenerComponent self)
            {
                foreach (TorqueObject t in TorqueObjectDatabase.Instance.CurrentFolder)
                {
                    if (t.GetType().Name != "T2DSceneGraph")
                    {
                        if (t.Name == "hud")
                        {
                            if (t.Components.FindComponent<HUD_Timer>() != null)
                            {
                                t.Components.FindComponent<HUD_Timer>().TimerState = HUD_Timer._enumTimerState.Ended;
                            }
                        }
                    }
                }
            }

            public virtual void InitTimerStop(TorqueObject owner)
            {
                OnTriggered = new EventResponseDelegate(Event_TimerStopListener.StopTimer);
                Game.Instance.EventManager.RegisterListener(this);
            }

            public override void CopyTo(TorqueComponent obj)
            {
                base.CopyTo(obj);
            }

            protected override bool _OnRegister(TorqueObject owner)
            {
                OnTriggered = new EventResponseDelegate(Event_TimerStopListener.StopTimer);
                return base._OnRegister(owner);
            }
        }

        #region HUD_Timer Members

        /// <summary>
        /// Copies the editor settings. The two event lists are assigned by reference, so the copy
        /// shares the same List objects and entries; CurrentTime and both state fields are not
        /// copied.
        /// </summary>
        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);

            HUD_Timer copy = obj as HUD_Timer;
            copy.AutoRun = AutoRun;
            copy.Behavior = Behavior;
            copy.TimerCarriesOver = TimerCarriesOver;
            copy.TextSize = TextSize;
            copy.StartTime = StartTime;
            copy.EndTime = EndTime;
            copy.TimerCallsEvents = TimerCallsEvents;
            copy.TimerListensFor = TimerListensFor;
        }

        /// <summary>
        /// The order matters: listeners are built from TimerListensFor, then the tick callback is
        /// added, then the GUI is built, and last the game is told a HUD is live. A failed base
        /// registration returns before any of these steps.
        /// </summary>
        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
            {
                return ( false );
            }

            // Clears any partial second, so the first step comes a full second after ticking
            // starts.
            _elapsed = 0;

            foreach (HUD_TimerControlEvents h in TimerListensFor)
            {

                // Each entry makes a new listener holding just that one event name, so listing an
                // event twice creates two listeners for it.
                switch (h.ListenFor)
                {
                    case HUD_TimerControlEvents._enumTimerEvents.TimerStartEvent:
                        Event_TimerStartListener newTimerStartEvent = new Event_TimerStartListener();

                        newTimerStartEvent.Events.Add(h.EventName);
                        newTimerStartEvent.InitTimerStart(owner);
                        break;
                    case HUD_TimerControlEvents._enumTimerEvents.TimerPauseEvent:
                        Event_TimerPauseListener newTimerPauseEvent = new Event_TimerPauseListener();
                        
                        newTimerPauseEvent.Events.Add(h.EventName);
                        newTimerPauseEvent.InitTimerPause(owner);
                        break;
                    case HUD_TimerControlEvents._enumTimerEvents.TimerEndEvent:
                        Event_TimerStopListener newTimerStopEvent = new Event_TimerStopListener();
                        
                        newTimerStopEvent.Events.Add(h.EventName);
                        newTimerStopEvent.InitTimerStop(owner);
                        break;
                    default:
                        break;
                }
            }


            // Register with the process list.
            ProcessList.Instance.AddTickCallback( Owner, this );

            // Create the GUI object
            CreateHUDTimerGUI();

            // Set even when CreateHUDTimerGUI returned early for lack of an actor.
            Game.Instance._hudIsAlive = true;
            return ( true );
        }

        protected override void _OnUnregister()
        {
            base._OnUnregister( );

            // Forcing Ended also stops the start and pause listeners from acting on this timer.
            if (TimerState != _enumTimerState.Ended)
            {
                TimerState = _enumTimerState.Ended;
            }

            // The window is null if CreateHUDTimerGUI stopped for lack of an actor.
            if (_GUIHUDTimerWindow != null)
            {
                _GUIHUDTimerWindow.MarkForDelete = true;
            }

            Game.Instance._hudIsAlive = false;
        }

        #endregion
    }
}
