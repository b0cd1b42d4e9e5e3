using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;

namespace PlatformerStarter
{
    /// <summary>
    /// A platform that an actor's landing opens or closes: open, it is hidden and has no
    /// collisions, so actors fall through; closed, it is shown and collides again.
    /// </summary>
    [TorqueXmlSchemaType]
    public class Platform_OpenClose : Platform_Behavior
    {
        #region Public Functions

        /// <summary>
        /// Opens a closed platform and closes an open one.
        /// Hides the base method rather than overriding it: Actor_PlayerController.ActorLanded
        /// reaches this component both as a Platform_OpenClose and as a Platform_Behavior, and a
        /// second toggle would undo the first.
        /// </summary>
        /// <param name="actor">The actor that has landed on this platform.</param>
        public new void ActorLanded(ActorComponent actor)
        {
            _open = !_open;
            _platform.CollisionsEnabled = !_open;
            _platform.Visible = !_open;
        }

        #endregion

        #region Protected Members

        protected bool _open;

        #endregion
    }
}
