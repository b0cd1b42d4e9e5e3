/*
 * Swaps the render material of the owning static sprite when events are raised, through one or
 * more nested MaterialUnit listeners. On registration the outer component calls Init on each unit
 * with the owner, its SwapOnce setting (default true) and the shared unit list. Init registers the
 * unit with the event manager and sets OnSwapMaterial as its response. No tick is involved: the
 * material changes right away inside the event response. With SwapOnce set, the first swap
 * unregisters every unit in the list.
 */
using System;
using System.Collections.Generic;

using GarageGames.Torque.Core;
using GarageGames.Torque.Materials;
using GarageGames.Torque.T2D;

namespace PlatformerStarter {
    [TorqueXmlSchemaType]
    public class Event_SwapMaterialListener : TorqueComponent {
        protected bool                  _bSwapOnce = true;
        public bool SwapOnce { get { return _bSwapOnce; } set { _bSwapOnce = value; } }
        protected List<MaterialUnit>   _materialUnits = new List<MaterialUnit>();

        /// <summary>
        /// Access to our list of MaterialUnits for this component (More than 1 supported)
        /// </summary>
        public List<MaterialUnit> MaterialUnits { get { return _materialUnits; } set { _materialUnits = value; } }

        /// <summary>
        /// Copies our data - including our material units!
        /// </summary>
        /// <param name="obj"></param>
        public override void CopyTo(TorqueComponent obj) {
            base.CopyTo(obj);
            Event_SwapMaterialListener copy = obj as Event_SwapMaterialListener;
            copy.SwapOnce = this.SwapOnce;
            // Each unit is copied, as Init binds a unit to the sprite of the owner it registers with.
            copy.MaterialUnits = new List<MaterialUnit>();
            foreach (MaterialUnit unit in this.MaterialUnits) {
                MaterialUnit unitCopy = new MaterialUnit();
                unit.CopyTo(unitCopy);
                copy.MaterialUnits.Add(unitCopy);
            }
        }

        protected override bool _OnRegister(TorqueObject owner) {
            for(int i = 0; i < MaterialUnits.Count; i++) {
                MaterialUnits[i].Init(owner, SwapOnce, MaterialUnits);
            }
            return base._OnRegister(owner);
        }

        [TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
        [TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
        [TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
        [TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]
        public class MaterialUnit : Event_ListenerComponent {
            #region Internal Data
            private T2DStaticSprite                         _sprite;            // Our connected sprite
            /// <summary>
            /// Init replaces this with the outer component's SwapOnce value.
            /// </summary>
            private bool                                    _bswaponce = false;
            protected RenderMaterial                       _materialToSwap;     // Our material to swap

            /// <summary>
            /// The sprite's material, captured in Init. A toggle restores it when the swap material
            /// is already showing.
            /// </summary>
            protected RenderMaterial                       _materialDefault;    // The default sprite material

            private List<Event_SwapMaterialListener.MaterialUnit> _parentMaterialUnits;
            #endregion
            #region Properties
            public RenderMaterial MaterialToSwap { get { return _materialToSwap; } set { _materialToSwap = value; } }
            #endregion

            #region Event
            public static EventResponseDelegate SwapMaterialEvent { get { return OnSwapMaterial;  } }

            public static void OnSwapMaterial(IEvent_ListenerComponent self) {
                MaterialUnit us = self as MaterialUnit;
                T2DStaticSprite sprite = us._sprite;
                RenderMaterial mDefault = us._materialDefault;
                RenderMaterial mswap = us._materialToSwap;

                // A non-static-sprite owner leaves sprite null, and the unit does nothing.
                if (sprite == null || mswap == null) { return; }
                // The current material is compared with the swap material to choose the toggle
                // direction.
                RenderMaterial mOriginal = sprite.Material;
                // In swap-once mode this applies the swap material and unregisters every unit in
                // the shared list, this one included, so later events reach none of them.
                if (us._bswaponce) {
                    sprite.Material = mswap;
                    for (int i = 0; i < us._parentMaterialUnits.Count; i++) {
                        Game.Instance.EventManager.UnregisterListener(us._parentMaterialUnits[i]);
                    }
                    return;
                }
                // For example, with default A and swap B, the first trigger shows B and the next
                // restores A. A new trigger needs an untriggered-to-triggered change in
                // RespondToEvents.
                if (mswap != mOriginal) {
                    sprite.Material = mswap;
                } else {
                    sprite.Material = mDefault;
                }
            }

            public void Init(TorqueObject owner, bool swaponce, List<MaterialUnit> matunits) {
                _sprite = owner as T2DStaticSprite;
                // Registration with the event manager happens here, not through the unit's own
                // registration.
                Game.Instance.EventManager.RegisterListener(this);
                OnTriggered = SwapMaterialEvent;
                _bswaponce = swaponce;
                _parentMaterialUnits = matunits;
                // The default is captured only when the owner is a static sprite.
                if (_sprite != null) { _materialDefault = _sprite.Material; }

            }
            #endregion

            public override void CopyTo(TorqueComponent obj) {
                base.CopyTo(obj);
                MaterialUnit copy = obj as MaterialUnit;
                // The sprite and parent list are copied as references. Init overwrites both when
                // the copying component registers.
                copy._sprite = this._sprite;
                copy._bswaponce = this._bswaponce;
                copy.MaterialToSwap = this.MaterialToSwap;
                copy._materialDefault = this._materialDefault;
                copy._parentMaterialUnits = this._parentMaterialUnits;
            }
        }
    }
}
