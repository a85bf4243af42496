// Camera: the Game scene's CameraManager panned by keys and the screen edge, zoomed by the wheel and shaken by a
// CameraShakeEvent, then its map and zoom clamps and when it may move.
using Core.Camera;
using Core.Events;
using UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CameraTests : GameTest
    {
        /// <summary>
        /// The rig moves when panning, while shaking moves only the child camera's local position,
        /// so the two are checked apart.
        /// </summary>
        private static Transform Rig => CameraManager.Instance.transform;
        private static Camera Cam => Rig.GetComponentInChildren<Camera>();

        [Fact]
        public void KeysAndTheScreenEdgePanTheWheelZoomsAndAShakeSettlesBack()
        {
            // The seed makes the random shake offsets the same on every run.
            Random.InitState(3);
            StartFight();
            // The position is read a second after the key is let go, so any easing after release
            // is part of the 20.3.
            Run("hold d", "wait 1", "release d", "wait 1");
            At(20.3f, 0f, 0.1f);
            // The screen is 1920 by 1080, so y 1075 is at the top edge: a second there moves the
            // rig 20.3 up, as far as a second of the key did, and moving back to the centre stops
            // it.
            Run("mouse 960 1075", "wait 1", "mouse 960 540", "wait 1");
            Assert.Equal(20.3f, Rig.position.y, 0.1f);

            Run("scroll -1", "scroll -1", "scroll -1", "wait 1");
            Assert.Equal(7.5f, Cam.orthographicSize, 0.01f);

            // By 0.05 s the camera is off its rest position, and by 0.25 s it is back at exactly
            // zero.
            EventBus<CameraShakeEvent>.Raise(new CameraShakeEvent(0.5f, 0.2f));
            Run("wait 0.05");
            Assert.NotEqual(Vector3.zero, Cam.transform.localPosition);
            Run("wait 0.2");
            Assert.Equal(Vector3.zero, Cam.transform.localPosition);
        }

        [Fact]
        public void TheViewStaysInsideTheMapAtEveryZoom()
        {
            StartFight();
            Run("hold d", "hold w", "wait 5");
            // At size 5 and a 16:9 view, half the width is 5 × 16 / 9 ≈ 8.89, so the rig stops at
            // x ≈ 41.11 and y = 45, keeping the view's edges on a map edge at 50.
            At(50 - 5 * 16 / 9f, 45f, 0.01f);

            // Twenty-five notches go past the zoom limit, so the size stops at its maximum, 20.
            for (int i = 0; i < 25; i++) Run("scroll -1");
            Run("wait 2");
            Assert.Equal(20f, Cam.orthographicSize, 0.01f);
            // The wider view pushes the rig back in: half the width is 20 × 16 / 9 ≈ 35.56, giving
            // x ≈ 14.44, and y = 50 − 20 = 30.
            At(50 - 20 * 16 / 9f, 30f, 0.01f);

            for (int i = 0; i < 25; i++) Run("scroll 1");
            Run("wait 2");
            // Zooming back in stops at the minimum size, 5.
            Assert.Equal(5f, Cam.orthographicSize, 0.01f);
        }

        [Fact]
        public void AGameplayLockHoldsTheCameraButAPauseDoesNot()
        {
            StartFight();
            UnifiedUIController.Instance.SetGameplayLock(true);
            Run("hold d", "wait 0.5");
            Assert.Equal(0f, Rig.position.x);

            UnifiedUIController.Instance.SetGameplayLock(false);
            Run("click PauseButton", "wait 0.5");
            Assert.Equal(0f, Time.timeScale);
            // Pausing sets the time scale to zero, yet the rig still moves more than 5 units in
            // half a second, so panning does not use scaled time.
            Assert.True(Rig.position.x > 5f);
        }

        private static void At(float x, float y, float tolerance)
        {
            Assert.Equal(x, Rig.position.x, tolerance);
            Assert.Equal(y, Rig.position.y, tolerance);
        }
    }
}
