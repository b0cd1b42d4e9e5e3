/*
 * Vibrates the first gamepad for a set time when events fire. On registration, each RumbleUnit in
 * the list registers as an event listener, joins the owner's tick list and keeps a reference to
 * the whole list. A trigger sets a unit's end time, and each tick keeps the pad vibrating at that
 * unit's intensities until that time passes. An idle unit switches the pad off only when no unit
 * in the list is still rumbling. Unregistering the component stops the vibration.
 */
using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.T2D;
using GarageGames.Torque.Sim;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using GarageGames.Torque.GFX;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlatformerStarter
{
	[TorqueXmlSchemaType]
	public class Event_RumbleListener : TorqueComponent
	{
		#region Variables
		protected List<RumbleUnit> _rumbleUnits = new List<RumbleUnit>();
		#endregion

		#region Properties
		public List<RumbleUnit> RumbleUnits {
			get { return _rumbleUnits; }
			set { _rumbleUnits = value; }
		}
		#endregion

		#region Initialization

		/// <summary>
		/// Copies this class' information onto another object.
		/// </summary>
		/// <param name="obj">The object to copy this class' information to.</param>
		public override void CopyTo( TorqueComponent obj )
		{
			base.CopyTo( obj );
			Event_RumbleListener copy = (Event_RumbleListener)obj;
			// Copies share one list of units, so the same RumbleUnit objects are initialised again
			// for each copy that registers.
			copy.RumbleUnits = RumbleUnits;
		}

		/// <summary>
		/// subscribes to update and event messages.
		/// </summary>
		/// <returns></returns>
		protected override bool _OnRegister( TorqueObject owner )
		{
			for (int iterator = 0; iterator < RumbleUnits.Count; iterator++)
			{
				// The shared list is handed to every unit so an idle unit can check the others
				// before turning vibration off.
				RumbleUnits[iterator].Init(base.Owner, RumbleUnits);
			}
			return base._OnRegister( owner );
		}

		protected override void _OnUnregister()
		{
			GamePad.SetVibration(PlayerIndex.One, 0.0f, 0.0f);
			base._OnUnregister();
		}

		#endregion

		#region RumbleUnit Class

		/// <summary>
		/// inner class that makes the gamepad rumble for a while when triggered.
		/// </summary>
		[TorqueXmlSchemaField("OnTriggered", false)]
		[TorqueXmlSchemaField("ReTriggered", false)]
		[TorqueXmlSchemaField("UnTriggered", false)]
		[TorqueXmlSchemaField("TriggerWhenALLEventsRaised", false)]
		[TorqueXmlSchemaType]
		public class RumbleUnit : Event_ListenerComponent, ITickObject
		{
			#region Variables

			protected float _duration;
			protected float _intensityLeft;
			protected float _intensityRight;
			/// <summary>
			/// Game time at which rumbling ends; 0 means idle, tested against a small tolerance
			/// rather than by equality.
			/// </summary>
			private float _timeToEndRumble = 0.0f;
			private List<RumbleUnit> _parentRumbleUnits;

			#endregion

			#region Properties
			[TorqueXmlSchemaType(DefaultValue = "0.5")]
			public float Duration
			{
				get { return _duration; }
				set { _duration = value; }
			}
			[TorqueXmlSchemaType(DefaultValue = "0.5")]
			public float IntensityLeft
			{
				get { return _intensityLeft; }
				set { _intensityLeft = value; }
			}
			[TorqueXmlSchemaType(DefaultValue = "0.5")]
			public float IntensityRight
			{
				get { return _intensityRight; }
				set { _intensityRight = value; }
			}

			public static EventResponseDelegate Rumble
			{
				get { return new EventResponseDelegate(OnRumble); }
			}

			#endregion

			#region EventHandling
			public static void OnRumble(IEvent_ListenerComponent self)
			{
				RumbleUnit RU = (RumbleUnit)self;
				// Duration is multiplied by 1000 and added to Game.Instance.Time. With a time of
				// 10000 and Duration 0.5, the end time is 10500. Retriggering while rumbling
				// pushes the end time forward.
				RU._timeToEndRumble = Game.Instance.Time + (RU.Duration * 1000);
			}
			#endregion

			#region Public Functions

			public void Init(TorqueObject Owner, List<RumbleUnit> rumbleunits)
			{
				Game.Instance.EventManager.RegisterListener(this);
				ProcessList.Instance.AddTickCallback(Owner, this);
				OnTriggered = Rumble;
				_parentRumbleUnits = rumbleunits;
			}

			/// <summary>
			/// lets me know whether this unit is still rumbling
			/// </summary>
			/// <returns></returns>
			public bool IsRumbling()
			{
				if (_timeToEndRumble < -0.0001f || _timeToEndRumble > 0.0001f)
					return (true);
				return (false);
			}

			public virtual void ProcessTick( Move move, float elapsed )
			{
				// While an end time is set, the pad gets this unit's intensities every tick. Once
				// the end time has passed, it is reset to 0 after that tick's vibration call, so
				// the next tick takes the idle path.
				if (_timeToEndRumble < -0.0001f || _timeToEndRumble > 0.0001f)
				{
					GamePad.SetVibration(PlayerIndex.One, IntensityLeft, IntensityRight);
					if (_timeToEndRumble < Game.Instance.Time)
					{
						_timeToEndRumble = 0.0f;
					}
				}
				else
				{
					bool Empty = true;
					// Vibration is turned off only when no unit in the shared list is active, so
					// one unit finishing does not cut short another's longer rumble.
					for (int iterator = 0; iterator < _parentRumbleUnits.Count; iterator++)
					{
						if (_parentRumbleUnits[iterator].IsRumbling())
						{
							Empty = false;
							break;
						}
					}
					if (Empty == true)
					{
						GamePad.SetVibration(PlayerIndex.One, 0.0f, 0.0f);
					}
				}
			}

			public virtual void InterpolateTick( float k )
			{
			}
			#endregion

			#region Initialization
			/// <summary>
			/// Copies this class' information onto another object.
			/// </summary>
			/// <param name="obj">The object to copy this class' information to.</param>
			public override void CopyTo( TorqueComponent obj )
			{
				base.CopyTo( obj );
				RumbleUnit copy = (RumbleUnit)obj;
				copy.Duration = this.Duration;
				copy.IntensityLeft = this.IntensityLeft;
				copy.IntensityRight = this.IntensityRight;
				// The end time is copied too, so a copy made mid-rumble keeps rumbling until the
				// same moment.
				copy._timeToEndRumble = this._timeToEndRumble;
			}
			#endregion
		}
		#endregion
	}
}
