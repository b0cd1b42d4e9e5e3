using System;
using System.Collections.Generic;

using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using GarageGames.Torque.Core.Xml;

namespace PlatformerStarter {
    /// <summary>
    /// Base for every event listener below. Each tick the event manager hands it the queue of
    /// raised events, and it fires OnTriggered on the first matching dispatch, ReTriggered on each
    /// later consecutive match, and UnTriggered on the first dispatch without a match.
    /// </summary>
    public class Event_ListenerComponent : TorqueComponent, IEvent_ListenerComponent {
        #region Private
        List<string>        _listEvents = new List<string>();
        bool                 _didTriggerOnLastDispatch = false;
        #endregion
        #region List of Events.

        /// <summary>
        /// A list of Events that this listener will respond to.
        /// </summary>
        public virtual List<string> Events {
            get { return _listEvents; }
            set { _listEvents = value; }
        }
        #endregion
        #region Trigger
        /// <summary>
        /// Will only trigger when all of the listed events have occured, in user appropriate logic.
        /// </summary>
        public bool TriggerWhenALLEventsRaised {
            get { return _triggerWhenAllEventsRaised; }
            set { _triggerWhenAllEventsRaised = value; }
        }
        protected bool _triggerWhenAllEventsRaised = false;
        #endregion

        #region Response Delegates
        /// <summary>
        /// This is our event response delegate.
        /// </summary>
        public EventResponseDelegate OnTriggered {
            get { return _onTriggered; }
            set { _onTriggered = value; }
        }
        protected EventResponseDelegate _onTriggered;
        public EventResponseDelegate ReTriggered {
            get { return _reTriggered; }
            set { _reTriggered = value; }
        }
        protected EventResponseDelegate _reTriggered;
        public EventResponseDelegate UnTriggered {
            get { return _unTriggered; }
            set { _unTriggered = value; }
        }
        protected EventResponseDelegate _unTriggered;
        #endregion

        #region IEvent_ListnerComponents
        /// <summary>
        /// This is the method that will be called when our event is raised.
        /// </summary>
        /// <param name="raisedEvents">A event has only been raised for one process tick, therefore trying to respond next update will fail.  We queue up all of the raised events and will process our responses in order.</param>
        public virtual void RespondToEvents(Queue<string> raisedEvents) {
         
            // In "all" mode this starts true and any missing event clears it. In "any" mode it
            // starts false and any present event sets it. With an empty Events list, "all" mode is
            // therefore true whenever the queue is non-empty.
            bool triggered = _triggerWhenAllEventsRaised;
            if (raisedEvents.Count > 0) {
                if (_triggerWhenAllEventsRaised) {
                    // Contains on a Queue is a linear scan, so this costs events times queue
                    // length per dispatch.
                    foreach (string e in _listEvents) { if (raisedEvents.Contains(e) == false) { triggered = false; break; } }
                } else {
                    foreach (string e in _listEvents) { 
                        if (raisedEvents.Contains(e)) { triggered = true; break; } 
                    }
                }
            } else { triggered = false; }

            if (triggered) {
                // ReTriggered fires only when the previous dispatch also triggered. A null
                // ReTriggered makes a sustained trigger silent after the first tick.
                if (_didTriggerOnLastDispatch) { if (ReTriggered != null) { ReTriggered(this); } }
                else if (OnTriggered != null) { OnTriggered(this); }
            } else if( _didTriggerOnLastDispatch && UnTriggered != null) { UnTriggered(this); }
            // Remembered for the next dispatch, so the On/Re/Un choice depends on consecutive
            // calls and not on time.
            _didTriggerOnLastDispatch = triggered;
        }

        /// <summary>
        /// Called when we register.
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        protected override bool _OnRegister(TorqueObject owner) {
            if (!base._OnRegister(owner)) { return false; }

            // Subclasses set OnTriggered before calling into this, so the delegate is in place
            // before the manager can dispatch to it.
            Game.Instance.EventManager.RegisterListener(this);
            return true;
        }
        /// <summary>
        /// Called when we unregister.
        /// </summary>
        protected override void _OnUnregister() {
            // Unregisters before the base teardown so the manager stops dispatching to a component
            // that is being torn down.
            Game.Instance.EventManager.UnregisterListener(this);
            base._OnUnregister();
        }

        /// <summary>
        /// This returns an array of events that we are listening for.  The EventManager will keep an internal database.
        /// </summary>
        /// <returns>An array of strings representing events to be cataloged.</returns>
        public string[] GetRespondingEvents() { return _listEvents.ToArray(); }
        #endregion
        #region Copy
        /// <summary>
        /// Used when we copy our components - cloning, or creating new objects from old ones, we need a 'deep' copy
        /// which means create new objects within and new references to this object.
        /// </summary>
        /// <param name="obj"></param>
        public override void CopyTo(TorqueComponent obj) {
            base.CopyTo(obj);
            Event_ListenerComponent copy = obj as Event_ListenerComponent;
            // The list reference is shared, not copied. Adding an event to one instance's list
            // also changes it for the copy.
            copy.Events = this.Events;
            copy.TriggerWhenALLEventsRaised = this.TriggerWhenALLEventsRaised;

            // The delegates copied here are usually static handlers that look up the owner through
            // the argument they are passed, so sharing them between copies still targets each
            // copy's own owner.
            copy.OnTriggered = this.OnTriggered;
            copy.ReTriggered = this.ReTriggered;
            copy.UnTriggered = this.UnTriggered;
        }
        #endregion

    }
}
