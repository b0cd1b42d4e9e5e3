/*
 * Marker component that can be attached only to 2D scene objects; registration fails for any other
 * owner. SceneObject gives typed access to that owner, and the remaining overrides only pass
 * through to the base component.
 */
using System;
using System.Collections.Generic;
using GarageGames.Torque.T2D;
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.PlatformerFramework;

namespace PlatformerStarter
{
    [TorqueXmlSchemaType]
    public class HUD_Marker : TorqueComponent
    {
        public T2DSceneObject SceneObject
        {
            // The as cast yields null when there is no owner or the owner is not a T2DSceneObject.
            get { return Owner as T2DSceneObject; }
        }
        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="obj"></param>
        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
        }
        protected override bool _OnRegister(TorqueObject owner)
        {
            // Base registration runs first. If it fails, or the owner is not a T2DSceneObject,
            // false is returned and the component is not registered.
            if (!base._OnRegister(owner) || !(owner is T2DSceneObject))
            {
                return false;
            }

            return true;
        }

        protected override void _OnUnregister()
        {
            base._OnUnregister();
            // This is called right before you are removed as a component.
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }
    }
}
