/*
 * Runs four of the mod's scripts through fixed sequences without the game or the engine, and
 * prints what each leaves behind. Main reads up to three optional arguments and runs the
 * break-action, cylinder-axis, ejector-rod and eye-relief cases in that order. Each case builds a
 * scene class that wires components as a prefab would, calls the scripts' Awake, sets the held
 * flags and hand input the game would set, and then steps frames. The scene classes also do the
 * work the stubs leave out: they set the hinge angle, keep the stock at the shoulder and advance
 * the clock.
 */
using System;
using System.Globalization;
using FistVR;
using GarlaTro.Revolver.Schofield;
using GarlaTro.Revolver.SingleAction;
using GarlaTro.Scope;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The host's part: lays out each script's objects as its prefab would, sets the player's
    /// input and makes the calls that the engine and the game make.
    /// Usage: [handAngle degrees] [eyeBehind metres] [axis X|Y|Z].
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Makes float.Parse and the interpolated output use '.' as the decimal point on any
            // machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            float handAngle = (args.Length > 0) ? float.Parse(args[0]) : 40f;
            float eyeBehind = (args.Length > 1) ? float.Parse(args[1]) : 0.05f;
            // The enum name is matched without regard to case, so "z" selects Z; an unknown name
            // throws.
            SingleActionCylinderAxis.RotationAxis axis = (args.Length > 2)
                ? (SingleActionCylinderAxis.RotationAxis)Enum.Parse(typeof(SingleActionCylinderAxis.RotationAxis), args[2], true)
                : SingleActionCylinderAxis.RotationAxis.X;

            RunBreakAction(handAngle);
            RunCylinderAxis(axis);
            RunEjectorRod();
            RunEyeRelief(eyeBehind);
        }

        static void RunBreakAction(float handAngle)
        {
            SchofieldScene s = new SchofieldScene();
            s.Awake();
            s.PutHand(handAngle);
            s.Frame();
            PrintBreak("break shut", s);
            s.Hand.Input.TouchpadPressed = true;
            s.Hand.Input.TouchpadAxes = new Vector2(0f, 0.8f);
            // Two frames are needed because Frame runs Gun.FVRUpdate before the foregrip's
            // interaction. The latch the foregrip writes in the first frame is read by the gun
            // only in the second.
            s.Frame();
            s.Frame();
            PrintBreak("latch pressed", s);
            // The gun's hand lets go before the foregrip's, so the print after the next frame
            // shows the break with only the foregrip still held.
            s.Gun.EndInteraction(s.GunHand);
            s.Frame();
            PrintBreak("gun let go", s);
            // No frame runs here, so this print shows the hinge as the last frame left it, with
            // the foregrip now not held.
            s.Foregrip.EndInteraction(s.Hand);
            PrintBreak("foregrip let go", s);
            // The foregrip is no longer held, so Frame skips UpdateInteraction, and Schofield
            // counts the latch as released whatever foregripLatch holds.
            s.Hand.Input.TouchpadPressed = false;
            s.Frame();
            s.Frame();
            PrintBreak("swung shut", s);
        }

        static void PrintBreak(string label, SchofieldScene s)
        {
            // JointSpring is a struct, so this is a copy of the values the last frame left.
            JointSpring spring = s.Hinge.spring;
            Console.WriteLine($"break action, {label}: spring {spring.spring:F2} damper {spring.damper:F2} target {spring.targetPosition:F1} deg, IsBreakOpen {s.Gun.IsBreakOpen}");
        }

        static void RunCylinderAxis(SingleActionCylinderAxis.RotationAxis axis)
        {
            SingleActionCylinderAxis revolver = Scenes.CylinderAxisRevolver(axis, 6);
            revolver.Awake();
            // Three cocks starting from chamber 0; each print shows the chamber and the cylinder's
            // local rotation as Euler angles, each in 0..360.
            for (int i = 0; i < 3; i++)
            {
                revolver.CustomCockHammer(1f);
                PrintCylinder("CustomCockHammer", revolver);
            }
            revolver.SetChamberAndRotate(4);
            PrintCylinder("SetChamberAndRotate(4)", revolver);
        }

        static void PrintCylinder(string label, SingleActionRevolver revolver)
        {
            Console.WriteLine($"cylinder axis, {label}: chamber {revolver.CurChamber}, local euler {revolver.Cylinder.transform.localRotation.eulerAngles}");
        }

        static void RunEjectorRod()
        {
            EjectorScene s = new EjectorScene();
            s.Awake();
            // EjectorScene never assigns the grip's PrimaryObject, so this prints what Grip.Awake
            // found; if it were still null, .name would throw here.
            Console.WriteLine($"ejector rod, barrel grip's PrimaryObject: {s.Grip.PrimaryObject.name}");
            // Puts the rod over chamber 2. EjectFromRod empties only
            // Cylinder.Chambers[CurChamber], and only if it is full.
            s.Revolver.CurChamber = 2;
            for (int press = 1; press <= 2; press++)
            {
                s.Rod.SimpleInteraction(new FVRViveHand());
                // Collects the indices of the full chambers, each with a leading space; with
                // chamber 2 emptied out of six it reads " 0 1 3 4 5".
                string loaded = "";
                for (int i = 0; i < s.Revolver.Cylinder.Chambers.Length; i++)
                {
                    if (s.Revolver.Cylinder.Chambers[i].IsFull) loaded += " " + i;
                }
                Console.WriteLine($"ejector rod, press {press} at chamber {s.Revolver.CurChamber}: loaded chambers{loaded}");
            }
        }

        static void RunEyeRelief(float eyeBehind)
        {
            EyeReliefScene s = new EyeReliefScene(eyeBehind);
            s.Relief.LogToConsole = true;
            s.Awake();
            // At the default fixedDeltaTime of 0.02 s this is 100 fixed frames.
            s.Run(2f);
            Console.WriteLine($"eye relief, eye {eyeBehind:F3} m behind: CurrentAdjust {s.Relief.CurrentAdjust:F4} m, CurrentAxialError {s.Relief.CurrentAxialError:F4} m, IsEngaged {s.Relief.IsEngaged}");
            s.TurnHead(35f);
            s.Run(1f);
            Console.WriteLine($"eye relief, head turned 35 deg for 1 s: CurrentFade {s.Relief.CurrentFade:F2}, CurrentAdjust {s.Relief.CurrentAdjust:F4} m");
            s.Relief.OnDisable();
            // StockRest was taken in the constructor before any frame ran, so this distance
            // measures how far OnDisable leaves StockPos from its authored place; 1e-6 m allows
            // for float rounding.
            float offRest = Vector3.Distance(s.Gun.StockPos.localPosition, s.StockRest);
            Console.WriteLine($"eye relief, OnDisable: StockPos back at rest {offRest < 1e-6f} ({offRest:F6} m off)");
        }
    }

    /// <summary>Objects laid out as the prefabs lay them out.</summary>
    public static class Scenes
    {
        public static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            Transform t = new GameObject(name).transform;
            t.parent = parent;
            t.localPosition = localPosition;
            // An identity local rotation gives each child the same axes as its parent, which the
            // scenes rely on, for example scope forward equals gun forward.
            t.localRotation = Quaternion.identity;
            return t;
        }

        public static SingleActionRevolverCylinder Cylinder(Transform revolver, int numChambers)
        {
            SingleActionRevolverCylinder cylinder = Child(revolver, "Cylinder", new Vector3(0f, 0.02f, 0.03f)).gameObject.AddComponent<SingleActionRevolverCylinder>();
            cylinder.NumChambers = numChambers;
            cylinder.Chambers = new FVRFireArmChamber[numChambers];
            // Every chamber starts full, and Chambers.Length equals NumChambers, which
            // CockHammer's modulo and GetLocalRotationFromCylinder depend on.
            for (int i = 0; i < numChambers; i++) cylinder.Chambers[i] = new FVRFireArmChamber { IsFull = true };
            return cylinder;
        }

        public static SingleActionCylinderAxis CylinderAxisRevolver(SingleActionCylinderAxis.RotationAxis axis, int numChambers)
        {
            SingleActionCylinderAxis revolver = new GameObject("CylinderAxisRevolver").AddComponent<SingleActionCylinderAxis>();
            // The axis is set here, before the caller runs Awake.
            revolver.cylinderRotationAxis = axis;
            revolver.Cylinder = Cylinder(revolver.transform, numChambers);
            return revolver;
        }
    }

    /// <summary>
    /// A Schofield: the frame, its break base, and the barrel on the break hinge carrying the
    /// foregrip. Both hands on after Awake.
    /// </summary>
    public class SchofieldScene
    {
        public readonly Schofield Gun;
        public readonly SchofieldForegrip Foregrip;
        public readonly HingeJoint Hinge;
        public readonly Transform BreakBase;
        public readonly FVRViveHand GunHand = new FVRViveHand();
        public readonly FVRViveHand Hand = new FVRViveHand();

        public SchofieldScene()
        {
            Gun = new GameObject("Schofield").AddComponent<Schofield>();
            Rigidbody frame = Gun.gameObject.AddComponent<Rigidbody>();
            // BreakBase and Barrel share one local position, so the hinge pivot sits at the break
            // base.
            BreakBase = Scenes.Child(Gun.transform, "BreakBase", new Vector3(0f, -0.01f, 0.04f));
            Hinge = Scenes.Child(Gun.transform, "Barrel", new Vector3(0f, -0.01f, 0.04f)).gameObject.AddComponent<HingeJoint>();
            Hinge.gameObject.AddComponent<Rigidbody>();
            Hinge.connectedBody = frame;
            // Spring target 0 with limits 0..45 degrees: the barrel rests shut until something
            // moves the target.
            Hinge.spring = new JointSpring { spring = 5f, damper = 0.5f, targetPosition = 0f };
            Hinge.limits = new JointLimits { min = 0f, max = 45f };
            // The foregrip is a child of the barrel, so it swings with the hinge.
            Foregrip = Scenes.Child(Hinge.transform, "Foregrip", new Vector3(0f, -0.02f, 0.12f)).gameObject.AddComponent<SchofieldForegrip>();
            Foregrip.BreakBase = BreakBase;
            Foregrip.Hinge = Hinge;
            Foregrip.PrimaryObject = Gun;
        }

        public void Awake()
        {
            // Gun.Awake runs before Foregrip.Awake; ForegripRef is set by the foregrip's Awake,
            // and the held flags are set only after both have run.
            Gun.Awake();
            Foregrip.Awake();
            Gun.IsHeld = true;
            Gun.AltGrip = Foregrip;
            Gun.IsAltHeld = true;
            Foregrip.IsHeld = true;
        }

        /// <summary>The off hand, this many degrees below the barrel line, ahead of the hinge.</summary>
        public void PutHand(float degreesBelow)
        {
            // Worked for 40 degrees: cos 0.766 and sin 0.643, so the hand sits 0.2 m from the
            // hinge, 0.153 m ahead along BreakBase.forward and 0.129 m below along BreakBase.up.
            float r = degreesBelow * Mathf.Deg2Rad;
            Vector3 direction = BreakBase.forward * (float)Math.Cos(r) - BreakBase.up * (float)Math.Sin(r);
            Hand.Input.Pos = Hinge.transform.position + direction * 0.2f;
        }

        /// <summary>
        /// One frame as the game runs it; then the host stands in for physics, swinging the hinge
        /// to its spring's target within its limits.
        /// </summary>
        public void Frame()
        {
            Gun.FVRUpdate();
            Foregrip.FVRUpdate();
            if (Foregrip.IsHeld) Foregrip.UpdateInteraction(Hand);
            // Physics is replaced by a jump straight to the clamped target. Gun.FVRUpdate has
            // already set limits.max to 0 while the break is shut, so the angle stays 0 until the
            // break opens.
            Hinge.angle = Mathf.Clamp(Hinge.spring.targetPosition, Hinge.limits.min, Hinge.limits.max);
        }
    }

    /// <summary>A loaded revolver with its ejector rod and, as its child, the barrel grip.</summary>
    public class EjectorScene
    {
        public readonly SingleActionRevolverModded Revolver;
        public readonly SingleActionEjectorRodModded Rod;
        public readonly SingleActionRevolverBarrelGrip Grip;

        public EjectorScene()
        {
            Revolver = new GameObject("RevolverModded").AddComponent<SingleActionRevolverModded>();
            Revolver.Cylinder = Scenes.Cylinder(Revolver.transform, 6);
            Rod = Scenes.Child(Revolver.transform, "EjectorRod", new Vector3(0.01f, 0f, 0.08f)).gameObject.AddComponent<SingleActionEjectorRodModded>();
            Rod.Revolver = Revolver;
            Grip = Scenes.Child(Revolver.transform, "BarrelGrip", new Vector3(0f, 0f, 0.12f)).gameObject.AddComponent<SingleActionRevolverBarrelGrip>();
        }

        public void Awake()
        {
            Revolver.Awake();
            Rod.Awake();
            Grip.Awake();
        }
    }

    /// <summary>
    /// A scoped rifle with ScopeEyeRelief, held, alternate-gripped and shouldered, and the player's
    /// head with the eye on the scope axis, eyeBehind metres behind the scope's eye point.
    /// </summary>
    public class EyeReliefScene
    {
        public readonly FVRFireArm Gun;
        public readonly ScopeEyeRelief Relief;
        public readonly PIPScope Scope;
        public readonly FVRAlternateGrip Grip;
        public readonly Transform Head;
        public readonly Vector3 StockRest;
        readonly Vector3 m_shoulder;

        public EyeReliefScene(float eyeBehind)
        {
            // A fresh GameOptions gives the defaults: virtual stock on, hand filtering off.
            GM.Options = new GameOptions();
            GM.CurrentPlayerBody = new GameObject("PlayerBody").AddComponent<FVRPlayerBody>();
            GM.CurrentPlayerBody.transform.position = new Vector3(2f, 0f, -1f);
            Head = Scenes.Child(GM.CurrentPlayerBody.transform, "Head", new Vector3(0f, 1.6f, 0f));
            GM.CurrentPlayerBody.Head = Head;

            Gun = new GameObject("Rifle").AddComponent<FVRFireArm>();
            Gun.transform.position = new Vector3(2.2f, 1.5f, -0.6f);
            Gun.transform.rotation = Quaternion.Euler(new Vector3(-5f, 20f, 0f));
            Gun.HasActiveShoulderStock = true;
            Gun.StockPos = Scenes.Child(Gun.transform, "StockPos", new Vector3(0f, -0.03f, -0.35f));
            // Taken before the relief script can move StockPos, as the rest pose that RunEyeRelief
            // checks after OnDisable.
            StockRest = Gun.StockPos.localPosition;
            Scope = Scenes.Child(Gun.transform, "Scope", new Vector3(0f, 0.06f, 0.05f)).gameObject.AddComponent<PIPScope>();
            // The scope's eye point lies 0.08 m behind the scope along its forward.
            Scope.eyeReliefOcular = 0.08f;
            Grip = Scenes.Child(Gun.transform, "Foregrip", new Vector3(0f, -0.04f, 0.3f)).gameObject.AddComponent<FVRAlternateGrip>();
            Grip.PrimaryObject = Gun;
            Relief = Gun.gameObject.AddComponent<ScopeEyeRelief>();

            Gun.IsHeld = true;
            Gun.AltGrip = Grip;
            Gun.IsAltHeld = true;
            Grip.IsHeld = true;
            Gun.StockDist = 0.05f;
            // Puts the eye on the scope axis; with the default 0.05 m it sits 0.13 m behind the
            // scope's origin.
            Head.position = Scope.GetWorldEyeReliefPosition() - Scope.transform.forward * eyeBehind;
            Head.rotation = Gun.transform.rotation;
            // The shoulder is fixed at the stock's starting world position; Run holds StockPos
            // there.
            m_shoulder = Gun.StockPos.position;
        }

        public void Awake()
        {
            Relief.Awake();
            Relief.OnEnable();
        }

        /// <summary>
        /// Fixed frames for this long. After each, the game's virtual stock moves the gun so that
        /// StockPos stays at the shoulder.
        /// </summary>
        public void Run(float seconds)
        {
            // Rounded rather than truncated, so 1 s gives exactly 50 frames despite float
            // division.
            int frames = (int)Math.Round(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < frames; i++)
            {
                // The clock advances before FixedUpdate, so each step reads the new time.
                Time.time += Time.fixedDeltaTime;
                Relief.FixedUpdate();
                // Translates the whole gun so StockPos returns to the shoulder. A local move of
                // StockPos therefore shifts the gun and scope the opposite way relative to the
                // eye.
                Gun.transform.position += m_shoulder - Gun.StockPos.position;
            }
        }

        /// <summary>Turns the head this many degrees to the side of the gun's line.</summary>
        public void TurnHead(float degrees)
        {
            // The turn is applied after the gun's rotation, so it is a yaw about the gun's own up
            // axis.
            Head.rotation = Gun.transform.rotation * Quaternion.Euler(new Vector3(0f, degrees, 0f));
        }
    }
}
