using System.Collections.Generic;
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.T2D;

namespace PlatformerStarter
{
    /// <summary>
    /// This is our base trigger, which can fire events upon contact.
    /// </summary>
    public class Trigger_EventComponent : DirectionalTriggerComponent
    {
        /// <summary>
        /// The numeric values are fixed, so the XML data that stores them depends on them staying
        /// the same.
        /// </summary>
        public enum TriggerType
        {
            Player = 1,
            Enemy = 2,
            AllActors = 3,
            SelectedOnly = 4
        }
        
        protected bool _postPermanentEvents;
        protected bool _killPermanentEvents;

        protected TriggerType _triggerType;

        /// <summary>
        /// Events are posted in list order. Empty names are skipped.
        /// </summary>
        protected List<string> _listEvents = new List<string>();

        protected TorqueObjectType _triggerWith;

        public TriggerType Type
        {
            get { return _triggerType; }
            set { _triggerType = value; }
        }

        public TorqueObjectType TriggerWith
        {
            get { return _triggerWith; }
            set { _triggerWith = value; }
        }
        
        public List<string> CallEvents
        {
            get { return this._listEvents; }
            set { this._listEvents = value; }
        }


        public bool CallEventIsPermanent
        {
            get { return this._postPermanentEvents; }
            set { this._postPermanentEvents = value; }
        } 

        public bool OnTriggerKillPermanentEvents
        {
            get { return this._killPermanentEvents; }
            set { this._killPermanentEvents = value; }
        } 

        #region Class Virtual Overrides

        /// <summary>
        /// Copys from this Object to the supplied object.
        /// </summary>
        public override void CopyTo(TorqueComponent obj)
        {
            // Call the base class.
            base.CopyTo(obj);

            // Copy this class's dynamic data.
            Trigger_EventComponent et = (obj as Trigger_EventComponent);
            et.CallEventIsPermanent = CallEventIsPermanent;
            et.OnTriggerKillPermanentEvents = OnTriggerKillPermanentEvents;
            // The event list reference is shared with the copy.
            et.CallEvents = CallEvents;
            et.Type = Type;
            et.TriggerWith = TriggerWith;
        }

        /// <summary>
        /// Setup collisions, so we collide only with the selected trigger type
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        protected override bool _OnRegister(TorqueObject owner)
        {          
            //Get the SceneObject
            SceneObject = owner as T2DSceneObject;

            // Without a collision component the error is logged and the trigger is not set up.
            if (SceneObject.Collision == null)
            {
                DevConsole.Error("TriggerComponent requires a T2DCollisionComponent. Please add these components to your trigger.\n\n" +
                    "Trigger position: " + SceneObject.Position);
                return false;
            }

            //Setup Collision Poly
            if (SceneObject.Collision.Images.Count == 0)
                SceneObject.Collision.InstallImage(new T2DPolyImage());
            // Collision handling is routed to this component. CollidesWith is cleared first so the
            // switch below starts from no targets.
            SceneObject.Collision.OnCollision = this.OnCollision;
            SceneObject.Collision.CollidesWith = TorqueObjectType.NoObjects;
            // The trigger reports overlaps without pushing the other object.
            SceneObject.Collision.SolveOverlap = false;

            //Setup Object so it can also collide with other objects.
            SceneObject.CollisionsEnabled = true;

            //Set the Object Type for the trigger.
            switch (_triggerType)
            {
                case TriggerType.Player:
                    SceneObject.SetObjectType(PlatformerData.PlayerTriggerObjectType, true);
                    SceneObject.Collision.CollidesWith = PlatformerData.PlayerObjectType;
                    break;

                case TriggerType.Enemy:
                    SceneObject.SetObjectType(PlatformerData.EnemyTriggerObjectType, true);
                    SceneObject.Collision.CollidesWith = PlatformerData.EnemyObjectType;
                    break;

                case TriggerType.AllActors:
                    SceneObject.SetObjectType(PlatformerData.ActorTriggerObjectType, true);
                    SceneObject.Collision.CollidesWith = PlatformerData.ActorObjectType;
                    break;

                // SelectedOnly collides with nothing unless TriggerWith is set below.
                case TriggerType.SelectedOnly:
                    SceneObject.SetObjectType(PlatformerData.ActorTriggerObjectType, true);
                    break;
            }

            // If specific object type is set, also collide with that object type
            if (_triggerWith.Name != null)
            {
                SceneObject.SetObjectType(PlatformerData.ActorTriggerObjectType, true);
                SceneObject.Collision.CollidesWith += _triggerWith;
            }

            // Base registration is not called, so this override returns true on its own.
            return true;
        }
        #endregion

        // Called when we've entered the Event Scene object.
        protected override void _onEnter(T2DSceneObject ourObject, T2DSceneObject theirObject, T2DCollisionInfo info)
        {
            //First check if its an our object if -not return
            if (!theirObject.TestObjectType(ourObject.Collision.CollidesWith))
                return;

            // Call the base class.
            base._onEnter(ourObject, theirObject, info);

            // Raise the event.
            foreach (string eventName in _listEvents)
            {
                if (eventName.Length > 0)
                {
                    // When killing is enabled, events are only removed and are never posted,
                    // whatever CallEventIsPermanent says.
                    if (_killPermanentEvents)
                        Game.Instance.EventManager.KillPermanentEvent(eventName);
                    else
                        Game.Instance.EventManager.PostEvent(eventName, _postPermanentEvents); 
                }
            }
        }

    }

    /// <summary>
    /// Once Only Trigger Component, posts events only once per contact, and can delete its owner
    /// after the first trigger.
    /// </summary>
    /// <doc>
    /// <title>Event Trigger Once Component</title>
    /// <category>Platform Game Framework</category>
    /// <desc>
    ///    Responsible for triggering specified Events when the Owner T2DSceneObject collides with 
    /// the Player Object attached to the Game Instance.  This component can be "Killed" after the first
    /// collision.
    /// </desc>
    /// </doc>
    [TorqueXmlSchemaType]
    public class Trigger_EventOnce : Trigger_EventComponent, ITickObject
    {
        private bool _isTriggered;
        private bool _isColliding;

        protected bool _kill;

        public bool KillAfterFirstTrigger
        {
            get { return this._kill; }
            set { this._kill = value; }
        }

        public override void CopyTo(TorqueComponent obj)
        {
            // Call the base class.
            base.CopyTo(obj);

            // Copy this class's dynamic data.
            Trigger_EventOnce eto = (obj as Trigger_EventOnce);
            eto.KillAfterFirstTrigger = KillAfterFirstTrigger;
        }

        // Called when we've entered the Event Scene object.
        protected override void _onEnter(T2DSceneObject ourObject, T2DSceneObject theirObject,
            T2DCollisionInfo info)
        {
            //First check if its our object - if-not return
            if (!theirObject.TestObjectType(ourObject.Collision.CollidesWith))
                return;
                
            // Marked on every contact, including repeat ones, so ProcessTick can tell that contact
            // is still going on.
            _isColliding = true;

            // Only Trigger once
            if (_isTriggered)
                return;

            // Call the base class if not triggered already-base deals with other events, or calling an event 
            //from this.Brain to _listEvents.
            base._onEnter(ourObject, theirObject, info);

            _isTriggered = true;

            // Kill this Scene Object (this Trigger_EventComponent).
            if (_kill)
                Owner.MarkForDelete = true;
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            // Ticks are used to notice when contact ends and to re-arm the trigger.
            ProcessList.Instance.AddTickCallback(this.Owner, this);

            // Continue using superclass registration.
            return base._OnRegister(owner);
        }

        #region ITickObject Members

        public void InterpolateTick(float k)
        {
        }

        // Reset _isTriggered after we've stopped colliding with the trigger.
        public void ProcessTick(Move move, float dt)
        {
            // The first tick after contact clears the flag. A trigger stays armed-off while
            // collisions keep setting it again, and it re-arms one tick after they stop.
            if (_isTriggered && _isColliding)
            {
                _isColliding = false;
                return;
            }

            if (_isTriggered && !_isColliding)
            {
                _isColliding = false;
                _isTriggered = false;
            }
        }

        #endregion

    }

    /// <summary>
    /// Variable timing can only be used if attached to SceneObject
    /// Events can be raised again once RetriggerTime has elapsed.
    /// </summary>
    /// <doc>
    /// <title>Event Trigger Multiple Component</title>
    /// <category>Platform Game Framework</category>
    /// <desc>
    ///    Responsible for triggering specified Events when the Owner T2DSceneObject collides with 
    /// the Player Object attached to the Game Instance.  It can only be used if the owner is attached
    /// to the SceneObject.  When a collision has occured events specified in _listEvents will be raised and
    /// then not triggered again until the retriggerTime has elapsed.  The retriggerTime can be specified in
    /// defautlValue XML edit box.
    /// </desc>
    /// </doc>
    [TorqueXmlSchemaType]
    public class Trigger_EventMultiple : Trigger_EventComponent, ITickObject
    {

        /// <summary>
        /// Re-Triggering time for events...
        /// </summary>
        protected float _retriggerTime;
        /// <summary>
        /// Measured in hundredths of a second of ticks, since ProcessTick compares the count with
        /// RetriggerTime times 100. For example, 1.5 gives 150 ticks.
        /// </summary>
        public float RetriggerTime
        {
            get { return _retriggerTime; }
            set { _retriggerTime = value; }
        }

        public override void CopyTo(TorqueComponent obj)
        {
            // Call the base class.
            base.CopyTo(obj);

            // Copy this class's dynamic data.
            Trigger_EventMultiple etm = (obj as Trigger_EventMultiple);
            etm.RetriggerTime = RetriggerTime;
        }

        // Called when we've entered the Event Scene object.
        protected override void _onEnter(T2DSceneObject ourObject, T2DSceneObject theirObject,
            T2DCollisionInfo info)
        {
            // This override does not check the object type. Base _onEnter still filters it before
            // events are posted.
            _isColliding = true;

            // Only Trigger once
            if (_isTriggered)
                return;

            // Call the base class if not triggered already-base deals with other events, or calling an event 
            //from this.Brain to _listEvents.
            base._onEnter(ourObject, theirObject, info);

            // A nonzero ticker starts the countdown in ProcessTick.
            _ticker = 1;
            _isTriggered = true;
        }

        #region ITickObject Members

        #region Class Method Overrides

        protected override bool _OnRegister(TorqueObject owner)
        {
            ProcessList.Instance.AddTickCallback(Owner, this);

            // Continue using superclass registration.
            return base._OnRegister(owner);
        }

        #endregion
 
        public void InterpolateTick(float k)
        {
        }

        // Reset _isTriggered after _retriggerTime has elapsed.
        public void ProcessTick(Move move, float dt)
        {
            if (_ticker == 0)
                return;

            _ticker++;
            // When the time is up and contact was still flagged, the trigger re-arms. If nothing
            // collided, the counter stops at 0 and the trigger stays triggered until a contact
            // occurs.
            if (_ticker >= _retriggerTime * 100)
            {
                if (_isColliding)
                {
                    _isColliding = false;
                    _isTriggered = false;
                    return;
                }
                else
                    _ticker = 0;
            }

        }

        #endregion

        /// <summary>
        /// These hide the fields of the same name in Trigger_EventOnce. They are separate fields,
        /// because this class derives from Trigger_EventComponent.
        /// </summary>
        private bool _isTriggered = false;
        private bool _isColliding = false;
        private float _ticker = 0;
    }

    /// <summary>
    /// Variable timing can only be used if attached to SceneObject
    /// If StartTimerOnEventCall is set, the OnTriggered event starts the Trigger_EventTimer component.
    /// </summary>
    /// <doc>
    /// <title>Event Trigger Timer Component</title>
    /// <category>Platform Game Framework</category>
    /// <desc>
    ///    Responsible for triggering specified Events when time has expired.  Uses variable timing and can only
    /// be attached to a SceneObject not triggered as part of an event.  Time is stored as _eventDelay
    /// </desc>
    /// </doc>
    [TorqueXmlSchemaField("TriggerWhenALLEventsRaised", Export = false)]
    [TorqueXmlSchemaField("OnTriggered", Export = false)]
    [TorqueXmlSchemaField("UnTriggered", Export = false)]
    [TorqueXmlSchemaField("ReTriggered", Export = false)]
    [TorqueXmlSchemaType]
    public class Trigger_EventTimer : Event_ListenerComponent, ITickObject
    {
        protected float _eventDelay;
        private float _ticker = 0;
        private bool _started = false;

        protected bool _wait;
        
        protected List<string> _listEvents = new List<string>();

        #region Public Properties

        public List<string> CallEvents
        {
            get { return this._listEvents; }
            set { this._listEvents = value; }
        }

        public float TimeBetweenCallEvent
        {
            get { return this._eventDelay; }
            set { this._eventDelay = value; }
        }

        public bool StartTimerOnEventCall
        {
            get { return this._wait; }
            set { this._wait = value; }
        }
        #endregion

        #region Event Responses

        public static EventResponseDelegate TriggerEvent
        {
            get { return new EventResponseDelegate(OnTriggerEvent); }
        }

        public static void OnTriggerEvent(IEvent_ListenerComponent self)
        {
            T2DSceneObject sceneObject = (self as Trigger_EventTimer).Owner as T2DSceneObject;

            if (sceneObject != null)
            {
                Trigger_EventTimer et = self as Trigger_EventTimer;
                if (et != null)
                    et.StartTimer();
            }
        }
        #endregion  

        //Start the timer by adding this component to the process list.
        public void StartTimer()
        {
            // Only the first call adds the tick callback, so repeated triggers leave the pace alone.
            if (_started)
                return;
            _started = true;
            ProcessList.Instance.AddTickCallback(Owner, this);
        }

        public override void CopyTo(TorqueComponent obj)
        {
            // Call the base class.
            base.CopyTo(obj);

            // Copy this class's dynamic data.
            Trigger_EventTimer et = (obj as Trigger_EventTimer);
            et.CallEvents = CallEvents;
            et.TimeBetweenCallEvent = TimeBetweenCallEvent;
            et.StartTimerOnEventCall = StartTimerOnEventCall;
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            // Turns seconds into a tick count at 45 per second, for example 2 seconds gives 90
            // ticks. This runs on every registration, so registering the same instance again
            // scales it again.
            _eventDelay *= 45.0f;
            // Without waiting, the timer starts at once. Otherwise it registers as an event
            // listener and starts when triggered. Base registration is not called on either path.
            if (!_wait)
            {
                ProcessList.Instance.AddTickCallback(Owner, this);
                return true;
            }
            else
            {
                Game.Instance.EventManager.RegisterListener(this);
                OnTriggered = TriggerEvent;
                return true;
            }
        }

        #region ITickObject Members

        public void InterpolateTick(float k)
        {
        }

        // Post the call events each time _eventDelay has elapsed.
        public void ProcessTick(Move move, float dt)
        {
            _ticker++;
            // Events fire on the first tick after the count passes the delay, so 90 gives a post
            // every 91 ticks.
            if (_ticker > _eventDelay)
            { 
                foreach (string eventName in _listEvents)
                {
                    Game.Instance.EventManager.PostEvent(eventName);
                }
                _ticker = 0;
            }

        }

        #endregion
    }

}
