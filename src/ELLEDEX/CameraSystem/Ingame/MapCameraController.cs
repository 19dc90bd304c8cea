using WelroRix.Unity;
using UnityEngine;

namespace ELLEDEX.CameraSystem.Ingame
{
    /// <summary>
    /// Following of ingame camera controller, to display ingame camera position in map world.
    /// Note: Only in use when navigating in map world.
    /// </summary>
    public class MapCameraController : MonoBehaviour
    {
        #region Private Fields

        /// <summary>
        /// Transform to follow
        /// </summary>
        private Transform                           m_tFollowTransform;

        #endregion


        #region MonoBehaviour Methods

        /// <summary>
        /// Subscribing CoreSceneInitializer to InitCameraMapController
        /// </summary>
        private void Awake()
        {
            // Setup waits until the core scene initializer has run, because the CameraController
            // singleton may not exist before then.
            OrderedInitializer<CoreSceneInitializer>.AddInitializedListener( InitCameraMapController );
        }

        /// <summary>
        /// Update position, which alignes with the ingame camera position
        /// </summary>
        private void Update()
        {
            // Nothing moves until initialization has found a CameraController. The follow target
            // also stays null if no instance existed at that time.
            if( m_tFollowTransform == null )
                return;
            
            transform.position = m_tFollowTransform.position;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Initiates the camera transform which is followed and aligns the rotation
        /// </summary>
        private void InitCameraMapController()
        {
            // The ingame controller's yaw is aligned to this map camera before following starts,
            // so both views share one heading. Only the position is copied after that.
            SetCameraControllerRotation();

            m_tFollowTransform = CameraController.Instance?.transform;
        }

        /// <summary>
        /// Aligns rotation Y-rotation of ingame camera controller with the map camera controller rotation
        /// </summary>
        private void SetCameraControllerRotation()
        {
            CameraController.Instance?.SetCameraControllerRotation( transform.eulerAngles.y );
        }

        #endregion
    }
}
