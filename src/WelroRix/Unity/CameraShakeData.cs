/*
 * Describes one shake as a duration, a per-axis peak magnitude and a falloff curve, and turns
 * elapsed time into the current magnitude.
 */
using System;
using UnityEngine;

namespace WelroRix.Unity
{
    [Serializable] public class CameraShakeData
    {
        /// <summary>
        /// The Min attribute only limits values entered in the inspector; the constructor stores
        /// any duration as given.
        /// </summary>
        [SerializeField, Min(0.001f)] private float m_fDuration = 0.0f;
        [SerializeField] private Vector3 m_v3Magnitude = Vector3.zero;
        [SerializeField] private AnimationCurve m_curveMagnitudeFallof = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 0.0f);

        // *************************
        // -= Construct & Destruct =-
        // -------------------------

        #region CONSTRUCTORS & DESTRUCTORS

        public CameraShakeData() { }

        public CameraShakeData(float fDuration, Vector3 v3Magnitude, AnimationCurve curveMagnitudeFallof)
        {
            m_fDuration = fDuration;
            m_v3Magnitude = v3Magnitude;
            m_curveMagnitudeFallof = curveMagnitudeFallof;
        }

        #endregion

        // **************
        // -= Unity M =-
        // ------------

        #region UNITY

        #endregion

        // ***************
        // -= Accessor =-
        // -------------

        #region ACCESSORS

        public float fDuration
        {
            get { return m_fDuration; }
        }

        #endregion

        // *****************
        // -= Public API =-
        // ---------------

        #region PUBLIC

        public Vector3 v3GetMagnitude(float _fTimeAlive)
        {
            // Elapsed time is divided by the duration, with Epsilon guarding a zero duration, and
            // a curve value of 1 gives full magnitude. With the default linear curve, a magnitude
            // of (0.2, 0.2, 0) over 0.5 seconds gives (0.1, 0.1, 0) at 0.25 seconds.
            return Vector3.Lerp(m_v3Magnitude, Vector3.zero, 1 - m_curveMagnitudeFallof.Evaluate(_fTimeAlive / Mathf.Max(Mathf.Epsilon, m_fDuration)));
        }

        #endregion
    }
}
