/*
 * Barrel alternate grip that, if no PrimaryObject is set, takes a SingleActionRevolverModded from
 * its parents before the base Awake runs.
 */
using UnityEngine;
using FistVR;
namespace GarlaTro
{
    namespace Revolver
    {
        namespace SingleAction
        {
            public class SingleActionRevolverBarrelGrip : FVRAlternateGrip
            {
                public override void Awake()
                {
                    if (PrimaryObject == null) PrimaryObject = GetComponentInParent<SingleActionRevolverModded>();
                    base.Awake();
                }
            }
        }
    }
}
