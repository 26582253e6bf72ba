// Stand-in for the game's picture-in-picture scope (namespace FistVR), not the real game: the
// scope's eye point and its controller's fields, as far as the mod reads them.
using UnityEngine;

namespace FistVR
{
    public class PIPScope : MonoBehaviour
    {
        /// <summary>How far behind the scope the eye belongs, in metres.</summary>
        public float eyeReliefOcular;
        public bool isDecorative;

        public Vector3 GetWorldEyeReliefPosition()
        {
            return transform.position - transform.forward * eyeReliefOcular;
        }
    }

    public class PIPScopeController : MonoBehaviour
    {
        public PIPScope PScope;
        public Transform FlipTransform;
        /// <summary>1 while the flip-up cap is closed.</summary>
        public int Flipped;
        public FVRFireArm OverrideFireArm;
        public Transform OverrideMuzzle;
    }
}
