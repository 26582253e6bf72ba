/*
 * Checks that a single-action revolver model turns its cylinder about one chosen local axis. Each
 * case builds a scene, sets a chamber, then cocks the hammer once. After each step a probe vector
 * must show the right angle and the axis vector must not move.
 */
using System;
using Example;
using GarlaTro.Revolver.SingleAction;
using UnityEngine;
using Xunit;
using Axis = GarlaTro.Revolver.SingleAction.SingleActionCylinderAxis.RotationAxis;

namespace Tests
{
    public class CylinderAxisTests
    {
        /// <summary>The axis stays put and a probe across it turns by degrees, right-hand about +axis.</summary>
        static void AssertTurned(SingleActionCylinderAxis revolver, Axis axis, float degrees)
        {
            // The cylinder's local rotation is tested on two vectors: one along the axis, which
            // must stay fixed, and one perpendicular probe, which must land on its rotated
            // position.
            Quaternion q = revolver.Cylinder.transform.localRotation;
            float c = (float)Math.Cos(degrees * Mathf.Deg2Rad), s = (float)Math.Sin(degrees * Mathf.Deg2Rad);
            Vector3 along = (axis == Axis.X) ? Vector3.right : (axis == Axis.Y) ? Vector3.up : Vector3.forward;
            Vector3 probe = (axis == Axis.X) ? Vector3.up : (axis == Axis.Y) ? Vector3.forward : Vector3.right;
            // The expected probe direction is worked out by hand for each axis. For X, the probe
            // up (0,1,0) turned by degrees becomes (0, cos, sin). At 90 degrees that is (0,0,1).
            Vector3 turned = (axis == Axis.X) ? new Vector3(0f, c, s) : (axis == Axis.Y) ? new Vector3(s, 0f, c) : new Vector3(c, s, 0f);
            Assert.True(Vector3.Distance(q * along, along) < 1e-4f, "axis moved");
            Assert.True(Vector3.Distance(q * probe, turned) < 1e-4f, "turned " + (q * probe) + ", not by " + degrees);
        }

        [Theory]
        [InlineData(Axis.X, 6, 2)]
        [InlineData(Axis.Y, 6, 4)]
        [InlineData(Axis.Z, 5, 3)]
        public void TurnsTheCylinderAboutItsAxisAlone(Axis axis, int chambers, int chamber)
        {
            SingleActionCylinderAxis revolver = Scenes.CylinderAxisRevolver(axis, chambers);
            revolver.Awake();
            // With 6 chambers and chamber 2, the expected turn is 2 * 360 / 6 = 120 degrees.
            revolver.SetChamberAndRotate(chamber);
            Assert.Equal(chamber, revolver.CurChamber);
            AssertTurned(revolver, axis, chamber * 360f / chambers);

            // A full cock advances one chamber. For the 6-chamber case this moves from 120 to 180
            // degrees.
            revolver.CustomCockHammer(1f);
            Assert.Equal(chamber + 1, revolver.CurChamber);
            AssertTurned(revolver, axis, (chamber + 1) * 360f / chambers);
        }
    }
}
