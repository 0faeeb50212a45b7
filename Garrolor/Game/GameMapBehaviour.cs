/*
 * Ties global fog density and the camera's field of view to the main camera's local height,
 * recomputing both at start and whenever that height changes.
 */
namespace Garrolor.Game
{
    using UnityEngine;

    public class GameMapBehaviour : GarrolorBehaviour<GameMapState>
    {
        private const float _minimumCameraY = 2f;

        private const float _maximumCameraY = 6f;

        private const float _minimumCameraFog = 0.2f;

        private const float _maximumCameraFog = 0.03f;

        private const float _minimumCameraFov = 25;

        private const float _maximumCameraFov = 40;

        [SerializeField]
        private Camera _mainCamera;

        /// <summary>
        /// Height at the last recompute; Update compares against it so settings are rewritten only
        /// after vertical movement.
        /// </summary>
        private float _lastCameraY;

        private void Start()
        {
            if (_mainCamera != null)
            {
                UpdateCameraParams(_mainCamera);
                _lastCameraY = _mainCamera.transform.localPosition.y;
            }
        }

        private void Update()
        {
            if (_mainCamera != null)
            {
                var cameraY = _mainCamera.transform.localPosition.y;
                if (cameraY != _lastCameraY)
                {
                    UpdateCameraParams(_mainCamera);
                    _lastCameraY = cameraY;
                }
            }
        }

        private void UpdateCameraParams(Camera mainCamera)
        {
            var clampedYPos = Mathf.Clamp(mainCamera.transform.localPosition.y, _minimumCameraY, _maximumCameraY);
            // Maps height to 0..1; e.g. y=4 gives 0.5, so fog 0.115 and field of view 32.5.
            // Heights outside 2..6 keep the end values.
            var lerpValue = (clampedYPos - _minimumCameraY) / (_maximumCameraY - _minimumCameraY);
            // Fog thins as the camera rises, from 0.2 at y=2 to 0.03 at y=6.
            RenderSettings.fogDensity = Mathf.Lerp(_minimumCameraFog, _maximumCameraFog, lerpValue);
            mainCamera.fieldOfView = Mathf.Lerp(_minimumCameraFov, _maximumCameraFov, lerpValue);
        }
    }
}
