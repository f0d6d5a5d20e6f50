// Stand-in for the SunBurn engine, which no registry serves: only what src/, the example and the
// tests call. It keeps managers and entities and updates them; it renders nothing itself.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Rendering;

namespace SynapseGaming.LightingSystem.Core
{
    public interface ILightingSystemPreferences { }

    public interface IManager
    {
        Type ManagerType { get; }
        void ApplyPreferences(ILightingSystemPreferences preferences);
        void Initialize();
        void Clear();
        void Unload();
    }

    public interface IUpdatableManager : IManager
    {
        int ManagerProcessOrder { get; set; }
        void Update(GameTime gameTime);
    }

    public enum ObjectType { Dynamic, Static }

    public static class SerializationHelper
    {
        public static void SerializeFieldOrEnum<T>(ref T value, SerializationInfo info, string name)
        {
            info.AddValue(name, value);
        }

        public static void DeserializeField<T>(ref T value, SerializationInfo info, string name)
        {
            value = (T)info.GetValue(name, typeof(T));
        }
    }

    /// <summary>Holds the entities submitted to the scene.</summary>
    public class ObjectManager
    {
        internal readonly List<ISceneEntity> Entities = new List<ISceneEntity>();

        public void Submit(ISceneEntity entity) { Entities.Add(entity); }
    }

    public class SceneInterface
    {
        readonly List<IManager> managers = new List<IManager>();

        public GraphicsDeviceManager GraphicsDeviceManager { get; private set; }
        public ObjectManager ObjectManager { get; private set; } = new ObjectManager();

        public SceneInterface(GraphicsDeviceManager graphics) { GraphicsDeviceManager = graphics; }

        public void AddManager(IManager manager)
        {
            managers.Add(manager);
            manager.Initialize();
        }

        /// <summary>
        /// Updates the updatable managers in ManagerProcessOrder, then the components of every
        /// submitted entity.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            foreach (IUpdatableManager manager in managers.OfType<IUpdatableManager>().OrderBy(m => m.ManagerProcessOrder))
                manager.Update(gameTime);
            foreach (ISceneEntity entity in ObjectManager.Entities)
                foreach (BaseComponent component in entity.Components)
                    component.OnUpdate(gameTime);
        }
    }

    public abstract class BaseComponent
    {
        internal abstract void SetParent(ISceneEntity parent);
        public virtual void OnInitialize() { }
        public virtual void OnUpdate(GameTime gameTime) { }
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) { }
        public virtual void SetObjectData(SerializationInfo info, StreamingContext context) { }
    }

    public abstract class BaseComponent<T> : BaseComponent where T : ISceneEntity
    {
        public T ParentObject { get; private set; }
        internal override void SetParent(ISceneEntity parent) { ParentObject = (T)parent; }
    }

    /// <summary>Adding a component sets its ParentObject and initializes it at once.</summary>
    public class ComponentCollection : Collection<BaseComponent>
    {
        readonly ISceneEntity owner;

        public ComponentCollection(ISceneEntity owner) { this.owner = owner; }

        protected override void InsertItem(int index, BaseComponent component)
        {
            base.InsertItem(index, component);
            component.SetParent(owner);
            component.OnInitialize();
        }
    }
}

namespace SynapseGaming.LightingSystem.Collision
{
    public enum CollisionType { None, Hardware }

    public class CollisionMesh
    {
        public Vector3[] Vertices;
        public int[] Indices;
    }
}

namespace SynapseGaming.LightingSystem.Rendering
{
    using SynapseGaming.LightingSystem.Collision;
    using SynapseGaming.LightingSystem.Core;

    public enum HullType { Box, TriangleAccurate }

    public interface ISceneEntity
    {
        Matrix World { get; set; }
        HullType HullType { get; set; }
        ObjectType ObjectType { get; set; }
        ComponentCollection Components { get; }
    }

    public class SceneObject : ISceneEntity
    {
        readonly CollisionMesh collisionMesh;

        public Matrix World { get; set; } = Matrix.Identity;
        public HullType HullType { get; set; }
        public ObjectType ObjectType { get; set; }
        public CollisionType CollisionType { get; set; }
        public ComponentCollection Components { get; private set; }

        /// <summary>Made from an object-space collision mesh.</summary>
        public SceneObject(CollisionMesh collisionMesh)
        {
            this.collisionMesh = collisionMesh;
            Components = new ComponentCollection(this);
        }

        /// <summary>The collision mesh with its vertices moved by World.</summary>
        public CollisionMesh WorldCollisionMesh
        {
            get
            {
                Matrix world = World;
                return new CollisionMesh
                {
                    Vertices = collisionMesh.Vertices.Select(v => Vector3.Transform(v, world)).ToArray(),
                    Indices = collisionMesh.Indices
                };
            }
        }
    }

    public class EntityGroup
    {
        public List<ISceneEntity> Entities { get; private set; } = new List<ISceneEntity>();
    }

    public interface IScene
    {
        IList<EntityGroup> EntityGroups { get; }
    }

    public class Scene : IScene
    {
        public IList<EntityGroup> EntityGroups { get; private set; } = new List<EntityGroup>();
    }
}
