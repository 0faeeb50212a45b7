/*
 * Turns its object every frame to face the same way as a camera: the assigned one, or Camera.main
 * when none is set.
 */
using UnityEngine;

namespace Garrolor.Game
{
    public class BillboardsBehaviour : MonoBehaviour
    {
        public Camera _camera;

        // Follow the camera
        private void Update()
        {
            var targetCamera = (_camera == null) ? Camera.main : _camera;

            transform.LookAt(
                transform.position + targetCamera.transform.rotation * Vector3.forward,
                targetCamera.transform.rotation * Vector3.up);
        }
    }
}
