using Jitter.Dynamics;
using System.Runtime.Serialization;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;

using Microsoft.Xna.Framework;

namespace SunburnJitter
{
    /// <summary>
    /// Ties a SunBurn entity to a Jitter rigid body. Subclasses create RigidBody in OnInitialize
    /// before calling base.
    /// </summary>
    public abstract class RigidBodyComponent : BaseComponent<ISceneEntity>
    {
        /// <summary>
        /// Gets the Jitter rigid body.
        /// </summary>
        public RigidBody RigidBody { get; protected set; }

        /// <summary>
        /// Gets and sets the body's position offset from its entity.
        /// </summary>
        public Vector3 LocalPosition
        {
            get { return localPosition; }
            set { localPosition = value; }
        }
        Vector3 localPosition;

        /// <summary>
        /// Gets and sets the body's rotation offset from its entity, as Euler angles in radians
        /// (X pitch, Y yaw, Z roll).
        /// </summary>
        public Vector3 LocalOrientation
        {
            get { return localOrientation; }
            set { localOrientation = value; }
        }
        Vector3 localOrientation;

        /// <summary>
        /// Gets and sets whether this body is drawn even when DebugDrawAll is off.
        /// </summary>
        public bool DebugDraw
        {
            get { return debugDraw; }
            set { debugDraw = value; }
        }
        bool debugDraw;

        /// <summary>
        /// The body's start values, computed by OnInitialize from the entity and the offsets.
        /// </summary>
        protected Vector3 startPosition;
        protected Quaternion startOrientation;

        private Quaternion LocalRotation
        {
            get { return Quaternion.CreateFromYawPitchRoll(LocalOrientation.Y, LocalOrientation.X, LocalOrientation.Z); }
        }

        /// <summary>
        /// Computes the start values and adds the body to the manager's World.
        /// Automatically invoked.
        /// </summary>
        public override void OnInitialize()
        {
            Vector3 scale, translation;
            Quaternion rotation;
            ParentObject.World.Decompose(out scale, out rotation, out translation);

            startPosition = translation + Vector3.Transform(LocalPosition, rotation);
            startOrientation = Quaternion.Concatenate(LocalRotation, rotation);

            RigidBody.Tag = this;
            JitterCollisionManager.Instance.World.AddBody(RigidBody);

            base.OnInitialize();
        }

        /// <summary>
        /// Moves the entity to follow a body that is not static, less the offsets, keeping the
        /// entity's scale.
        /// Automatically invoked.
        /// </summary>
        public override void OnUpdate(GameTime gameTime)
        {
            if (!RigidBody.IsStatic)
            {
                Vector3 scale, translation;
                Quaternion rotation;
                ParentObject.World.Decompose(out scale, out rotation, out translation);

                Quaternion bodyRotation = Quaternion.CreateFromRotationMatrix(RigidBody.Orientation.ToXNAMatrix());
                rotation = Quaternion.Concatenate(Quaternion.Inverse(LocalRotation), bodyRotation);
                translation = RigidBody.Position.ToVector3() - Vector3.Transform(LocalPosition, rotation);

                ParentObject.World = Matrix.CreateScale(scale) * Matrix.CreateFromQuaternion(rotation) * Matrix.CreateTranslation(translation);
            }

            base.OnUpdate(gameTime);
        }

        /// <summary>
        /// Serializes this object.
        /// Automatically invoked.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.SerializeFieldOrEnum(ref localPosition, info, "RigidBodyLocalPosition");
            SerializationHelper.SerializeFieldOrEnum(ref localOrientation, info, "RigidBodyLocalOrientation");
            SerializationHelper.SerializeFieldOrEnum(ref debugDraw, info, "RigidBodyDebugDraw");

            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Deserializes this object.
        /// Automatically invoked.
        /// </summary>
        public override void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.DeserializeField(ref localPosition, info, "RigidBodyLocalPosition");
            SerializationHelper.DeserializeField(ref localOrientation, info, "RigidBodyLocalOrientation");
            SerializationHelper.DeserializeField(ref debugDraw, info, "RigidBodyDebugDraw");

            base.SetObjectData(info, context);
        }
    }
}
