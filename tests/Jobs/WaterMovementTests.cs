/*
 * Runs WaterMovement frame by frame through StandInPlayerLoop.RunFrame and checks the renderer's
 * texture offset: zero through the first delay, then rising 0.15 per frame, clamped at 1, then
 * restarting.
 */
using UnityEngine;
using Xunit;

namespace Obbenor.Tests.Jobs {
    // WaterMovement: scroll the water texture, after a first delay.
    public class WaterMovementTests {
        [Fact]
        public void OffsetClimbsClampsAtOneAndRestartsWithoutAnotherDelay() {
            GameObject water = new GameObject("Water");
            Renderer renderer = water.AddComponent<Renderer>();
            WaterMovement movement = water.AddComponent<WaterMovement>();
            // constantDelay is at most 0.8, so one one-second frame covers it.
            Assert.InRange(movement.constantDelay, 0.3f, 0.8f);
            movement.speed = 1f;

            StandInPlayerLoop.RunFrame(1f); // the delay
            Assert.Equal(Vector2.zero, renderer.material.mainTextureOffset);
            float last = 0f;
            for(int i = 1; i <= 6; i++) {
                StandInPlayerLoop.RunFrame(1f);
                float offset = renderer.material.mainTextureOffset.y;
                Assert.True(offset > last);
                // Speed 1 with one-second frames adds 0.15 each frame, e.g. the third gives 0.45.
                Assert.Equal(i * 0.15f, offset, 4);
                last = offset;
            }
            StandInPlayerLoop.RunFrame(1f); // 7 * 0.15 passes 1
            // 7 × 0.15 = 1.05, so y clamps to 1 and currentTime resets.
            Assert.Equal(new Vector2(0f, 1f), renderer.material.mainTextureOffset);
            Assert.Equal(0f, movement.currentTime);

            StandInPlayerLoop.RunFrame(1f); // scrolls straight into the next cycle
            // The frame after the reset is 0.15 again, so the delay is not repeated.
            Assert.Equal(0.15f, renderer.material.mainTextureOffset.y, 4);
            Object.DestroyImmediate(water);
        }
    }
}
