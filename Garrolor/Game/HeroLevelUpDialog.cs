/*
 * Popup state for a hero level-up. OnInitDependencies takes the shared GameInfo, and OnPush picks
 * a PushParams with the hero type and level from its arguments. OnLevelLoaded then fetches
 * HeroLevelUpBehaviour from the loaded content before calling InitializeView.
 */
using GameLogic;
using Garrolor.Common;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	/// <summary>
	/// Represent levelup dialog for hero's happy events. 
	/// </summary>
	public partial class HeroLevelUpDialog : GarrolorState
	{
		private GameInfo _gameInfo;
		private PushParams _pushParams;
		private HeroLevelUpBehaviour _stateBehaviour;

		/// <summary>
		/// Fixed display order of the battle stats: power, life points, then recovery per hour.
		/// </summary>
		private static readonly BattleStatId[] _characteristicInOrder = new[]
		{
			BattleStatId.Power, BattleStatId.LifePoint, BattleStatId.RecoveryPerHour
		};

		public override StatePresentationModeId PresentationMode { get { return StatePresentationModeId.Popup; } }
		public override string Name { get { return "HeroLevelUpDialog"; } }

		protected override void OnPush(params object[] args)
		{
			base.OnPush(args);
			foreach (var arg in args)
			{
				if (arg is PushParams)
					_pushParams = arg as PushParams;
			}
			if (_gameInfo == null)
				throw new System.Exception("HeroLevelUpDialog.PushParams is expected as state argument");
		}
		protected override void OnLevelLoaded()
		{
			base.OnLevelLoaded();
			_stateBehaviour = ContentManager.GetComponent<HeroLevelUpBehaviour>();
			InitializeView();
		}
		protected override void OnInitDependencies()
		{
			base.OnInitDependencies();
			_gameInfo = GameInfo.Instance;
		}

		/// <summary>
		/// Argument for OnPush naming the hero type and the level reached.
		/// </summary>
		public class PushParams
		{
			public HeroTypeId HeroType;
			public int Level;
		}
	}
}
