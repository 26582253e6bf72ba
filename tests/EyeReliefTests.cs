/*
 * Drives an eye-relief component in a simulated scene and checks its public state. It covers the
 * cap on the correction, the conditions that stop it, the shoulder engage and release band, the
 * fade when the head turns, the freeze under recoil, and how a scope is chosen. Most tests first
 * settle the scene by running two seconds of simulated time after Awake.
 */
using Example;
using FistVR;
using UnityEngine;
using Xunit;

// The engine's clock and the game's manager are static, as in the game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class EyeReliefTests
    {
        /// <summary>
        /// Builds the scene with 0.05, sets the cap before Awake, then runs two seconds so the
        /// correction can converge.
        /// </summary>
        static EyeReliefScene Settled(float maxShorten = 0.25f)
        {
            EyeReliefScene s = new EyeReliefScene(0.05f);
            s.Relief.MaxShorten = maxShorten;
            s.Awake();
            s.Run(2f);
            return s;
        }

        /// <summary>
        /// The rest state has three parts: not engaged, zero adjustment, and the stock back at its
        /// recorded rest position to within 1e-6.
        /// </summary>
        static void AssertAtRest(EyeReliefScene s)
        {
            Assert.False(s.Relief.IsEngaged);
            Assert.Equal(0f, s.Relief.CurrentAdjust);
            Assert.True(Vector3.Distance(s.Gun.StockPos.localPosition, s.StockRest) < 1e-6f);
        }

        [Fact]
        public void BringsTheEyeToTheScopesEyePointWithinTheCap()
        {
            EyeReliefScene s = Settled();
            Assert.Equal(0.05f, s.Relief.CurrentAdjust, 3);
            Assert.Equal(0f, s.Relief.CurrentAxialError, 3);
            Assert.True(s.Relief.IsEngaged);

            // With the cap lowered to 0.02, the adjustment that would reach 0.05 is clamped at
            // 0.02.
            Assert.Equal(0.02f, Settled(0.02f).Relief.CurrentAdjust, 4);
        }

        [Theory]
        [InlineData("not held")]
        [InlineData("no alternate grip")]
        [InlineData("flip cap closed")]
        [InlineData("virtual stock off")]
        public void EachGateBringsTheStockBackToRest(string gate)
        {
            EyeReliefScene s = Settled();
            if (gate == "not held") s.Gun.IsHeld = false;
            if (gate == "no alternate grip") s.Gun.AltGrip = null;
            if (gate == "virtual stock off") GM.Options.ControlOptions.UseVirtualStock = false;
            if (gate == "flip cap closed")
            {
                // Found by the periodic controller search.
                PIPScopeController controller = s.Scope.gameObject.AddComponent<PIPScopeController>();
                controller.PScope = s.Scope;
                controller.FlipTransform = s.Scope.transform;
                // A Flipped value of 1 is what this test uses to stand for a closed flip cap.
                controller.Flipped = 1;
            }
            // Two more seconds give the stock time to return after the condition is removed.
            s.Run(2f);
            AssertAtRest(s);
        }

        [Fact]
        public void ShoulderLatchHoldsBetweenEngageAndReleaseDistances()
        {
            EyeReliefScene s = Settled();
            // A stock distance of 0.3 keeps an existing engagement.
            s.Gun.StockDist = 0.3f;
            s.Run(0.5f);
            Assert.True(s.Relief.IsEngaged);

            // At 0.4 the latch releases and the stock returns to rest.
            s.Gun.StockDist = 0.4f;
            s.Run(1f);
            AssertAtRest(s);

            // Going back to 0.3 does not engage again, so 0.3 lies between the engage and release
            // distances.
            s.Gun.StockDist = 0.3f;
            s.Run(0.5f);
            AssertAtRest(s);
        }

        [Fact]
        public void HeadTurnedPastTheAimLimitFadesTheCorrection()
        {
            EyeReliefScene s = Settled();
            // Turning the head 35 degrees puts it past the aim limit. The fade settles at 0.5,
            // which halves the 0.05 correction to 0.025.
            s.TurnHead(35f);
            s.Run(1f);
            Assert.False(s.Relief.IsEngaged);
            Assert.Equal(0.5f, s.Relief.CurrentFade, 2);
            Assert.Equal(0.025f, s.Relief.CurrentAdjust, 3);
        }

        [Fact]
        public void RecoilKickFreezesTheCorrectionUntilItSettles()
        {
            EyeReliefScene s = new EyeReliefScene(0.05f);
            s.Awake();
            // A short 0.06 second run leaves the adjustment only partly converged, so the freeze
            // shows as an unchanged value.
            s.Run(0.06f);
            float before = s.Relief.CurrentAdjust;
            s.Gun.m_recoilLinearZ = 0.01f;
            s.Run(0.3f);
            Assert.Equal(before, s.Relief.CurrentAdjust);

            s.Gun.m_recoilLinearZ = 0f;
            // Once the recoil is zero again, one second is enough to finish converging to 0.05.
            s.Run(1f);
            Assert.Equal(0.05f, s.Relief.CurrentAdjust, 3);
        }

        [Fact]
        public void OnDisablePutsTheStockBack()
        {
            EyeReliefScene s = Settled();
            s.Relief.OnDisable();
            AssertAtRest(s);
        }

        [Fact]
        public void AutoPickSkipsDecorativeScopesAndPrefersAnActiveOne()
        {
            EyeReliefScene s = new EyeReliefScene(0.05f);
            // The scene's own scope is deactivated, so the picker must choose between the two
            // added scopes. The decorative one is skipped even though it has an eye relief value
            // set.
            s.Scope.gameObject.SetActive(false);
            PIPScope decorative = Scenes.Child(s.Gun.transform, "Decorative", Vector3.zero).gameObject.AddComponent<PIPScope>();
            decorative.isDecorative = true;
            decorative.eyeReliefOcular = 0.08f;
            PIPScope active = Scenes.Child(s.Gun.transform, "Active", Vector3.zero).gameObject.AddComponent<PIPScope>();
            s.Awake();
            s.Run(0.02f);
            Assert.Same(active, s.Relief.Scope);
        }

        [Theory]
        [InlineData(false, false, false)]
        [InlineData(true, false, true)]
        [InlineData(false, true, true)]
        public void ScopeOutsideTheFirearmNeedsAnOverridingController(bool overrideFireArm, bool overrideMuzzle, bool kept)
        {
            EyeReliefScene s = new EyeReliefScene(0.05f);
            PIPScope outside = new GameObject("OtherScope").AddComponent<PIPScope>();
            PIPScopeController controller = outside.gameObject.AddComponent<PIPScopeController>();
            controller.PScope = outside;
            if (overrideFireArm) controller.OverrideFireArm = s.Gun;
            if (overrideMuzzle) controller.OverrideMuzzle = s.Gun.transform;
            s.Relief.Scope = outside;
            s.Relief.ScopeController = controller;
            s.Awake();
            s.Run(0.02f);
            Assert.Equal(kept ? outside : null, s.Relief.Scope);
        }
    }
}
