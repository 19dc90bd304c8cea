using System;

namespace MM.Entities
{
	/// <summary>
	/// Base of the events sent through UnityEventManager&lt;EntityEvent&gt;.
	/// </summary>
	public abstract class EntityEvent
	{
		public Entity m_entitySender;
	}

	public class EntitySpawnedEvent : EntityEvent
	{
	}

	public class EntityDestroyedEvent : EntityEvent
	{
	}

	/// <summary>
	/// Base of the player actions sent through UnityEventManager&lt;PlayerEntityEvent&gt;.
	/// </summary>
	public abstract class PlayerEntityEvent
	{
	}

	public class PlayerToggleWandEvent : PlayerEntityEvent
	{
		public bool m_bWandActive;
	}

	public class PlayerToggleZoomEvent : PlayerEntityEvent
	{
	}

	[Serializable]
	public class TargetingData
	{
		public bool bIsAiming;
		public bool bHardLock;
		public Entity CurrentTarget;
	}

	public class PlayerTargetingDataChangedEvent : PlayerEntityEvent
	{
		public int m_iRePlayer;
		public TargetingData m_targetingData = new TargetingData();
	}
}
