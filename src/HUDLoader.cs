/*
 * Loads a HUD layout from a level file and attaches copies of its objects to the game camera so
 * they move with the view. LoadHUDScene deserializes the file, keeps the objects whose exact type
 * is one of five handled sprite and scene types, names each "hud" and collects them in HUDObject.
 * MountHUDToCamera must run after a successful load: it mounts a camera-sized parent object to the
 * scene camera, then clones, registers and mounts each collected object onto that parent, hidden.
 * HUDIsActive later shows or hides every object named "hud" in the current folder, and ResetHUD
 * rebuilds the bar GUI of a component found under that name.
 */
using System.Collections.Generic;
using GarageGames.Torque.Core;
using GarageGames.Torque.Core.Xml;
using GarageGames.Torque.GUI;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.Platform;
using GarageGames.Torque.Platform.GUI;
using GarageGames.Torque.SceneGraph;
using GarageGames.Torque.Sim;
using GarageGames.Torque.Sound;
using GarageGames.Torque.T2D;
using GarageGames.Torque.Util;
using GarageGames.Utilities.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TorqueDemo.Components;
using ParticleField = GarageGames.Torque.T2D.T2DParticleEffect;

namespace PlatformerStarter
{
	public class HUDLoader
	{
		/// <summary>
		/// Set from the scene graph's camera on each MountHUDToCamera call; its SceneMax scales
		/// every link position.
		/// </summary>
		protected T2DSceneCamera gameCam;
		/// <summary>
		/// Scratch value rebuilt for each object mounted in MountHUDToCamera.
		/// </summary>
		protected Vector2 linkPos;
		public T2DSceneObject camMounter;
		TorqueXmlDeserializer _deserializer = new TorqueXmlDeserializer();
		/// <summary>
		/// Filled by LoadHUDScene and read by MountHUDToCamera; repeated loads append, since
		/// nothing here clears it.
		/// </summary>
		public List<TorqueObject> HUDObject = new List<TorqueObject>();

		public HUDLoader ()
		{
		}

		public TorqueXmlDeserializer HUDDeserializer
		{
			get { return _deserializer; }
			set { _deserializer = value; }
		}

		public bool LoadHUDScene(string filename)
		{
			// Create a scene to load into
			HUDSceneData scene = new HUDSceneData();

			// Load materials including textures
			scene.PreloadMaterials = true;

			// Set the deserializer if we have one set we want to deserialize into scene
			scene.Deserializer = HUDDeserializer;

			// Do not create level folder
			scene.CreateLevelFolder = false;
			scene.OnLoaded = null;

			// and load from the file
			try
			{
				// The file is read from the data\levels folder, so callers pass only the file
				// name.
				scene.LoadHUD("data" + @"\levels\" + filename);
			}
			catch
			{
				// Hud could not be loaded so presumably does not exist
				DevConsole.Error("Could not load hud scene called '" + filename + "'");
				// On a load failure nothing has been added to HUDObject yet, so the list keeps
				// what earlier loads put there.
				return false;
			}
			for (int i = 0; i <= scene.Objects.Count - 1; i++)
			{
				object objReference = scene.Objects[i];
				// The filter uses "is", but the switch below matches the exact runtime type name,
				// so an object of another subclass passes here and is still skipped because no
				// case names it.
				if (objReference is T2DSceneObject || objReference is T2DStaticSprite || objReference is T2DAnimatedSprite || objReference is ParticleField || objReference is T2DScroller)
				{
					string TypeName = objReference.GetType().Name;
					switch (TypeName)
					{
						case "T2DSceneObject":
							T2DSceneObject sceneReference = scene.Objects[i] as T2DSceneObject;
							// The "hud" name is what HUDIsActive later uses to find these objects.
							sceneReference.Name = "hud";
							HUDObject.Add(sceneReference);
							continue;
						case "T2DAnimatedSprite":
							T2DAnimatedSprite animReference = scene.Objects[i] as T2DAnimatedSprite;
							animReference.Name = "hud";
							HUDObject.Add(animReference);
							continue;
						case "T2DStaticSprite":
							T2DSceneObject staticReference = new T2DSceneObject();
							staticReference.CreateWithLinkPoints = true;
							staticReference = scene.Objects[i] as T2DSceneObject;
							staticReference.Name = "hud";
							HUDObject.Add(staticReference);
							continue;
						case "T2DParticleEffect":
							ParticleField ParticleReference = new ParticleField();
							ParticleReference.CreateWithLinkPoints = true;
							ParticleReference = scene.Objects[i] as ParticleField;
							ParticleReference.Name = "hud";
							HUDObject.Add(ParticleReference);
							continue;
						case "T2DScroller":
							T2DScroller ScrollReference = new T2DScroller();
							ScrollReference.CreateWithLinkPoints = true;
							ScrollReference = scene.Objects[i] as T2DScroller;
							ScrollReference.Name = "hud";
							HUDObject.Add(ScrollReference);
							break;
					}
				}
			}
			DevConsole.Log("HUD loaded");
			return true;
		}
		public void MountHUDToCamera()
		{
			gameCam = T2DSceneGraph.Instance.Camera as T2DSceneCamera;
			if (gameCam.IsRegistered)
			{
				DevConsole.Log("HUD - gameCam registered");
			}
			T2DSceneObject camParentReference = new T2DSceneObject();
			camParentReference.CreateWithLinkPoints = true;
			// Sizing the parent to the camera extent gives the child link positions a frame that
			// covers the visible view.
			camParentReference.Size = gameCam.Extent;
			TorqueObjectDatabase.Instance.Register(camParentReference);
			// Mounting the parent to the camera makes it, and every HUD object mounted on it,
			// follow the camera.
			camParentReference.Mount(gameCam, "", true);
			foreach (TorqueObject obj in HUDObject)
			{
				// Each object is cloned, so the loaded objects stay untouched and each call to
				// this method registers a new set of copies.
				T2DSceneObject objref = ((obj as T2DSceneObject).Clone() as T2DSceneObject);
				TorqueObjectDatabase.Instance.Register(objref);
				string TypeName = objref.GetType().Name;
				switch (TypeName)
				{
					case "T2DSceneObject":
						linkPos = new Vector2();
						// The position is divided by the camera's SceneMax per axis; for example
						// an X of 40 with a SceneMax.X of 80 gives a link X of 0.5.
						linkPos.X = objref.Position.X / gameCam.SceneMax.X;
						linkPos.Y = objref.Position.Y / gameCam.SceneMax.Y;
						objref.Name = "hud";
						objref.MountForce = 0;
						objref.Mount(camParentReference, "", linkPos, objref.Rotation, true);
						DevConsole.Log("HUD - blank sceneobject hud attached");
						break;
					case "T2DStaticSprite":
						linkPos = new Vector2();
						linkPos.X = (objref as T2DStaticSprite).Position.X / gameCam.SceneMax.X;
						linkPos.Y = (objref as T2DStaticSprite).Position.Y / gameCam.SceneMax.Y;
						objref.Name = "hud";
						(objref as T2DStaticSprite).MountForce = 0;
						(objref as T2DStaticSprite).Mount(camParentReference, "", linkPos, (objref as T2DStaticSprite).Rotation, true);
						DevConsole.Log("HUD - static hud attached");
						break;
					case "T2DAnimatedSprite":
						linkPos = new Vector2();
						linkPos.X = (objref as T2DAnimatedSprite).Position.X / gameCam.SceneMax.X;
						linkPos.Y = (objref as T2DAnimatedSprite).Position.Y / gameCam.SceneMax.Y;
						objref.Name = "hud";
						(objref as T2DAnimatedSprite).MountForce = 0;
						(objref as T2DAnimatedSprite).Mount(camParentReference, "", linkPos, (objref as T2DAnimatedSprite).Rotation, true);
						DevConsole.Log("HUD - animated hud attached");
						break;
					case "T2DParticleEffect":
						linkPos = new Vector2();
						linkPos.X = (objref as ParticleField).Position.X / gameCam.SceneMax.X;
						linkPos.Y = (objref as ParticleField).Position.Y / gameCam.SceneMax.Y;
						objref.Name = "hud";
						(objref as ParticleField).MountForce = 0;
						(objref as ParticleField).TrackMountRotation = true;
						(objref as ParticleField).Mount(camParentReference, "", linkPos, (objref as ParticleField).Rotation, true);
						DevConsole.Log("HUD - particle effect hud attached");
						break;
					case "T2DScroller":
						linkPos = new Vector2();
						linkPos.X = (objref as T2DScroller).Position.X / gameCam.SceneMax.X;
						linkPos.Y = (objref as T2DScroller).Position.Y / gameCam.SceneMax.Y;
						objref.Name = "hud";
						(objref as T2DScroller).MountForce = 0;
						(objref as T2DScroller).Mount(camParentReference, "", linkPos, (objref as T2DScroller).Rotation, true);
						DevConsole.Log("HUD - scroller hud attached");
						break;
				}
				// Every mounted copy starts hidden; HUDIsActive(true) makes it visible.
				objref.VisibilityLevel = 0.0f;
			}
			DevConsole.Log("HUD mounted");
		}

		public void ResetHUD()
		{
			// Looks up a component registered under the name "hud"; when none exists the method
			// does nothing.
			TorqueComponent hudComponent = TorqueObjectDatabase.Instance.FindObject<TorqueComponent>("hud");
			if (hudComponent != null)
			{
				DevConsole.Log("Found something!");
				if (hudComponent is HUD_Bar)
				{
					(hudComponent as HUD_Bar).CreateHUDBarGUI();
				}
			}
		}

		public void HUDIsActive(bool isActive)
		{
			//turn on hud
			bool ishudon = true;
			// False hides every "hud" object and true shows them, so the second branch below is
			// simply the true case.
			if (isActive == false)
			{
				// Only objects in the database's current folder are searched, matched by name
				// alone.
				foreach (TorqueObject hudItem in TorqueObjectDatabase.Instance.CurrentFolder)
				{
					if (hudItem.Name == "hud")
					{
						(hudItem as T2DSceneObject).VisibilityLevel = 0.0f;
					}
				}
				// Records the HUD state on the game instance so that other code can check whether
				// it is showing.
				Game.Instance._hudIsAlive = false;
			}
			else if (isActive == ishudon)
			{
				foreach (TorqueObject hudItem in TorqueObjectDatabase.Instance.CurrentFolder)
				{
					if (hudItem.Name == "hud")
					{
						(hudItem as T2DSceneObject).VisibilityLevel = 1.0f;
					}
				}
				Game.Instance._hudIsAlive = true;
			}
		}
	}
}
