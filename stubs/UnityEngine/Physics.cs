// Stand-in for the engine's physics components (UnityEngine), not the real engine. No physics
// runs: they hold the values the mod reads and writes, and the host sets the hinge's angle.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass = 1f;
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    public struct JointLimits
    {
        public float min;
        public float max;
    }

    public class HingeJoint : Component
    {
        public JointSpring spring;
        public JointLimits limits;
        /// <summary>The hinge's current angle in degrees, set by the host.</summary>
        public float angle;
        public Rigidbody connectedBody;
    }
}
