using System;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using System.Xml.Serialization;
using System.Collections.Generic;
using GarageGames.Torque.Sim;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.XNA;

namespace PlatformerStarter
{
    /// <summary>
    /// Gives the ActorBase the ability to make a jump. Trigger the Actor to jump by raising the event 
    /// this Event_ListenerComponent listens for.
    /// </summary> 
    /// <doc>
    /// <title>Ability Jump Component</title>
    /// <category>Platform Game Framework</category>
    /// <desc>
    ///    Provides Base Actors with the ability to jump.
    /// </desc>
    /// </doc>
    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField("TriggerWhenALLEventsRaised", Export = false)]
    [TorqueXmlSchemaField("OnTriggered", Export = false)]
    [TorqueXmlSchemaField("UnTriggered", Export = false)]
    [TorqueXmlSchemaField("ReTriggered", Export = false)]
    internal class Ability_JumpComponent : Event_ListenerComponent
    {
        #region Private/Protected Properties

        /// <summary>
        /// Passed to Actor_WorldComponent during registration and not read again here.
        /// </summary>
        protected float _jumpForce = 135;
        protected float _jumpTimeThreshold = 0.1f;
        /// <summary>
        /// Time values are forwarded unchanged to Actor_WorldComponent, which interprets them.
        /// </summary>
        protected float _jumpDownTimeout = 0.18f;
        protected bool _allowJumpDown = false;
        protected bool _allowJHorizontalMove = true;

        protected T2DAnimationData _runJumpAnim;
        protected T2DAnimationData _jumpAnim;

        /// <summary>
        /// Registration ensures at least one entry exists. Only entry 0's JumpSound is ever used.
        /// </summary>
        private List<soundList> _jumpSoundList = new List<soundList>();

        #endregion
        #region Public Properties
 
        [TorqueXmlSchemaType(DefaultValue = "0")]
        public bool AllowJumpDown
        {
            get { return _allowJumpDown; }
            set { _allowJumpDown = value; }
        }

        [TorqueXmlSchemaType(DefaultValue = "1")]
        public bool AllowHorizontalMove
        {
            get { return _allowJHorizontalMove; }
            set { _allowJHorizontalMove = value; }
        }

        [TorqueXmlSchemaType(DefaultValue = "135")]
        public float JumpForce
        {
            get { return _jumpForce; }
            set { _jumpForce = value; }
        }

        public List<soundList> JumpSounds
        {
            get { return _jumpSoundList; }
            set { _jumpSoundList = value; }
        }

        public T2DAnimationData JumpAnim
        {
            get { return _jumpAnim; }
            set { _jumpAnim = value; }
        }
        public T2DAnimationData RunJumpAnim
        {
            get { return _runJumpAnim; }
            set { _runJumpAnim = value; }
        }

        /// <summary>
        /// Jump down timeout helps stop a jumping bug.
        /// </summary>
        [XmlIgnore]
        [TorqueXmlSchemaType(DefaultValue = "0.18")]
        public float JumpDownTimeout
        {
            get { return _jumpDownTimeout; }
            set { _jumpDownTimeout = value; }
        }

        /// <summary>
        /// Jump time threshold. 
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue = "0.1")]
        [XmlIgnore]
        public float JumpTimeThreshold
        {
            get { return _jumpTimeThreshold; }
            set { _jumpTimeThreshold = value; }
        }
        #endregion
        #region Event Responses

        public static EventResponseDelegate MakeActorJump
        {
            get { return new EventResponseDelegate(OnMakeActorJump); }
        }

        public static void OnMakeActorJump(IEvent_ListenerComponent self)
        {
            // self is expected to be an Ability_JumpComponent. The jump is delegated to the
            // owner's Actor_WorldComponent and is skipped when the owner or that component is
            // absent.
            T2DSceneObject sceneObject = (self as Ability_JumpComponent).Owner as T2DSceneObject;

            if(sceneObject != null)
            {
                Actor_WorldComponent awc = sceneObject.Components.FindComponent<Actor_WorldComponent>();
                if(awc != null)
                    awc.Jump();
            }
        }
        #endregion  

        #region Class Virtual Overrides
        /// <summary>
        /// Copys from this Object to the supplied object.
        /// </summary>
        public override void CopyTo(TorqueComponent obj)
        {
            // Call the base class.
            base.CopyTo(obj);

            // Copy this class's dynamic data.
            Ability_JumpComponent jump = obj as Ability_JumpComponent;
            // The list reference is shared with the copy, not duplicated, so edits to the list are
            // seen by both components.
            jump.JumpSounds = JumpSounds;

            jump.JumpAnim = JumpAnim;
            jump.RunJumpAnim = RunJumpAnim;
            jump.JumpForce = JumpForce;

            jump.AllowJumpDown = AllowJumpDown;
            jump.JumpDownTimeout = JumpDownTimeout;
            jump.JumpTimeThreshold = JumpTimeThreshold;
            jump.AllowHorizontalMove = AllowHorizontalMove;
        }

        /// <summary>
        /// Do initialization and event setup.
        /// 
        /// Why no UnRegister? This is because the Event_ListenerComponent takes care of this.
        /// </summary>
        /// <param name="owner">The Owner.</param>
        /// <returns>True If successful.</returns>
        protected override bool _OnRegister(TorqueObject owner)
        {
            // Call the base class.
            if (!base._OnRegister(owner))
                return false;

            // Guarantees that index 0 exists for the SetAnimSound calls below. The default entry's
            // sound is "".
            if(_jumpSoundList.Count == 0)
            {
                _jumpSoundList.Add(new soundList());
            }
            
            // Set the Jump Ability flag in the Actor WorldComponent true.
            owner.Components.FindComponent<Actor_WorldComponent>().AbilityJump = true;

            // Link objects to the Actor_WorldComponent to allow for animation.
            owner.Components.FindComponent<Actor_WorldComponent>().JumpForce = JumpForce;
            // These values are copied once at registration, so later changes to this component's
            // properties do not reach the actor.
            owner.Components.FindComponent<Actor_WorldComponent>().JumpAnim = JumpAnim;
            owner.Components.FindComponent<Actor_WorldComponent>().JumpDownTimeout = JumpDownTimeout;
            owner.Components.FindComponent<Actor_WorldComponent>().JumpTimeThreshold = JumpTimeThreshold;
            owner.Components.FindComponent<Actor_WorldComponent>().RunJumpAnim = RunJumpAnim;
            owner.Components.FindComponent<Actor_WorldComponent>().AllowJumpDown = AllowJumpDown;
            owner.Components.FindComponent<Actor_WorldComponent>().AllowJumpDown = AllowJumpDown;
            owner.Components.FindComponent<Actor_WorldComponent>().AllowHorizontalMove = AllowHorizontalMove;


            //Link the jump sound to the jump animations.
            owner.Components.FindComponent<Actor_WorldComponent>().SetAnimSound(JumpAnim, _jumpSoundList[0].JumpSound);
            owner.Components.FindComponent<Actor_WorldComponent>().SetAnimSound(RunJumpAnim, _jumpSoundList[0].JumpSound);
            // The climb jump animation also gets the jump sound, taken from the actor's own
            // ClimbJumpAnim.
            owner.Components.FindComponent<Actor_WorldComponent>().SetAnimSound(owner.Components.FindComponent<Actor_WorldComponent>().ClimbJumpAnim, _jumpSoundList[0].JumpSound);
            
            //Set Event Triggers
            OnTriggered = MakeActorJump;
            
            // We're all done here, let the others know.
            return true;
        }
        #endregion


        /// <summary>
        /// Holds the sound names for a jump. RunJumpSound is not read by this component.
        /// </summary>
        public class soundList
        {
            protected string _jumpSound = "";
            protected string _runJumpSound = "";
            public string JumpSound { get { return _jumpSound; } set { _jumpSound = value; } }
            public string RunJumpSound { get { return _runJumpSound; } set { _runJumpSound = value; } }
        }
    }
}
