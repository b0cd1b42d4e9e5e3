using System;
using System.Collections.Generic;
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;

namespace PlatformerStarter
{
    /// <summary>
    /// Collects event names and hands the whole batch to every registered listener once per tick.
    /// It ticks as soon as it is constructed.
    /// </summary>
    public class EventManager : TorqueObject, ITickObject
    {
        // the events which are currently in effect and need to be dotted out
        private Queue<string> _pendingEvents = new Queue<string>();
        // the events which are to be permanently present in the world
        private List<string> _permanentEvents = new List<string>();
        // the components which need to respond to the events in the world
        private List<IEvent_ListenerComponent> _listEventListeners = new List<IEvent_ListenerComponent>();
        // additional components which need to be removed before the event cycle next runs
        private List<IEvent_ListenerComponent> _removeEventListeners = new List<IEvent_ListenerComponent>();

        public EventManager()
        {
            ProcessList.Instance.AddTickCallback(this, this);
        }

        /// <summary>
        /// Posts an event to the world which will be removed once it has had an impact on the scene graph.
        /// </summary>
        /// <param name="eventName">The event name to post.</param>
        public void PostEvent(string eventName)
        {
            PostEvent(eventName, false);
        }

        /// <summary>
        /// Posts an event to the world which will remain permanently present if isPermanent is true.
        /// </summary>
        /// <param name="eventName">The event name to post.</param>
        /// <param name="isPermanent">The kind of event to post.</param>
        public void PostEvent(string eventName,bool isPermanent)
        {
            if (isPermanent)
            {
                // Duplicate names are ignored in both kinds, so posting one name twice in a tick
                // still delivers it once.
                if (!_permanentEvents.Contains(eventName))
                    _permanentEvents.Add(eventName);
            }
            else
            {
                if (!_pendingEvents.Contains(eventName))
                    _pendingEvents.Enqueue(eventName);
            }
            DevConsole.Log("Event '" + eventName + " ' posted.");
        }


        /// <summary>
        /// Removes a permanent event from the scene graph.
        /// </summary>
        /// <param name="eventName">The event name to remove.</param>
        public void KillPermanentEvent(string eventName)
        {
            // Only permanent events can be removed here. One-off events leave on their own after
            // the next dispatch.
            if(_permanentEvents.Contains(eventName))
                _permanentEvents.Remove(eventName);
        }

        /// <summary>
        /// Registers a listener as being able to respond to events.
        /// </summary>
        /// <param name="listener">The listener to register as sensitive to events.</param>
        public void RegisterListener(IEvent_ListenerComponent listener)
        {
            _listEventListeners.Add(listener);
        }

        /// <summary>
        /// Unregisters a listener from responding to events.
        /// </summary>
        /// <param name="listener">The listener to remove from event listing.</param>
        public void UnregisterListener(IEvent_ListenerComponent listener)
        {
            // Removal is deferred to the start of the next tick. A listener unregistered mid-tick
            // still receives the current tick's events.
            _removeEventListeners.Add(listener);
        }

        /// <summary>
        /// Checks for a listener's IEvent_ListenerComponent interface within this EventManager's sphere of event influence.
        /// </summary>
        /// <param name="listener">The listener to look for.</param>
        /// <returns>True if present, false if not.</returns>
        public bool HasListener(IEvent_ListenerComponent listener)
        {
            return _listEventListeners.Contains(listener);
        }

        /// <summary>
        /// Unregisters all listeners currently in this EventManager's sphere of event influence.
        /// </summary>
        public void ClearAllListeners()
        {
            // Takes effect at once, unlike UnregisterListener. Pending removals are dropped too, so
            // a listener registered again before the next tick stays.
            _listEventListeners.Clear();
            _removeEventListeners.Clear();
        }

        /// <summary>
        /// Retrieves all listeners currently able to respond to events.
        /// </summary>
        /// <returns>A copy of this EventManager's list of IEvent_ListenerComponents.</returns>
        public IEvent_ListenerComponent[] GetListeners()
        {
            return _listEventListeners.ToArray();
        }

        #region ITickObject Members

        /// <summary>
        /// Removes listeners posted for unregister from this manager's database and then dispatches any existing messages.
        /// </summary>
        public virtual void ProcessTick(Move move, float elapsed)
        {
            // remove listeners before the event cycle runs
            if (_removeEventListeners.Count > 0)
            {
                foreach (IEvent_ListenerComponent component in _removeEventListeners)
                {
                    // Removals run before dispatch, so a listener registered and unregistered in
                    // the same tick gets no events.
                    _listEventListeners.Remove(component);
                }
                _removeEventListeners.Clear();
            }
            // dispatch any events
            DispatchMessages();
        }

        public virtual void InterpolateTick(float k)
        { }

        #endregion
        /// <summary>
        /// Pending one-off events are copied out and cleared before delivery. Any event a listener
        /// posts while responding goes to the next tick instead of this batch.
        /// </summary>
        public virtual void DispatchMessages()
        {
            // calls RespondToEvents() on all the 
            // Event_ListenerComponents which are registered with this EventManager.
            Queue<string> eventsQueue = new Queue<string>(_pendingEvents);
            _pendingEvents.Clear();
            // load all the events
            foreach (string eventName in _permanentEvents)
            {
                // Permanent events go after the one-off events in the queue and stay in their
                // list, so they are delivered again every tick.
                eventsQueue.Enqueue(eventName);
            }

            // distribute the complete list of event names to each registered listener; by index,
            // as a listener may register listeners or clear them all while it responds
            for (int i = 0; i < _listEventListeners.Count; i++)
            {
                // Every listener receives the same queue object. If a listener dequeues from it,
                // later listeners in the list see fewer events.
                _listEventListeners[i].RespondToEvents(eventsQueue);
            }
        }
    }
}
