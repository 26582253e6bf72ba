// Stand-in for the game's single-action revolver (namespace FistVR), not the real game: its
// cylinder, its chambers and the hammer that turns it, as far as the mod calls them.
using UnityEngine;

namespace FistVR
{
    public class SingleActionRevolver : FVRFireArm
    {
        public SingleActionRevolverCylinder Cylinder;
        protected int m_curChamber;

        public int CurChamber
        {
            get { return m_curChamber; }
            set { m_curChamber = value; }
        }

        /// <summary>Cocking turns the cylinder on to the next chamber.</summary>
        public void CockHammer(float speed)
        {
            m_curChamber = (m_curChamber + 1) % Cylinder.NumChambers;
            Cylinder.transform.localRotation = Cylinder.GetLocalRotationFromCylinder(m_curChamber);
        }
    }

    public class SingleActionRevolverCylinder : MonoBehaviour
    {
        public int NumChambers = 6;
        public FVRFireArmChamber[] Chambers;

        /// <summary>The cylinder's pose for chamber i: i of NumChambers turns about local Z.</summary>
        public Quaternion GetLocalRotationFromCylinder(int i)
        {
            return Quaternion.Euler(new Vector3(0f, 0f, i * 360f / NumChambers));
        }
    }

    /// <summary>One chamber of a cylinder, holding a round or not.</summary>
    public class FVRFireArmChamber
    {
        public bool IsFull;

        public void EjectRound()
        {
            IsFull = false;
        }
    }
}
