using System;
using System.Collections.Generic;
using GarageGames.Torque.Core;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;

namespace PlatformerStarter
{
	/// <summary>
	/// Hosts any number of ControlUnits, each of which drives the owner's animated sprite when its
	/// own events fire.
	/// </summary>
	[TorqueXmlSchemaType]
	public class Event_ControlAnimationListener : TorqueComponent
	{
		#region Variables

		protected List<ControlUnit> _controlUnits = new List<ControlUnit>();

		#endregion

		#region Properties

		public List<ControlUnit> ControlUnits {
			get { return _controlUnits; }
			set { _controlUnits = value; }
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
			Event_ControlAnimationListener copy = (Event_ControlAnimationListener) obj;
			// Each unit is copied, as Init binds a unit to the sprite of the owner it registers with.
			copy.ControlUnits = new List<ControlUnit>();
			foreach (ControlUnit unit in ControlUnits)
			{
				ControlUnit unitCopy = new ControlUnit();
				unit.CopyTo(unitCopy);
				copy.ControlUnits.Add(unitCopy);
			}
		}

		/// <summary>
		/// subscribes to update and event messages.
		/// </summary>
		/// <returns></returns>
		protected override bool _OnRegister(TorqueObject owner)
		{
			for (int iterator = 0; iterator < ControlUnits.Count; iterator++)
			{
				// Each unit gets the owner here, before base registration, because Init looks up
				// the sprite and hooks the tick callback.
				ControlUnits[iterator].Init(owner);
			}

			return (base._OnRegister(owner));
		}

		#endregion

		#region ControlUnit Class

		[TorqueXmlSchemaField("OnTriggered", false)]
		[TorqueXmlSchemaField("ReTriggered", false)]
		[TorqueXmlSchemaField("UnTriggered", false)]
		[TorqueXmlSchemaField("TriggerWhenALLEventsRaised", false)]

		public class ControlUnit : Event_ListenerComponent, ITickObject
		{
			#region Variables

			private T2DAnimatedSprite _sprite;
			protected AnimationControls _animationAction = AnimationControls.PlayOnce;
			protected bool _bFinishCurrentAnimationBeforeAction;
			/// <summary>
			/// Cached copies of the sprite's frame list, swapped in for Forward and Reverse;
			/// comparing by reference tells which one is active.
			/// </summary>
			private List<RectangleF> reverseFrames = new List<RectangleF>();
			private List<RectangleF> forwardFrames = new List<RectangleF>();
			private bool _bAct = false;

			#endregion

			#region Properties

			public AnimationControls AnimationAction
			{
				get { return _animationAction; }
				set { _animationAction = value; }
			}

			/// <summary>
			/// When true, a queued action waits until the sprite is at frame 0 or its final frame.
			/// </summary>
			[TorqueXmlSchemaType(DefaultValue = "1")]
			public bool FinishCurrentAnimationBeforeAction
			{
				get { return _bFinishCurrentAnimationBeforeAction; }
				set { _bFinishCurrentAnimationBeforeAction = value; }
			}

			public static EventResponseDelegate ControlAnimationEvent
			{
				get { return new EventResponseDelegate(OnControlAnimation); }
			}

			#endregion

			#region EventHandlers
			public static void OnControlAnimation(IEvent_ListenerComponent self)
			{
				ControlUnit CU = (ControlUnit)self;
				// Only marks the unit; repeated triggers before the next tick collapse into one
				// action.
				CU._bAct = true;
			}
			#endregion

			#region Public Functions
			/// <summary>
			/// This is the magic function that handles changes in the sprite's state after
			/// an event occurs, queueing it for a while.
			/// </summary>
			/// <param name="move">The move to use when simulating the object's controlled movement</param>
			/// <param name="elapsed">Duration of the tick, in milliseconds.</param>
			public virtual void ProcessTick( Move move, float elapsed )
			{
				// Owners that are not T2DAnimatedSprite leave _sprite null, so the unit does
				// nothing on them.
				if (_sprite == null)
					return;
				if (_bAct == true)
				{
					// With the wait enabled, the action runs only at either end of the animation;
					// otherwise it runs on the next tick.
					if (_sprite.CurrentFrame == 0 || _sprite.CurrentFrame == _sprite.FinalFrame || !FinishCurrentAnimationBeforeAction)
					{
						_bAct = false;
						SetAnimationState();
					}
				}
			}

			/// <summary>
			/// Interpolates the ticks over the render time.
			/// </summary>
			/// <param name="k">Scale factor</param>
			public virtual void InterpolateTick(float k)
			{
			}

			/// <summary>
			/// grabs needed info from its parent and readies it for action;
			/// </summary>
			/// <param name="owner"></param>
			public void Init(TorqueObject owner)
			{
				_sprite = owner as T2DAnimatedSprite;
				Game.Instance.EventManager.RegisterListener(this);
				ProcessList.Instance.AddTickCallback(owner, this);
				OnTriggered = ControlAnimationEvent;
				if (_sprite == null)
					return;
				// The sprite's own order is the forward list and its reverse is built once here,
				// so Forward and Reverse only swap a list in.
				forwardFrames = _sprite.AnimationData.AnimationFramesList;
				reverseFrames = new List<RectangleF>(forwardFrames);
				reverseFrames.Reverse();

				//stop the sprite from playing on its own;
				if (_sprite.PlayOnLoad == true)
				{
					// Parks the sprite on frame 0, paused and non-looping, so it only moves when
					// an event drives it.
					_sprite.SetAnimationFrame(0);
					_sprite.AnimationData.AnimationCycle = false;
					_sprite.PauseAnimation = true;
				}
			}

			/// <summary>
			/// Copies this ControlStatus, ListenerComponent, and PhysicsComponent's information onto another object.
			/// </summary>
			/// <param name="obj">The object to copy this class' information to.</param>
			public override void CopyTo( TorqueComponent obj )
			{
				base.CopyTo( obj );
				ControlUnit copy = (ControlUnit)obj;
				copy.AnimationAction = AnimationAction;
				copy.FinishCurrentAnimationBeforeAction = FinishCurrentAnimationBeforeAction;
				// The frame lists are shared, not duplicated, so both units swap in the same
				// lists.
				copy.reverseFrames = reverseFrames;
				copy.forwardFrames = forwardFrames;
				copy._bAct = _bAct;
				copy._sprite = _sprite;
			}
			#endregion

			#region Private Functions

			/// <summary>
			/// gives the sprite its new Animation
			/// </summary>
			private void SetAnimationState()
			{
				// The frame is cached because PlayAnimation may reset it; it is restored
				// afterwards.
				uint CachedFrame = Convert.ToUInt32(_sprite.CurrentFrame);
				switch (AnimationAction)
				{
					case (AnimationControls.PlayOnce):
						_sprite.PauseAnimation = false;
						_sprite.AnimationData.AnimationCycle = false;
						_sprite.PlayAnimation();
						// A one-shot run already at its end restarts from frame 0 instead of
						// staying on the last frame.
						if (CachedFrame == _sprite.FinalFrame)
							CachedFrame = 0;
						_sprite.SetAnimationFrame(CachedFrame);
						break;
					case (AnimationControls.Loop):
						_sprite.PauseAnimation = false;
						_sprite.AnimationData.AnimationCycle = true;
						_sprite.PlayAnimation();
						_sprite.SetAnimationFrame(CachedFrame);
						break;
					case (AnimationControls.Stop):
						_sprite.PauseAnimation = true;
						break;
					case (AnimationControls.Forward):
						// Runs only if the forward list is not already active, so repeated Forward
						// triggers leave playback alone.
						if (_sprite.AnimationData.AnimationFramesList != forwardFrames)
						{
							_sprite.AnimationData.AnimationFramesList = forwardFrames;
							_sprite.PlayAnimation();
							// The lists run in opposite order, so the position is mirrored: with
							// FinalFrame 9 and cached frame 3, playback resumes at frame 6.
							_sprite.SetAnimationFrame(Convert.ToUInt32(_sprite.FinalFrame) - CachedFrame);
						}
						break;
					case (AnimationControls.Reverse):
						if (_sprite.AnimationData.AnimationFramesList != reverseFrames)
						{
							_sprite.AnimationData.AnimationFramesList = reverseFrames;
							_sprite.PlayAnimation();
							_sprite.SetAnimationFrame(Convert.ToUInt32(_sprite.FinalFrame) - CachedFrame);
						}
						break;
				}
			}
			#endregion


			public enum AnimationControls
			{
				PlayOnce,
				Loop,
				Stop,
				Forward,
				Reverse
			}
		}

		#endregion
	}
}
