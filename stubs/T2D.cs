// Stand-in for the engine's 2D scene (GarageGames.Torque.T2D): scene objects, the scene graph
// and camera, physics (velocity integrates position), collision (axis-aligned bounds, callbacks
// while objects overlap, a solid met where it is first touched), world limits, link points and
// mounting, sprites, animation data and particle effects. Nothing is drawn: sprites and
// particles only keep their state.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.Materials;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.Sim;

namespace GarageGames.Torque.T2D
{
    /// <summary>A component that runs code around the object's physics step (before and after velocity moves it).</summary>
    public interface IT2DPhysicsStep
    {
        void PrePhysics(float dt);
        void PostPhysics(float dt);
    }

    #region Collision types
    /// <summary>Contact data: Normal points from their object toward ours (Y grows downward).</summary>
    public struct T2DCollisionInfo
    {
        public Vector2 Normal;
        public float Penetration;
    }

    public class T2DCollisionMaterial
    {
    }

    public delegate void T2DOnCollisionDelegate(T2DSceneObject ourObject, T2DSceneObject theirObject, T2DCollisionInfo info, ref T2DResolveCollisionDelegate resolve, ref T2DCollisionMaterial physicsMaterial);
    public delegate void T2DResolveCollisionDelegate(T2DSceneObject ourObject, T2DSceneObject theirObject, ref T2DCollisionInfo info, T2DCollisionMaterial physicsMaterial, bool handleBoth);

    /// <summary>A collision shape; the stand-in collides by the object's bounds, so an image only keeps its points.</summary>
    public class T2DCollisionImage
    {
        public virtual T2DCollisionImage Clone() { return (T2DCollisionImage)MemberwiseClone(); }
    }

    public class T2DPolyImage : T2DCollisionImage
    {
        private Vector2[] _points = new Vector2[0];

        public Vector2[] CollisionPoly
        {
            get { return _points; }
            set { _points = value; }
        }

        public override T2DCollisionImage Clone()
        {
            T2DPolyImage image = new T2DPolyImage();
            image._points = (Vector2[])_points.Clone();
            return image;
        }
    }

    /// <summary>Who an object collides with, and what runs when it does.</summary>
    public class T2DCollisionComponent : TorqueComponent
    {
        private List<T2DCollisionImage> _images = new List<T2DCollisionImage>();

        public T2DCollisionComponent()
        {
            CollidesWith = TorqueObjectType.AllObjects;
            SolveOverlap = true;
        }

        public TorqueObjectType CollidesWith { get; set; }
        public T2DOnCollisionDelegate OnCollision;
        public T2DResolveCollisionDelegate ResolveCollision;
        public List<T2DCollisionImage> Images { get { return _images; } }

        /// <summary>Whether a resolved collision pushes this object out of the other.</summary>
        public bool SolveOverlap { get; set; }

        public void InstallImage(T2DCollisionImage image) { _images.Add(image); }
        public void RemoveImage(T2DCollisionImage image) { _images.Remove(image); }

        public override void CopyTo(TorqueComponent obj)
        {
            T2DCollisionComponent c = (T2DCollisionComponent)obj;
            c.CollidesWith = CollidesWith;
            c.OnCollision = OnCollision;
            c.ResolveCollision = ResolveCollision;
            c.SolveOverlap = SolveOverlap;
            foreach (T2DCollisionImage i in _images)
                c._images.Add(i.Clone());
        }
    }
    #endregion

    /// <summary>Velocity of a scene object; the scene graph moves the object by it each tick.</summary>
    public class T2DPhysicsComponent : TorqueComponent
    {
        public Vector2 Velocity;
        public float AngularVelocity;
        public float InverseMass = 1f;

        public float VelocityX { get { return Velocity.X; } set { Velocity.X = value; } }
        public float VelocityY { get { return Velocity.Y; } set { Velocity.Y = value; } }

        public override void CopyTo(TorqueComponent obj)
        {
            T2DPhysicsComponent p = (T2DPhysicsComponent)obj;
            p.Velocity = Velocity;
            p.AngularVelocity = AngularVelocity;
            p.InverseMass = InverseMass;
        }
    }

    /// <summary>Keeps an object inside MoveLimitMin..MoveLimitMax and reports when it reaches them.</summary>
    public class T2DWorldLimitComponent : TorqueComponent
    {
        public Vector2 MoveLimitMin;
        public Vector2 MoveLimitMax;
        public T2DOnCollisionDelegate OnWorldLimit;

        public override void CopyTo(TorqueComponent obj)
        {
            T2DWorldLimitComponent w = (T2DWorldLimitComponent)obj;
            w.MoveLimitMin = MoveLimitMin;
            w.MoveLimitMax = MoveLimitMax;
            w.OnWorldLimit = OnWorldLimit;
        }
    }

    /// <summary>Named points relative to the object's centre (in half-size units, -1..1).</summary>
    public class T2DLinkPointComponent : TorqueComponent
    {
        private Dictionary<string, Vector2> _points = new Dictionary<string, Vector2>();

        public bool HasLinkPoint(string name) { return name != null && _points.ContainsKey(name); }

        public void AddLinkPoint(string name, Vector2 position, float rotation) { _points[name] = position; }

        /// <summary>The point's position on the object (flipped with it); GetWorldLinkPosition places it in the world.</summary>
        public void GetLinkPoint(string name, out Vector2 position, out float rotation)
        {
            T2DSceneObject obj = (T2DSceneObject)Owner;
            Vector2 p;
            _points.TryGetValue(name ?? "", out p);
            if (obj.FlipX)
                p.X = -p.X;
            position = p;
            rotation = obj.Rotation;
        }

        public override void CopyTo(TorqueComponent obj)
        {
            foreach (KeyValuePair<string, Vector2> kv in _points)
                ((T2DLinkPointComponent)obj)._points[kv.Key] = kv.Value;
        }
    }

    /// <summary>An object placed in the 2D scene.</summary>
    public class T2DSceneObject : TorqueObject
    {
        private T2DSceneObject _mountedTo;
        private string _mountLink;
        private Vector2 _mountOffset;
        private List<T2DSceneObject> _mounted = new List<T2DSceneObject>();

        public T2DSceneObject()
        {
            Size = new Vector2(1, 1);
            Visible = true;
            VisibilityLevel = 1f;
        }

        public Vector2 Position;
        public Vector2 Size;
        public float Rotation { get; set; }
        public bool FlipX { get; set; }
        public bool FlipY { get; set; }
        public bool Visible { get; set; }
        public float VisibilityLevel { get; set; }
        public int Layer { get; set; }
        public float Lifetime { get; set; }
        public bool CollisionsEnabled { get; set; }
        public bool TrackMountRotation { get; set; }
        public bool IsOwnedByMount { get; set; }
        public bool InheritMountFlip { get; set; }
        public bool InheritMountVisibility { get; set; }
        public bool UseMountForce { get; set; }
        public float MountForce { get; set; }
        public bool CreateWithLinkPoints { get; set; }
        public bool CreateWithPhysics { get; set; }
        public bool PoolWithComponents { get; set; }
        public T2DSceneGraph SceneGraph { get { return T2DSceneGraph.Instance; } }

        public T2DPhysicsComponent Physics { get { return Components.FindComponent<T2DPhysicsComponent>(); } }
        public T2DCollisionComponent Collision { get { return Components.FindComponent<T2DCollisionComponent>(); } }
        public T2DWorldLimitComponent WorldLimit { get { return Components.FindComponent<T2DWorldLimitComponent>(); } }

        /// <summary>Link points; the component is added the first time they are asked for.</summary>
        public T2DLinkPointComponent LinkPoints
        {
            get
            {
                T2DLinkPointComponent lp = Components.FindComponent<T2DLinkPointComponent>();
                if (lp == null)
                {
                    lp = new T2DLinkPointComponent();
                    Components.AddComponent(lp);
                }
                return lp;
            }
        }

        /// <summary>A link point's position on the object, in half-size units, as a world position.</summary>
        public Vector2 GetWorldLinkPosition(Vector2 linkPosition, float rotation, Vector2 offset)
        {
            return Position + linkPosition * Size / 2f + offset;
        }

        /// <summary>Moves the object to a place at once, with no velocity carried.</summary>
        public void WarpToPosition(Vector2 position, float rotation)
        {
            Position = position;
            Rotation = rotation;
        }

        public bool IsMounted { get { return _mountedTo != null; } }
        public T2DSceneObject MountedTo { get { return _mountedTo; } }

        public bool Mount(T2DSceneObject parent, string linkPoint, bool ownedByMount)
        {
            return Mount(parent, linkPoint, Vector2.Zero, 0f, ownedByMount);
        }

        /// <summary>Follows the parent's link point (or centre) plus offset from now on.</summary>
        public virtual bool Mount(T2DSceneObject parent, string linkPoint, Vector2 offset, float rotation, bool ownedByMount)
        {
            if (parent == null)
                return false;
            Dismount();
            _mountedTo = parent;
            _mountLink = linkPoint;
            _mountOffset = offset;
            parent._mounted.Add(this);
            UpdateMount(0f);
            return true;
        }

        public virtual void Dismount()
        {
            if (_mountedTo != null)
                _mountedTo._mounted.Remove(this);
            _mountedTo = null;
        }

        /// <summary>The first object mounted at the named link point, or null.</summary>
        public T2DSceneObject GetMountedObject(string linkPoint)
        {
            foreach (T2DSceneObject o in _mounted)
                if (o._mountLink == linkPoint)
                    return o;
            return null;
        }

        internal virtual void UpdateMount(float dt)
        {
            if (_mountedTo == null)
                return;
            Vector2 p = Vector2.Zero;
            float r;
            if (_mountedTo.LinkPoints.HasLinkPoint(_mountLink))
                _mountedTo.LinkPoints.GetLinkPoint(_mountLink, out p, out r);
            Position = _mountedTo.GetWorldLinkPosition(p + _mountOffset, 0f, Vector2.Zero);
            if (InheritMountFlip)
                FlipX = _mountedTo.FlipX;
            if (InheritMountVisibility)
                Visible = _mountedTo.Visible;
            if (TrackMountRotation)
                Rotation = _mountedTo.Rotation;
        }

        internal override void OnUnregistered()
        {
            Dismount();
            foreach (T2DSceneObject o in new List<T2DSceneObject>(_mounted))
                o.Dismount();
        }

        public override void CopyTo(TorqueObject obj)
        {
            base.CopyTo(obj);
            T2DSceneObject o = (T2DSceneObject)obj;
            o.Position = Position;
            o.Size = Size;
            o.Rotation = Rotation;
            o.FlipX = FlipX;
            o.FlipY = FlipY;
            o.Visible = Visible;
            o.VisibilityLevel = VisibilityLevel;
            o.Layer = Layer;
            o.Lifetime = Lifetime;
            o.CollisionsEnabled = CollisionsEnabled;
            o.TrackMountRotation = TrackMountRotation;
            o.IsOwnedByMount = IsOwnedByMount;
            o.InheritMountFlip = InheritMountFlip;
            o.InheritMountVisibility = InheritMountVisibility;
            o.UseMountForce = UseMountForce;
            o.MountForce = MountForce;
        }
    }

    /// <summary>A sprite showing one material; not drawn.</summary>
    public class T2DStaticSprite : T2DSceneObject
    {
        public RenderMaterial Material { get; set; }

        public override void CopyTo(TorqueObject obj)
        {
            base.CopyTo(obj);
            ((T2DStaticSprite)obj).Material = Material;
        }
    }

    /// <summary>Frames of a material played over a duration.</summary>
    public class T2DAnimationData : TorqueObject
    {
        private List<RectangleF> _frames = new List<RectangleF>();

        public RenderMaterial Material { get; set; }
        public float AnimationDuration { get; set; }
        public bool AnimationCycle { get; set; }

        /// <summary>The frames, as regions of the material, in playing order.</summary>
        public List<RectangleF> AnimationFramesList
        {
            get { return _frames; }
            set { _frames = value; }
        }
    }

    /// <summary>A sprite that steps through its animation's frames over time; not drawn.</summary>
    public class T2DAnimatedSprite : T2DSceneObject
    {
        private T2DAnimationData _animationData;
        private float _time;

        public T2DAnimatedSprite()
        {
            AnimationTimeScale = 1f;
            PlayOnLoad = true;
        }

        internal override void OnRegistered()
        {
            if (PlayOnLoad)
                PlayAnimation();
        }

        public T2DAnimationData AnimationData
        {
            get { return _animationData; }
            set { _animationData = value; _time = 0; CurrentFrame = 0; }
        }

        public bool IsAnimationPlaying { get; private set; }
        public bool PauseAnimation { get; set; }
        public bool PlayOnLoad { get; set; }
        public float AnimationTimeScale { get; set; }
        public int CurrentFrame { get; set; }

        public int FinalFrame
        {
            get { return _animationData == null ? 0 : Math.Max(0, _animationData.AnimationFramesList.Count - 1); }
        }

        public void PlayAnimation()
        {
            _time = 0;
            CurrentFrame = 0;
            IsAnimationPlaying = _animationData != null;
        }

        public void PlayAnimation(T2DAnimationData data)
        {
            _animationData = data;
            PlayAnimation();
        }

        public void SetAnimationFrame(uint frame)
        {
            CurrentFrame = (int)frame;
            float duration = _animationData != null && _animationData.AnimationDuration > 0 ? _animationData.AnimationDuration : 1f;
            _time = frame * duration / (FinalFrame + 1);
        }

        /// <summary>Advances the frame by time (scaled); a non-cycling animation stops on its last frame.</summary>
        public void UpdateAnimation(float dt)
        {
            if (!IsAnimationPlaying || PauseAnimation || _animationData == null)
                return;
            int count = FinalFrame + 1;
            float duration = _animationData.AnimationDuration > 0 ? _animationData.AnimationDuration : 1f;
            _time += dt * AnimationTimeScale;
            int frame = (int)(_time / duration * count);
            if (frame >= count)
            {
                if (_animationData.AnimationCycle)
                {
                    _time %= duration;
                    frame = (int)(_time / duration * count) % count;
                }
                else
                {
                    frame = count - 1;
                    IsAnimationPlaying = false;
                }
            }
            CurrentFrame = frame;
        }

        public override void CopyTo(TorqueObject obj)
        {
            base.CopyTo(obj);
            T2DAnimatedSprite sprite = (T2DAnimatedSprite)obj;
            sprite._animationData = _animationData;
            sprite.PlayOnLoad = PlayOnLoad;
        }
    }

    /// <summary>A particle effect; only its playing state is kept.</summary>
    public class T2DParticleEffect : T2DSceneObject
    {
        public bool EffectPlaying { get; private set; }
        public string EffectName { get; set; }

        public void PlayEffect(bool resetEffect) { EffectPlaying = true; }
        public void StopEffect(bool killParticles) { EffectPlaying = false; }

        internal override void OnRegistered() { EffectPlaying = true; }

        public override void CopyTo(TorqueObject obj)
        {
            base.CopyTo(obj);
            ((T2DParticleEffect)obj).EffectName = EffectName;
        }
    }

    /// <summary>A scrolling background; not drawn.</summary>
    public class T2DScroller : T2DSceneObject
    {
    }

    /// <summary>The view on the scene: centre, extent, and an optional object it follows.</summary>
    public class T2DSceneCamera : T2DSceneObject
    {
        public T2DSceneCamera()
        {
            Extent = new Vector2(100f, 75f);
        }

        public Vector2 CenterPosition { get { return Position; } set { Position = value; } }
        public Vector2 Extent { get; set; }
        public Vector2 SceneMax { get { return Position + Extent / 2f; } }
        public float CameraAspectRatio { get { return Extent.X / Extent.Y; } }
        public bool UseCameraWorldLimits { get; set; }

        /// <summary>Moves toward the mount point: at once, or by MountForce per second when UseMountForce is set.</summary>
        internal override void UpdateMount(float dt)
        {
            if (!UseMountForce || MountForce <= 0 || dt <= 0)
            {
                base.UpdateMount(dt);
                return;
            }
            Vector2 from = Position;
            base.UpdateMount(dt);
            Position = Vector2.Lerp(from, Position, MathHelper.Clamp(MountForce * dt, 0f, 1f));
        }
    }

    /// <summary>The scene: moves registered objects by their velocity, keeps them in their limits and reports overlaps.</summary>
    public class T2DSceneGraph
    {
        private static T2DSceneGraph _instance = new T2DSceneGraph();
        private T2DSceneCamera _camera = new T2DSceneCamera();

        public static T2DSceneGraph Instance { get { return _instance; } }

        /// <summary>The scene camera; one always exists.</summary>
        public T2DSceneObject Camera { get { return _camera; } }

        public List<T2DSceneObject> Objects
        {
            get { return TorqueObjectDatabase.Instance.FindObjects<T2DSceneObject>(); }
        }

        internal void UpdateScene(float dt)
        {
            List<T2DSceneObject> objects = Objects;
            _before.Clear();
            foreach (T2DSceneObject o in objects)
                _before[o] = o.Position;
            foreach (T2DSceneObject o in objects)
            {
                if (!o.IsRegistered || o.MarkForDelete)
                    continue;
                T2DPhysicsComponent physics = o.Physics;
                if (physics == null)
                    continue;
                foreach (TorqueComponent c in o.Components)
                    if (c is IT2DPhysicsStep && o.IsRegistered)
                        ((IT2DPhysicsStep)c).PrePhysics(dt);
                if (!o.IsMounted)
                {
                    o.Position += physics.Velocity * dt;
                    o.Rotation += physics.AngularVelocity * dt;
                }
                foreach (TorqueComponent c in o.Components)
                    if (c is IT2DPhysicsStep && o.IsRegistered)
                        ((IT2DPhysicsStep)c).PostPhysics(dt);
                _checkWorldLimit(o);
            }
            foreach (T2DSceneObject o in objects)
                if (o.IsRegistered)
                    o.UpdateMount(dt);
            _camera.UpdateMount(dt);
            foreach (T2DSceneObject o in objects)
                if (o is T2DAnimatedSprite)
                    ((T2DAnimatedSprite)o).UpdateAnimation(dt);
            _collide(objects);
        }

        private void _checkWorldLimit(T2DSceneObject o)
        {
            T2DWorldLimitComponent limit = o.WorldLimit;
            if (limit == null || limit.MoveLimitMin == limit.MoveLimitMax)
                return;
            Vector2 p = Vector2.Clamp(o.Position, limit.MoveLimitMin, limit.MoveLimitMax);
            if (p == o.Position)
                return;
            T2DCollisionInfo info = new T2DCollisionInfo();
            info.Normal = Vector2.Normalize(p - o.Position);
            o.Position = p;
            T2DResolveCollisionDelegate resolve = null;
            T2DCollisionMaterial material = null;
            if (limit.OnWorldLimit != null)
                limit.OnWorldLimit(o, null, info, ref resolve, ref material);
        }

        /// <summary>Overlaps smaller than this count as touching (rounding on resting contacts).</summary>
        private const float _touching = 0.001f;

        /// <summary>Positions at the start of this tick's update, to tell where a pair first touched.</summary>
        private Dictionary<T2DSceneObject, Vector2> _before = new Dictionary<T2DSceneObject, Vector2>();

        /// <summary>
        /// Each overlapping pair whose type the first collides with gets its callbacks. A pair that was
        /// apart before this tick, with a platform-type (solid) second object, is met where the bounds
        /// first touched: the first object goes back to the edge on the side it came from, on the axis it
        /// was apart on (the one it is least inside when apart on both; its motion along the surface
        /// stays). It goes on to where it moved only when its callbacks take no resolve and leave its
        /// velocity as it was.
        /// </summary>
        private void _collide(List<T2DSceneObject> objects)
        {
            foreach (T2DSceneObject a in objects)
            {
                T2DCollisionComponent ca = a.Collision;
                if (ca == null || !a.CollisionsEnabled)
                    continue;
                foreach (T2DSceneObject b in objects)
                {
                    if (b == a || !a.IsRegistered || !b.IsRegistered || !b.CollisionsEnabled || !b.ObjectType.Test(ca.CollidesWith))
                        continue;
                    if (a.MountedTo == b || b.MountedTo == a)
                        continue;
                    Vector2 d = a.Position - b.Position;
                    Vector2 overlap = (a.Size + b.Size) / 2f - new Vector2(Math.Abs(d.X), Math.Abs(d.Y));
                    if (overlap.X <= 0 || overlap.Y <= 0)
                        continue;
                    T2DCollisionInfo info = new T2DCollisionInfo();
                    Vector2 ours, theirs, cut = Vector2.Zero;
                    Vector2 side = d;
                    if (_before.TryGetValue(a, out ours) && _before.TryGetValue(b, out theirs))
                        side = ours - theirs;
                    Vector2 gap = new Vector2(Math.Abs(side.X), Math.Abs(side.Y)) - (a.Size + b.Size) / 2f;
                    bool apartX = gap.X > -_touching, apartY = gap.Y > -_touching;
                    if ((apartX || apartY) && b.TestObjectType(PlatformerFramework.PlatformerData.PlatformObjectType))
                    {
                        bool alongX = !apartY || (apartX && overlap.X < overlap.Y);
                        info.Normal = alongX ? new Vector2(Math.Sign(side.X), 0) : new Vector2(0, Math.Sign(side.Y));
                        Vector2 edge = b.Position + info.Normal * (a.Size + b.Size) / 2f;
                        cut = alongX ? new Vector2(edge.X - a.Position.X, 0) : new Vector2(0, edge.Y - a.Position.Y);
                        a.Position += cut;
                    }
                    else if (overlap.X < overlap.Y)
                    {
                        info.Normal = new Vector2(d.X < 0 ? -1 : 1, 0);
                        info.Penetration = overlap.X;
                    }
                    else
                    {
                        info.Normal = new Vector2(0, d.Y < 0 ? -1 : 1);
                        info.Penetration = overlap.Y;
                    }
                    T2DResolveCollisionDelegate resolve = ca.ResolveCollision;
                    T2DCollisionMaterial material = null;
                    Vector2? velocity = a.Physics?.Velocity;
                    if (ca.OnCollision != null)
                        ca.OnCollision(a, b, info, ref resolve, ref material);
                    if (cut != Vector2.Zero && resolve == null && a.Physics?.Velocity == velocity)
                        a.Position -= cut;
                    if (resolve != null && a.IsRegistered)
                    {
                        resolve(a, b, ref info, material, false);
                        if (ca.SolveOverlap)
                            a.Position += info.Normal * info.Penetration;
                    }
                }
            }
        }
    }
}
