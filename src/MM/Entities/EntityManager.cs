using System.Collections.Generic;
using WelroRix.Singletons;

namespace MM.Entities
{
	public class EntityManager : MonoBehaviourSingleton<EntityManager>
	{
		public List<Entity> liActivePlayerEntities { get; } = new List<Entity>();

		private void Awake()
		{
			this.CreateInstance();
		}
	}
}
