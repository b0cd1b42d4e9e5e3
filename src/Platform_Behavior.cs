/*
 * Abstract platform behavior. At registration, if the owner has no SolidPlatformComponent, it
 * disables collisions, sets the platform object type, and skips base registration.
 */
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Sim;

namespace PlatformerStarter
{
	public abstract class Platform_Behavior : PlatformBehavior
	{
		#region register
		protected override bool _OnRegister(TorqueObject owner)
		{
			_platform = owner as T2DSceneObject;

			_platformComponent = owner.Components.FindComponent<SolidPlatformComponent>();
			if (_platform.Components.FindComponent<SolidPlatformComponent>() == null)
			{
				_platform.CollisionsEnabled = false;
				_platform.ObjectType = PlatformerData.PlatformObjectType;


			}


			// Base registration runs only for solid platforms.
			if (_platformComponent != null)
			{
				if (!base._OnRegister(owner))
					return false;
			}
			return true;
		}
		#endregion

		protected bool _holdingActor = true;

	   

	}
}
