/*
 * Gives its owning scene object one elemental aura at a time. Each aura is drawn by three cloned
 * template objects, a main body, a front layer and a particle effect, mounted on named link points
 * of the owner. The fire, ice and acid toggles share the current aura, the three object references
 * and an acid-protection flag. Turning fire on while ice is active, or ice on while fire is
 * active, produces acid, and that acid stays until one of those source toggles is turned off. A
 * per-tick callback passes the negated AuraDownPerTick to the owner actor's HealDamage while a
 * static flag is set, kills the actor at zero health and keeps the aura objects' flips matched to
 * the owner.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.Sim;
using GarageGames.Torque.Util;
using GarageGames.Torque.PlatformerFramework;

namespace PlatformerStarter
{
    [TorqueXmlSchemaType]
    public class MelAuraComponent : TorqueComponent, ITickObject
    {
        

        /// <summary>
        /// The three aura pieces are created, registered and deleted together; deleteCurrAura
        /// expects all three to be set whenever _currAura is.
        /// </summary>
        private T2DSceneObject _currAura;
        private T2DSceneObject _currAuraFront;
        private T2DSceneObject _currAuraParticle;

        

        /// <summary>
        /// Static, so it is shared by every instance: toggling it or setting StartLevelWithTickDown
        /// on one component changes the tick-down for all of them.
        /// </summary>
        public static bool _tickDown = true;

        /// <summary>
        /// The aura currently shown; deleteCurrAura returns it to None.
        /// </summary>
        private Aura _myAura = Aura.None;

        private float _tenacityTickdown = 4f;

        /// <summary>
        /// Set when an acid aura is created. While set, AcidAura(false) leaves the acid in place;
        /// only turning fire or ice off clears it.
        /// </summary>
        private bool _protectAcid = false;

        public enum Aura
        {
            Fire,
            Ice,
            Acid,
            None
        }

        public T2DSceneObject SceneObject
        {
            // Null when the owner is not a scene object; each toggle returns early in that case.
            get { return Owner as T2DSceneObject; }
        }


        [TorqueXmlSchemaType(DefaultValue = "None")]
        public Aura currentAura
        {
            get
            {
                return _myAura;
            }
            set
            {
               _myAura = value;
            }
        }

        [TorqueXmlSchemaType(DefaultValue = "4.0")]
        public float AuraDownPerTick
        {
            get
            {
                return _tenacityTickdown;
            }
            set
            {
                 _tenacityTickdown = value;
            }
        }

        [TorqueXmlSchemaType(DefaultValue="True")]
        public bool StartLevelWithTickDown
        {
            get
            {
                return _tickDown;
            }
            set
            {
                // Writes the shared static flag, so the last component loaded decides the value
                // for all of them.
                _tickDown = value;
            }
        }

        public void ToggleTickDown()
        {
            _tickDown = !_tickDown;
        }

        public void FireAura(bool value)
        {
            if (SceneObject == null) return;
            if (value)
            {
                // The second test adds nothing once the aura is Ice. In effect, fire over an
                // active ice aura becomes acid, marked protected. Fire over Fire or Acid does
                // nothing.
                if (_myAura == Aura.Ice && _myAura != Aura.Acid)
                {
                    if (_currAura != null) deleteCurrAura();
                    _currAura = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("AcidAuraTemplate");
                    _currAura.Position = SceneObject.Position;
                    // The body, front and particle sit at the owner's layer +2, -1 and +1, so the
                    // three draw at different depths around the owner.
                    _currAura.Layer = SceneObject.Layer + 2;
                    _currAura.FlipX = SceneObject.FlipX;
                    _currAura.FlipY = SceneObject.FlipY;
                    _myAura = Aura.Acid;

                    _currAuraFront = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("AcidAuraFore");
                    _currAuraFront.Position = SceneObject.Position;
                    _currAuraFront.Layer = SceneObject.Layer - 1;
                    _currAuraFront.FlipX = SceneObject.FlipX;
                    _currAuraFront.FlipY = SceneObject.FlipY;

                    _currAuraParticle = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("AcidParticle");
                    _currAuraParticle.Position = SceneObject.Position;
                    _currAuraParticle.Layer = SceneObject.Layer + 1;
                    _currAuraParticle.FlipX = SceneObject.FlipX;
                    _currAuraParticle.FlipY = SceneObject.FlipY;

                    // Each piece is registered before it is mounted to its link point on the
                    // owner.
                    TorqueObjectDatabase.Instance.Register(_currAura);
                    _currAura.Mount(SceneObject, "AcidAuraLink", true);
                    TorqueObjectDatabase.Instance.Register(_currAuraFront);
                    _currAuraFront.Mount(SceneObject, "AcidLinkFore", true);
                    TorqueObjectDatabase.Instance.Register(_currAuraParticle);
                    _currAuraParticle.Mount(SceneObject, "AcidLinkParticle", true);
                    this._protectAcid = true;
                }
                else if (_myAura == Aura.None)
                {
                    if (_currAura != null) deleteCurrAura();
                    _currAura = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("FireAuraTemplate");
                    _currAura.Position = SceneObject.Position;
                    _currAura.Layer = SceneObject.Layer + 2;
                    _currAura.FlipX = SceneObject.FlipX;
                    _currAura.FlipY = SceneObject.FlipY;
                    _myAura = Aura.Fire;

                    _currAuraFront = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("FireAuraFore");
                    _currAuraFront.Position = SceneObject.Position;
                    _currAuraFront.Layer = SceneObject.Layer - 1;
                    _currAuraFront.FlipX = SceneObject.FlipX;
                    _currAuraFront.FlipY = SceneObject.FlipY;

                    _currAuraParticle = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("FireParticle");
                    _currAuraParticle.Position = SceneObject.Position;
                    _currAuraParticle.Layer = SceneObject.Layer + 1;
                    _currAuraParticle.FlipX = SceneObject.FlipX;
                    _currAuraParticle.FlipY = SceneObject.FlipY;

                    TorqueObjectDatabase.Instance.Register(_currAura);
                    _currAura.Mount(SceneObject, "FireAuraLink", true);
                    TorqueObjectDatabase.Instance.Register(_currAuraFront);
                    _currAuraFront.Mount(SceneObject, "FireLinkFore", true);
                    TorqueObjectDatabase.Instance.Register(_currAuraParticle);
                    _currAuraParticle.Mount(SceneObject, "FireLinkParticle", true);
                }
            }
            else
            {
                // Turning fire off always lifts acid protection, so a later AcidAura(false) can
                // remove a combined acid. It only deletes an aura that is actually fire.
                this._protectAcid = false;
                if (_myAura == Aura.Fire) if (_currAura != null) deleteCurrAura();
            }
        }

        public void IceAura(bool value)
        {
            if (SceneObject == null) return;
            if (value)
            {
                // Mirrors FireAura: ice over an active fire aura becomes protected acid, ice over
                // Ice or Acid does nothing, and only None gets a plain ice aura.
                if (_myAura == Aura.Fire && _myAura != Aura.Acid)
                {
                    if (_currAura != null) deleteCurrAura();
                    _currAura = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("AcidAuraTemplate");
                    _currAura.Position = SceneObject.Position;
                    _currAura.Layer = SceneObject.Layer + 2;
                    _currAura.FlipX = SceneObject.FlipX;
                    _currAura.FlipY = SceneObject.FlipY;
                    _myAura = Aura.Acid;

                    _currAuraFront = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("AcidAuraFore");
                    _currAuraFront.Position = SceneObject.Position;
                    _currAuraFront.Layer = SceneObject.Layer - 1;
                    _currAuraFront.FlipX = SceneObject.FlipX;
                    _currAuraFront.FlipY = SceneObject.FlipY;

                    _currAuraParticle = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("AcidParticle");
                    _currAuraParticle.Position = SceneObject.Position;
                    _currAuraParticle.Layer = SceneObject.Layer + 1;
                    _currAuraParticle.FlipX = SceneObject.FlipX;
                    _currAuraParticle.FlipY = SceneObject.FlipY;

                    TorqueObjectDatabase.Instance.Register(_currAura);
                    _currAura.Mount(SceneObject, "AcidAuraLink", true);
                    TorqueObjectDatabase.Instance.Register(_currAuraFront);
                    _currAuraFront.Mount(SceneObject, "AcidLinkFore", true);
                    TorqueObjectDatabase.Instance.Register(_currAuraParticle);
                    _currAuraParticle.Mount(SceneObject, "AcidLinkParticle", true);
                    this._protectAcid = true;
                }
                else if (_myAura == Aura.None)
                {
                    if (_currAura != null) deleteCurrAura();
                    _currAura = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("IceAuraTemplate");
                    _currAura.Position = SceneObject.Position;
                    _currAura.Layer = SceneObject.Layer + 2;
                    _currAura.FlipX = SceneObject.FlipX;
                    _currAura.FlipY = SceneObject.FlipY;
                    _myAura = Aura.Ice;

                    _currAuraFront = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("IceAuraFore");
                    _currAuraFront.Position = SceneObject.Position;
                    _currAuraFront.Layer = SceneObject.Layer - 1;
                    _currAuraFront.FlipX = SceneObject.FlipX;
                    _currAuraFront.FlipY = SceneObject.FlipY;

                    _currAuraParticle = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("IceParticle");
                    _currAuraParticle.Position = SceneObject.Position;
                    _currAuraParticle.Layer = SceneObject.Layer + 1;
                    _currAuraParticle.FlipX = SceneObject.FlipX;
                    _currAuraParticle.FlipY = SceneObject.FlipY;

                    TorqueObjectDatabase.Instance.Register(_currAura);
                    _currAura.Mount(SceneObject, "IceAuraLink", true);
                    TorqueObjectDatabase.Instance.Register(_currAuraFront);
                    _currAuraFront.Mount(SceneObject, "IceLinkFore", true);
                    TorqueObjectDatabase.Instance.Register(_currAuraParticle);
                    _currAuraParticle.Mount(SceneObject, "IceLinkParticle", true);
                }
            }
            else
            {
                // As in FireAura, turning ice off always clears acid protection but only deletes
                // an ice aura.
                this._protectAcid = false;
                if (_myAura == Aura.Ice) if (_currAura != null) deleteCurrAura();
            }
        }

        public void AcidAura(bool value)
        {
            if (SceneObject == null) return;
            if (value)
            {
                // Replaces any fire or ice aura outright and marks the new acid as protected, the
                // same as a combined acid.
                if (_myAura != Aura.Acid)
                {
                    if (_currAura != null) deleteCurrAura();
                    _currAura = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("AcidAuraTemplate");
                    _currAura.Position = SceneObject.Position;
                    _currAura.Layer = SceneObject.Layer + 2;
                    _currAura.FlipX = SceneObject.FlipX;
                    _currAura.FlipY = SceneObject.FlipY;
                    _myAura = Aura.Acid;

                    _currAuraFront = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("AcidAuraFore");
                    _currAuraFront.Position = SceneObject.Position;
                    _currAuraFront.Layer = SceneObject.Layer - 1;
                    _currAuraFront.FlipX = SceneObject.FlipX;
                    _currAuraFront.FlipY = SceneObject.FlipY;

                    _currAuraParticle = TorqueObjectDatabase.Instance.CloneObject<T2DSceneObject>("AcidParticle");
                    _currAuraParticle.Position = SceneObject.Position;
                    _currAuraParticle.Layer = SceneObject.Layer + 1;
                    _currAuraParticle.FlipX = SceneObject.FlipX;
                    _currAuraParticle.FlipY = SceneObject.FlipY;

                    TorqueObjectDatabase.Instance.Register(_currAura);
                    _currAura.Mount(SceneObject, "AcidAuraLink", true);
                    TorqueObjectDatabase.Instance.Register(_currAuraFront);
                    _currAuraFront.Mount(SceneObject, "AcidLinkFore", true);
                    TorqueObjectDatabase.Instance.Register(_currAuraParticle);
                    _currAuraParticle.Mount(SceneObject, "AcidLinkParticle", true);
                    this._protectAcid = true;
                }
            }
            else if (!this._protectAcid)
            {
                if (_myAura == Aura.Acid) if (_currAura != null) deleteCurrAura();
            }
        }


        public virtual void ProcessTick(Move move, float dt)
        {
            // The actor component is looked up on every tick. Without one the tick does nothing,
            // including the flip sync below.
            ActorComponent actor = SceneObject.Components.FindComponent<ActorComponent>();
            if (actor == null) return;
            if (_tickDown)
            {
                // Passes the negated per-tick amount, so with the default 4 the call is
                // HealDamage(-4, null), made once per tick while the shared flag is on.
                actor.HealDamage(-1 * AuraDownPerTick, null);
            }
            // The health check runs even when tick-down is off, so an actor already at zero or
            // below is killed on its next tick.
            if (actor.Health <= 0)
                actor.Kill(null);

            // Each piece is checked separately and copies the owner's flips every tick, so the
            // aura turns when the owner does.
            if (_currAura != null)
            {
                _currAura.FlipX = SceneObject.FlipX;
                _currAura.FlipY = SceneObject.FlipY;
            }
            if (_currAuraFront != null)
            {
                _currAuraFront.FlipX = SceneObject.FlipX;
                _currAuraFront.FlipY = SceneObject.FlipY;
            }
            if (_currAuraParticle != null)
            {
                _currAuraParticle.FlipX = SceneObject.FlipX;
                _currAuraParticle.FlipY = SceneObject.FlipY;
            }
        }

        public virtual void InterpolateTick(float k)
        {
        }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);

            // Copies only the aura choice and the tick amount; the tick-down flag is static, so it
            // needs no copy.
            MelAuraComponent component = obj as MelAuraComponent;
            component.currentAura = currentAura;
            component.AuraDownPerTick = AuraDownPerTick;
        }

        /// <summary>
        /// The pieces are marked for deletion and unregistered, then the references are cleared and
        /// the aura is reset to None. Callers check only _currAura, so the front and particle must
        /// be set whenever it is.
        /// </summary>
        private void deleteCurrAura()
        {
            _currAura.MarkForDelete = true;
            _currAuraFront.MarkForDelete = true;
            _currAuraParticle.MarkForDelete = true;
            TorqueObjectDatabase.Instance.Unregister(_currAura);
            TorqueObjectDatabase.Instance.Unregister(_currAuraFront);
            TorqueObjectDatabase.Instance.Unregister(_currAuraParticle);
            _currAura = null;
            _currAuraFront = null;
            _currAuraParticle = null;
            _myAura = Aura.None;
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            // Rejects owners that are not scene objects, so ProcessTick can use SceneObject
            // without a null check.
            if (!base._OnRegister(owner) || !(owner is T2DSceneObject))
                return false;

            // Ticks start only after a successful registration.
            ProcessList.Instance.AddTickCallback(Owner, this);
            return true;
        }

        protected override void _OnUnregister()
        {
            // Removes any mounted aura pieces before the component leaves its owner, so they are
            // not left behind in the scene.
            if (_currAura != null) deleteCurrAura();
            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }

    }
}
