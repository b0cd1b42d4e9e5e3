/*
 * Turns each tick's Move input into actions on the actor components this controller possesses
 * (Movers). Stick axes drive the walking and climbing directions, and each button slot maps to one
 * action. The constructor enrolls the controller in the tick process list and the game's player
 * list and loads its control configuration, so ProcessTick runs from then on. Jump, swap and
 * reverse gravity fire once per press through private latch fields. Crouch, shoot, melee and boost
 * pass their held state every tick to helpers that also set auras on the object named "mel".
 * Landing on a platform is forwarded to whichever platform behaviour components that platform
 * carries.
 */
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.T2D;
using GarageGames.Torque.Core.Xml;

namespace PlatformerStarter
{
    public partial class Actor_PlayerController : ActorController, ITickObject
    {
        /// <summary>
        /// Each latch holds whether its button was pushed on the last tick. A press-once action
        /// runs only while the latch is still false, so holding a button does not repeat the action
        /// until the button is released and the latch is cleared.
        /// </summary>
        bool _jumpButton = false;
        bool _crouchButton = false;
        bool _shootButton = false;
        bool _meleeButton = false;
        bool _swapPlayerButton = false;
        /// <summary>
        /// _grab is a one-tick grab request. The grab button sets it, and the grab loop at the top
        /// of a later ProcessTick consumes it.
        /// </summary>
        bool _grab = false;
        bool _grabButton = false;
        bool _reverseGravityButton = false;
        bool _boostButton = false;

        /// <summary>
        /// The jump, swap, grab, reverse gravity and boost gates decide whether ProcessTick reads
        /// buttons 0, 4, 5, 6 and 7. When a gate is false, that slot is ignored and its latch stays
        /// false.
        /// </summary>
        public bool _jumpKeyDefined = false;
        public bool _crouchKeyDefined = true;
        public bool _shootKeyDefined = true;
        public bool _meleeKeyDefined = true;
        public bool _swapactorKeyDefined = false;
        public bool _grabKeyDefined = false;
        public bool _reversegravityKeyDefined = false;
        public bool _boostKeyDefined = false;

        public Actor_PlayerController()
        {
            // Without this callback ProcessTick would never be called, and no input would reach
            // the movers.
            ProcessList.Instance.AddTickCallback(this, this);

            Game.Instance.Players.Add(this);
            // loads control configuration
            SetupInputMap();
        }
        /// <summary>
        /// Updates the player every tick.
        /// </summary>
        /// <param name="move"></param>
        /// <param name="elapsed"></param>
        public virtual void ProcessTick(Move move, float elapsed)
        {
            // While the screen manager is fading in or out, nothing is sent to the movers this
            // tick, and any pending grab request waits.
            if (Game.Instance.GUIScreenMgr.IsFading())
                return;
            foreach (Actor_WorldComponent mover in Movers)
            {
                // Movers without the grab ability are skipped.
                if (!mover.AbilityGrab)
                    continue;
                if (!mover.Actor.IsRegistered)
                    continue;
                // A pending request makes the mover grab when GrabCollide is true and drop when it
                // is false; with no request, nothing happens. Here == binds before the
                // non-short-circuit &, so the test reads GrabCollide & (_grab == true).
                if (mover.GrabCollide & _grab == true)
                {
                    mover.Grab();
                }
                else if (!mover.GrabCollide & _grab == true)
                {
                    mover.Drop();
                }
                // Both flags are cleared after use. A grab request therefore lasts one pass, and
                // GrabCollide must be true again before a later request can grab.
                _grab = false;
                mover.GrabCollide = false;
            }
            if (move != null)
            {
                bool _moveDownButton = false;

                // Only the first stick is read. With no sticks, no direction call is made this
                // tick.
                if (move.Sticks.Count > 0)
                {
                    // Any nonzero X moves the actor, with no dead zone; exactly 0 stops horizontal
                    // movement.
                    if (move.Sticks[0].X < 0)
                    {
                        _moveLeft();
                    }
                    else if (move.Sticks[0].X > 0)
                    {
                        _moveRight();
                    }
                    else
                    {
                        _horizontalStop();
                    }

                    // Vertical input uses a 0.25 dead zone. For example, Y = -0.3 calls _moveDown
                    // and marks down as held, while Y = 0.2 calls _verticalStop.
                    if (move.Sticks[0].Y < -0.25)
                    {
                        _moveDown();
                        _moveDownButton = true;
                    }
                    else if(move.Sticks[0].Y > 0.25)
                    {
                        _moveUp();
                    }
                    else
                    {
                        _verticalStop();
                        
                    }
                }

                if (_jumpKeyDefined)
                {
                    if (move.Buttons[0].Pushed)
                    {
                        if (!_jumpButton)
                        {
                            _jump();
                            // If down is held on the same tick as a new jump press, _jumpDown runs
                            // after _jump. For example, stick Y = -0.5 together with button 0
                            // makes both calls.
                            if (_moveDownButton)
                            {
                                _jumpDown();
                            }
                            _jumpButton = true;
                        }
                    }
                    else if (_jumpButton)
                    {
                        _jumpButton = false;
                    }
                }

                // Melee, crouch and shoot only track whether their button is held. Their helpers
                // are called every tick with that state, whether it is true or false.
                if (move.Buttons[3].Pushed)
                {
                    if (!_meleeButton)
                    {
                        _meleeButton = true;
                    }
                }
                else if (_meleeButton)
                {
                    _meleeButton = false;
                }
                // The held state drives the aura and, while held, MeleeAttack.
                _melee(_meleeButton);

                if (move.Buttons[1].Pushed)
                {
                    if (!_crouchButton)
                    {
                        _crouchButton = true;
                    }
                }
                else if (_crouchButton)
                {
                    _crouchButton = false;
                }
                _crouchButtonPressed(_crouchButton);

                if (move.Buttons[2].Pushed)
                {
                    if (!_shootButton)
                    {
                        _shootButton = true;
                    }
                }
                else if (_shootButton)
                {
                    _shootButton = false;
                }
                _shoot(_shootButton);

                if (_swapactorKeyDefined)
                {
                    if (move.Buttons[4].Pushed)
                    {
                        if (!_swapPlayerButton)
                        {
                            // Swapping happens once per press, on the tick button 4 goes from
                            // released to pushed.
                            _swapPlayer();
                            _swapPlayerButton = true;
                        }
                    }
                    else if (_swapPlayerButton)
                    {
                        _swapPlayerButton = false;
                    }
                }
                if (_grabKeyDefined)
                {
                    if (move.Buttons[5].Pushed)
                    {
                        if (!_grabButton)
                        {
                            // The request is set after this tick's grab loop has already run, so
                            // it is acted on at the start of the next processed tick.
                            _grab = true;
                            _grabButton = true;
                        }
                    }
                    else if (_grabButton)
                    {
                        _grabButton = false;
                    }
                }
                if (_reversegravityKeyDefined)
                {
                    if (move.Buttons[6].Pushed)
                    {
                        if (!_reverseGravityButton)
                        {
                            // Gravity is reversed once per press, on the tick button 6 goes from
                            // released to pushed.
                            _reverseGravity();
                            _reverseGravityButton = true;
                        }
                    }
                    else if (_reverseGravityButton)
                    {
                        _reverseGravityButton = false;
                    }
                }
                if (_boostKeyDefined)
                {
                    if (move.Buttons[7].Pushed)
                    {
                        if (!_boostButton)
                        {
                            _boostButton = true;

                        }
                    }
                    else if (_boostButton)
                    {
                        _boostButton = false;
                    }
                }
                // _boost is called every tick, even when the boost gate is false; in that case it
                // always receives false.
                _boost(_boostButton);
            }
        }
        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="k"></param>
        public virtual void InterpolateTick(float k)
        {
           
        }
        /// <summary>
        /// Sets all controls from stored file.
        /// </summary>
        public void SetupInputMap()
        {
            SetupInputMap(null);
        }
        /// <summary>
        /// Checks to see if a mover exists and sets the player actor.
        /// 
        /// Also determines if a heads up display exists and mounts
        /// the camera.
        /// </summary>
        /// <param name="mover"></param>
        protected override void _possessedMover(MoveComponent mover)
        {
            base._possessedMover(mover);
            // If the possessed owner is not a T2DSceneObject, the as cast yields null, and null is
            // passed as the player actor.
            Game.Instance.SetPlayerActor(mover.Owner as T2DSceneObject);
            
            // The HUD is mounted only when the loader holds at least one HUD object and the game
            // reports no live HUD.
            if(Game.Instance._hudLoader.HUDObject.Count != 0 && !Game.Instance._hudIsAlive)
            {
                Game.Instance._hudLoader.MountHUDToCamera();
            }
        }

        /// <summary>
        /// Called when an actor lands on a collision. Used in level editing.
        /// </summary>
        public override void ActorLanded(ActorComponent actor, T2DSceneObject platform)
        {
            base.ActorLanded(actor, platform);            
            Game.Instance.EventManager.KillPermanentEvent("#playerJump");   // tell the batches to stop playing
            // Each platform behaviour is looked up separately and told of the landing only if the
            // platform carries it, so a platform may carry any mix of the four.
            Platform_MoveLooping MoveLoop = platform.Components.FindComponent<Platform_MoveLooping>();
            Platform_Rotating RotateLoop = platform.Components.FindComponent<Platform_Rotating>();
            Platform_Behavior Behavior = platform.Components.FindComponent<Platform_Behavior>();
            Platform_OpenClose OpenClose = platform.Components.FindComponent<Platform_OpenClose>();
            if (MoveLoop != null) //ugly copy and paste move! doh!
            {
                MoveLoop.ActorLanded(actor);
            }
            if (RotateLoop != null) //ugly copy and paste move! doh!
            {
                RotateLoop.ActorLanded(actor);
            }

            if (Behavior != null)
            {
                Behavior.ActorLanded(actor);
            }

            if (OpenClose != null)
            {
                OpenClose.ActorLanded(actor);
            }
        }
        /// <summary>
        /// Reverses gravity from all available actors.
        /// </summary>
        protected virtual void _reverseGravity()
        {
            // This helper and the ones below skip every mover whose actor is not registered.
            foreach (Actor_WorldComponent mover in Movers)
            {
                if (!mover.Actor.IsRegistered)
                    continue;
                // ProcessTick calls this once per press, and each registered mover receives
                // ReverseGravity(false).
                mover.ReverseGravity(false);
            }
        }
        /// <summary>
        /// Switches the player actor to use another actor's components.
        /// </summary>
        protected virtual void _swapPlayer()
        {
            foreach (Actor_WorldComponent mover in Movers)
            {
                if (!mover.Actor.IsRegistered)
                    continue;
                mover.SwapActors();
            }
        }
        /// <summary>
        /// Enables crouching from all actors.
        /// </summary>
        /// <param name="value"></param>
        protected virtual void _crouchButtonPressed(bool value)
        {
         // The aura object is looked up by name on every call. When no object named "mel" exists,
         // only the movers are affected.
         T2DSceneObject mel = TorqueObjectDatabase.Instance.FindObject<T2DSceneObject>("mel");
            if (mel != null)
                mel.Components.FindComponent<MelAuraComponent>().FireAura(value);
            foreach (Actor_WorldComponent mover in Movers)
            {
                if (!mover.Actor.IsRegistered)
                    continue;
                // Crouch receives the held state every tick, so releasing the button passes false
                // on the next tick.
                mover.Crouch(value);
            }
        }
        /// <summary>
        /// Allows all actors to shoot their ability.
        /// </summary>
        /// <param name="value"></param>
        protected virtual void _shoot(bool value)
        {
            // As with crouch, the "mel" aura lookup is repeated every tick, and IceAura receives
            // the held state.
            T2DSceneObject mel = TorqueObjectDatabase.Instance.FindObject<T2DSceneObject>("mel");
            if (mel != null)
                mel.Components.FindComponent<MelAuraComponent>().IceAura(value);
            foreach (Actor_WorldComponent mover in Movers)
            {
                if (!mover.Actor.IsRegistered)
                    continue;
                // Shoot is called on every tick the button is held, not once per press.
                if (value)
                    mover.Shoot();
            }
        }
        protected virtual void _melee(bool value)
        {
            // AcidAura receives the held melee state on every tick.
            T2DSceneObject mel= TorqueObjectDatabase.Instance.FindObject<T2DSceneObject>("mel");
            if (mel != null)
                mel.Components.FindComponent<MelAuraComponent>().AcidAura(value);
            foreach (Actor_WorldComponent mover in Movers)
            {
                if (!mover.Actor.IsRegistered)
                    continue;
                // MeleeAttack is called on every tick the button is held, not once per press.
                if (value)
                    mover.MeleeAttack();
            }
        }
        protected virtual void _boost(bool value)
        {
            foreach (Actor_WorldComponent mover in Movers)
            {
                if (!mover.Actor.IsRegistered)
                    continue;
                // ApplyBoost receives false as well as true, so a released button is passed on
                // every tick.
                mover.ApplyBoost(value);
            }
        }

        /// <summary>
        /// Plain holder pairing an input method and a device number with a move-map type and an id;
        /// it has no behaviour of its own.
        /// </summary>
        private class ControlBindingsClass
        {
            private int _inputMethod;
            public int InputMethod
            {
                get { return _inputMethod; }
                set { _inputMethod = value; }
            }

            private int _device;
            public int Device
            {
                get { return _device; }
                set { _device = value; }
            }

            private MoveMapTypes _moveMapType;
            public MoveMapTypes MapType
            {
                get { return _moveMapType; }
                set { _moveMapType = value; }
            }

            private int _id;
            public int Id
            {
                get { return _id; }
                set { _id = value; }
            }
        }
    }
}
