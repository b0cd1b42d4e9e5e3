using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using GarageGames.Torque.Core;
using GarageGames.Torque.Core.Xml;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.PlatformerFramework;

namespace PlatformerStarter {
    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]
    public class Event_LoopingSoundListener : Event_ListenerComponent, ITickObject {
        #region Internal Data
        protected List<string> _sound = new List<string>();
        protected float _currentTime = 0.0f;
        protected float _loopTime;
        protected Cue _cueSound;
        protected T2DSceneObject _sprite;
        #endregion

        /// <summary>
        /// A sound played when the listener is triggered a single time
        /// </summary>
        public List<string> SoundToPlay { get { return _sound; } set { _sound = value; } }
        /// <summary>
        /// How long the looped sound plays before it is stopped; -1 keeps it playing
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue = "-1.000")]
        public float LoopTime { get { return _loopTime; } set { _loopTime = value; } }

        #region Response Delegates from stock events.
        public static EventResponseDelegate LoopSound { get { return OnLoopSound; } }

        public static void OnLoopSound(IEvent_ListenerComponent self) {
            Event_LoopingSoundListener us = self as Event_LoopingSoundListener;
            if (us._sound.Count == 0) { return; }
            string snd = us._sound[0];
            if (snd != "") { us._playSound(snd, true); }
        }
        #endregion

        public virtual void ProcessTick(Move move, float elapsed) {
            // A LoopTime of exactly -1 disables the timeout, though the Distance variable is still
            // updated below.
            if (_cueSound != null && _loopTime != -1.0f && _cueSound.IsPlaying) { // Make sure the sound is playing
                _cueSound.SetVariable("Distance", _getDistanceToPlayer());
                // Counts ticks, not seconds, and the elapsed argument is ignored. The limit
                // assumes 30 ticks per second, so LoopTime 2.0 stops after 60 ticks.
                _currentTime += 1;
                if ((_currentTime) >= (LoopTime * 30)) {    // We need to stop the sound now
                    _stopSound();
                    _currentTime = 0;
                }
            }
            return;
        }

        public virtual void InterpolateTick(float k) { }

        /// <summary>
        /// Copy the objects.
        /// </summary>
        /// <param name="obj"></param>
        public override void CopyTo(TorqueComponent obj) {
            base.CopyTo(obj);
            Event_LoopingSoundListener copy = obj as Event_LoopingSoundListener;
            copy.SoundToPlay = this.SoundToPlay;
            copy.LoopTime = this.LoopTime;
        }

        #region Internal Funcs
        protected virtual void _playSound(string sound, bool loop) {
            if (sound == "") { return; }

            if (loop) {
                if (_cueSound != null) { // Stop the last sound
                    // Triggering again with the cue that is already playing is ignored rather than
                    // restarting it.
                    if (sound == _cueSound.Name) { return; }    // If its the same sound, stop repeating...
                    _stopSound();
                }

                // Figure out whether we want to play from distance for object sounds or just play for the player
                if(Owner.Components.FindComponent<Actor_PlayerComponent>() != null) {   // For the player
                    _cueSound = SoundManager.Instance.PlaySound("data\\sounds\\general", sound);
                } else {
                    _cueSound = SoundManager.Instance.PlaySound("data\\sounds\\general", sound, _getDistanceToPlayer());
                }
            } else {
                if(Owner.Components.FindComponent<Actor_PlayerComponent>() != null) {
                    SoundManager.Instance.PlaySound("data\\sounds\\general", sound);
                } else {
                    SoundManager.Instance.PlaySound("data\\sounds\\general", sound, _getDistanceToPlayer());
                }
            }
        }
        protected virtual void _stopSound() {
            if (_cueSound != null) { _cueSound.Stop(AudioStopOptions.AsAuthored); }
            // Cleared even when already null, so a following play always starts a new cue.
            _cueSound = null;   // 0 out the cue system because we have only one sound supported at a time for this component
        }
        protected override bool _OnRegister(TorqueObject owner) {
            _sprite = owner as T2DSceneObject;
            // Registers for ticks for the life of the component, even before anything is
            // triggered.
            ProcessList.Instance.AddTickCallback(Owner, this);
            OnTriggered = LoopSound;
            return base._OnRegister(owner);
        }
        protected override void _OnUnregister() {
            if (_cueSound != null) { _stopSound(); }
            base._OnUnregister();
        }
        protected virtual float _getDistanceToPlayer() { // How far are we from the player to play the sound with attenuation
            // Distance is measured to the camera position, not to a player object. The cast
            // assumes the scene camera is a T2DSceneCamera.
            return Vector2.Distance(_sprite.Position, (T2DSceneGraph.Instance.Camera as T2DSceneCamera).Position);
        }
        #endregion
    }
}
