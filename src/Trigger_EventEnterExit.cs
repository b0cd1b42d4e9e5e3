/*
 * Fires one set of events when an object enters the trigger and another when it leaves. Entry
 * comes from collisions through _onEnter, which lets the base handler post the enter events only
 * on the first contact. Exit has no collision callback, so ProcessTick infers it when _isColliding
 * has not been refreshed since the previous tick, and then runs _onExit. Either direction can
 * delete the owner after firing. Exit events are either posted or, instead, used to kill permanent
 * events.
 */
using System;
using System.Collections.Generic;
using GarageGames.Torque.T2D;
using GarageGames.Torque.Sim;
using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;

namespace PlatformerStarter
{
    [TorqueXmlSchemaField(Name = "CallEvents", Export = false)]
    [TorqueXmlSchemaField(Name = "CallEventIsPermanent", Export = false)]
    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField(Name = "OnTriggerKillPermanentEvents", Export = false)]
    public class Trigger_EventEnterExit : Trigger_EventComponent, ITickObject 
    {
        protected List<string> _listExitEvents = new List<string>();

        /// <summary>
        /// True from the first accepted contact until _onExit; it blocks repeated enter events
        /// while an object stays inside.
        /// </summary>
        private bool _isTriggered = false;

        /// <summary>
        /// Set by each accepted contact and cleared by ProcessTick, so it stays true across a tick
        /// only if a new contact arrived in between.
        /// </summary>
        private bool _isColliding = false;

        protected bool _killPermanentExitEvents = false;

        protected bool _postPermanentExitEvents = false;

        protected bool _kill = false;

        protected bool _killExit = false;

        public TriggerType Type
        {
            get { return _triggerType; }
            set { _triggerType = value; }
        }

        public GarageGames.Torque.Core.TorqueObjectType TriggerWith
        {
            get { return _triggerWith; }
            set { _triggerWith = value; }
        }

        public List<string> EnterCallEvents
        {
            get { return _listEvents; }
            set { _listEvents = value; }
        }

        public bool KillAfterFirstEnter
        {
            get { return _kill; }
            set { _kill = value; }
        }

        public bool EnterCallEventIsPermanent
        {
            get { return _postPermanentEvents; }
            set { _postPermanentEvents = value; }
        }

        public bool OnEnterKillPermanentEvents
        {
            get { return _killPermanentEvents; }
            set { _killPermanentEvents = value; }
        }

        public List<string> ExitCallEvents
        {
            get { return _listExitEvents; }
            set { _listExitEvents = value; }
        }

        public bool KillAfterFirstExit
        {
            get { return _killExit; }
            set { _killExit = value; }
        }

        public bool ExitCallEventIsPermanent
        {
            get { return _postPermanentExitEvents; }
            set { _postPermanentExitEvents = value; }
        }

        public bool OnExitKillPermanentEvents
        {
            get { return _killPermanentExitEvents; }
            set { _killPermanentExitEvents = value; }
        }

        public void InterpolateTick(float k) { }

        /// <summary>
        /// Trace: a contact sets _isColliding, the next tick clears it, and if no contact arrives
        /// before the following tick, that tick calls _onExit. Nothing happens while the trigger is
        /// not triggered.
        /// </summary>
        public void ProcessTick(Move move, float dt)
        {
            if (_isTriggered && _isColliding)
            {
                _isColliding = false;
                return;
            }
            else if (_isTriggered && !_isColliding)
            {
                _onExit();
            }
        }

        public override void CopyTo(TorqueComponent obj)
        {
            // The setters store the given list, so the clone shares the enter and exit event lists
            // with this instance.
            base.CopyTo(obj);
            Trigger_EventEnterExit rhs = obj as Trigger_EventEnterExit;
            rhs.Type = Type;
            rhs.TriggerWith = TriggerWith;
            rhs.EnterCallEvents = EnterCallEvents;
            rhs.KillAfterFirstEnter = KillAfterFirstEnter;
            rhs.EnterCallEvents = EnterCallEvents;
            rhs.EnterCallEventIsPermanent = EnterCallEventIsPermanent;
            rhs.OnEnterKillPermanentEvents = OnEnterKillPermanentEvents;
            rhs.KillAfterFirstExit = KillAfterFirstExit;
            rhs.ExitCallEvents = ExitCallEvents;
            rhs.ExitCallEventIsPermanent = ExitCallEventIsPermanent;
            rhs.OnExitKillPermanentEvents = OnExitKillPermanentEvents;
        }

        protected override void _onEnter(T2DSceneObject ourObject, T2DSceneObject theirObject, T2DCollisionInfo info)
        {
            // For SelectedOnly, only objects of the TriggerWith type count; other objects neither
            // mark a contact nor trigger.
            if (_triggerType == TriggerType.SelectedOnly)
            {
                if (!theirObject.TestObjectType(_triggerWith))
                {
                    return;
                }
            }

            _isColliding = true;

            if (!_isTriggered)
            {
                base._onEnter(ourObject, theirObject, info);
                _isTriggered = true;

                // Deletion is requested only on the triggering contact, after the base handler has
                // run.
                if (_kill)
                {
                    Owner.MarkForDelete = true;
                }
            }
        }

        /// <summary>
        /// Resets both flags first, so a later contact can trigger again.
        /// </summary>
        protected virtual void _onExit()
        {
            //We exited our trigger. Lets reset our triggered variables.
            _isColliding = false;
            _isTriggered = false;

            //Lets test if there are no events setup. If there are no events
            //setup, there is nothing to do. Return.
            if (_listExitEvents.Count == 0)
            {
                // Returning here also skips KillAfterFirstExit, so the owner is not deleted on
                // exit when no exit events are set.
                return;
            }

            //Loop through our event list
            foreach (string evt in _listExitEvents)
            {
                //Make sure the EventName is valid.
                if (evt.Length > 0)
                {
                    //Do we want to kill the permanent events?
                    if (_killPermanentExitEvents)
                    {
                        // Empty names are skipped; when OnExitKillPermanentEvents is set, every
                        // named event is killed and none is posted.
                        Game.Instance.EventManager.KillPermanentEvent(evt);
                    }
                    else
                    {
                        //Nope, just post the event
                        Game.Instance.EventManager.PostEvent(evt, _postPermanentExitEvents);
                    }
                }
            }

            // Runs only after all exit events have been handled.
            if (_killExit)
            {
                Owner.MarkForDelete = true;
            }
        }
       
        protected override bool _OnRegister(TorqueObject owner)
        {
            //Add to the tick manager in the scene.
            GarageGames.Torque.Sim.ProcessList.Instance.AddTickCallback(Owner, this);

            return base._OnRegister(owner);
        }
    }
}
