// Engine stand-in: joints, plain: they keep their settings; a spring joint pulls its connected body.

namespace UnityEngine
{
    public struct JointLimits
    {
        public float min;
        public float max;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }

    public class HingeJoint : Joint
    {
        public JointLimits limits { get; set; }
    }

    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 2f;
    }
}
