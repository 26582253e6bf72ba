/*
 * Interactive part that passes a simple interaction to the linked revolver's EjectFromRod. It does
 * nothing beyond the base call when Revolver is unassigned.
 */
using UnityEngine;
using FistVR;
namespace GarlaTro
{
    namespace Revolver
    {
        namespace SingleAction
        {
            public class SingleActionEjectorRodModded : FVRInteractiveObject
            {
                public SingleActionRevolverModded Revolver;

                public override void SimpleInteraction(FVRViveHand hand)
                {
                    base.SimpleInteraction(hand);
                    if (Revolver != null) Revolver.EjectFromRod();
                }
            }
        }
    }
}
