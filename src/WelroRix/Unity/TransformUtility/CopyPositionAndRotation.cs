using UnityEngine;

namespace WelroRix.Unity.TransformUtility
{
    /// <summary>
    /// Each LateUpdate copies the position of one target and the rotation of another (or of the
    /// same) onto this transform.
    /// </summary>
    public class CopyPositionAndRotation : MonoBehaviour
    {
        private Transform m_tPositionTarget;
        private Transform m_tRotationTarget;

        public void SetTarget(Transform _tPositionTarget, Transform _tRotationTarget = null)
        {
            this.m_tPositionTarget = _tPositionTarget;
            this.m_tRotationTarget = _tRotationTarget != null ? _tRotationTarget : _tPositionTarget;
        }

        private void LateUpdate()
        {
            if (this.m_tPositionTarget == null)
                return;

            this.transform.SetPositionAndRotation(this.m_tPositionTarget.position, this.m_tRotationTarget.rotation);
        }
    }
}
