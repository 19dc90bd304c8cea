using UnityEngine;

namespace WelroRix.Unity.Gizmos
{
    public static class LBGizmos
    {
        /// <summary>
        /// Draws a circle of line segments in the XZ plane, turned by the rotation.
        /// </summary>
        public static void DrawWireCircle(Vector3 _v3Center, float _fRadius, int _iSegments, Quaternion _qRotation)
        {
            Vector3 v3Last = _v3Center + _qRotation * new Vector3(_fRadius, 0f, 0f);
            for (int iSegment = 1; iSegment <= _iSegments; iSegment++)
            {
                float fAngle = iSegment * 2f * Mathf.PI / _iSegments;
                Vector3 v3Next = _v3Center + _qRotation * new Vector3(Mathf.Cos(fAngle) * _fRadius, 0f, Mathf.Sin(fAngle) * _fRadius);
                UnityEngine.Gizmos.DrawLine(v3Last, v3Next);
                v3Last = v3Next;
            }
        }
    }
}
