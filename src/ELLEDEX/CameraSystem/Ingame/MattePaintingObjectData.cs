/*
 * Holds an inspector-assigned background object and its renderer, plus runtime caches of its local
 * position and material that Unity does not serialize.
 */
using System;
using UnityEngine;

namespace ELLEDEX.CameraSystem.Ingame
{
    [Serializable] public class MattePaintingObjectData
    {
        [SerializeField] public GameObject m_goBackground = null;
        [SerializeField] public MeshRenderer m_backgroundMeshRenderer = null;

        [NonSerialized] public Vector3 m_v3BackgroundLocalPositionCache = Vector3.zero;
        [NonSerialized] public Material m_matBackgroundCache = null;
    }
}
