using System;
using WelroRix.Unity.EventManager;
using UnityEngine;

namespace MM.Entities
{
	[Serializable]
	public class EntityCursor
	{
		/// <summary>
		/// The cursor's visual, where the entity aims.
		/// </summary>
		public Transform tVisual;
		public Entity CurrentSnapTargetEntity;
	}

	[Serializable]
	public class EntityDataSheet
	{
		public bool bCameraAutoFollow;
	}

	/// <summary>
	/// A character or object of the game world. Announces itself on UnityEventManager&lt;EntityEvent&gt;
	/// when it enters play and when it is destroyed.
	/// </summary>
	public class Entity : MonoBehaviour
	{
		public Transform tVisualCenterAnchor;
		public EntityCursor EntityCursor;
		public EntityDataSheet DataSheet;
		public bool bDefeated;

		private void Start()
		{
			UnityEventManager<EntityEvent>.Instance?.TriggerEvent(new EntitySpawnedEvent { m_entitySender = this });
		}

		private void OnDestroy()
		{
			UnityEventManager<EntityEvent>.Instance?.TriggerEvent(new EntityDestroyedEvent { m_entitySender = this });
		}
	}
}
