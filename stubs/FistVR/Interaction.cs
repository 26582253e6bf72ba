// Stand-in for the game's interaction API (namespace FistVR), not the real game: held objects,
// firearms, grips and the player's hand, as far as the mod calls them. The host sets the state
// that the game would (who is held, the hand's input, the shoulder).
using UnityEngine;

namespace FistVR
{
    public class FVRInteractiveObject : MonoBehaviour
    {
        public bool IsHeld;

        public virtual void Awake() { }

        public virtual void FVRUpdate() { }

        public virtual void FVRFixedUpdate() { }

        public virtual bool IsInteractable() { return true; }

        /// <summary>Called each frame while a hand holds this.</summary>
        public virtual void UpdateInteraction(FVRViveHand hand) { }

        /// <summary>The hand lets go.</summary>
        public virtual void EndInteraction(FVRViveHand hand)
        {
            IsHeld = false;
        }

        /// <summary>A press on this without holding it.</summary>
        public virtual void SimpleInteraction(FVRViveHand hand) { }
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        public bool IsAltHeld;
        public FVRAlternateGrip AltGrip;
        public bool IsPivotLocked;
        public FVRFireArmBipod Bipod;
    }

    public class FVRFireArmBipod
    {
        public bool IsBipodActive;
    }

    public class FVRFireArm : FVRPhysicalObject
    {
        public Transform StockPos;
        public bool HasActiveShoulderStock;
        /// <summary>How far the stock is from the player's shoulder; the game measures it.</summary>
        public float StockDist;
        public bool ShoulderStabilized;
        public float m_recoilLinearZ;
        public Vector3 m_recoilPoseHolderLocalPosStart;

        public Transform GetStockPos() { return StockPos; }

        public bool HasStockPos() { return HasActiveShoulderStock; }

        public bool IsShoulderStabilized() { return ShoulderStabilized; }
    }

    /// <summary>A second grip on a physical object, held by the off hand.</summary>
    public class FVRAlternateGrip : FVRInteractiveObject
    {
        public FVRPhysicalObject PrimaryObject;
        public bool FunctionalityEnabled = true;
    }

    public class FVRViveHand
    {
        public bool IsInStreamlinedMode;
        public HandInput Input = new HandInput();
    }

    public class HandInput
    {
        public bool BYButtonPressed;
        public bool TouchpadPressed;
        public Vector2 TouchpadAxes;
        /// <summary>The hand's world position.</summary>
        public Vector3 Pos;
    }
}
