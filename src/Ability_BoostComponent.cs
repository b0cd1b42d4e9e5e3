/*
 * Gives the owning actor a boost ability. Registration copies the boost animation, force, timeout,
 * duration and optional sound onto the owner's Actor_WorldComponent. It also assigns the inherited
 * OnTriggered response, and ReTriggered only when BoostOnRetrigger is set, to MakeActorBoost. When
 * the event listener fires, OnMakeActorBoost finds the owner's Actor_WorldComponent and calls
 * ApplyBoost(true). The settings are read once, at registration, so changing them later does not
 * reach the actor.
 */
using System;
using System.Collections.Generic;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using GarageGames.Torque.Sim;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.Util;
using GarageGames.Torque.Serialization;
using GarageGames.Torque.GameUtil;
using Microsoft.Xna.Framework;

namespace PlatformerStarter
{
   /// <summary>
   /// These inherited trigger fields are not exported to the schema because _OnRegister assigns
   /// OnTriggered and ReTriggered itself.
   /// </summary>
   [TorqueXmlSchemaField(Name="TriggerWhenALLEventsRaised", Export = false)]
   [TorqueXmlSchemaField(Name="ReTriggered", Export = false)]
   [TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
   [TorqueXmlSchemaType]
   [TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
   class Ability_BoostComponent : Event_ListenerComponent
   {
      protected T2DAnimationData _boostAnim;
      protected bool _boostOnRetrigger = false;

      /// <summary>
      /// The X and Y forces are combined into one Vector2 at registration; with the schema defaults
      /// of 75 and 50 the actor receives (75, 50).
      /// </summary>
      protected float _boostForceX = 0.0f;
      protected float _boostForceY = 0.0f;
      protected float _boostDuration = 0.0f;
      protected float _boostTimeout = 0.0f;


      [TorqueXmlSchemaType(DefaultValue = "75")]
      public float BoostForce
      {
         get { return _boostForceX; }
         set { _boostForceX= value; }
      }

      [TorqueXmlSchemaType(DefaultValue = "50")]
      public float VerticalBoostForce
      {
         get { return _boostForceY; }
         set { _boostForceY= value; }
      }


      [TorqueXmlSchemaType(DefaultValue = "0.25")]
      public float BoostDuration
      {
         get { return _boostDuration; }
         set { _boostDuration = value; }
      }

      [TorqueXmlSchemaType(DefaultValue = "0.5")]
      public float BoostTimeout
      {
         get { return _boostTimeout; }
         set { _boostTimeout = value; }
      }


      public T2DAnimationData BoostAnim
      {
         get { return _boostAnim; }
         set { _boostAnim = value; }
      }


      /// <summary>
      /// Only the first entry is used, as the sound tied to BoostAnim; an empty list attaches no
      /// sound.
      /// </summary>
      protected List<string> _boostSound = new List<string>(1);
      public List<string> BoostSound
      {
         get { return _boostSound; }
         set { _boostSound = value; }
      }


      /// <summary>
      /// Each read wraps the static OnMakeActorBoost in a new delegate. The listener that fired is
      /// passed in as its argument.
      /// </summary>
      public static EventResponseDelegate MakeActorBoost
      {
         get { return new EventResponseDelegate(OnMakeActorBoost); }
      }

      public bool BoostOnRetrigger
      {
         get { return _boostOnRetrigger; }
         set { _boostOnRetrigger = value; }
      }

      public static void OnMakeActorBoost(IEvent_ListenerComponent self)
      {
         // The self argument must be an Ability_BoostComponent; any other listener makes the "as"
         // cast yield null and the Owner access throw.
         T2DSceneObject owner = (self as Ability_BoostComponent).Owner as T2DSceneObject;
         if (owner != null)
         {
            Actor_WorldComponent component = owner.Components.FindComponent<Actor_WorldComponent> ();
            if (component != null)
               component.ApplyBoost(true);
         }
      }

      /// <summary>
      /// Copies every boost setting so that a clone registers the same ability on its own owner.
      /// </summary>
      public override void CopyTo(TorqueComponent obj)
      {
         base.CopyTo(obj);
         Ability_BoostComponent copy = obj as Ability_BoostComponent;
         copy.BoostAnim = this.BoostAnim;
         copy.BoostSound = this.BoostSound;
         copy.BoostForce = this.BoostForce;
         copy.VerticalBoostForce = this.VerticalBoostForce;
         copy.BoostTimeout = this.BoostTimeout;
         copy.BoostDuration = this.BoostDuration;
         copy.BoostOnRetrigger = this.BoostOnRetrigger;
      }

      /// <summary>
      /// Base registration runs first and aborts on failure. The owner must already carry an
      /// Actor_WorldComponent, since every lookup below is dereferenced directly.
      /// </summary>
      protected override bool _OnRegister(TorqueObject owner)
      {
         if (!base._OnRegister(owner))
            return false;

         // register the boost ability on the actor
         owner.Components.FindComponent<Actor_WorldComponent>().AbilityBoost = true;
         owner.Components.FindComponent<Actor_WorldComponent>().BoostAnim = BoostAnim;
         owner.Components.FindComponent<Actor_WorldComponent>().BoostForce = new Vector2(BoostForce, VerticalBoostForce);
         owner.Components.FindComponent<Actor_WorldComponent>().BoostTimeout = BoostTimeout;
         owner.Components.FindComponent<Actor_WorldComponent>().BoostDuration = BoostDuration;

         if (_boostSound.Count != 0)
            owner.Components.FindComponent<Actor_WorldComponent>().SetAnimSound(BoostAnim, _boostSound[0]);

         // OnTriggered always boosts; ReTriggered is assigned only when BoostOnRetrigger is true,
         // and is otherwise left as the base class set it.
         OnTriggered = MakeActorBoost;
         if (_boostOnRetrigger)
            ReTriggered = MakeActorBoost;

         return true;
      }
   }
}
