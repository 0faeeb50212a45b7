/*
 * Lets the player choose how many units of one type to create on a tile, then sends one create
 * command for that amount. OnPush reads the resources, tile and unit type from its arguments,
 * subscribes to the popup's confirm and close events, and computes the slider maximum. OnPop
 * removes those subscriptions. UpdateView reads _gameInfo, which OnInitDependencies sets.
 */
using System;
using UnityEngine;

namespace Garrolor.Game
{
    public class CreateUnitAmountSubstate : GarrolorSubstate<CreateUnitAmountBehaviour>
	{
		private IGameResources _gameResources;
		private IGameCommands _gameCommands;
		private GameInfo _gameInfo;
		private TileInfo _tile;
		private UnitTypeId _unitType;

		protected override void OnPush(object[] args)
		{
			base.OnPush(args);

			ParseArguments(args);
			SubscribeForEvents();
			UpdateView();
		}

	    protected override void OnInitDependencies()
	    {
		    base.OnInitDependencies();
		    _gameCommands = ResolveDependency<IGameCommands>();
		    _gameInfo = GameInfo.Instance;
	    }

	    protected override void OnPop()
		{
			base.OnPop();

			UnSubscribeForEvents();
		}

		private void ParseArguments(object[] args)
		{
			foreach (object arg in args)
			{
				if (arg is IGameResources)
				{
					_gameResources = arg as IGameResources;
				}
				else if (arg is TileInfo)
				{
					_tile = arg as TileInfo;
				}
				else if (arg is UnitTypeId)
				{
					_unitType = (UnitTypeId) arg;
				}
			}

			// Arguments are matched by runtime type in any order, and a later argument of the same
			// type overwrites an earlier one. The unit type's default value counts as missing.
			if (_gameResources == null || _tile == null || _unitType == default(UnitTypeId))
			{
				throw new Exception("IGameResources, UnitTypeId and TileInfo are expected as substate arguments.");
			}
		}

		private void SubscribeForEvents()
		{
			SubstateBehaviour.ConfirmedClicked += OnConfirmedClicked;
			SubstateBehaviour.CloseClicked += OnCloseClicked;
		}

		private void UnSubscribeForEvents()
		{
			SubstateBehaviour.ConfirmedClicked -= OnConfirmedClicked;
			SubstateBehaviour.CloseClicked -= OnCloseClicked;
		}

		private void UpdateView()
		{
			int level = _gameInfo.Player.Realm.GetUnitTypeLevel(_unitType);

			Sprite unitPreview = _gameResources.GetUnitPreview(_unitType, level);
			int unitLimitCost = _gameInfo.Rules.GetUnitLimit(_unitType);
			ResourceArray unitSpawnPrice = _gameInfo.Rules.GetUnitSpawnPrice(_unitType, level);

			// Integer division rounds down: a limit of 20, a count of 14 and a limit cost of 4
			// give 6 / 4 = 1 unit.
			int limitMaxAmount = (_gameInfo.RealmStats.Limit - _gameInfo.RealmStats.Count) / unitLimitCost;
			int resourcesMaxAmount = 0;
			var cost = unitSpawnPrice;
			// Counts how many whole multiples of the price the balance still passes IsGreater for.
			// With a price of 100 and a balance of 350, the checks at 100, 200 and 300 pass and
			// the check at 400 stops the loop, giving 3.
			while (_gameInfo.RealmStats.Resources.IsGreater(cost))
			{
				resourcesMaxAmount++;
				cost += unitSpawnPrice;
			}

			// The slider maximum is the tighter of the two bounds, unit limit or resources.
			int amountToDisplay = Mathf.Min(limitMaxAmount, resourcesMaxAmount);

			SubstateBehaviour.SetUnitPreview(unitPreview);
			SubstateBehaviour.SetUnitMaxAmount(amountToDisplay);
			SubstateBehaviour.SetCaption(MessageHelpers.GetUnitLocalizedDescription(_unitType).Name);
		}

		private void OnConfirmedClicked(int amount)
		{
			_gameCommands.Units.CreateUnit(_tile, _unitType, amount);
			// Exits right after the command, so each confirm sends exactly one request.
			Exit();
		}

		private void OnCloseClicked()
		{
			Exit();
		}
	}
}
