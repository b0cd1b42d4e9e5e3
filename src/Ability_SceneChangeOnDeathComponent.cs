/*
 * Passes a death-scene setting from level data to the owner's Actor_WorldComponent at
 * registration. It turns on that component's scene-change-on-death flag and gives it the first
 * name in DeathScene.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.T2D;
using GarageGames.Torque.Util;
using GarageGames.Torque.XNA;

namespace PlatformerStarter
{
	/// <summary>
	/// Sets a flag when the player is destroyed.
	/// </summary>
    [TorqueXmlSchemaType]
	internal class Ability_SceneChangeOnDeathComponent : TorqueComponent
	{
        protected List<string> _deathScene = new List<string>();

		#region Properties & Member Vars
        
		[TorqueXmlSchemaType(DefaultValue="")]
		public List<string> DeathScene
		{
			get { return _deathScene; }
			set { _deathScene = value; }
		}
		#endregion

		#region Copying
		public override void CopyTo(TorqueComponent obj)
		{
			base.CopyTo(obj);
            Ability_SceneChangeOnDeathComponent copy = obj as Ability_SceneChangeOnDeathComponent;
            copy.DeathScene = this.DeathScene;
		}
		#endregion

		#region Registration
		/// <summary>
		/// Needs the owner to carry an Actor_WorldComponent, because both lookups below use it
		/// without a check.
		/// </summary>
		protected override bool _OnRegister(TorqueObject owner)
		{
			if (!base._OnRegister(owner)) return false;

            // An empty list gets one entry so that DeathScene[0] below always has an index to
            // read.
            if (DeathScene.Count == 0)
                DeathScene.Add("");

            owner.Components.FindComponent<Actor_WorldComponent>().AbilityChangeSceneOnDeath = true;
            // Only the first entry is handed on; later entries in the list are ignored.
            owner.Components.FindComponent<Actor_WorldComponent>().DeathScene = DeathScene[0];
			return true;
		}
		#endregion
	}
}
