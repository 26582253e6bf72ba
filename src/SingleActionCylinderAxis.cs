/*
 * Revolver whose cylinder turns about a chosen local axis. The rotation for a chamber, taken from
 * the cylinder, is reduced to its Z Euler angle and reapplied about X, Y or Z. CustomCockHammer
 * and SetChamberAndRotate each realign the cylinder this way after the chamber changes.
 */
using UnityEngine;
using FistVR;

namespace GarlaTro
{
    namespace Revolver
    {
        namespace SingleAction
        {
            public class SingleActionCylinderAxis : SingleActionRevolver
            {
                public enum RotationAxis
                {
                    X,
                    Y,
                    Z
                }

                public RotationAxis cylinderRotationAxis = RotationAxis.Z;

                private void AdjustCylinderRotation(int chamberIndex)
                {
                    if (Cylinder == null)
                        return;

                    int totalChambers = Cylinder.NumChambers;
                    // Returns early with no cylinder or no chambers, which leaves the transform as
                    // it was.
                    if (totalChambers <= 0)
                        return;

                    // Use vanilla function to get rotation from chamber index
                    Quaternion rotation = Cylinder.GetLocalRotationFromCylinder(chamberIndex);

                    // Extract Euler angles
                    Vector3 euler = rotation.eulerAngles;

                    // Zero out unwanted axes based on cylinderRotationAxis
                    switch (cylinderRotationAxis)
                    {
                        case RotationAxis.X:
                            // The Z angle is moved onto the chosen axis. For example, Euler (0, 0,
                            // 60) becomes (60, 0, 0) in X mode.
                            euler = new Vector3(euler.z, 0, 0);
                            break;
                        case RotationAxis.Y:
                            euler = new Vector3(0, euler.z, 0);
                            break;
                        case RotationAxis.Z:
                        default:
                            euler = new Vector3(0, 0, euler.z);
                            break;
                    }

                    // Apply the adjusted rotation
                    Cylinder.transform.localRotation = Quaternion.Euler(euler);
                }

                public void CustomCockHammer(float speed)
                {
                    CockHammer(speed);
                    // This runs after CockHammer, so it uses the chamber index that cocking
                    // produced.
                    AdjustCylinderRotation(this.CurChamber);
                }

                public void SetChamberAndRotate(int chamberIndex)
                {
                    // Stores the index as given, then turns the cylinder to match it.
                    m_curChamber = chamberIndex;
                    AdjustCylinderRotation(m_curChamber);
                }
            }
        }
    }
}
