using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;

namespace PlatformerStarter
{
    /// <summary>
    /// A platform that turns by Angle degrees each time an actor lands on it.
    /// </summary>
    [TorqueXmlSchemaType]
    public class Platform_Rotating : Platform_Behavior
    {
        #region Public Properties

        /// <summary>
        /// Degrees the platform turns per landing.
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue = "90")]
        public float Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Turns the platform by Angle, keeping its rotation within 0 to 360 degrees.
        /// Hides the base method rather than overriding it: Actor_PlayerController.ActorLanded
        /// reaches this component both as a Platform_Rotating and as a Platform_Behavior, and
        /// only the first call turns it.
        /// </summary>
        /// <param name="actor">The actor that has landed on this platform.</param>
        public new void ActorLanded(ActorComponent actor)
        {
            _platform.Rotation = (_platform.Rotation + _angle) % 360f;
        }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);

            Platform_Rotating component = obj as Platform_Rotating;
            component.Angle = this.Angle;
        }

        #endregion

        #region Protected Members

        protected float _angle = 90f;

        #endregion
    }
}
