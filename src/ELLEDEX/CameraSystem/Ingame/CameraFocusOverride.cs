/*
 * Bundles the target, smoothing times and field of view that temporarily steer where the camera
 * focuses and how far it zooms.
 */
using UnityEngine;

namespace ELLEDEX.CameraSystem.Ingame
{
    public struct CameraFocusOverride
    {
        public Transform m_tCameraFocusTarget;
        public float m_fCameraAnchorSmoothTime;
        public float m_fCameraFieldOfView;
        public float m_fZoomSmoothTime;
        
        public bool m_bStopAutomatically;

        public CameraFocusOverride(Transform _tCameraFocusTransform, float _fCameraAnchorSmoothTime, float _fCameraFieldOfView, float _fZoomSmoothTime)
        {
            m_tCameraFocusTarget = _tCameraFocusTransform;
            m_fCameraAnchorSmoothTime = _fCameraAnchorSmoothTime;
            m_fCameraFieldOfView = _fCameraFieldOfView;
            m_fZoomSmoothTime = _fZoomSmoothTime;
            // Only this constructor turns automatic stopping on; a default-constructed value
            // leaves it false and the target null.
            m_bStopAutomatically = true;
        }
    }
}
