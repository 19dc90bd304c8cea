using System.Collections.Generic;
using WelroRix.Singletons;

namespace MM.InputUtils
{
	public enum ControllerMapRuleSet
	{
		LoadingScreen,
	}

	/// <summary>
	/// Keeps the stack of controller map rule sets in force for all players.
	/// </summary>
	public class RewiredControllerManager : MonoBehaviourSingleton<RewiredControllerManager>
	{
		private readonly Stack<ControllerMapRuleSet> m_stackRuleSets = new Stack<ControllerMapRuleSet>();

		public IReadOnlyCollection<ControllerMapRuleSet> ActiveRuleSets => this.m_stackRuleSets;

		private void Awake()
		{
			this.CreateInstance();
		}

		public void PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet _eRuleSet)
		{
			this.m_stackRuleSets.Push(_eRuleSet);
		}

		public void PopControllerMapRuleSetAllPlayers(ControllerMapRuleSet _eRuleSet)
		{
			if (this.m_stackRuleSets.Count > 0 && this.m_stackRuleSets.Peek() == _eRuleSet)
				this.m_stackRuleSets.Pop();
		}
	}
}
