/*
 * Alternate grip that drives the break-action hinge of a Schofield by its joint spring. Awake
 * finds the weapon on the hinge's connected body, registers itself as that weapon's ForegripRef
 * and saves the hinge's spring settings. While this grip is held, UpdateInteraction passes the
 * latch button to the weapon and aims the spring at the hand, or lets the hinge swing freely.
 * EndInteraction puts the saved spring back. FVRUpdate and UpdateInteraction both pin the hinge to
 * its starting local position, so only its rotation changes.
 */
using FistVR;
using UnityEngine;

namespace GarlaTro
{
    namespace Revolver
    {
        namespace Schofield
        {
            public class SchofieldForegrip : FVRAlternateGrip
            {
                [Header("Break Action Setup")]
                public Transform BreakBase;
                public HingeJoint Hinge;
                /// <summary>
                /// Hinge local position captured in Awake; it is the reference used to undo any
                /// positional drift of the hinge.
                /// </summary>
                Vector3 localPosStart;
                Rigidbody RB;

                Schofield Wep;

                float m_initialTargetPos;
                /// <summary>
                /// These defaults are overwritten in Awake from the hinge's own spring, so they
                /// only matter if Awake never runs.
                /// </summary>
                float m_initialDamp = 0.05f;
                float m_initialSpring = 0.05f;
                bool wasLatchHeldOpen = false;

                public override void Awake()
                {
                    base.Awake();
                    // Awake reads Hinge and its connectedBody directly, so both must be assigned
                    // in the prefab.
                    localPosStart = Hinge.transform.localPosition;
                    RB = Hinge.gameObject.GetComponent<Rigidbody>();
                    Wep = Hinge.connectedBody.gameObject.GetComponent<Schofield>();
                    if (Wep != null) Wep.ForegripRef = this;
                    if (RB != null) RB.mass = 2f;
                    JointSpring tmpSpring = Hinge.spring;
                    m_initialSpring = tmpSpring.spring;
                    m_initialDamp = tmpSpring.damper;
                    // The spring, damper and target saved here are restored by EndInteraction.
                    m_initialTargetPos = tmpSpring.targetPosition;
                }
                public override void FVRUpdate()
                {
                    if (Hinge == null) return;
                    base.FVRUpdate();

                    // The 0.01 tolerance avoids rewriting the position on every frame when there
                    // is only tiny drift.
                    if (Vector3.Distance(Hinge.transform.localPosition, localPosStart) > 0.01f) Hinge.transform.localPosition = localPosStart;
                }
                public override void FVRFixedUpdate()
                {
                    if (RB == null) return;
                    base.FVRFixedUpdate();

                    // With both hands on the weapon the hinge body is nearly massless, so it
                    // follows the spring without dragging on the gun.
                    if (Wep.IsHeld && Wep.IsAltHeld) RB.mass = 0.001f;
                    else RB.mass = 0.1f;
                }
                public override bool IsInteractable()
                {
                    return true;
                }
                public override void UpdateInteraction(FVRViveHand hand)
                {
                    bool isLatchHeldOpen = false;
                    // Streamlined controls use the B/Y button. Otherwise the touchpad must be
                    // pressed with its y above 0.1, which means the upper part of the pad.
                    if (hand.IsInStreamlinedMode)
                    {
                        isLatchHeldOpen = hand.Input.BYButtonPressed;
                    }
                    else
                    {
                        Vector2 touchPos = hand.Input.TouchpadAxes;
                        isLatchHeldOpen = hand.Input.TouchpadPressed && touchPos.y > 0.1f;
                    }
                    Wep.foregripLatch = isLatchHeldOpen;

                    base.UpdateInteraction(hand);

                    if (Hinge == null) return;

                    // The hand steers the hinge while the action is closed, or while both the gun
                    // and this grip are held. If the action is open and only one of them is held,
                    // the hinge swings freely.
                    if (!Wep.IsBreakOpen || (Wep.IsHeld && this.IsHeld))
                    {
                        Vector3 handForward = hand.Input.Pos - Hinge.transform.position;

                        //project z after W-V plane is projected onto U-V plane.
                        //U = BreakBase.right, V = BreakBase.up , W = BreakBase.forward as Z of the transform

                        Vector3 projectedHandForwardOntoPlane = Vector3.ProjectOnPlane(handForward, BreakBase.right);
                        // The hand direction is held to the quarter between forward and down. A
                        // hand behind or above the hinge snaps to one edge, so the angle below
                        // stays between 0 and 90.
                        if (Vector3.Angle(projectedHandForwardOntoPlane, -BreakBase.up) > 90) projectedHandForwardOntoPlane = BreakBase.forward;
                        if (Vector3.Angle(projectedHandForwardOntoPlane, BreakBase.forward) > 90) projectedHandForwardOntoPlane = -BreakBase.up;
                        float angle = Vector3.Angle(projectedHandForwardOntoPlane, BreakBase.forward);
                        JointSpring tmpSpring = Hinge.spring;
                        tmpSpring.spring = 10f;
                        tmpSpring.damper = 0;
                        // For example, a hand straight down gives 90°. If limits.max were 60, the
                        // target would clamp to 60.
                        tmpSpring.targetPosition = Mathf.Clamp(angle, 0, Hinge.limits.max);
                        Hinge.spring = tmpSpring;
                    }
                    else
                    {
                        JointSpring tmpSpring = Hinge.spring;
                        tmpSpring.spring = 0f;
                        tmpSpring.damper = 0.1f;
                        // With no spring force and the target set to the current angle, only the
                        // 0.1 damper slows the swing.
                        tmpSpring.targetPosition = Hinge.angle;
                        Hinge.spring = tmpSpring;
                    }
                    Hinge.transform.localPosition = localPosStart;
                }
                public override void EndInteraction(FVRViveHand hand)
                {
                    if (Hinge != null)
                    {
                        JointSpring ogSpring = Hinge.spring;
                        ogSpring.spring = m_initialSpring;
                        ogSpring.damper = m_initialDamp;
                        ogSpring.targetPosition = m_initialTargetPos;
                        Hinge.spring = ogSpring;
                    }
                    base.EndInteraction(hand);
                }
                /// <summary>
                /// Replaces the hinge and re-reads its rigidbody. A null hinge sets RB to null,
                /// which makes FVRUpdate and FVRFixedUpdate return early.
                /// </summary>
                public void RefreshHinge(HingeJoint hinge)
                {
                    Hinge = hinge;
                    RB = (hinge == null) ? null : hinge.gameObject.GetComponent<Rigidbody>();
                }
            }
        }
    }
}
