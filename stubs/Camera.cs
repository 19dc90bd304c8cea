// Stand-in for the Unity engine (the host is not rebuilt): a Camera holding only its field of view
// and a perspective world-to-viewport projection (nothing is rendered).
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        // x, y: 0..1 inside the view (0.5, 0.5 at the centre); z: distance in front of the camera
        // along its forward (negative behind). Aspect is Screen.width / Screen.height.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float tanHalf = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            float depth = local.z != 0f ? local.z : 1e-7f;
            return new Vector3(0.5f + 0.5f * local.x / (depth * tanHalf * aspect),
                0.5f + 0.5f * local.y / (depth * tanHalf), local.z);
        }
    }
}
