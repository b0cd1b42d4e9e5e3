/*
 * Plays a one-shot sound from data\\sounds\\general when the listener's events newly trigger.
 * _OnRegister sets OnPlaySound as the OnTriggered response and then lets the base class register
 * with the event manager. OnPlaySound takes the first SoundToPlay entry and hands it to
 * _playSound, which plays it through the SoundManager with no distance argument.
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
    public class Event_SoundListener : Event_ListenerComponent {
        #region Internal Data
        protected List<string>  _sound = new List<string>();
        #endregion

        /// <summary>
        /// A sound played when the listener is triggered a single time
        /// </summary>
        public List<string> SoundToPlay { get { return _sound; } set { _sound = value; } }

        #region Response Delegates from stock events.
        public static EventResponseDelegate PlaySound { get { return OnPlaySound; } }

        /// <summary>
        /// Only the first entry of SoundToPlay is used; an empty list plays nothing.
        /// </summary>
        public static void OnPlaySound(IEvent_ListenerComponent self) {
            // The cast result is dereferenced without a null check, so self must be an
            // Event_SoundListener.
            Event_SoundListener us = self as Event_SoundListener;
            if (us._sound.Count == 0) { return; }
            string snd = us._sound[0];
            if (snd != "") { us._playSound(snd); }
        }
        #endregion

        /// <summary>
        /// Copy the objects.
        /// </summary>
        /// <param name="obj"></param>
        public override void CopyTo(TorqueComponent obj) {
            base.CopyTo(obj);
            Event_SoundListener copy = obj as Event_SoundListener;
            // The copy shares this listener's list instance.
            copy.SoundToPlay = this.SoundToPlay;
        }

        #region Internal Funcs
        protected virtual void _playSound(string sound) {
            // This repeats OnPlaySound's empty-string guard and also rejects null, which covers
            // callers other than OnPlaySound.
            if (sound == null || sound == "") { return; }

            SoundManager.Instance.PlaySound("data\\sounds\\general", sound);
        }
        protected override bool _OnRegister(TorqueObject owner) {
            OnTriggered = PlaySound;
            return base._OnRegister(owner);
        }
        #endregion
    }
}
