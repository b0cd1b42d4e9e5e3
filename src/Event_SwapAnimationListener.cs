/*
 * Swaps the animation of the owning animated sprite when events are raised, through one or more
 * nested AnimationUnit listeners. The outer component has no event logic of its own. On
 * registration it calls Init on each unit, passing the owner, its SwapOnce setting and the shared
 * unit list. Each unit registers with the event manager and the tick list, and its trigger
 * response only sets a pending flag. Its ProcessTick does the swap once the current animation
 * reaches its final frame, or at once if FinishCurrentAnimationBeforeSwap is false. With SwapOnce
 * set, the first swap unregisters every unit in the list from the event manager.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using GarageGames.Torque.Core.Xml;
using GarageGames.Torque.Sim;
using GarageGames.Torque.MathUtil;

namespace PlatformerStarter {
    [TorqueXmlSchemaType]
    public class Event_SwapAnimationListener : TorqueComponent {
        protected List<AnimationUnit>   _animationUnits = new List<AnimationUnit>();
        protected bool                  _bSwapOnce = false;
        public bool SwapOnce { get { return _bSwapOnce; } set { _bSwapOnce = value; } }

        /// <summary>
        /// Access to our list of AnimationUnits for this component (More than 1 supported)
        /// </summary>
        public List<AnimationUnit> AnimationUnits { get { return _animationUnits; } set { _animationUnits = value; } }

        /// <summary>
        /// Copies our data - including our anim units!
        /// </summary>
        /// <param name="obj"></param>
        public override void CopyTo(TorqueComponent obj) {
            base.CopyTo(obj);
            Event_SwapAnimationListener copy = obj as Event_SwapAnimationListener;
            copy.SwapOnce = this.SwapOnce;
            // Each unit is copied, as Init binds a unit to the sprite of the owner it registers with.
            copy.AnimationUnits = new List<AnimationUnit>();
            foreach (AnimationUnit unit in this.AnimationUnits) {
                AnimationUnit unitCopy = new AnimationUnit();
                unit.CopyTo(unitCopy);
                copy.AnimationUnits.Add(unitCopy);
            }
        }

        protected override bool _OnRegister(TorqueObject owner) {
            for(int i = 0; i < AnimationUnits.Count; i++) {
                // Every unit gets the same list, which a swap-once unit walks to unregister itself
                // and all its siblings.
                AnimationUnits[i].Init(owner, _bSwapOnce, this.AnimationUnits);
            }
            return base._OnRegister(owner);
        }

        [TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
        [TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
        [TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
        [TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]
        public class AnimationUnit : Event_ListenerComponent, ITickObject {
            #region Internal Data
            protected T2DAnimationData              _animationToSwap;
            protected T2DAnimationData              _animationDefault;
            /// <summary>
            /// Init overwrites this with the outer component's SwapOnce, whose default is false.
            /// </summary>
            protected bool                          _bswaponce = true;

            protected bool                          _bFinishCurrentAnimationBeforeSwap;
            /// <summary>
            /// Pending swap request, set by OnSwapAnimation and cleared by ProcessTick when the
            /// swap runs.
            /// </summary>
            private bool                            _bPlaySwappedAnimation = false;

            private T2DAnimatedSprite               _sprite;            // Our connected sprite
            private List<AnimationUnit>             _parentAnimationUnits;

            private bool                            _flipXY = false;
            #endregion
            #region Public Properties - We NEED these properties, or we can't set the swap animation in XML
            /// <summary>
            /// Should this component mimic the sprite flipping that Mel does?
            /// </summary>
            [TorqueXmlSchemaType(DefaultValue = "0")]
            public bool FlipXYwithMel { get { return _flipXY; } set { _flipXY = value; } }

            /// <summary>
            /// What animation to swap our sprite for.  
            /// </summary>
            public T2DAnimationData AnimationToSwap { get { return _animationToSwap; } set { _animationToSwap = value; } }
            /// <summary>
            /// Do we want to finish the animation that we are playing?  If this value is true, we wont pick up the swapped animation properly.
            /// We need to let event system call our 'swap' function.
            /// </summary>
            [TorqueXmlSchemaType(DefaultValue="1")]
            public bool FinishCurrentAnimationBeforeSwap { get { return _bFinishCurrentAnimationBeforeSwap; } set {_bFinishCurrentAnimationBeforeSwap = value; } }
            #endregion
            #region Event
            public static EventResponseDelegate SwapAnimationEvent { get { return OnSwapAnimation;  } }
            public static void OnSwapAnimation(IEvent_ListenerComponent self) {
                AnimationUnit us = self as AnimationUnit;
                // Only the request is recorded here. The swap runs in ProcessTick, where it can
                // wait for the current animation's final frame.
                if (us == null) { return; } us._bPlaySwappedAnimation = true;
            }

            public void Init(TorqueObject owner, bool bswaponce, List<AnimationUnit> animunits) {
                // The tick callback and event registration are tied to the outer component's
                // owner. OnTriggered is then replaced by the swap response.
                ProcessList.Instance.AddTickCallback(owner, this);
                Game.Instance.EventManager.RegisterListener(this);
                OnTriggered = SwapAnimationEvent;
                // The sprite's animation at registration becomes the default that toggle mode
                // returns to. An owner that is not an animated sprite leaves _sprite null, and
                // ProcessTick then does nothing.
                if (owner is T2DAnimatedSprite) { _animationDefault = (owner as T2DAnimatedSprite).AnimationData; }
                _sprite = owner as T2DAnimatedSprite;
                _bswaponce = bswaponce;
                _parentAnimationUnits = animunits;
            }

            public virtual void ProcessTick(Move move, float elapsed) {
                if (_sprite == null) { return; }
                if (_bPlaySwappedAnimation) {
                    // With FinishCurrentAnimationBeforeSwap true (the schema default), the request
                    // stays pending each tick until CurrentFrame equals FinalFrame. With false,
                    // the swap happens on the next tick.
                    if (_sprite.CurrentFrame == _sprite.FinalFrame || !FinishCurrentAnimationBeforeSwap) {
                        _bPlaySwappedAnimation = false;
                        SwapAnimation(this);
                    }
                }
                if (_flipXY) {
                    // While FlipXYwithMel is set, the object named "mel" is looked up by name on
                    // every tick. If either object is missing, the flip copy is skipped.
                    T2DSceneObject o = Owner as T2DSceneObject, m = TorqueObjectDatabase.Instance.FindObject<T2DSceneObject>("mel");
                    if (o == null || m == null) { return; }
                    o.FlipX = m.FlipX; o.FlipY = m.FlipY;
                }
            }
            public virtual void InterpolateTick(float k) { }

            #endregion

            public override void CopyTo(TorqueComponent obj) {
                base.CopyTo(obj);
                AnimationUnit copy = obj as AnimationUnit;
                copy._bswaponce = this._bswaponce;
                copy.AnimationToSwap = this.AnimationToSwap;
                copy.FinishCurrentAnimationBeforeSwap = this.FinishCurrentAnimationBeforeSwap;
                copy._animationDefault = this._animationDefault;
                copy._bPlaySwappedAnimation = this._bPlaySwappedAnimation;
            }

            private void SwapAnimation(IEvent_ListenerComponent self) {
                if (_sprite == null || AnimationToSwap == null) { return; }
                // In swap-once mode this sets the swap animation and unregisters every unit in the
                // shared list, this one included, so no further event requests reach them. In
                // toggle mode it switches to AnimationToSwap, or restores the default from Init if
                // AnimationToSwap is already current.
                if (_bswaponce) { 
                        _sprite.AnimationData = AnimationToSwap;
                        for(int i = 0; i < _parentAnimationUnits.Count; i++) {
                            Game.Instance.EventManager.UnregisterListener(_parentAnimationUnits[i]);
                        }
                } else if (AnimationToSwap != _sprite.AnimationData) {
                    _sprite.AnimationData = AnimationToSwap;
                } else { _sprite.AnimationData = _animationDefault; }
                // Called after every branch to start the newly assigned animation.
                _sprite.PlayAnimation();
            }
        }
    }
}
