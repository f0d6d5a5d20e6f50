using Jitter;
using Jitter.Dynamics;
using Jitter.Collision.Shapes;
using System.Runtime.Serialization;
using SynapseGaming.LightingSystem.Core;

using Microsoft.Xna.Framework;

namespace SunburnJitter
{
    /// <summary>
    /// Defines a rigid body within the Jitter physics simulation.
    /// The geometry is modeled by a cylinder shape.
    /// </summary>
    public class CylinderRigidBodyComponent : RigidBodyComponent
    {
        float _height;
        /// <summary>
        /// Gets and sets the height of the cylinder.
        /// </summary>
        public float Height
        {
            // Setting Height or Radius replaces the body's shape, so RigidBody must already exist.
            // The constructors write the fields directly for that reason.
            get { return _height; }
            set
            {
                _height = value;
                RigidBody.Shape = new CylinderShape(_height, _radius);
            }
        }

        float _radius;
        /// <summary>
        /// Gets and sets the radius of the cylinder.
        /// </summary>

        public float Radius
        {
            get { return _radius; }
            set
            {
                _radius = value;
                RigidBody.Shape = new CylinderShape(_height, _radius);
            }
        }

        /// <summary>
        /// Instantiates a cylinder rigid body component.
        /// </summary>
        public CylinderRigidBodyComponent(float height, float radius)
        {
            // Fields are stored without touching RigidBody, which is only created in OnInitialize.
            this._height = height;
            this._radius = radius;
        }

        /// <summary>
        /// Instantiates a cylinder rigid body component with local position offset.
        /// </summary>
        public CylinderRigidBodyComponent(float height, float radius, Vector3 localPos)
        {
            this._height = height;
            this._radius = radius;
            this.LocalPosition = localPos;
        }

        /// <summary>
        /// Instantiates a cylinder rigid body component with local position and rotation offsets.
        /// </summary>
        public CylinderRigidBodyComponent(float height, float radius, Vector3 localPos, Vector3 localOrientation)
        {
            this._height = height;
            this._radius = radius;
            this.LocalPosition = localPos;
            this.LocalOrientation = localOrientation;
        }

        /// <summary>
        /// Initializes the cylinder rigid body.  
        /// Automatically invoked.
        /// </summary>
        public override void OnInitialize()
        {
            // CylinderShape takes height first, then radius.
            RigidBody = new RigidBody(new CylinderShape(this._height, this._radius));

            base.OnInitialize();

            // Position and orientation are assigned after base.OnInitialize, so the start values
            // are what the body ends with.
            RigidBody.Position = startPosition.ToJVector();
            RigidBody.Orientation = Matrix.CreateFromQuaternion(startOrientation).ToJitterMatrix();
        }

        /// <summary>
        /// Serializes this object.
        /// Automatically invoked.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These keys must match the ones read in SetObjectData. Renaming them stops previously
            // saved values from loading.
            SerializationHelper.SerializeFieldOrEnum(ref _height, info, "CylinderHeight");
            SerializationHelper.SerializeFieldOrEnum(ref _radius, info, "CylinderRadius");
            
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Deserializes this object.
        /// Automatically invoked.
        /// </summary>
        public override void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the fields are restored here. The shape is built from them later in
            // OnInitialize.
            SerializationHelper.DeserializeField(ref _height, info, "CylinderHeight");
            SerializationHelper.DeserializeField(ref _radius, info, "CylinderRadius");

            base.SetObjectData(info, context);
        }
    }
}
