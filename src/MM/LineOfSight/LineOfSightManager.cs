using MM.Entities;
using WelroRix.Singletons;
using UnityEngine;

namespace MM.LineOfSight
{
	public class LineOfSightManager : MonoBehaviourSingleton<LineOfSightManager>
	{
		[SerializeField]
		private Camera m_camera;

		private void Awake()
		{
			this.CreateInstance();
		}

		/// <summary>
		/// Whether the entity's visual center lies inside the game camera's view.
		/// </summary>
		public bool bIsLineOfSightObjectOnScreen(Entity _entity)
		{
			Vector3 v3Viewport = this.m_camera.WorldToViewportPoint(_entity.tVisualCenterAnchor.position);
			return v3Viewport.z > 0f && v3Viewport.x >= 0f && v3Viewport.x <= 1f && v3Viewport.y >= 0f && v3Viewport.y <= 1f;
		}
	}
}
