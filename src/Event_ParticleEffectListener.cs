/*
 * Controls the particle effect this component is attached to when triggered.
 * ParticleEffectModifier decides the action. Toggle stops a playing effect or starts a stopped
 * one, and Restart plays it. Stop stops it, and Kill stops it and marks the object for deletion.
 * If the owner is not a T2DParticleEffect, a trigger does nothing.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.GFX;
using GarageGames.Torque.T2D;
using System;
using GarageGames.Torque.SceneGraph;
#endregion

namespace PlatformerStarter
{
	[TorqueXmlSchemaType]
	[TorqueXmlSchemaField("OnTriggered", false)]
	[TorqueXmlSchemaField("ReTriggered", false)]
	[TorqueXmlSchemaField("UnTriggered", false)]
	[TorqueXmlSchemaField("TriggerWhenALLEventsRaised", false)]
	public class Event_ParticleEffectListener : Event_ListenerComponent
	{
		#region Types
		/// <summary>
		/// Starts at 1, so the default field value 0 matches no case and a trigger then does
		/// nothing.
		/// </summary>
		public enum _enumFX
		{
			Toggle = 1,
			Restart,
			Stop,
			Kill
		}
		#endregion

		#region Variables

		protected _enumFX _particleEffectModifier;

		#endregion

		#region Properties

		public _enumFX ParticleEffectModifier
		{
			get { return _particleEffectModifier; }
			set { _particleEffectModifier = value; }
		}

		public static EventResponseDelegate triggerDelegate
		{
			get { return new EventResponseDelegate(OnTriggerEffect); }
		}

		#endregion

		#region Event Handling

		public static void OnTriggerEffect(IEvent_ListenerComponent self)
		{
			// The effect acted on is always this component's own owner; nothing is looked up by
			// name.
			T2DSceneObject Attachment = (self as Event_ParticleEffectListener).Owner as T2DSceneObject;
			if (Attachment == null)
				return;

			_enumFX ModifierType = (self as Event_ParticleEffectListener).ParticleEffectModifier;

			T2DParticleEffect pItem = Attachment as T2DParticleEffect;

			if (pItem != null)
			{
				switch (ModifierType)
				{
					case (_enumFX.Toggle):
						if (pItem.EffectPlaying)
							pItem.StopEffect(true);
						else
							pItem.PlayEffect(false);
						break;
					case (_enumFX.Restart):
						pItem.PlayEffect(false);
						break;
					case (_enumFX.Stop):
						pItem.StopEffect(true);
						break;
					case (_enumFX.Kill):
						pItem.StopEffect(true);
						pItem.MarkForDelete = true;
						break;
				}
			}
		}
		#endregion

		#region Initialization

		/// <summary>
		/// Copies this class' information onto another object.
		/// </summary>
		/// <param name="obj">The object to copy this class' information to.</param>
		public override void CopyTo(TorqueComponent obj)
		{
			base.CopyTo(obj);
			Event_ParticleEffectListener copy = (Event_ParticleEffectListener)obj;
			// The modifier choice is the only setting this class adds.
			copy.ParticleEffectModifier = ParticleEffectModifier;
		}

		/// <summary>
		/// subscribes to update and event messages.
		/// </summary>
		/// <returns></returns>
		protected override bool _OnRegister(TorqueObject owner)
		{
			// Any OnTriggered value assigned beforehand is replaced on registration.
			this.OnTriggered = triggerDelegate;
			return (base._OnRegister(owner));
		}

		#endregion
	}
}
