/*
 * Checks that the camera viewport is narrowed and centred on a screen wider than the game, left
 * whole in portrait, and that the bounce arrow moves on a fixed cycle.
 */
using UnityEngine;
using Xunit;
using Host = Example.Host;

namespace Lannodex.Tests
{
    public class ScreenTests : World
    {
        [Fact]
        public void CameraIsPillarBoxedEvenlyOnAScreenWiderThanTheGame()
        {
            Host.Boot(DataFolder, 1920, 1080);
            Host.Start("bossanims");
            Host.Wait(0.2f);
            Rect wide = Camera.main.rect;
            // At 1920×1080 the width is 0.57333 / 1.7778 ≈ 0.3225 and x is (1 − 0.3225) / 2 ≈
            // 0.3388, which leaves equal bars on both sides.
            Assert.Equal(0.57333f / (1920f / 1080f), wide.width, 4);
            Assert.Equal((1 - wide.width) / 2, wide.x, 4);
            Assert.Equal(1f, wide.height);

            Host.Boot(DataFolder, 1080, 1920);
            Host.Start("bossanims");
            Host.Wait(0.2f);
            Assert.Equal(new Rect(0, 0, 1, 1).ToString(), Camera.main.rect.ToString());
        }

        [Fact]
        public void BounceArrowMovesUpAndBackEveryHalfSecond()
        {
            var arrow = new GameObject("Arrow");
            arrow.transform.position = new Vector3(2, 1, 0);
            arrow.AddComponent<BounceArrow>();
            EngineHost.Step(0.05f);
            // The height goes 1.3, 1.6, back to 1, then 1.3 again: up 1.2 units per second for
            // half a second, then back down at the same rate.
            EngineHost.Run(0.25f, 0.05f);
            Assert.Equal(1.3f, arrow.transform.position.y, 3);
            EngineHost.Run(0.25f, 0.05f);
            Assert.Equal(1.6f, arrow.transform.position.y, 3);
            EngineHost.Run(0.5f, 0.05f);
            Assert.Equal(1f, arrow.transform.position.y, 3);
            EngineHost.Run(0.25f, 0.05f);
            Assert.Equal(1.3f, arrow.transform.position.y, 3);
            Assert.Equal(2f, arrow.transform.position.x);
        }
    }
}
