/*
 * Shakes the attached object by offsetting its local position each frame from a list of timed
 * shakes. Shake adds an entry stamped with the current time. Update sums the decaying magnitude of
 * every entry, applies a random offset scaled per axis, drops entries past their duration and
 * recentres the object once none remain. A static pause flag, set from the game state's pause
 * event, freezes this work. A damage event from the entity effects adds the inspector-set damage
 * shake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ELLEDEX.Entities.SubComponents;
using MM.GameState;

namespace WelroRix.Unity
{
    public class CameraShake : MonoBehaviour
    {
        // *******************
        // -= Inspector Var =-
        // -------------------

        #region INSPECTOR VAR

        [SerializeField] private CameraShakeData m_playerTakeDamageCamShakeData = null;

        #endregion

        // *************************
        // -= Construct & Destruct =-
        // -------------------------

        #region CONSTRUCTORS & DESTRUCTORS

        #endregion

        // ****************
        // -= Properties =-
        // ----------------

        #region PROPERTIES

        public CameraShakeData PlayerTakeDamageCamShakeData => m_playerTakeDamageCamShakeData;

        #endregion

        // **************
        // -= Unity M =-
        // ------------

        #region UNITY

        private List<(CameraShakeData shakeData, float fStartTime)> m_liActiveShakes = new List<(CameraShakeData shakeData, float fStartTime)>();
        public static CameraShake Instance { get; private set; }

        private void Awake()
        {
            // A newer instance wins: the whole GameObject of the previous instance is destroyed
            // before the static reference is replaced.
            if (Instance != null)
            {
                Debug.LogError("CameraShake Instance already exists! Destroying...", this);
                Destroy(Instance.gameObject);
            }

            Instance = this;
            
            GameStateManager.GamePauseStateChangedEvent += OnGamePauseStateChanged; 
            EntityFXComponent.s_onPlayerCameraShakeEvent += PlayerTakeDamageCameraShake;
        }

        private void OnDestroy()
        {
            // Unsubscribing matters because otherwise the static events would keep calling into a
            // destroyed instance.
            GameStateManager.GamePauseStateChangedEvent -= OnGamePauseStateChanged; 
            EntityFXComponent.s_onPlayerCameraShakeEvent -= PlayerTakeDamageCameraShake;
        }

        /// <summary>
        /// Static, so it is shared by every instance and keeps its value until the next pause
        /// change.
        /// </summary>
        public static bool bDisabled;
        private void OnGamePauseStateChanged(bool _bPaused)
        {
            bDisabled = _bPaused;
        }

        private void OnDisable()
        {
            ResetPosition();
        }

        private void Update()
        {
            // While paused, the object keeps whatever offset it last had, because no reset happens
            // on this path.
            if (bDisabled || m_liActiveShakes.Count == 0)
                return;

            ShakeCamera();
            RemoveExpiredShakes();

            if (m_liActiveShakes.Count == 0)
                ResetPosition();
        }

        private void TestShake(float fDuration, Vector3 v3Magnitude, AnimationCurve curveMagnitudeFallof)
        {
            Shake(new CameraShakeData(fDuration, v3Magnitude, curveMagnitudeFallof));
        }
        
        private void PlayerTakeDamageCameraShake()
        {
            Shake(m_playerTakeDamageCamShakeData);
        }

        #endregion

        // ***************
        // -= Accessor =-
        // -------------

        #region ACCESSORS

        #endregion

        // *****************
        // -= Public API =-
        // ---------------

        #region PUBLIC

        public void Shake(CameraShakeData _shakeData)
        {
            // Entries are never merged, so raising the same data twice stacks two shakes.
            m_liActiveShakes.Add((_shakeData, Time.time));
        }

        #endregion

        // ******************
        // -= Private API =-
        // ----------------

        #region PRIVATE

        private void ShakeCamera()
        {
            Vector3 v3Force = Vector3.zero;
            
            for (int i = 0; i < m_liActiveShakes.Count; i++)
            {
                // Magnitudes add up, so two overlapping shakes each at (0.1, 0.1, 0) give a
                // combined force of (0.2, 0.2, 0).
                v3Force += m_liActiveShakes[i].shakeData.v3GetMagnitude(Time.time - m_liActiveShakes[i].fStartTime);
            }

            Vector3 v3RandomInsideUnitSphere = UnityEngine.Random.insideUnitSphere;
            // Each axis of a point inside the unit sphere is scaled separately, so the offset on
            // any axis never exceeds that axis of the force.
            transform.localPosition = new Vector3(v3RandomInsideUnitSphere.x * v3Force.x, v3RandomInsideUnitSphere.y * v3Force.y, v3RandomInsideUnitSphere.z * v3Force.z);
        }

        private void RemoveExpiredShakes()
        {
            // Walking backwards keeps RemoveAt from shifting entries that have not been checked
            // yet.
            for (int i = m_liActiveShakes.Count - 1; i >= 0; i--)
            {
                if (Time.time - m_liActiveShakes[i].fStartTime >= m_liActiveShakes[i].shakeData.fDuration)
                    m_liActiveShakes.RemoveAt(i);
            }
        }

        private void ResetPosition()
        {
            transform.localPosition = Vector3.zero;
        }

        #endregion
    }
}
