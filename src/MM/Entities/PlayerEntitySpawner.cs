using System;
using ELLEDEX;
using MM.Entities.PossessionSystem;
using WelroRix.Unity;
using UnityEngine;

namespace MM.Entities
{
	/// <summary>
	/// Brings the scene's player entities into play once the core scene is initialized: entity i
	/// becomes an active player and the controlled entity of player i.
	/// </summary>
	public class PlayerEntitySpawner : MonoBehaviour
	{
		public static Action<int, Entity> OnPlayerEnititySpawned;

		[SerializeField]
		private Entity[] m_arPlayerEntities = null;

		private void Awake()
		{
			OrderedInitializer<CoreSceneInitializer>.AddInitializedListener(this.SpawnPlayers);
		}

		private void SpawnPlayers()
		{
			for (int iPlayer = 0; iPlayer < this.m_arPlayerEntities.Length; iPlayer++)
			{
				Entity entity = this.m_arPlayerEntities[iPlayer];
				EntityManager.Instance.liActivePlayerEntities.Add(entity);
				EntityPossessionManager.Instance.Possess(iPlayer, entity);
				OnPlayerEnititySpawned?.Invoke(iPlayer, entity);
			}
		}
	}
}
