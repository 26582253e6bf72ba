using FistVR;
using UnityEngine;

namespace GarlaTro
{
    namespace Scope
    {
        /// <summary>
        /// Smooth eye relief for shouldered scoped weapons.
        ///
        /// WHAT THIS DOES
        ///   While the gun is held with its alternate grip, shouldered, and the eye is looking
        ///   through the scope, the firearm's StockPos is slid along the firearm's forward axis so
        ///   the eye ends up at the scope's eye-relief point (eyeReliefOcular + ManualTrim).
        ///
        /// THREE STATES
        ///   On scope      : the eye is within AimAngleLimit, LateralLimit and the axial window.
        ///                   The stock length is eased toward the ideal eye point.
        ///   Outside       : the eye has left the sight limits on some axis. The correction fades
        ///                   out over ReleaseDistance / ReleaseAngle, at a pace that follows the head.
        ///   Unavailable   : not held, not shouldered, no usable scope, and so on. The correction
        ///                   returns fully to rest.
        ///
        /// CONVENTIONS
        ///   + = further INTO the shoulder. The stock may lengthen (push the gun away from the face)
        ///   or shorten (bring it back in), within caps either way.
        ///
        /// DAMPING
        ///   The correction is eased (critically damped), not snapped, and eases back out on release,
        ///   so it never shunts the weapon around. OnDisable restores the stock position so an
        ///   active correction cannot leave it offset.
        ///
        /// SETUP
        ///   Put this script on the firearm. References left empty are found at runtime, and
        ///   OnEnable logs what was found. The Debug section reports which condition is holding
        ///   the correction back.
        /// </summary>
        [RequireComponent(typeof(FVRFireArm))]
        public class ScopeEyeRelief : MonoBehaviour
        {
            [Header("References (auto-detected if null)")]
            public FVRFireArm Firearm;
            public PIPScope Scope;
            [Tooltip("Optional. Used for the flip-cap state and external-zero rigs.")]
            public PIPScopeController ScopeController;

            /// <summary>Readouts for debugging.</summary>
            [System.NonSerialized] public float CurrentAxialError;   // >0 behind, <0 too close
            [System.NonSerialized] public float CurrentLateral;      // metres off the scope axis
            [System.NonSerialized] public float CurrentAdjust;       // applied stock-length change, m (+ = into shoulder)
            [System.NonSerialized] public bool  IsEngaged;           // on the scope and held for it
            [System.NonSerialized] public float CurrentHeadSpeed;    // m/s, head movement, smoothed
            [System.NonSerialized] public float CurrentFade;         // 0 = on the scope, 1 = removed

            Transform m_stock;      // the firearm's StockPos transform
            /// <summary>
            /// Only the part this script added is ever removed, so other writers to StockPos are
            /// left alone.
            /// </summary>
            Vector3 m_appliedDelta; // lets us put back exactly what we added
            float m_curAdjust;      // what we are CURRENTLY doing(moves while on the scope)
            float m_adjustVel;
            /// <summary>
            /// Release fades from this frozen value, not from m_curAdjust, so the fade proportion
            /// stays fixed while the gun moves.
            /// </summary>
            float m_heldAdjust;     // the last on-the-scope correction, frozen. This is what we let go of
            Vector3 m_lastOnScopeEyeRig; // head position, player body space, on the last on-the-scope frame
            float m_lastOnScopeBehind;   // axial error that frame
            bool m_hasOnScopeRef;
            float m_freezeUntil;         // pause after a recoil kick so the gun descends before we correct
            float m_resolveTimer;        // throttle re-scanning the hierarchy
            bool m_scopeAutoPicked;
            float m_logTimer;
            bool m_shoulderLatch;        // hysteresis for the shoulder gate

            Vector3 m_lastHeadRigPos;   // head position in the player body's LOCAL space on the previous frame.
            //Local space on purpose: the player rig moves, so a world-space difference would fold
            //the rig's own motion into the head speed.
            bool m_hasHeadSample;

            [Header("Eye Relief")]
            [Tooltip("Offset from the scope's own ideal eye point. + holds the eye further back. Meters.")]
            public float ManualTrim = 0f;

            [Header("Authority (meters of stock-length change)")]
            [Tooltip("How much the stock may lengthen (pushes gun AWAY from face).")]
            public float MaxLengthen = 0.25f;
            [Tooltip("How much the stock may shorten (pulls gun TOWARD face).")]
            public float MaxShorten = 0.25f;

            [Header("Gating")]
            public bool RequireShouldered = true;
            public float ShoulderEngageDist = 0.25f;
            [Tooltip("Disengage only beyond this StockDist (hysteresis at the shoulder boundary).")]
            public float ShoulderReleaseDist = 0.32f;

            [Tooltip("Max angle between head forward and the scope axis. Degrees.")]
            public float AimAngleLimit = 25f;
            [Tooltip("Max eye distance from the scope axis. Meters.")]
            public float LateralLimit = 0.06f;
            [Tooltip("Max eye distance from the ideal eye point along the axis to count as looking through the scope. Must cover the uncorrected error. Meters.")]
            public float SightDistanceWindow = 0.25f;

            public bool DisableWhenBipod = true;
            [Tooltip("Once the eye is outside the sight limits, how much further (lateral / along the axis) before the correction has fully faded out. Meters.")]
            public float ReleaseDistance = 0.1f;
            [Tooltip("Once the head is past Aim Angle Limit, how many more degrees before the correction has fully faded out.")]
            public float ReleaseAngle = 20f;

            [Header("Smoothing")]
            [Tooltip("Approximate time to settle into eye relief. The approach accelerates and decelerates smoothly (critically damped), so it is quick but never a hard snap. Lower = snappier. Seconds.")]
            public float CorrectTime = 0.12f;
            [Tooltip("Speed cap on the approach into eye relief. Meters per second.")]
            public float CorrectRate = 2.0f;

            [Tooltip("Release speed per unit of head speed. 1 = the gun keeps pace with the head leaving the scope.")]
            public float HeadSpeedGain = 1.0f;
            [Tooltip("Head speed smoothing time constant. Seconds.")]
            public float HeadSpeedSmoothing = 0.05f;

            [Tooltip("Release speed with a still head. Meters per second.")]
            public float MinReleaseRate = 0.08f;
            [Tooltip("Speed cap when zooming out (looking away or lowering the gun). Meters per second.")]
            public float ReleaseRate = 1.00f;

            [Tooltip("Hold correction still this long after a recoil kick is seen.")]
            public float RecoilFreezeTime = 0.15f;
            public float RecoilKickThreshold = 0.004f;

            [Header("Debug")]
            public bool LogToConsole = false;
            public float LogInterval = 1.0f;

            string m_whyNot = "";

            void LogWhyNot(float dt)
            {
                if (!LogToConsole) return;
                m_logTimer -= dt;
                if (m_logTimer > 0f) return;
                m_logTimer = LogInterval;
                Debug.Log("[EyeRelief] not active: " + m_whyNot, this);
            }

            enum SightState { OnScope, Outside, Unavailable }

            public void Awake()
            {
                if (Firearm == null)
                {
                    Firearm = GetComponent<FVRFireArm>();
                }

                // Starts well in the past so the recoil freeze is not active on the first frames.
                m_freezeUntil = -10f;
            }

            public void OnEnable()
            {
                RefreshStock();
                Debug.Log($"[EyeRelief] running on '{name}': LogToConsole={LogToConsole}, " +
                          $"StockPos={(Firearm != null && Firearm.GetStockPos() != null ? "set" : "MISSING")}, " +
                          $"HasStockPos={Firearm != null && Firearm.HasStockPos()}, " +
                          $"Scope={(Scope != null ? Scope.name : "not assigned yet")}, " +
                          $"MaxShorten={MaxShorten:F2}, SightDistanceWindow={SightDistanceWindow:F2}", this);
            }

            public void OnDisable()
            {
                // leave stock geometry at rest when the component is disabled
                RestoreBaseStock();
            }

            bool RefreshStock()
            {
                Transform t = (Firearm != null) ? Firearm.GetStockPos() : null;
                if (t != m_stock)
                {
                    // Before adopting a new StockPos, the old one gets its offset removed;
                    // otherwise it keeps the last correction forever.
                    if (m_stock != null) m_stock.localPosition -= m_appliedDelta; // hand the old one back
                    m_appliedDelta = Vector3.zero;
                    m_stock = t;
                    m_curAdjust = 0f;
                    m_heldAdjust = 0f;
                    m_adjustVel = 0f;
                    m_hasOnScopeRef = false;
                }
                return m_stock != null;
            }

            void RestoreBaseStock()
            {
                // put the stock geometry back at rest
                m_curAdjust = 0f;
                m_heldAdjust = 0f;
                m_adjustVel = 0f;
                m_hasOnScopeRef = false;
                // With m_curAdjust at zero, ApplyAdjust subtracts the whole applied delta,
                // returning the stock to rest.
                ApplyAdjust();
                IsEngaged = false;
                m_shoulderLatch = false;
            }

            public void FixedUpdate()
            {
                float dt = Time.fixedDeltaTime;

                if (Firearm == null)
                {
                    Firearm = GetComponent<FVRFireArm>();
                }

                if (Firearm == null || !RefreshStock())
                {
                    m_whyNot = (Firearm == null)
                        ? "no FVRFireArm on this object (and none assigned)"
                        : "the firearm has no stock position (GetStockPos is null), so there is nothing to move";
                    LogWhyNot(dt);
                    return;
                }

                if (!IsVirtualStockAvailable())
                {
                    LogWhyNot(dt);
                    // Dropping the sample stops the first frame back from seeing a jump across the
                    // gap as head speed.
                    m_hasHeadSample = false;  // do not carry a speed in across the gap
                    MoveTo(0f, ReleaseRate, dt);
                    // Keeps the release reference equal to what is actually applied, so a later
                    // fade starts from here.
                    m_heldAdjust = m_curAdjust;
                    m_hasOnScopeRef = false;
                    IsEngaged = false;
                    return;
                }

                // periodically re-resolve the scope and its controller
                m_resolveTimer -= dt;
                if (m_resolveTimer <= 0f)
                {
                    // The hierarchy scan runs at most once a second, because
                    // GetComponentsInChildren is costly.
                    m_resolveTimer = 1f;
                    // a scope found by auto-pick may sit on a rig part that is switched off
                    if (Scope == null || (m_scopeAutoPicked && !Scope.isActiveAndEnabled))
                    {
                        ResolveScope();
                    }
                    if (Scope != null && ScopeController == null)
                    {
                        ResolveController();
                    }
                }

                Transform eye = GetEyeTransform();
                UpdateHeadSpeed(eye, dt);

                float axialError = 0f;
                float outside = 1f; // distance past the sight limits, in units of each release window
                m_whyNot = "";
                SightState state = (eye != null)
                    ? EvaluateSight(eye, out axialError, out outside)
                    : SightState.Unavailable;
                if (eye == null) m_whyNot = "no player head transform";

                bool onScope = (state == SightState.OnScope);

                // recoil: hold the correction while the gun is still rising from a kick
                float recoil = Mathf.Abs(Firearm.m_recoilLinearZ - Firearm.m_recoilPoseHolderLocalPosStart.z);
                if (recoil > RecoilKickThreshold)
                {
                    m_freezeUntil = Time.time + RecoilFreezeTime;
                }

                // Set before the freeze check so the readout reflects sight state even while
                // paused.
                IsEngaged = onScope;

                if (Time.time < m_freezeUntil)
                {
                    m_whyNot = "paused after a recoil kick (offset " + recoil.ToString("F3")
                        + " m from rest, threshold " + RecoilKickThreshold.ToString("F3") + ")";
                    LogWhyNot(dt);
                    // hold exactly where we are; do not bleed the correction off on the way through
                    m_adjustVel = 0f;
                    return;
                }

                if (onScope)
                {
                    // Aims at the current offset plus the remaining error, since the error is
                    // measured with the correction already applied. E.g. adjust 0.05 with error
                    // 0.02 targets 0.07, clamped to [-MaxLengthen, MaxShorten].
                    float target = Mathf.Clamp(m_curAdjust + axialError, -MaxLengthen, MaxShorten);
                    m_curAdjust = Mathf.SmoothDamp(m_curAdjust, target, ref m_adjustVel,
                        Mathf.Max(0.01f, CorrectTime), CorrectRate, dt);
                    ApplyAdjust();
                    m_heldAdjust = m_curAdjust;
                    CurrentFade = 0f;
                }
                else if (state == SightState.Outside)
                {
                    // off the sight, but not back at the hip yet. Let go gradually, keeping pace with
                    // the head, or the gun snaps onto you when you look away.
                    float k = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(outside));
                    CurrentFade = k;
                    MoveTo(m_heldAdjust * (1f - k),
                           HeadPacedRate(MinReleaseRate, ReleaseRate), dt);
                }
                else
                {
                    // genuinely back at the hip
                    CurrentFade = 1f;
                    MoveTo(0f, HeadPacedRate(MinReleaseRate, ReleaseRate), dt);
                    // Tracks the value as it shrinks, so re-entering Outside never fades back up
                    // toward an older, larger correction.
                    m_heldAdjust = m_curAdjust;
                    m_hasOnScopeRef = false;
                }

                if (LogToConsole)
                {
                    m_logTimer -= dt;
                    if (m_logTimer <= 0f)
                    {
                        m_logTimer = LogInterval;
                        Debug.Log($"[EyeRelief] state={state} fade={CurrentFade:F2} axialErr={CurrentAxialError:F3} lat={CurrentLateral:F3} " +
                                  $"relief={(Scope != null ? Scope.eyeReliefOcular.ToString("F3") : "-")} adj={m_curAdjust:F3} headSpd={CurrentHeadSpeed:F2}" +
                                  $"{(m_whyNot.Length > 0 ? "  WHY: " + m_whyNot : "")}", this);
                    }
                }
            }

            bool IsVirtualStockAvailable()
            {
                if (Firearm.GetStockPos() == null)
                {
                    m_whyNot = "the firearm has no stock position (GetStockPos is null)";
                    return false;
                }
                // Both checks are needed: the stock transform can exist while the firearm reports
                // no active stock.
                if (!Firearm.HasStockPos())
                {
                    // HasStockPos() is not the same as GetStockPos() != null.
                    m_whyNot = "the firearm reports no stock (HasStockPos false; for a plain firearm that is Has Active Shoulder Stock being off, StockPos alone is not enough)";
                    return false;
                }
                if (GM.CurrentPlayerBody == null || GM.Options == null || GM.Options.ControlOptions == null)
                {
                    m_whyNot = "the player body or options are not available yet";
                    return false;
                }
                ControlOptions ctrl = GM.Options.ControlOptions;
                if (!ctrl.UseVirtualStock)
                {
                    m_whyNot = "the PLAYER option Virtual Stock is turned off (game controls menu), so the game ignores StockPos";
                    return false;
                }
                if (ctrl.UseGunRigMode2)
                {
                    m_whyNot = "the PLAYER option Gun Rig Mode 2 is on, which replaces the virtual stock";
                    return false;
                }

                return true;
            }

            /// <summary>
            /// How fast the head is moving right now, in m/s, in the player body's own
            /// frame, smoothed exponentially.
            /// </summary>
            void UpdateHeadSpeed(Transform eye, float dt)
            {
                if (eye == null)
                {
                    m_hasHeadSample = false;
                    return;
                }

                // Measured in the player body's local space so moving the whole rig does not read
                // as head speed.
                Vector3 rigPos = GM.CurrentPlayerBody.transform.InverseTransformPoint(eye.position);
                float raw = m_hasHeadSample ? ((rigPos - m_lastHeadRigPos).magnitude / dt) : 0f;
                m_lastHeadRigPos = rigPos;
                m_hasHeadSample = true;

                // Frame-rate-independent exponential smoothing: with dt 0.02 and a 0.05 s
                // constant, k is about 0.33 per step.
                float k = 1f - Mathf.Exp(-dt / Mathf.Max(0.001f, HeadSpeedSmoothing));
                CurrentHeadSpeed = Mathf.Lerp(CurrentHeadSpeed, raw, k);
            }

            /// <summary>
            /// A rate that tracks the head. Floor keeps a still head from freezing it,
            /// cap keeps a quick flick from snapping it.
            /// </summary>
            float HeadPacedRate(float min, float max)
            {
                // E.g. min 0.08, head speed 0.5, gain 1 gives 0.58 m/s, capped at ReleaseRate.
                // Max(min, max) keeps the range valid when the cap is set below the floor.
                return Mathf.Clamp(min + CurrentHeadSpeed * HeadSpeedGain, min, Mathf.Max(min, max));
            }

            void MoveTo(float target, float rate, float dt)
            {
                // MoveTo drives position directly, so the SmoothDamp velocity is cleared to avoid
                // a lurch on the next on-scope frame.
                m_adjustVel = 0f;
                m_curAdjust = Mathf.MoveTowards(m_curAdjust, target, rate * dt);
                ApplyAdjust();
            }

            /// <summary>
            /// Move the stock LENGTH by sliding StockPos along the firearm's forward axis,
            /// converted into StockPos's PARENT's local space, so it works whether that
            /// parent is the firearm root, its receiver, or anything else.
            /// </summary>
            void ApplyAdjust()
            {
                if (m_stock != null && Firearm != null)
                {
                    Vector3 want = Firearm.transform.forward * m_curAdjust; // world direction

                    Transform parent = m_stock.parent;
                    Vector3 want_local = (parent != null) ? parent.InverseTransformVector(want) : want;

                    // Applies only the change since the last call, so repeated calls at the same
                    // m_curAdjust do not move the stock.
                    m_stock.localPosition += (want_local - m_appliedDelta);
                    m_appliedDelta = want_local;
                }
                CurrentAdjust = m_curAdjust;
            }

            Transform GetEyeTransform()
            {
                FVRPlayerBody body = GM.CurrentPlayerBody;
                // Uses the filtered head when hand filtering is on, matching what the player sees.
                if (GM.Options.ControlOptions.HandFiltering != ControlOptions.HandFilteringMode.Off && body.FilteredHead != null)
                {
                    return body.FilteredHead;
                }
                return body.Head;
            }

            void ResolveScope()
            {
                // pick a non-decorative scope under the firearm, preferring whichever
                // is actually switched on right now.
                PIPScope[] all = Firearm.GetComponentsInChildren<PIPScope>(true);
                PIPScope firstActive = null;
                PIPScope firstAny = null;
                for (int i = 0; i < all.Length; i++)
                {
                    // Decorative scopes are skipped. The first active scope wins, and an inactive
                    // one is used only if none is active.
                    if (all[i] == null || all[i].isDecorative) continue;
                    if (firstAny == null) firstAny = all[i];
                    if (firstActive == null && all[i].isActiveAndEnabled) firstActive = all[i];
                }
                PIPScope pick = (firstActive != null) ? firstActive : firstAny;
                if (pick != null && pick != Scope)
                {
                    Scope = pick;
                    // The controller belongs to the old scope, so it is cleared and looked up
                    // again.
                    ScopeController = null;
                    m_hasOnScopeRef = false;
                }
                m_scopeAutoPicked = (Scope != null);
            }

            void ResolveController()
            {
                PIPScopeController[] controllers = Firearm.GetComponentsInChildren<PIPScopeController>(true);
                for (int i = 0; i < controllers.Length; i++)
                {
                    if (controllers[i] != null && controllers[i].PScope == Scope)
                    {
                        ScopeController = controllers[i];
                        break;
                    }
                }
            }

            /// <summary>
            /// Returns how far a reading is past the sight, in units of dist: 0 = on the sight.
            /// Being past the axial window either way, or in front of the ideal eye point,
            /// both count as outside.
            /// </summary>
            float AxialOutside(float behindReading, float dist)
            {
                // Offset of the ideal eye point from the scope's eye-relief point, the same term
                // that adds ManualTrim.
                float idealBehind = Scope.eyeReliefOcular + ManualTrim;
                float pastWindow = Mathf.Max(0f, Mathf.Abs(behindReading) - SightDistanceWindow);
                // Counts how far the reading lies beyond the negative of the ideal offset, scored
                // the same as leaving the window.
                float pastIdeal = Mathf.Max(0f, -idealBehind - behindReading); // in front of the sight point at all
                // E.g. window 0.25, reading 0.30, dist 0.1 gives 0.5, which is halfway through the
                // release.
                return Mathf.Max(pastWindow, pastIdeal) / dist;
            }

            /// <summary>
            /// Where is the eye relative to the sight?
            ///
            /// axialError &gt; 0  : eye is BEHIND the ideal point → want more gun(lengthen)
            /// axialError &lt; 0  : eye is TOO CLOSE            → want less gun(shorten)
            /// lateral          : eye is off the scope AXIS → no stock adjustment or outside the rate
            /// </summary>
            SightState EvaluateSight(Transform eye, out float axialError, out float outside)
            {
                axialError = 0f;
                outside = 1f;

                // no grip means no shouldered hold to preserve
                if (!Firearm.IsHeld || Firearm.IsPivotLocked)
                {
                    m_whyNot = Firearm.IsHeld ? "the gun's pivot is locked" : "the gun is not held";
                    return SightState.Unavailable;
                }

                FVRAlternateGrip grip = Firearm.AltGrip;
                if (grip == null || !grip.FunctionalityEnabled)
                {
                    m_whyNot = (grip == null)
                        ? "no alternate grip is held (AltGrip is empty): grab the foregrip with the off hand; one-handed does not engage"
                        : "the held alternate grip has Functionality Enabled off";
                    return SightState.Unavailable;
                }

                if (DisableWhenBipod && Firearm.Bipod != null && Firearm.Bipod.IsBipodActive)
                {
                    m_whyNot = "a bipod is active";
                    return SightState.Unavailable;
                }

                if (Scope == null)
                {
                    m_whyNot = "no Scope assigned and none found under the firearm (decorative PIPScopes are skipped)";
                    return SightState.Unavailable;
                }

                // A scope outside the firearm is accepted only when its controller overrides the
                // firearm or muzzle.
                if (!Scope.transform.IsChildOf(Firearm.transform) && !HasExternalZero())
                {
                    m_whyNot = "the assigned Scope is not a child of the firearm, so it was dropped and will be searched for again";
                    Scope = null; // assigned by hand, but it belongs to another weapon now
                    ScopeController = null;
                    return SightState.Unavailable;
                }

                if (!Scope.isActiveAndEnabled || Scope.eyeReliefOcular <= 0f)
                {
                    m_whyNot = Scope.isActiveAndEnabled
                        ? "the PIPScope reports eye relief <= 0 (eyeReliefOcular=" + Scope.eyeReliefOcular.ToString("F3") + "); it has not initialised, or its FOV / magnification / ocular diameter are zero"
                        : "the PIPScope component is disabled or inactive";
                    return SightState.Unavailable;
                }

                if (ScopeController != null && ScopeController.FlipTransform != null && ScopeController.Flipped == 1)
                {
                    // the flip-up cap is the closed state
                    m_whyNot = "the scope's flip-up cap is closed";
                    return SightState.Unavailable;
                }

                if (RequireShouldered && !IsShoulderLatched())
                {
                    m_whyNot = "not shouldered: StockDist=" + Firearm.StockDist.ToString("F3") + " m, needs <= " + ShoulderEngageDist.ToString("F2") + " (or IsShoulderStabilized). Check Require Shouldered / Shoulder Engage Dist";
                    return SightState.Unavailable;
                }

                // Direction the lens looks.
                Vector3 zoomFwd = Scope.transform.forward;
                float angle = Vector3.Angle(eye.forward, zoomFwd);

                Vector3 idealPoint = Scope.GetWorldEyeReliefPosition() - zoomFwd * ManualTrim;
                Vector3 diff = eye.position - idealPoint;

                // Positive when the eye sits behind the ideal point along the lens direction.
                float axis = -Vector3.Dot(diff, zoomFwd); // + = behind the ideal point
                // Adding axis * forward removes the along-axis part, because axis is the negated
                // dot product.
                Vector3 off = diff + zoomFwd * axis;      // remove the along-axis part
                float lateral = off.magnitude;

                CurrentAxialError = axis;
                CurrentLateral = lateral;

                // Where the eye was the LAST frame it was on the sight, in the player body's space.
                // Releasing is also judged against that, along the scope axis.
                // Before any on-the-sight frame exists, the reading is adjusted by what the gun
                // was already doing at the moment we let go.
                Transform body = GM.CurrentPlayerBody.transform;
                Vector3 eyeRig = body.InverseTransformPoint(eye.position);

                float tail;
                Vector3 sightAxisRig;
                if (m_hasOnScopeRef)
                {
                    sightAxisRig = body.InverseTransformDirection(zoomFwd);
                    // Follows the eye's axial motion since the last on-scope frame in body space,
                    // so head movement, not gun movement, decides release.
                    tail = m_lastOnScopeBehind - Vector3.Dot(eyeRig - m_lastOnScopeEyeRig, sightAxisRig);
                }
                else
                {
                    // With no reference yet, the reading is shifted by the correction still to be
                    // released.
                    tail = axis - (m_heldAdjust - m_curAdjust);
                }

                // 0 at the sight limits, rising to 1+ at the full release distance on each axis
                float win = Mathf.Max(0.001f, ReleaseDistance);
                float angOver = Mathf.Max(0f, angle - AimAngleLimit) / Mathf.Max(0.001f, ReleaseAngle);
                float latOver = Mathf.Max(0f, lateral - LateralLimit) / win;
                // Along the axis, both the current reading and the one tracked from the last
                // on-the-sight frame must be outside before the gun lets go.
                float axisOver = Mathf.Min(AxialOutside(axis, win), AxialOutside(tail, win));
                outside = Mathf.Max(Mathf.Max(angOver, latOver), axisOver);

                // Any axis past its limit marks the eye Outside. The message names whichever axis
                // is furthest out.
                if (outside > 0f)
                {
                    if (outside == angOver) m_whyNot = "head is " + angle.ToString("F0") + " deg off the scope axis (Aim Angle Limit " + AimAngleLimit.ToString("F0") + ")";
                    else if (outside == latOver) m_whyNot = "eye is " + lateral.ToString("F3") + " m off the scope axis (Lateral Limit " + LateralLimit.ToString("F3") + "). The script only moves the gun along Z, so move StockPos up/down or raise Lateral Limit";
                    else m_whyNot = "eye is " + axis.ToString("F3") + " m behind the ideal point (Sight Distance Window " + SightDistanceWindow.ToString("F3") + "), too far to count as looking through the scope";
                    return SightState.Outside;
                }

                axialError = axis;
                // Only on-scope frames update the release reference.
                m_lastOnScopeEyeRig = eyeRig;
                m_lastOnScopeBehind = axis;
                m_hasOnScopeRef = true;
                return SightState.OnScope;
            }

            /// <summary>
            /// Small StockDist values mean the stock is pressed in. Latched with hysteresis so a
            /// marginal grip cannot chatter us on and off per frame.
            /// </summary>
            bool IsShoulderLatched()
            {
                // Latches on at or below the engage distance and off only above the release
                // distance. Between the two, the last state holds.
                if (Firearm.IsShoulderStabilized() || Firearm.StockDist <= ShoulderEngageDist)
                {
                    m_shoulderLatch = true;
                }
                else if (Firearm.StockDist > ShoulderReleaseDist)
                {
                    m_shoulderLatch = false;
                }
                return m_shoulderLatch;
            }

            bool HasExternalZero()
            {
                return ScopeController != null
                    && (ScopeController.OverrideFireArm != null || ScopeController.OverrideMuzzle != null);
            }
        }
    }
}
