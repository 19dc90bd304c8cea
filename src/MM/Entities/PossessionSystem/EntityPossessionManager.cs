using System;
using System.Collections.Generic;
using WelroRix.Singletons;

namespace MM.Entities.PossessionSystem
{
	/// <summary>
	/// The controlled entity of one player.
	/// </summary>
	public class PlayerEntityController
	{
		public Entity CurrentControlledEntity { get; set; }
	}

	/// <summary>
	/// Keeps each player's controller and the entity it controls.
	/// </summary>
	public class EntityPossessionManager : MonoBehaviourSingleton<EntityPossessionManager>
	{
		public static Action OnPlayersTeleportedAfterFixedUpdate;
		public static bool bPlayerTeleportationActive;

		private readonly List<PlayerEntityController> m_liPlayerControllers = new List<PlayerEntityController>();

		private void Awake()
		{
			this.CreateInstance();
		}

		public PlayerEntityController GetPlayerController(int iPlayerId)
		{
			return iPlayerId < this.m_liPlayerControllers.Count ? this.m_liPlayerControllers[iPlayerId] : null;
		}

		public void Possess(int _iPlayerId, Entity _entity)
		{
			while (this.m_liPlayerControllers.Count <= _iPlayerId)
				this.m_liPlayerControllers.Add(new PlayerEntityController());

			this.m_liPlayerControllers[_iPlayerId].CurrentControlledEntity = _entity;
		}

		/// <summary>
		/// Shows or hides the visuals of the controlled player entities.
		/// </summary>
		public void SetPlayerVisualState(bool _bVisible)
		{
			foreach (PlayerEntityController controller in this.m_liPlayerControllers)
			{
				if (controller.CurrentControlledEntity != null)
					controller.CurrentControlledEntity.tVisualCenterAnchor.gameObject.SetActive(_bVisible);
			}
		}
	}
}
