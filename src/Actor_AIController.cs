/*
 * Drives enemy actors through a string-keyed state machine. _registerAIStates registers eight
 * AIState classes under names such as "patrolleft". Each state's Update gives movement orders to
 * the controller, and its Execute returns another registered name to switch to, or null. Wall
 * contact reaches the states through the shared _hitWall flag: ActorHitWall raises it and also
 * flips the actor's CurrentDirection, and the patrol states consume it to swap to their mirror
 * state. The attack states first stop movement for movers that may not move while attacking, then
 * make every mover in Movers melee or shoot.
 */
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.T2D;

namespace PlatformerStarter
{
    class Actor_AIController : ActorAIController
    {
        /// <summary>
        /// Raised by ActorHitWall and cleared only by a patrol state's Execute, so several hits
        /// before the next Execute still cause only one swap.
        /// </summary>
        protected bool _hitWall = false;

        /// <summary>
        /// Only contacts with dot zero or below count as a wall hit; a positive dot goes to the
        /// base handler alone and leaves the flag and direction untouched.
        /// </summary>
        public override void ActorHitWall(ActorComponent actor, T2DCollisionInfo info, float dot)
        {
            base.ActorHitWall(actor, info, dot);
            if (dot <= 0)
            {
                _hitWall = true;

                // we already set this up downstream
                // but this allows us to safely cast up to AIComponent
                Actor_AIComponent self = actor as Actor_AIComponent;
                // The flag is already raised at this point, so a non-Actor_AIComponent actor still
                // makes a patrol state swap but keeps its direction.
                if (self == null)
                {
                    return;
                }

                // reverse direction
                if (self.CurrentDirection == Actor_AIComponent._enumAIDirection.Left)
                {
                    self.CurrentDirection = Actor_AIComponent._enumAIDirection.Right;
                }
                else 
                {
                    // Any CurrentDirection other than Left falls to this branch and becomes Left.
                    self.CurrentDirection = Actor_AIComponent._enumAIDirection.Left;
                }
            }
        }

        public override void ActorSpawned(ActorComponent actor)
        {
            base.ActorSpawned(actor);
        }

        /// <summary>
        /// The string given with each state is the name Execute methods return to request a switch,
        /// so the literals in the patrol and FlyRandom states must match these exactly, including
        /// the capital R in "flyRandom".
        /// </summary>
        protected override void _registerAIStates()
        {
            base._registerAIStates();
            FSM.Instance.RegisterState<Idle>(this, "idle");

            FSM.Instance.RegisterState<PatrolLeft>(this, "patrolleft");
            FSM.Instance.RegisterState<PatrolRight>(this, "patrolright");
            FSM.Instance.RegisterState<PatrolFlyLeft>(this, "patrolflyleft");
            FSM.Instance.RegisterState<PatrolFlyRight>(this, "patrolflyright");
            FSM.Instance.RegisterState<FlyRandom>(this, "flyRandom");
            FSM.Instance.RegisterState<AttackMelee>(this, "attackmelee");
            FSM.Instance.RegisterState<AttackShoot>(this, "attackshoot");
        }

        /// <summary>
        /// Makes every mover attack at once; the foreach cast throws InvalidCastException if any
        /// entry in Movers is not an Actor_WorldComponent.
        /// </summary>
        protected virtual void _meleeAttack()
        {
            foreach (Actor_WorldComponent actor in Movers)
            {
                actor.MeleeAttack();
            }
        }

        /// <summary>
        /// Same loop as _meleeAttack but shooting; it runs each time AttackShoot.Execute runs.
        /// </summary>
        protected virtual void _shootAttack()
        {
            foreach(Actor_WorldComponent actor in Movers)
            {
                actor.Shoot();
            }
        }

        /// <summary>
        /// Holds the actor still: both Update and Execute stop horizontal and vertical motion, and
        /// Execute never returns a state name, so leaving idle has to come from outside this state.
        /// </summary>
        protected class Idle : AIState
        {
            public override void Update(ActorAIController AI)
            {
                Actor_AIController aic = AI as Actor_AIController;
                if (aic == null)
                {
                    return;
                }

                aic._horizontalStop();
                aic._verticalStop();
            }

            public override string Execute(IFSMObject obj)
            {
                Actor_AIController aic = obj as Actor_AIController;
                if (aic == null)
                {
                    return null;
                }

                aic._horizontalStop();
                aic._verticalStop();
                return null;
            }
        }

        /// <summary>
        /// Walks left in Update; Execute turns a wall hit into a switch to the registered
        /// "patrolright" state.
        /// </summary>
        protected class PatrolLeft : AIState
        {
            public override void Update(ActorAIController AI)
            {
                Actor_AIController aic = AI as Actor_AIController;
                if (aic == null)
                {
                    return;
                }

                aic._moveLeft();
            }

            public override string Execute(IFSMObject obj)
            {
                Actor_AIController aic = obj as Actor_AIController;
                if (aic == null)
                {
                    return null;
                }

                if (aic._hitWall)
                {
                    // Clearing the flag before returning keeps PatrolRight from reading the same
                    // hit and swapping straight back on its first Execute.
                    aic._hitWall = false;
                    return "patrolright";
                }
                return null;
            }
        }

        protected class PatrolRight : AIState
        {
            public override void Update(ActorAIController AI)
            {
                Actor_AIController aic = AI as Actor_AIController;
                if (aic == null)
                {
                    return;
                }

                aic._moveRight();
            }

            public override string Execute(IFSMObject obj)
            {
                Actor_AIController aic = obj as Actor_AIController;
                if (aic == null)
                {
                    return null;
                }

                if (aic._hitWall)
                {
                    aic._hitWall = false;
                    return "patrolleft";
                }
                return null;
            }
        }

        /// <summary>
        /// Update gives no movement orders; the only work is the wall-hit swap to "patrolflyright"
        /// in Execute, mirroring PatrolFlyRight.
        /// </summary>
        protected class PatrolFlyLeft : AIState
        {
            public override void Update(ActorAIController AI)
            {
                Actor_AIController aic = AI as Actor_AIController;
                if (aic == null)
                {

                }
            }

            public override string Execute(IFSMObject obj)
            {
                Actor_AIController aic = obj as Actor_AIController;
                if (aic == null)
                {
                    return null;
                }

                //just following orders
                if (aic._hitWall)
                {
                    aic._hitWall = false;
                    return "patrolflyright";
                }
                return null;
            }
        }

        protected class PatrolFlyRight : AIState
        {
            public override void Update(ActorAIController AI)
            {
                Actor_AIController aic = AI as Actor_AIController;
                if (aic == null)
                {

                }
            }

            public override string Execute(IFSMObject obj)
            {
                Actor_AIController aic = obj as Actor_AIController;
                if (aic == null)
                {
                    return null;
                }

                //just following orders again
                if (aic._hitWall)
                {
                    aic._hitWall = false;
                    return "patrolflyleft";
                }
                return null;
            }
        }

        protected class FlyRandom : AIState
        {
            public override void Update(ActorAIController AI)
            {
                Actor_AIController aic = AI as Actor_AIController;
                if (aic == null)
                {

                }
            }

            public override string Execute(IFSMObject obj)
            {
                Actor_AIController aic = obj as Actor_AIController;
                if (aic == null)
                {
                    return null;
                }

                // Returns its own registered name on every Execute, so while in this state the
                // controller keeps asking to enter "flyRandom" again.
                return "flyRandom";
            }
        }

        /// <summary>
        /// In both Update and Execute, any registered mover with MoveWhileAttacking false triggers
        /// _horizontalStop and _verticalStop on the whole controller, not on that mover alone.
        /// </summary>
        protected class AttackShoot : AIState
        {
            public override void Update(ActorAIController AI)
            {
                Actor_AIController aic = AI as Actor_AIController;
                if (aic == null)
                {
                    return;
                }

                // The cast here is to Actor_AIComponent while _shootAttack casts Movers to
                // Actor_WorldComponent, so every mover has to be both for this state to run
                // without an InvalidCastException.
                foreach (Actor_AIComponent enemy in aic.Movers)
                {
                    // Example: with one unregistered mover whose MoveWhileAttacking is false and
                    // one registered mover whose MoveWhileAttacking is true, no stop is issued and
                    // the controller keeps moving.
                    if(!enemy.MoveWhileAttacking && enemy.Actor.IsRegistered)
                    {
                        aic._horizontalStop();
                        aic._verticalStop();
                    }
                }
            }

            public override string Execute(IFSMObject obj)
            {
                Actor_AIController aic = obj as Actor_AIController;
                if (aic == null)
                {
                    return null;
                }

                foreach (Actor_AIComponent enemy in aic.Movers)
                {
                    if (!enemy.MoveWhileAttacking && enemy.Actor.IsRegistered)
                    {
                        aic._horizontalStop();
                        aic._verticalStop();
                    }
                }
                // The shot comes after the stop check, so a mover that may not move while
                // attacking is halted before it fires in the same Execute.
                aic._shootAttack();
                return null;
            }
        }

        /// <summary>
        /// Uses the same stop rule as AttackShoot, then every mover melees on each Execute; Execute
        /// never returns a state name, so attacking continues until the state is changed from
        /// outside.
        /// </summary>
        protected class AttackMelee : AIState
        {
            public override void Update(ActorAIController AI)
            {
                Actor_AIController aic = AI as Actor_AIController;
                if (aic == null)
                {
                    return;
                }

                foreach (Actor_AIComponent enemy in aic.Movers)
                {
                    if (!enemy.MoveWhileAttacking && enemy.Actor.IsRegistered)
                    {
                        aic._horizontalStop();
                        aic._verticalStop();
                    }
                }
            }

            public override string Execute(IFSMObject obj)
            {
                Actor_AIController aic = obj as Actor_AIController;
                if (aic == null)
                {
                    return null;
                }

                foreach (Actor_AIComponent enemy in aic.Movers)
                {
                    if (!enemy.MoveWhileAttacking && enemy.Actor.IsRegistered)
                    {
                        aic._horizontalStop();
                        aic._verticalStop();
                    }
                }
                aic._meleeAttack();
                return null;
            }
        }
    }
}
