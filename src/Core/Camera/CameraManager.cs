/*
 * Moves a rig that holds an orthographic camera. It pans with WASD and screen-edge mouse
 * scrolling, zooms with the scroll wheel, keeps the visible view inside world map limits, and
 * shakes the camera when a CameraShakeEvent arrives. Each LateUpdate runs HandleInput, which
 * changes only the target position and zoom, then MoveRig, which clamps the target and eases the
 * rig toward it, then ZoomCamera, which eases the orthographic size. Panning moves the rig while
 * shaking moves the camera's local position, so the two do not interfere. All easing uses unscaled
 * delta time.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using DG.Tweening;
using Core.Events;
using UI;

namespace Core.Camera
{
    /// <summary>
    /// Keeps one instance in the static Instance property. Awake needs a camera on this object or a
    /// child, because it reads that camera's transform and size at once.
    /// </summary>
    public sealed class CameraManager : MonoBehaviour
    {
        [Header("Movement Settings")]
        [SerializeField] private float moveSpeed = 20f;
        /// <summary>
        /// Lerp factor per second. At 60 fps a value of 10 moves the rig about 0.167 of the
        /// remaining distance each frame.
        /// </summary>
        [SerializeField] private float moveSmoothing = 10f;
        /// <summary>
        /// Width in screen pixels of the border band that starts edge scrolling.
        /// </summary>
        [SerializeField] private float edgeSize = 30f;
        [SerializeField] private bool useEdgeScrolling = true;

        [Header("Zoom Settings")]
        [SerializeField] private float zoomSpeed = 50f;
        [SerializeField] private float zoomSmoothing = 10f;
        /// <summary>
        /// minZoom and maxZoom bound the target zoom only after scroll input; until then the
        /// starting orthographic size is used as is.
        /// </summary>
        [SerializeField] private float minZoom = 5f;
        [SerializeField] private float maxZoom = 20f;

        [Header("Map Boundaries (World Edges)")]
        [SerializeField] private Vector2 mapMinLimit = new(-50f, -50f);
        [SerializeField] private Vector2 mapMaxLimit = new(50f, 50f);

        [Header("References")]
        [SerializeField] private UnityEngine.Camera _cam;

        /// <summary>
        /// Targets that the rig position and the zoom ease toward each frame.
        /// </summary>
        private Vector3 _targetPosition;
        private float _targetZoom;

        // Shake state
        private Tween _activeShakeTween;
        private IEventBinding<CameraShakeEvent> _shakeBinding;
        /// <summary>
        /// Captured once in Awake and restored whenever a shake completes.
        /// </summary>
        private Vector3 _camInitialLocalPos;

        public static CameraManager Instance { get; private set; }

        // ---------------- Unity Lifecycle ----------------

        private void Awake()
        {
            // A duplicate destroys its own GameObject and returns before touching Instance or the
            // camera. Its OnDestroy leaves Instance alone because Instance is not the duplicate.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            if (_cam == null)
            {
                _cam = GetComponentInChildren<UnityEngine.Camera>();
            }

            _camInitialLocalPos = _cam.transform.localPosition;

            // Seeding the targets from the current values keeps the first frame from jumping.
            _targetPosition = transform.position;
            _targetZoom = _cam.orthographicSize;
        }

        private void OnEnable()
        {
            // Binding here and unbinding in OnDisable means a disabled rig ignores shake requests.
            _shakeBinding = EventBus<CameraShakeEvent>.Bind(HandleShake);
        }

        private void OnDisable()
        {
            _shakeBinding?.Unbind();
            _shakeBinding = null;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
            // Kill without completing, so the OnComplete reset does not run during destruction.
            _activeShakeTween?.Kill();
        }

        private void LateUpdate()
        {
            // While gameplay is blocked, both input and easing stop, so the rig freezes partway
            // through a move or zoom.
            if (UnifiedUIController.IsGameplayBlocked)
                return;

            // Run our logic
            if (_cam == null) return;

            HandleInput();
            MoveRig();
            ZoomCamera();
        }

        // ---------------- Camera Logic ----------------

        private void HandleInput()
        {
            // Both a mouse and a keyboard must be present, or neither pan nor zoom works.
            if (Mouse.current == null || Keyboard.current == null) return;

            Vector3 inputDir = Vector3.zero;

            // WASD
            if (Keyboard.current.wKey.isPressed) inputDir.y += 1;
            if (Keyboard.current.sKey.isPressed) inputDir.y -= 1;
            if (Keyboard.current.aKey.isPressed) inputDir.x -= 1;
            if (Keyboard.current.dKey.isPressed) inputDir.x += 1;

            if (useEdgeScrolling)
            {
                Vector2 mousePos = Mouse.current.position.ReadValue();

                // Edge scrolling adds to WASD. Holding W with the mouse at the top gives y = 2,
                // which Normalize reduces to 1, while a zero vector stays zero.
                if (mousePos.x < edgeSize) inputDir.x -= 1;
                if (mousePos.x > Screen.width - edgeSize) inputDir.x += 1;
                if (mousePos.y < edgeSize) inputDir.y -= 1;
                if (mousePos.y > Screen.height - edgeSize) inputDir.y += 1;
            }

            // Normalize so diagonal movement isn't faster
            inputDir.Normalize();

            // Apply translation based on raw delta time (Pan works even if time is paused)
            _targetPosition += inputDir * moveSpeed * Time.unscaledDeltaTime;

            // Scroll Wheel Zoom
            float scrollDelta = Mouse.current.scroll.y.ReadValue();
            if (Mathf.Abs(scrollDelta) > 0.01f)
            {
                // Scroll up (+y) zooms in (decreases size)
                _targetZoom -= Mathf.Sign(scrollDelta) * zoomSpeed * Time.unscaledDeltaTime;
                _targetZoom = Mathf.Clamp(_targetZoom, minZoom, maxZoom);
            }
        }

        private void MoveRig()
        {
            // orthographicSize is half the view height. Half the width is that size × aspect: size
            // 10 at 16:9 gives 17.78, so the rig's x is limited to −32.22..32.22 within ±50.
            float vertExtent = _cam.orthographicSize;
            float horzExtent = _cam.orthographicSize * _cam.aspect;

            float minX = mapMinLimit.x + horzExtent;
            float maxX = mapMaxLimit.x - horzExtent;
            float minY = mapMinLimit.y + vertExtent;
            float maxY = mapMaxLimit.y - vertExtent;

            // Handle cases where the camera is too zoomed out to fit within boundaries
            if (minX > maxX) maxX = minX = (mapMinLimit.x + mapMaxLimit.x) / 2f;
            if (minY > maxY) maxY = minY = (mapMinLimit.y + mapMaxLimit.y) / 2f;

            float constrainedX = Mathf.Clamp(_targetPosition.x, minX, maxX);
            float constrainedY = Mathf.Clamp(_targetPosition.y, minY, maxY);

            // Writing the clamped value back stops the target from building up past the edge while
            // a key is held. The rig keeps its own z.
            _targetPosition = new Vector3(constrainedX, constrainedY, transform.position.z);
            // Lerp clamps t to 1, so a long frame snaps the rig straight to the target.
            transform.position = Vector3.Lerp(
                transform.position,
                _targetPosition,
                moveSmoothing * Time.unscaledDeltaTime
            );
        }

        /// <summary>
        /// Runs after MoveRig, so this frame's bounds were computed from the size before this zoom
        /// step.
        /// </summary>
        private void ZoomCamera()
        {
            // Smooth out zooming
            _cam.orthographicSize = Mathf.Lerp(
                _cam.orthographicSize,
                _targetZoom,
                zoomSmoothing * Time.unscaledDeltaTime
            );
        }

        // ---------------- Shake ----------------

        private void HandleShake(CameraShakeEvent evt)
        {
            // Kill(true) completes the previous shake and runs its OnComplete, which resets the
            // local position before the new shake starts. This keeps offsets from building up.
            _activeShakeTween?.Kill(true);
            _activeShakeTween = _cam.transform
                .DOShakePosition(evt.Duration, evt.Intensity, vibrato: 15, randomness: 90f, snapping: false, fadeOut: true)
                .OnComplete(() => _cam.transform.localPosition = _camInitialLocalPos);
        }

        // ---------------- Gizmos ----------------

        private void OnDrawGizmosSelected()
        {
            // Map boundaries
            Gizmos.color = Color.yellow;
            // Yellow box: the map limits, one unit deep in z.
            Vector3 center = new((mapMinLimit.x + mapMaxLimit.x) / 2f, (mapMinLimit.y + mapMaxLimit.y) / 2f, 0);
            Vector3 size = new(mapMaxLimit.x - mapMinLimit.x, mapMaxLimit.y - mapMinLimit.y, 1);
            Gizmos.DrawWireCube(center, size);

            // Visible Camera Bounds
            if (_cam != null)
            {
                Gizmos.color = Color.cyan;

                // Repeats MoveRig's clamp math to draw, in cyan, the range the rig centre can
                // occupy. Max(0, …) lets the box shrink to a line or a point when the view is
                // pinned.
                float vertExtent = _cam.orthographicSize;
                float horzExtent = _cam.orthographicSize * _cam.aspect;

                float minX = mapMinLimit.x + horzExtent;
                float maxX = mapMaxLimit.x - horzExtent;
                float minY = mapMinLimit.y + vertExtent;
                float maxY = mapMaxLimit.y - vertExtent;

                if (minX > maxX) { minX = (mapMinLimit.x + mapMaxLimit.x) / 2f; maxX = minX; }
                if (minY > maxY) { minY = (mapMinLimit.y + mapMaxLimit.y) / 2f; maxY = minY; }

                Vector3 camCenter = new((minX + maxX) / 2f, (minY + maxY) / 2f, 0);
                Vector3 camSize = new Vector3(Mathf.Max(0, maxX - minX), Mathf.Max(0, maxY - minY), 1);

                Gizmos.DrawWireCube(camCenter, camSize);
            }
        }
    }
}
