/*
 * Tests a break-open revolver held by one hand, with a foregrip held by the other, and a hinge
 * joint between them. The tests change the hand angle and input, advance frames, and read the
 * hinge's spring, limits and body mass. A press on the latch opens the break toward the off hand.
 * Letting go of the gun or the foregrip changes how the hinge is sprung.
 */
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SchofieldTests
    {
        /// <summary>Gun and foregrip held, the off hand 40 degrees below the barrel line.</summary>
        static SchofieldScene Held()
        {
            SchofieldScene s = new SchofieldScene();
            s.Awake();
            s.PutHand(40f);
            s.Frame();
            return s;
        }

        /// <summary>
        /// Sets touchpad input on the foregrip hand, then advances two frames before any checks.
        /// </summary>
        static void PressTouchpad(SchofieldScene s, float y)
        {
            s.Hand.Input.TouchpadPressed = true;
            s.Hand.Input.TouchpadAxes = new Vector2(0f, y);
            s.Frame();
            s.Frame();
        }

        [Fact]
        public void LatchOpensTheBreakTowardTheHandUntilSwungShut()
        {
            SchofieldScene s = Held();
            Assert.False(s.Gun.IsBreakOpen);
            Assert.Equal(0f, s.Hinge.spring.targetPosition);

            PressTouchpad(s, 0.8f);
            Assert.True(s.Gun.IsBreakOpen);
            // While open and held, the hinge uses spring 10 and damper 0, and its target follows
            // the hand angle.
            Assert.Equal(10f, s.Hinge.spring.spring);
            Assert.Equal(0f, s.Hinge.spring.damper);
            Assert.Equal(40f, s.Hinge.spring.targetPosition, 3);
            // A hand at 70 degrees is clamped to a target of 45.
            s.PutHand(70f);
            s.Frame();
            Assert.Equal(45f, s.Hinge.spring.targetPosition);

            // Releasing the latch does not close the break. Swinging the hand back to 0 over two
            // frames shuts it, and the upper limit returns to 0.
            s.Hand.Input.TouchpadPressed = false;
            s.Frame();
            Assert.True(s.Gun.IsBreakOpen);
            s.PutHand(0f);
            s.Frame();
            s.Frame();
            Assert.False(s.Gun.IsBreakOpen);
            Assert.Equal(0f, s.Hinge.limits.max);
        }

        [Fact]
        public void LatchIsTheTouchpadsUpperPartOrBYInStreamlinedMode()
        {
            SchofieldScene s = Held();
            // A y value of 0.05 is not in the touchpad's upper part, so the break stays shut.
            PressTouchpad(s, 0.05f);
            Assert.False(s.Gun.IsBreakOpen);

            s = Held();
            // In streamlined mode a touchpad press is ignored, and only the BY button opens the
            // latch.
            s.Hand.IsInStreamlinedMode = true;
            PressTouchpad(s, 0.8f);
            Assert.False(s.Gun.IsBreakOpen);
            s.Hand.Input.BYButtonPressed = true;
            s.Frame();
            s.Frame();
            Assert.True(s.Gun.IsBreakOpen);
        }

        [Fact]
        public void OpenBreakGoesLimpWithoutTheGunAndGetsItsSpringBackOnRelease()
        {
            SchofieldScene s = Held();
            PressTouchpad(s, 0.8f);
            // Once the gun hand lets go, the hinge goes limp: spring 0, damper 0.1, and the target
            // set to the current 30 degree angle.
            s.Gun.EndInteraction(s.GunHand);
            s.Hinge.angle = 30f;
            s.Frame();
            Assert.Equal(0f, s.Hinge.spring.spring);
            Assert.Equal(0.1f, s.Hinge.spring.damper);
            Assert.Equal(30f, s.Hinge.spring.targetPosition);

            // Releasing the foregrip restores spring 5 and damper 0.5 and aims the hinge at 0.
            s.Foregrip.EndInteraction(s.Hand);
            Assert.Equal(5f, s.Hinge.spring.spring);
            Assert.Equal(0.5f, s.Hinge.spring.damper);
            Assert.Equal(0f, s.Hinge.spring.targetPosition);
        }

        [Fact]
        public void HingeBodyIsLightWhileBothHandsHoldAndPinnedInPlace()
        {
            SchofieldScene s = Held();
            Rigidbody body = s.Hinge.GetComponent<Rigidbody>();
            // With both hands holding, the hinge body weighs 0.001. Dropping the alternate hold
            // raises it to 0.1.
            s.Foregrip.FVRFixedUpdate();
            Assert.Equal(0.001f, body.mass);
            s.Gun.IsAltHeld = false;
            s.Foregrip.FVRFixedUpdate();
            Assert.Equal(0.1f, body.mass);

            Vector3 start = s.Hinge.transform.localPosition;
            // An offset of 0.005 is not snapped back, while 0.02 is reset to the start height.
            s.Hinge.transform.localPosition = start + new Vector3(0f, 0.005f, 0f);
            s.Foregrip.FVRUpdate();
            Assert.NotEqual(start.y, s.Hinge.transform.localPosition.y);
            s.Hinge.transform.localPosition = start + new Vector3(0f, 0.02f, 0f);
            s.Foregrip.FVRUpdate();
            Assert.Equal(start.y, s.Hinge.transform.localPosition.y);

            // After RefreshHinge(null), a fixed update leaves a hand-set mass of 3 unchanged.
            s.Foregrip.RefreshHinge(null);
            body.mass = 3f;
            s.Foregrip.FVRFixedUpdate();
            Assert.Equal(3f, body.mass);
        }
    }
}
