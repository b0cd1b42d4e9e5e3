// Stand-in for the engine's core (GarageGames.Torque.Core, Core.Xml, Sim, XNA, Util, MathUtil,
// GameUtil and the other namespaces the game imports): objects, components, the object
// database and folders, object types, the schema and clone attributes, the process list and
// ticks, input maps and moves, the game class with its engine loop, and the scene loader.
// Written from the game's calls only; it reads no engine scene files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.XNA;

namespace GarageGames.Torque.Core
{
    /// <summary>Base of everything the object database can find by name.</summary>
    public class TorqueBase
    {
        public string Name { get; set; }
    }

    /// <summary>A bit mask of object types, made by TorqueObjectDatabase.GetObjectType.</summary>
    public struct TorqueObjectType
    {
        private ulong _bits;
        private string _name;

        public TorqueObjectType(ulong bits) : this(bits, null) { }
        public TorqueObjectType(ulong bits, string name) { _bits = bits; _name = name; }

        /// <summary>The name the type was made with (null for no objects).</summary>
        public string Name { get { return _name; } }

        public static readonly TorqueObjectType NoObjects = new TorqueObjectType(0);
        public static readonly TorqueObjectType AllObjects = new TorqueObjectType(ulong.MaxValue);

        public bool Test(TorqueObjectType other) { return (_bits & other._bits) != 0; }

        public static TorqueObjectType operator +(TorqueObjectType a, TorqueObjectType b) { return new TorqueObjectType(a._bits | b._bits, a._name ?? b._name); }
        public static TorqueObjectType operator -(TorqueObjectType a, TorqueObjectType b) { return new TorqueObjectType(a._bits & ~b._bits, a._name); }
        public static TorqueObjectType operator |(TorqueObjectType a, TorqueObjectType b) { return a + b; }
        public static TorqueObjectType operator &(TorqueObjectType a, TorqueObjectType b) { return new TorqueObjectType(a._bits & b._bits, a._name); }
        public static bool operator ==(TorqueObjectType a, TorqueObjectType b) { return a._bits == b._bits; }
        public static bool operator !=(TorqueObjectType a, TorqueObjectType b) { return a._bits != b._bits; }
        public override bool Equals(object obj) { return obj is TorqueObjectType && ((TorqueObjectType)obj)._bits == _bits; }
        public override int GetHashCode() { return _bits.GetHashCode(); }
    }

    /// <summary>An object made of components, registered in the object database.</summary>
    public class TorqueObject : TorqueBase
    {
        private TorqueComponentContainer _components;
        private TorqueFolder _folder;

        public TorqueObject()
        {
            _components = new TorqueComponentContainer(this);
        }

        public uint ObjectId { get; internal set; }
        public bool IsRegistered { get; internal set; }
        public bool IsTemplate { get; set; }
        public bool MarkForDelete { get; set; }
        public TorqueObjectType ObjectType { get; set; }
        public TorqueComponentContainer Components { get { return _components; } }

        /// <summary>The folder holding this object; setting it moves the object there.</summary>
        public TorqueFolder Folder
        {
            get { return _folder; }
            set
            {
                if (_folder != null)
                    _folder.Children.Remove(this);
                _folder = value;
                if (_folder != null && !_folder.Children.Contains(this))
                    _folder.Children.Add(this);
            }
        }

        public bool TestObjectType(TorqueObjectType type) { return ObjectType.Test(type); }

        public void SetObjectType(TorqueObjectType type, bool set)
        {
            ObjectType = set ? ObjectType + type : ObjectType - type;
        }

        /// <summary>A new object of the same class with copies of this one's fields and components.</summary>
        public virtual TorqueObject Clone()
        {
            TorqueObject obj = (TorqueObject)Activator.CreateInstance(GetType());
            CopyTo(obj);
            return obj;
        }

        public virtual void CopyTo(TorqueObject obj)
        {
            obj.ObjectType = ObjectType;
            foreach (TorqueComponent c in _components)
            {
                TorqueComponent copy = (TorqueComponent)Activator.CreateInstance(c.GetType());
                c.CopyTo(copy);
                obj.Components.AddComponent(copy);
            }
        }

        internal virtual void OnRegistered() { }
        internal virtual void OnUnregistered() { }
    }

    /// <summary>The components of one object.</summary>
    public class TorqueComponentContainer : IEnumerable<TorqueComponent>
    {
        private TorqueObject _owner;
        private List<TorqueComponent> _list = new List<TorqueComponent>();

        internal TorqueComponentContainer(TorqueObject owner) { _owner = owner; }

        /// <summary>The first component that is a T, or null.</summary>
        public T FindComponent<T>() where T : class
        {
            foreach (TorqueComponent c in _list)
                if (c is T)
                    return c as T;
            return null;
        }

        public void AddComponent(TorqueComponent component)
        {
            _list.Add(component);
            component.Owner = _owner;
            if (_owner.IsRegistered)
                component.Register(_owner);
        }


        public IEnumerator<TorqueComponent> GetEnumerator() { return new List<TorqueComponent>(_list).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A part of an object; registered and unregistered with its owner.</summary>
    public class TorqueComponent
    {
        public TorqueObject Owner { get; internal set; }

        internal void Register(TorqueObject owner)
        {
            Owner = owner;
            if (_OnRegister(owner))
                _RegisterInterfaces(owner);
        }

        protected virtual bool _OnRegister(TorqueObject owner) { return true; }
        protected virtual void _OnUnregister() { }
        protected virtual void _RegisterInterfaces(TorqueObject owner) { }
        public virtual void CopyTo(TorqueComponent obj) { }

        internal void Unregister() { _OnUnregister(); }
    }

    /// <summary>An object that holds other objects; CurrentFolder is where registered objects go.</summary>
    public class TorqueFolder : TorqueObject, IEnumerable<TorqueObject>
    {
        internal List<TorqueObject> Children = new List<TorqueObject>();

        public IEnumerator<TorqueObject> GetEnumerator() { return new List<TorqueObject>(Children).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Registers, finds, clones and deletes objects.</summary>
    public class TorqueObjectDatabase
    {
        private static TorqueObjectDatabase _instance = new TorqueObjectDatabase();
        private uint _nextId = 1;
        private List<TorqueObject> _objects = new List<TorqueObject>();
        private Dictionary<string, TorqueObjectType> _types = new Dictionary<string, TorqueObjectType>();
        private TorqueFolder _rootFolder = new TorqueFolder();

        private TorqueObjectDatabase()
        {
            _rootFolder.Name = "RootFolder";
            CurrentFolder = _rootFolder;
        }

        public static TorqueObjectDatabase Instance { get { return _instance; } }
        public TorqueFolder RootFolder { get { return _rootFolder; } }
        public TorqueFolder CurrentFolder { get; set; }

        /// <summary>Registered objects, in the order they were registered.</summary>
        public IList<TorqueObject> Objects { get { return _objects.AsReadOnly(); } }

        public bool Register(TorqueObject obj)
        {
            if (obj.IsRegistered)
                return false;
            obj.ObjectId = _nextId++;
            obj.IsRegistered = true;
            obj.MarkForDelete = false;
            _objects.Add(obj);
            if (obj.Folder == null)
                obj.Folder = CurrentFolder;
            obj.OnRegistered();
            foreach (TorqueComponent c in obj.Components)
            {
                if (!obj.IsRegistered)
                    break;
                c.Register(obj);
            }
            return true;
        }

        public void Unregister(TorqueObject obj)
        {
            if (!obj.IsRegistered)
                return;
            obj.IsRegistered = false;
            _objects.Remove(obj);
            foreach (TorqueComponent c in obj.Components)
                c.Unregister();
            obj.OnUnregistered();
            ProcessList.Instance.RemoveObject(obj);
            obj.Folder = null;
        }

        public TorqueObject FindObject(uint id)
        {
            return _objects.Find(o => o.ObjectId == id);
        }

        public TorqueBase FindObject(string name)
        {
            return FindObject<TorqueBase>(name);
        }

        public T FindObject<T>(string name) where T : class
        {
            if (name == null)
                return null;
            foreach (TorqueObject o in _objects)
                if (o.Name == name && o is T)
                    return o as T;
            return null;
        }

        public List<T> FindObjects<T>() where T : class
        {
            List<T> list = new List<T>();
            foreach (TorqueObject o in _objects)
                if (o is T)
                    list.Add(o as T);
            return list;
        }

        /// <summary>A clone of the named object (usually a template), not yet registered.</summary>
        public T CloneObject<T>(string name) where T : TorqueObject
        {
            T template = FindObject<T>(name);
            if (template == null)
                return null;
            T obj = template.Clone() as T;
            obj.IsTemplate = false;
            return obj;
        }

        /// <summary>The type bit for a name; each new name gets the next bit.</summary>
        public TorqueObjectType GetObjectType(string name)
        {
            TorqueObjectType type;
            if (!_types.TryGetValue(name, out type))
            {
                type = new TorqueObjectType(1UL << _types.Count, name);
                _types[name] = type;
            }
            return type;
        }

        public void DeleteMarkedObjects()
        {
            foreach (TorqueObject o in new List<TorqueObject>(_objects))
                if (o.MarkForDelete)
                    Unregister(o);
        }
    }

    #region Schema and clone attributes
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class TorqueXmlSchemaTypeAttribute : Attribute
    {
        public string DefaultValue { get; set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TorqueXmlSchemaFieldAttribute : Attribute
    {
        public TorqueXmlSchemaFieldAttribute() { }
        public TorqueXmlSchemaFieldAttribute(string name) { Name = name; }
        public TorqueXmlSchemaFieldAttribute(string name, bool export) { Name = name; Export = export; }
        public string Name { get; set; }
        public bool Export { get; set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TorqueXmlSchemaDependencyAttribute : Attribute
    {
        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class TorqueCloneIgnoreAttribute : Attribute { }
    #endregion

}

namespace GarageGames.Torque.Core.Xml
{
    /// <summary>Reads engine scene files. Reading them is not rebuilt: a file yields no objects.</summary>
    public class TorqueXmlDeserializer
    {
    }

    /// <summary>A loaded scene's data; the stand-in loads no objects into it.</summary>
    public class TorqueSceneData
    {
    }
}

namespace GarageGames.Torque.Sim
{
    using GarageGames.Torque.Core;

    /// <summary>Something ticked by the process list.</summary>
    public interface ITickObject
    {
        void ProcessTick(Move move, float dt);
        void InterpolateTick(float k);
    }

    /// <summary>Ticks objects once per game update, in the order they were added.</summary>
    public class ProcessList
    {
        private static ProcessList _instance = new ProcessList();
        private List<KeyValuePair<TorqueObject, ITickObject>> _ticks = new List<KeyValuePair<TorqueObject, ITickObject>>();

        public static ProcessList Instance { get { return _instance; } }

        public void AddTickCallback(TorqueObject obj, ITickObject tick)
        {
            _ticks.Add(new KeyValuePair<TorqueObject, ITickObject>(obj, tick));
        }

        /// <summary>Drops every callback of the object.</summary>
        public void RemoveObject(TorqueObject obj)
        {
            _ticks.RemoveAll(t => t.Key == obj);
        }

        internal void Tick(Move move, float dt)
        {
            foreach (KeyValuePair<TorqueObject, ITickObject> t in new List<KeyValuePair<TorqueObject, ITickObject>>(_ticks))
                if (_ticks.Contains(t))
                    t.Value.ProcessTick(move, dt);
        }
    }

    /// <summary>One stick of a move: X right, Y up, each -1..1.</summary>
    public class MoveStick
    {
        public float X;
        public float Y;
    }

    public class MoveButton
    {
        public bool Pushed;
    }

    /// <summary>The input state handed to tick objects: sticks and buttons filled from the move bindings.</summary>
    public class Move
    {
        public List<MoveStick> Sticks = new List<MoveStick>();
        public List<MoveButton> Buttons = new List<MoveButton>();

        public Move()
        {
            for (int i = 0; i < 2; i++)
                Sticks.Add(new MoveStick());
            for (int i = 0; i < 8; i++)
                Buttons.Add(new MoveButton());
        }
    }

    /// <summary>What a bound key, button or axis drives in the move.</summary>
    public enum MoveMapTypes
    {
        StickDigitalLeft,
        StickDigitalRight,
        StickDigitalUp,
        StickDigitalDown,
        Button,
    }

    /// <summary>Binds device keys and buttons to make / break delegates and to the move.</summary>
    public class InputMap
    {
        public delegate void MakeDelegate();
        public delegate void BreakDelegate();

        internal class Binding
        {
            public int Device;
            public int Object;
            public MakeDelegate Make;
            public BreakDelegate Break;
        }

        internal class MoveBinding
        {
            public int Device;
            public int Object;
            public MoveMapTypes Type;
            public int Index;
        }

        internal List<Binding> Bindings = new List<Binding>();
        internal List<MoveBinding> MoveBindings = new List<MoveBinding>();

        public void BindCommand(int device, int obj, MakeDelegate makeDelegate, BreakDelegate breakDelegate)
        {
            Bindings.RemoveAll(b => b.Device == device && b.Object == obj);
            Bindings.Add(new Binding { Device = device, Object = obj, Make = makeDelegate, Break = breakDelegate });
        }

        public void BindMove(int device, int obj, MoveMapTypes type, int index)
        {
            MoveBindings.Add(new MoveBinding { Device = device, Object = obj, Type = type, Index = index });
        }

        internal Binding Find(int device, int obj)
        {
            return Bindings.Find(b => b.Device == device && b.Object == obj);
        }
    }

    /// <summary>Polls keyboard and pad, fires the bound delegates and builds the move.</summary>
    public class InputManager
    {
        private static InputManager _instance = new InputManager();
        private static readonly Keys[] _allKeys = (Keys[])Enum.GetValues(typeof(Keys));
        private static readonly Buttons[] _allButtons = (Buttons[])Enum.GetValues(typeof(Buttons));
        private List<InputMap> _maps = new List<InputMap>();
        private KeyboardState _oldKeys;
        private GamePadState _oldPad;
        private Move _move = new Move();

        public static InputManager Instance { get { return _instance; } }
        public Move Move { get { return _move; } }

        /// <summary>0 for "keyboard0", 1 for "gamepad0"; -1 otherwise.</summary>
        public int FindDevice(string name)
        {
            if (name == "keyboard0" || name == "keyboard")
                return 0;
            if (name == "gamepad0" || name == "gamepad")
                return 1;
            // In this stub, only "keyboard", "keyboard0", "gamepad" and "gamepad0" give a device,
            // and any other name such as "gamepad1" or "mouse0" gives -1, whereas Torque X also
            // has mouse and further gamepad devices.
            return -1;
        }

        public void PushInputMap(InputMap map)
        {
            _maps.Remove(map);
            _maps.Add(map);
        }

        public void PopInputMap(InputMap map)
        {
            _maps.Remove(map);
        }

        internal void Update()
        {
            KeyboardState keys = Keyboard.GetState();
            // In this stub, only the first pad is read, so a binding on any other pad never fires,
            // unlike Torque X, which reads every pad it has a device for.
            GamePadState pad = GamePad.GetState(PlayerIndex.One);
            foreach (Keys k in _allKeys)
                _fire(0, (int)k, keys.IsKeyDown(k), _oldKeys.IsKeyDown(k));
            foreach (Buttons b in _allButtons)
                _fire(1, (int)b, pad.IsButtonDown(b), _oldPad.IsButtonDown(b));
            _oldKeys = keys;
            _oldPad = pad;

            Move move = new Move();
            foreach (InputMap map in _maps)
            {
                foreach (InputMap.MoveBinding mb in map.MoveBindings)
                {
                    bool down = mb.Device == 0 ? keys.IsKeyDown((Keys)mb.Object) : pad.IsButtonDown((Buttons)mb.Object);
                    if (!down)
                        continue;
                    MoveStick stick = mb.Index < move.Sticks.Count ? move.Sticks[mb.Index] : null;
                    switch (mb.Type)
                    {
                        case MoveMapTypes.StickDigitalLeft: stick.X = -1; break;
                        case MoveMapTypes.StickDigitalRight: stick.X = 1; break;
                        case MoveMapTypes.StickDigitalUp: stick.Y = 1; break;
                        case MoveMapTypes.StickDigitalDown: stick.Y = -1; break;
                        case MoveMapTypes.Button: if (mb.Index < move.Buttons.Count) move.Buttons[mb.Index].Pushed = true; break;
                    }
                }
            }
            _move = move;
        }


        /// <summary>A key or button that went down or up fires the binding of the topmost map that binds it.</summary>
        private void _fire(int device, int obj, bool down, bool wasDown)
        {
            if (down == wasDown)
                return;
            for (int i = _maps.Count - 1; i >= 0; i--)
            {
                InputMap.Binding b = _maps[i].Find(device, obj);
                if (b == null)
                    continue;
                if (down && b.Make != null)
                    b.Make();
                else if (!down && b.Break != null)
                    b.Break();
                return;
            }
        }
    }
}

namespace GarageGames.Torque.XNA
{
    using GarageGames.Torque.Core;
    using GarageGames.Torque.Core.Xml;

    /// <summary>Real (wall clock) time since the game started.</summary>
    public class EngineGameTime
    {
        public TimeSpan TotalRealTime;
    }

    /// <summary>Runs the engine's tick: input, process list, physics and collision, deletes.</summary>
    public class TorqueEngineComponent
    {
        private static TorqueEngineComponent _instance;
        private System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();
        private EngineGameTime _gameTime = new EngineGameTime();
        private List<Assembly> _assemblies = new List<Assembly>();

        public TorqueEngineComponent(Microsoft.Xna.Framework.Game game)
        {
            _instance = this;
            Game = game;
        }

        public static TorqueEngineComponent Instance { get { return _instance; } }
        public Microsoft.Xna.Framework.Game Game { get; private set; }
        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        /// <summary>Game time in milliseconds: the sum of the ticks' elapsed times.</summary>
        public float TorqueTime { get; private set; }

        public EngineGameTime GameTime
        {
            get
            {
                _gameTime.TotalRealTime = _clock.Elapsed;
                return _gameTime;
            }
        }

        public void RegisterAssembly(Assembly assembly)
        {
            _assemblies.Add(assembly);
        }

        /// <summary>One engine tick of dt seconds.</summary>
        public void Tick(float dt)
        {
            TorqueTime += dt * 1000f;
            InputManager.Instance.Update();
            ProcessList.Instance.Tick(InputManager.Instance.Move, dt);
            T2DSceneGraph.Instance.UpdateScene(dt);
            TorqueObjectDatabase.Instance.DeleteMarkedObjects();
        }
    }

    /// <summary>Loads and unloads scenes. Engine scene files are not read: a present file loads no objects.</summary>
    public class SceneLoader
    {
        private List<string> _loaded = new List<string>();

        public delegate void SceneDelegate(string sceneFile, TorqueSceneData scene);

        public SceneDelegate OnSceneLoaded;
        public SceneDelegate OnSceneUnloaded;

        public void Load(string sceneFile)
        {
            string path = sceneFile.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path))
            {
                Console.Error.WriteLine("SceneLoader: Could not load scene " + sceneFile);
                return;
            }
            _loaded.Add(sceneFile);
            if (OnSceneLoaded != null)
                OnSceneLoaded(sceneFile, new TorqueSceneData());
        }

        /// <summary>Unloads the last loaded scene: its registered objects go, then OnSceneUnloaded.</summary>
        public void UnloadLastScene()
        {
            string scene = _loaded.Count > 0 ? _loaded[_loaded.Count - 1] : null;
            if (scene != null)
                _loaded.RemoveAt(_loaded.Count - 1);
            // In this stub, every registered T2DSceneObject is unregistered, whichever scene or
            // code made it, and OnSceneUnloaded then gets null for the scene data. Torque X
            // removes only the objects that the unloaded scene file loaded and passes that scene's
            // data.
            foreach (TorqueObject o in new List<TorqueObject>(TorqueObjectDatabase.Instance.Objects))
                if (o is T2DSceneObject)
                    TorqueObjectDatabase.Instance.Unregister(o);
            if (OnSceneUnloaded != null)
                OnSceneUnloaded(scene, null);
        }
    }

    /// <summary>The game: builds the engine component and ticks it once per update.</summary>
    public class TorqueGame : Microsoft.Xna.Framework.Game
    {
        protected TorqueEngineComponent _engineComponent;
        private GraphicsDeviceManager _graphics;
        private SceneLoader _sceneLoader = new SceneLoader();

        public TorqueGame()
        {
            _graphics = new GraphicsDeviceManager(this);
            _graphics.PreferredBackBufferWidth = 1280;
            _graphics.PreferredBackBufferHeight = 720;
        }

        public GraphicsDeviceManager GraphicsDeviceManager { get { return _graphics; } }
        public SceneLoader SceneLoader { get { return _sceneLoader; } }

        protected override void Initialize()
        {
            SetupEngineComponent();
            base.Initialize();
        }

        protected virtual void SetupEngineComponent()
        {
            _engineComponent = new TorqueEngineComponent(this);
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            _engineComponent.Tick((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);
            GarageGames.Torque.GUI.GUICanvas.Instance.RenderFrame();
            base.Draw(gameTime);
        }
    }
}

namespace GarageGames.Torque.MathUtil
{
    /// <summary>A float rectangle.</summary>
    public struct RectangleF
    {
        public float X, Y, Width, Height;

        public RectangleF(float x, float y, float width, float height)
        {
            X = x; Y = y; Width = width; Height = height;
        }

        public RectangleF(Vector2 point, Vector2 extent) : this(point.X, point.Y, extent.X, extent.Y) { }
    }

    /// <summary>A ray; the game only names it in a using alias.</summary>
    public struct Ray
    {
    }

    /// <summary>A float size.</summary>
    public struct SizeF
    {
        public float Width, Height;

        public SizeF(float width, float height) { Width = width; Height = height; }
    }
}

namespace GarageGames.Torque.GameUtil
{
    /// <summary>Assertions: a failed Fatal throws.</summary>
    public static class Assert
    {
        public static void Fatal(bool condition, string message)
        {
            if (!condition)
                throw new InvalidOperationException(message);
        }
    }
}

// Namespaces the game imports that hold nothing it uses.
namespace GarageGames.Torque { internal class Placeholder { } }
namespace GarageGames.Torque.Util { internal class Placeholder { } }
namespace GarageGames.Torque.Serialization { internal class Placeholder { } }
namespace GarageGames.Torque.Base { internal class Placeholder { } }
namespace GarageGames.Torque.Net { internal class Placeholder { } }
namespace GarageGames.Torque.TGE { internal class Placeholder { } }
namespace GarageGames.Torque.BuilderExtensions { internal class Placeholder { } }
namespace GarageGames.Torque.Platform { internal class Placeholder { } }
namespace GarageGames.Torque.SceneGraph { internal class Placeholder { } }
namespace GarageGames.Utilities.Xml { internal class Placeholder { } }
