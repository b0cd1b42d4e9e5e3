/*
 * Two listeners whose trigger responses act on the game as a whole: one changes the background
 * music and the other exits the game. Each sets its static response as OnTriggered in _OnRegister,
 * then calls the base registration, which adds the listener to the event manager. The inherited
 * RespondToEvents then calls that response when the listener's events newly trigger.
 */
using System;
using System.Collections.Generic;

using GarageGames.Torque.Core;
using GarageGames.Torque.Core.Xml;
using GarageGames.Torque.T2D;
using GarageGames.Torque.PlatformerFramework;

/// <summary>
/// This file is straight forward, a basic sound listener.
/// </summary>
namespace PlatformerStarter {
    #region EventListener
    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]
    public class Event_MusicListener : Event_ListenerComponent {
        #region InternalData
        /// <summary>
        /// OnMusicSound reads only index 0, so any further entries are ignored.
        /// </summary>
        protected List<string> _playMusic = new List<string>();
        #endregion
        #region Public data
        /// <summary>
        /// What music to play when triggered
        /// </summary>
        public List<string> MusicToPlay { get { return _playMusic; } set { _playMusic = value; } }
        #endregion

        #region Response Delegates from stock events.
        public static EventResponseDelegate PlayMusic { get { return OnMusicSound; } }

        public static void OnMusicSound(IEvent_ListenerComponent self) {
            // A non-scene-object owner and an empty MusicToPlay list are skipped.
            T2DSceneObject obj = (self as Event_MusicListener).Owner as T2DSceneObject;
            if (obj == null || (self as Event_MusicListener)._playMusic.Count == 0) { return; }
            // Only the first MusicToPlay entry is used. An empty string leaves the current music
            // unchanged.
            string snd = (self as Event_MusicListener)._playMusic[0];
            if (snd != "") { Game.Instance.ChangeMusic(snd); }
        }
        #endregion

        public override void CopyTo(TorqueComponent obj) {
            base.CopyTo(obj);
            Event_MusicListener copy = obj as Event_MusicListener;
            // The copy gets this listener's list instance rather than a new list, so changes to
            // one list show in both.
            copy.MusicToPlay = this.MusicToPlay;
        }

        protected override bool _OnRegister(TorqueObject owner) {
            // This replaces any value given for OnTriggered before the base class registers the
            // listener.
            OnTriggered = PlayMusic;
            return base._OnRegister(owner);
        }
    }

    
    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]
    public class Event_ExitGameListener : Event_ListenerComponent {

        #region Response Delegates from stock events.
        public static EventResponseDelegate ExitGame { get { return OnExitGame; } }

        /// <summary>
        /// The game exits on the first fresh trigger. This class sets neither ReTriggered nor
        /// UnTriggered.
        /// </summary>
        public static void OnExitGame(IEvent_ListenerComponent self) {
            Game.Instance.Exit();
        }
        #endregion

        protected override bool _OnRegister(TorqueObject owner) {
            OnTriggered = ExitGame;
            return base._OnRegister(owner);
        }
    }
    #endregion
}
