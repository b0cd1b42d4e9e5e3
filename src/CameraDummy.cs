/*
 * Moves a helper scene object ahead of the object named "mel" so that a scene camera, pulled
 * toward it by a mount force, leads her movement. Registration finds mel and her physics
 * component, snaps the dummy onto her, mounts the camera to the dummy, disables camera world
 * limits and adds the tick callback. Each tick in Velocity mode places the dummy at mel's position
 * plus a smoothed, scaled copy of her velocity. If the dummy strays more than 1000 units on an
 * axis, ResetPos snaps the dummy and the camera back to mel. If mel is not found, registration
 * still succeeds but nothing is mounted or ticked.
 */
using GarageGames.Torque.Base;
using GarageGames.Torque.Core;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.BuilderExtensions;
using System;
using System.Collections.Generic;
using GarageGames.Torque.XNA;
using GarageGames.Torque.Util;
using GarageGames.Torque.GUI;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Serialization;
using GarageGames.Torque.GameUtil;

namespace PlatformerStarter
{
/// <summary>
/// Provides an object that follows Mel, leading her movement, and which the
/// scene camera is mounted to.
/// </summary>
[TorqueXmlSchemaType]
public class CameraDummy : TorqueComponent, ITickObject
{
   /// <summary>
   /// Selects which smoothing formula ProcessTick applies.
   /// </summary>
   public enum Lerps
   {
      Velocity,
      Position
   }

   /// <summary>
   /// posX and posY hold the dummy's last placed position. velX and velY hold the smoothed offset
   /// from mel, not her raw velocity.
   /// </summary>
   float posX;
   float posY;
   float velX;
   float velY;

   /// <summary>
   /// The fraction of the remaining gap closed on each tick; at 0.2 a gap of 25 shrinks by 5. The
   /// step is not scaled by dt.
   /// </summary>
   float lerpRate = 0.2f;
   float velMultX = 2.5f;
   float velMultY = 2.5f;
   /// <summary>
   /// Handed to the camera only at registration; later changes do not affect a camera that is
   /// already mounted.
   /// </summary>
   float _mountForce = 10.0f;

   private Lerps _type;

   /// <summary>
   /// Cached once in _OnRegister; ResetPos and ProcessTick only log and return while either
   /// reference is null.
   /// </summary>
   T2DSceneObject mel;
   T2DPhysicsComponent melPhysics;

   [TorqueXmlSchemaType(DefaultValue = "Velocity")]
   public Lerps LerpType
   {
      get { return _type; }
      set { _type = value;}
   }

   public T2DSceneObject SceneObject
   {
      get { return Owner as T2DSceneObject; }
   }

   [TorqueXmlSchemaType(DefaultValue = "0.2")]
   public float CameraFollowStrength
   {
      get { return lerpRate; }
      set { lerpRate = value; }
   }

   [TorqueXmlSchemaType(DefaultValue = "2.5")]
   public float VelocityMultiplierX
   {
      get { return velMultX; }
      set { velMultX = value; }
   }

   [TorqueXmlSchemaType(DefaultValue = "2.5")]
   public float VelocityMultiplierY
   {
      get { return velMultY; }
      set { velMultY = value; }
   }

   [TorqueXmlSchemaType(DefaultValue = "10")]
   public float MountForce
   {
      get { return _mountForce; }
      set { _mountForce = value; }
   }

   /// <summary>
   /// Centers the camera as well as moving the dummy, so the mount force does not sweep the view
   /// across a large distance.
   /// </summary>
   public void ResetPos()
   {
      if(mel == null || melPhysics == null)
      {
         DevConsole.Log("CameraDummy: Couldn't Find Mel!!!");
         return;
      }

      velX = melPhysics.VelocityX;
      velY = melPhysics.VelocityY;

      posX = mel.Position.X;
      posY = mel.Position.Y;

      SceneObject.Position = mel.Position;

      T2DSceneCamera iCam = T2DSceneGraph.Instance.Camera as T2DSceneCamera;
      iCam.CenterPosition = mel.Position;
   }

    #region ITickObject Members
    /// <summary>
    /// Modifies the position of the dummy in relation to Mel's position and velocity.
    /// </summary>
    public virtual void ProcessTick(Move move, float dt)
    {
        if (mel == null || melPhysics == null)
        {
            DevConsole.Log("CameraDummy: Couldn't Find Mel!!!");
            return;
        }

        // The check is per axis: a difference above 1000 or below -1000 on either X or Y triggers
        // the snap.
        if (posX - mel.Position.X > 1000 || posX - mel.Position.X < -1000 || posY - mel.Position.Y > 1000 || posY - mel.Position.Y < -1000)
        {
           ResetPos();
        }

        // Example with velX at 0, mel's VelocityX at 10 and defaults 2.5 and 0.2: the target is
        // 25, so velX becomes 0 - 0.2*(0-25) = 5 and then 5 - 0.2*(5-25) = 9 on the next tick. The
        // dummy sits at mel.X plus that offset.
        if (_type == Lerps.Velocity)
        {
           velX -= lerpRate * (velX-(melPhysics.VelocityX * velMultX));
           velY -= lerpRate * (velY-(melPhysics.VelocityY * velMultY));
           posX = mel.Position.X + velX;
           posY = mel.Position.Y + velY;
        }
        else
        {
           posX -= lerpRate * (posX - (mel.Position.X + (melPhysics.VelocityX * velMultX)));
           posY -= lerpRate * (posY - (mel.Position.Y + (melPhysics.VelocityY * velMultY)));
           posX = mel.Position.X;
           posY = mel.Position.Y;
        }

        // Only the dummy moves here; the mounted camera follows it through the mount force.
        SceneObject.Position = new Vector2(posX, posY);
    }

    public virtual void InterpolateTick(float k)
    { }

    #endregion

    /// <summary>
    /// Copies the tunable settings only; mel and her physics component are looked up again when the
    /// copy registers.
    /// </summary>
    public override void CopyTo(TorqueComponent obj)
    {
        base.CopyTo(obj);

        CameraDummy component = obj as CameraDummy;
        component.LerpType = LerpType;
        component.CameraFollowStrength = CameraFollowStrength;
        component.VelocityMultiplierX = VelocityMultiplierX;
        component.VelocityMultiplierY = VelocityMultiplierY;
        component.MountForce = MountForce;
    }

    protected override bool _OnRegister(TorqueObject owner)
    {
       // The owner must be a T2DSceneObject because SceneObject casts Owner and positions it.
       if (owner == null || !base._OnRegister(owner) || !(owner is T2DSceneObject) )
          return false;
        
       // Mel is located by the registered object name "mel"; with no such object the camera is
       // left unmounted.
       mel = TorqueObjectDatabase.Instance.FindObject<T2DSceneObject>("mel");
       melPhysics = mel != null ? mel.Components.FindComponent<T2DPhysicsComponent>() : null;

       if(mel == null || melPhysics == null)
       {
          DevConsole.Log("CameraDummy: Couldn't Find Mel!!!");
          return true;
       }
       DevConsole.Log("CameraDummy: Found Mel!");
       SceneObject.Position = mel.Position;

       posX = mel.Position.X;
       posY = mel.Position.Y;

       T2DSceneCamera iCam = T2DSceneGraph.Instance.Camera as T2DSceneCamera;
       // The camera is mounted at a zero offset, so its center is pulled onto the dummy's
       // position.
       iCam.Mount(SceneObject, string.Empty, new Vector2(0, 0), 0, true);
       iCam.UseMountForce = true;
       iCam.MountForce = MountForce;



       //This tells Torque to pass through this process on every tick
       iCam.UseCameraWorldLimits = false;
        // The callback is added only after mel is found, so ProcessTick runs only with valid
        // references.
        ProcessList.Instance.AddTickCallback(Owner, this);

        return true;
    }

    protected override void _OnUnregister()
    {
        base._OnUnregister();
    }

    protected override void _RegisterInterfaces(TorqueObject owner)
    {
        base._RegisterInterfaces(owner);
    }
}
}
