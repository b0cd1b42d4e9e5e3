using System;
using Microsoft.Xna.Framework;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;

namespace PlatformerStarter
{
    /// <summary>
    /// This Spawned Object Component is used for object respawning the makes use of the checkpoint system.
    /// </summary>
    [TorqueXmlSchemaType]
    public class SpawnedObject_Component : CheckpointSystemSpawnedObjectComponent
    {
    }
}
