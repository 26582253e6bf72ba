using FistVR;
using UnityEngine;

namespace GarlaTro
{
    namespace Revolver
    {
        namespace Schofield
        {
            /// <summary>
            /// Break-action single-action revolver. The barrel swings open on the hinge that
            /// SchofieldForegrip drives, while the off hand holds the latch; it latches shut again
            /// once swung closed with the latch let go.
            /// </summary>
            public class Schofield : SingleActionRevolver
            {
                [Header("Break Action")]
                [Tooltip("Hinge angle at or below which the break counts as swung shut. Degrees.")]
                public float BreakClosedAngle = 2f;

                /// <summary>Set by the foregrip's Awake.</summary>
                [System.NonSerialized] public SchofieldForegrip ForegripRef;
                /// <summary>Written by the foregrip each interaction frame: the latch is held.</summary>
                [System.NonSerialized] public bool foregripLatch;

                bool m_isBreakOpen;
                HingeJoint m_limitHinge;    // the hinge whose authored limit is kept below
                float m_authoredMaxLimit;

                public bool IsBreakOpen
                {
                    get { return m_isBreakOpen; }
                }

                public override void FVRUpdate()
                {
                    base.FVRUpdate();
                    if (ForegripRef == null || ForegripRef.Hinge == null) return;

                    HingeJoint hinge = ForegripRef.Hinge;
                    // Read once a hinge, before this class first narrows it.
                    if (hinge != m_limitHinge)
                    {
                        m_limitHinge = hinge;
                        m_authoredMaxLimit = hinge.limits.max;
                    }

                    // The foregrip only writes the latch while held, so a released grip is a
                    // released latch.
                    bool latchHeld = foregripLatch && ForegripRef.IsHeld;
                    if (!m_isBreakOpen) m_isBreakOpen = latchHeld;
                    else if (!latchHeld && hinge.angle <= BreakClosedAngle) m_isBreakOpen = false;

                    // A zero upper limit holds the break shut; the foregrip's spring target is
                    // clamped to it.
                    JointLimits limits = hinge.limits;
                    limits.max = m_isBreakOpen ? m_authoredMaxLimit : 0f;
                    hinge.limits = limits;
                }
            }
        }
    }
}
