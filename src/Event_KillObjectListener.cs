/*
 * Kills a chosen scene object when the listener's events newly trigger. On registration the
 * component sets OnKill as its OnTriggered response, then calls the base registration, which adds
 * it to the event manager. The inherited RespondToEvents then calls OnKill. OnKill passes the
 * target to its ActorComponent's kill routine, or marks it for deletion when it has no
 * ActorComponent.
 */
using System;
using System.Collections.Generic;

using GarageGames.Torque.Core;
using GarageGames.Torque.Core.Xml;
using GarageGames.Torque.T2D;
using GarageGames.Torque.PlatformerFramework;

namespace PlatformerStarter {
    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]
    public class Event_KillObjectListener : Event_ListenerComponent {
        #region InternalData
        protected T2DSceneObject _killObject;
        #endregion

        /// <summary>
        /// The scene object killed when the listener is triggered
        /// </summary>
        public T2DSceneObject SceneObjectToKill { get { return _killObject; } set { _killObject = value; } }

        #region Response Delegates from stock events.
        public static EventResponseDelegate Kill { get { return OnKill; } }

        public static void OnKill(IEvent_ListenerComponent self) {
            // The cast result is used without a null check, so self must be an
            // Event_KillObjectListener.
            T2DSceneObject obj = (self as Event_KillObjectListener)._killObject;
            
            if (obj != null) {
                // A target with an ActorComponent is passed to that component's Kill. Any other
                // object is only flagged with MarkForDelete.
                if(obj.Components.FindComponent<ActorComponent>() != null) {
                    obj.Components.FindComponent<ActorComponent>().Kill(obj);
                } else {
                    obj.MarkForDelete = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Copy the objects.
        /// </summary>
        /// <param name="obj"></param>
        public override void CopyTo(TorqueComponent obj) {
            base.CopyTo(obj);
            Event_KillObjectListener copy = obj as Event_KillObjectListener;
            copy.SceneObjectToKill = this.SceneObjectToKill;
        }

        #region Internal Funcs
        protected override bool _OnRegister(TorqueObject owner) {
            // This replaces any OnTriggered value before the base class registers the listener.
            // RespondToEvents calls Kill only when the listener goes from untriggered to
            // triggered.
            OnTriggered = Kill;
            return base._OnRegister(owner);
        }
        #endregion
    }
}
