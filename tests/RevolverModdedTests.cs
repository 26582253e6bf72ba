/*
 * Tests the ejector rod and the barrel grip of a modified revolver in an ejector scene whose six
 * chambers are all loaded at the start.
 */
using System.Linq;
using Example;
using FistVR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class RevolverModdedTests
    {
        /// <summary>
        /// Maps each chamber to whether it is full, in cylinder order, so one array comparison
        /// checks them all.
        /// </summary>
        static bool[] Loaded(EjectorScene s)
        {
            return s.Revolver.Cylinder.Chambers.Select(c => c.IsFull).ToArray();
        }

        [Fact]
        public void RodEmptiesTheChamberUnderIt()
        {
            EjectorScene s = new EjectorScene();
            s.Awake();
            // The rod acts on the current chamber, so index 2 is the one expected to empty.
            s.Revolver.CurChamber = 2;
            s.Rod.SimpleInteraction(new FVRViveHand());
            Assert.Equal(new[] { true, true, false, true, true, true }, Loaded(s));
            // A second press finds chamber 2 already empty and leaves the other chambers alone.
            s.Rod.SimpleInteraction(new FVRViveHand());
            Assert.Equal(new[] { true, true, false, true, true, true }, Loaded(s));
        }

        [Fact]
        public void RodWithNoRevolverDoesNothing()
        {
            EjectorScene s = new EjectorScene();
            // The revolver is removed before Awake. The press must throw nothing and leave every
            // chamber full.
            s.Rod.Revolver = null;
            s.Awake();
            s.Rod.SimpleInteraction(new FVRViveHand());
            Assert.All(Loaded(s), Assert.True);
        }

        [Fact]
        public void BarrelGripTakesItsParentRevolverUnlessOneIsSet()
        {
            EjectorScene s = new EjectorScene();
            s.Awake();
            // On Awake the grip takes the revolver it sits under as its primary object.
            Assert.Same(s.Revolver, s.Grip.PrimaryObject);

            s = new EjectorScene();
            FVRPhysicalObject other = new GameObject("Other").AddComponent<FVRPhysicalObject>();
            // A primary object set before Awake is kept in place of the parent revolver.
            s.Grip.PrimaryObject = other;
            s.Awake();
            Assert.Same(other, s.Grip.PrimaryObject);
        }
    }
}
