/*
 * Registers a melee ability on an actor. On registration it makes sure there is at least one
 * link-point entry and one sound entry, then copies its melee settings onto the owner's
 * Actor_WorldComponent, using the first entry of each list. It then sets the inherited OnTriggered
 * response to MakeActorMelee, so each trigger from the event-listener base calls MeleeAttack on
 * that same world component. CopyTo hands the same list and object references to a clone, so
 * clones share them.
 */
using System.Collections.Generic;
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.PlatformerFramework;
using Microsoft.Xna.Framework;

namespace PlatformerStarter
{
	[TorqueXmlSchemaType, TorqueXmlSchemaDependency(Type = typeof(T2DLinkPointComponent))]

	[TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]
	[TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
	[TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]

	[TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
	class Ability_MeleeAtackComponent: Event_ListenerComponent
    {
	    #region Public Classes

		public class soundList
		{
			public string MeleeAttackSound
			{
				get { return _meleeSound; }
				set { _meleeSound = value; }
			}
			protected string _meleeSound ="";

		}

		/// <summary>
		/// A new entry leaves _meleeLink null, so the placeholder added in _OnRegister passes a
		/// null link point name to the actor.
		/// </summary>
		public class linkList
		{
			protected string _meleeLink;



			public string MeleeLinkPoint
			{
				get { return _meleeLink; }
				set { _meleeLink = value; }
			}

		}
		#endregion

		#region Public Props

		[TorqueXmlSchemaType(DefaultValue = "1")]
		public bool MeleeVisible
		{
			get { return _meleeVisible; }
			set { _meleeVisible = value; }
		}
		/// <summary>
		/// Read only once, in _OnRegister, so changing this after registration does not reach the
		/// actor component.
		/// </summary>
		[TorqueXmlSchemaType(DefaultValue = "1")]
		public float TimeBetweenMeleeAttacks
		{
			get { return _meleeAttackTimeout; }
			set { _meleeAttackTimeout = value; }
		}

		public T2DSceneObject MeleeSpawnObject
		{
			get { return  _meleeSpawnObject;}
			set {  _meleeSpawnObject = value;}
		}

		public T2DAnimationData MeleeAnim
		{
			get { return _meleeAnim; }
			set { _meleeAnim = value; }
		}

		/// <summary>
		/// Only element 0 is ever read, in _OnRegister; any further entries are ignored.
		/// </summary>
		public List<linkList> MeleeLinkPoint
		{
			get { return _meleeLinkList; }
			set { _meleeLinkList = value; }
			

		}
		public List<soundList> MeleeAttackSound
		{
			get { return _meleeSoundList; }
			set { _meleeSoundList = value; }

		}
		#endregion

	    #region Protected Props
		
		protected List< soundList> _meleeSoundList = new List<soundList>();
		protected List<linkList> _meleeLinkList = new List<linkList>();

		protected T2DAnimationData _meleeAnim;
		protected T2DSceneObject _meleeSpawnObject;
		protected bool _meleeVisible;
		protected float _meleeAttackTimeout;

		
		#endregion

		#region Event Functions

		/// <summary>
		/// Each read builds a new delegate around OnMakeActorMelee.
		/// </summary>
		public static EventResponseDelegate MakeActorMelee
		{
			get { return new EventResponseDelegate(OnMakeActorMelee); }
		}

		public static void OnMakeActorMelee(IEvent_ListenerComponent self)
		{
			// Precondition: self must be an Ability_MeleeAtackComponent, since the result of the
			// as-cast is dereferenced directly.
			T2DSceneObject owner = (self as Ability_MeleeAtackComponent).Owner as T2DSceneObject;

			if (owner != null)
			{
				// If the owner is not a scene object or has no world component, the trigger does
				// nothing.
				Actor_WorldComponent world_component = owner.Components.FindComponent<Actor_WorldComponent>();
				if (world_component != null)
				{
					world_component.MeleeAttack();
				}

			}
		}

        /// <summary>
        /// The lists and the spawn object are assigned by reference, so the clone and the source
        /// share the same instances.
        /// </summary>
        public override void CopyTo(TorqueComponent obj)
        {

            base.CopyTo(obj);

            Ability_MeleeAtackComponent action = obj as Ability_MeleeAtackComponent;


            action.MeleeAnim = MeleeAnim;
            action.MeleeAttackSound = MeleeAttackSound;
            action.MeleeSpawnObject = MeleeSpawnObject;
            action.MeleeLinkPoint = MeleeLinkPoint;
            action.MeleeVisible = MeleeVisible;
            action.TimeBetweenMeleeAttacks = TimeBetweenMeleeAttacks;
      

        }
        #endregion
	    #region Register

		/// <summary>
		/// Called when Registing with the owner. We pass the melee settings on to the owner's actor component and register
		/// our melee function, so that when we are triggered by the event listener base class, the actor performs a melee attack.
		/// </summary>
		protected override bool _OnRegister(TorqueObject owner)
		{
			// If base registration fails, registration stops before any actor settings or the
			// trigger response are applied.
			if (!base._OnRegister(owner))
				return false;



			// Only the first link point and sound are used, so make sure each list has at least one entry.
			if (_meleeLinkList.Count == 0)
			{
				_meleeLinkList.Add(new linkList());	
			}

			if (_meleeSoundList.Count == 0)
			{
				_meleeSoundList.Add(new soundList());
			}

			// The owner must carry an Actor_WorldComponent, because every line here dereferences
			// FindComponent's result without a check. The lookup repeats on each line.
			owner.Components.FindComponent<Actor_WorldComponent>().AbilityMelee = true;
			owner.Components.FindComponent<Actor_WorldComponent>().MeleeAnim = this.MeleeAnim;
			owner.Components.FindComponent<Actor_WorldComponent>().MeleeLinkPoint = _meleeLinkList[0].MeleeLinkPoint;
			owner.Components.FindComponent<Actor_WorldComponent>().MeleeSpawnObject = this.MeleeSpawnObject;
			owner.Components.FindComponent<Actor_WorldComponent>().MeleeVisible = this.MeleeVisible;
			owner.Components.FindComponent<Actor_WorldComponent>().TimeBetweenMeleeAttacks = this.TimeBetweenMeleeAttacks;
			// Binds the first sound entry to the melee animation, so the sound follows that
			// animation.
			owner.Components.FindComponent<Actor_WorldComponent>().SetAnimSound(this.MeleeAnim, _meleeSoundList[0].MeleeAttackSound);
			// Set last, so the trigger is wired only after every actor setting above is in place.
			OnTriggered = MakeActorMelee;


			return true;
		}
		#endregion
    }
}
