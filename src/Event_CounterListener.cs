/*
 * Forwards events only after a listener has fired a set number of times. The constructor routes
 * each trigger to a counter. When that counter equals TriggerCount, every non-empty name in
 * PostedEvents is posted, and the counter can first be cleared for another round.
 */
using System.Collections.Generic;
using GarageGames.Torque.Core;
using GarageGames.Torque.Platform;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.Util;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.XNA;
using GarageGames.Torque.TGE;
using System.Xml.Serialization;

namespace PlatformerStarter
{
    [TorqueXmlSchemaType]


    // This is an event listener, similar to SimpleEventListener, but with a counter
    // Every time the event is called it increments the counter (which starts at 0), and when it reaches TriggerCount it posts its events
    // (resetting to 0 if ResetCounterAfterTrigger is on)
    public class Event_CounterListener : Event_ListenerComponent
    {
        [TorqueCloneIgnore]
        public List<string> PostedEvents
        {
            get { return _listForwardedEvents; }
            set { _listForwardedEvents = value; }
        }
        public bool ResetCounterAfterTrigger
        {
            get { return _resetAfterTrigger; }
            set { _resetAfterTrigger = value; }
        }
        public int TriggerCount
        {
            get { return _triggerCount; }
            set { _triggerCount = value; }
        }


        [XmlIgnore]
        public EventResponseDelegate OnTriggered
        {
            get { return _onTriggered; }
            set { _onTriggered = value; }
        }

        [XmlIgnore]
        public EventResponseDelegate ReTriggered
        {
            get { return _reTriggered; }
            set { _reTriggered = value; }
        }

        [XmlIgnore]
        public EventResponseDelegate UnTriggered
        {
            get { return _unTriggered; }
            set { _unTriggered = value; }
        }

        /// <summary>
        /// Names of events posted when the count is reached; empty entries are skipped.
        /// </summary>
        private List<string> _listForwardedEvents = new List<string>();
        /// <summary>
        /// With the default of 1, every trigger posts the events.
        /// </summary>
        private int _triggerCount = 1;
        private bool _resetAfterTrigger = true;
        /// <summary>
        /// Counts triggers since the last reset; it is not serialized or exposed.
        /// </summary>
        int _count = 0;
        public Event_CounterListener()
        {
            // Replacing OnTriggered later disconnects the counter, so forwarding stops.
            OnTriggered = new EventResponseDelegate(IncrementCount);
        }

        protected void IncrementCount(IEvent_ListenerComponent self)
        {
            
            _count++;
            // Uses equality, not at-least. With TriggerCount 3 and reset on, the events post on
            // the third and sixth trigger. With reset off, the count moves past 3 and never
            // matches again, so they post once. A TriggerCount below 1 never matches the first
            // incremented value of 1.
            if (_count == _triggerCount)
            {
                // The counter is cleared before posting, so a posted event that re-triggers this
                // listener starts a fresh count.
                if (_resetAfterTrigger) _count = 0;
                foreach (string ev in _listForwardedEvents)
                {
                    if (ev.Length > 0)
                    {
                        Game.Instance.EventManager.PostEvent(ev);
                    }
                }
            }
        }
    }
}
