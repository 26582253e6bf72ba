using UnityEngine;
using FistVR;
namespace GarlaTro
{
    namespace Revolver
    {
        namespace SingleAction
        {
            /// <summary>
            /// Single-action revolver whose ejector rod (SingleActionEjectorRodModded) pushes the
            /// round out of the chamber under it.
            /// </summary>
            public class SingleActionRevolverModded : SingleActionRevolver
            {
                public void EjectFromRod()
                {
                    // The rod sits over the current chamber.
                    FVRFireArmChamber chamber = Cylinder.Chambers[CurChamber];
                    if (chamber.IsFull) chamber.EjectRound();
                }
            }
        }
    }
}
