/*
 * Drives the map UI layer. Initialize runs the base setup, collects four view components from this
 * GameObject and, if the player's realm has an active shield buff, passes it to the HUD. Each
 * frame factory clones a serialized prefab, parents it under the MapUi layer root with this
 * controller and an anchor, and returns it through an interface. Reward loot is shown as one frame
 * per non-zero rating, XP and resource entry, staggered in time. HUD-bound loot gets precomputed
 * delays, while map loot is spawned by a coroutine that waits between frames. The view properties
 * return null until Initialize has run.
 */
using System.Collections;
using UI;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Foundation.Unity;
using PrineFen.Foundation.Unity;
using Foundation.Tutorial;
using PrineFen.Foundation;
using GameLogic;
using Controllers;

namespace Garrolor.Game
{
	/// <summary>Game UI controller.</summary>
	public class GameUiController : BaseUiController, IGameUi_Frames, IGameUi
	{
		/// <summary>
		/// The frame fields hold prefab templates that are only cloned with Instantiate and never
		/// shown themselves. The HUD and compass are handed out as they are.
		/// </summary>
		[SerializeField]
		[Header("Controls")]
		GameHud _gameHud;

		[SerializeField]
		CompassControl _compassControl;

		[Header("Frames")]
		[SerializeField]
		GameSimpleTextFrame _textFrame;

		[SerializeField]
		GameUnitGroupFrame _unitGroupFrame;

		[SerializeField]
		GameStrongholdTileFrame _strongholdFrame;

		[SerializeField]
		GameLootFrame _lootFrame;

		[SerializeField]
		GameBuildingFrame _buildingFrame;

		[SerializeField]
		GameAutoBattleFrame _autoBattleFrame;

		[SerializeField]
		GameBattleLootFrame _battleLootFrame;

		[SerializeField]
		GameDissapearTextFrame _dissapearTextFrame;
		
		[SerializeField]
		GameRealmBuffFrame _realmBuffFrame;
		
		/// <summary>
		/// These are filled only by GetComponent in Initialize, so the components must sit on the
		/// same GameObject as this controller. Any that are missing stay null.
		/// </summary>
		GameUiController_TileView _tileViewController;
		GameUiController_MapView _mapViewController;
		GameUiController_UnitView _unitViewController;
		GameUiController_SubtileView _subtileViewController;

		#region Public definition

		public void Initialize (GameUiInitData initData)
		{
			Initialize(initData.MainCamera, initData.SharedUi);

			_tileViewController = GetComponent<GameUiController_TileView>();
			_mapViewController = GetComponent<GameUiController_MapView>();
			_unitViewController = GetComponent<GameUiController_UnitView>();
			_subtileViewController = GetComponent<GameUiController_SubtileView>();
			
			RealmBuffInfo activeBuff;
			// Only the shield buff is looked up. When it is absent, the HUD is left untouched.
			if (initData.Player.Realm.TryGetBuff(RealmBuffId.Shield, out activeBuff))
			{
				_gameHud.SetRealmShieldBuffInfo(activeBuff);
			}
		}

		#region ISharedGameUi

		public IGameUi_TileView TileView
		{
			get
			{
				return _tileViewController;
			}
		}

		public IGameUi_MapView MapView
		{
			get
			{
				return _mapViewController;
			}
		}

		public IGameUi_UnitView UnitView
		{
			get
			{
				return _unitViewController;
			}
		}
		
		public IGameUi_Subtile SubtileView
		{
			get
			{
				return _subtileViewController;
			}
		}

		public ICompassControl Compass
		{
			get
			{
				return _compassControl;
			}
		}

		public IGameUi_Hud Hud
		{
			get
			{
				return _gameHud;
			}
		}

		/// <summary>
		/// Returns this object itself, because the controller implements IGameUi_Frames directly.
		/// </summary>
		public IGameUi_Frames MapFrames
		{
			get
			{
				return this;
			}
		}
		
		#endregion


		/// <summary>
		/// The getter asks the base class for the layer state, while the setter toggles the MapUi
		/// layer root's GameObject active state.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return IsLayerEnabled (UiLayerId.MapUi);
			}
			set
			{
				GetLayerRoot (UiLayerId.MapUi).gameObject.SetActive (value);
			}
		}
		
		[Tutorial]
		public Button FirstBattleFrameButton
		{
			get
			{
				// Only direct children of the MapUi root are scanned. The Button of the first
				// auto-battle frame found is returned, or null if no such frame exists.
				var frames = GetLayerRoot (UiLayerId.MapUi);
				var framesCount = frames.childCount;
				for(int i = 0; i < framesCount; ++i)
				{
					var frame = frames.GetChild(i).GetComponent<GameAutoBattleFrame>();
					if (frame != null)
					{
						return frame.gameObject.GetComponentInChildren<Button>();
					}
				}
				
				return null;
			}
		}
		#endregion


		#region IGameUi_Frames

		public IUnityUiFrameCapital CreateCapitalTileMenuFrame (IUserInfo user, PrineFen.Foundation.IReadOnlyList<Sprite> emblems, Transform anchor, float buildingRoofOffsetY)
		{
			// Every factory below follows this clone-then-Initialize pattern. The caller owns the
			// returned frame.
			var frame = GameObject.Instantiate (_strongholdFrame);
			frame.Initialize (this, GetLayerRoot (UiLayerId.MapUi), anchor, user, emblems, buildingRoofOffsetY);
			return frame;
		}

		public IUiSimpleTextFrame CreateSimpleTextFrame (Transform anchor, Vector3 offset)
		{
			var frame = GameObject.Instantiate (_textFrame);
			frame.Initialize (this, GetLayerRoot (UiLayerId.MapUi), anchor, offset);
			return frame;
		}


		public IUiUnitGroupFrame CreateUnitGroupFrame (Transform anchor)
		{
			var frame = GameObject.Instantiate (_unitGroupFrame);
			frame.Initialize (this, GetLayerRoot (UiLayerId.MapUi), anchor);
			return frame;
		}

		public IUiSimpleTextFrame CreateDissapearTextFrame(Transform anchor, string text, Color color)
		{
			var frame = GameObject.Instantiate(_dissapearTextFrame);
			frame.Initialize(this, GetLayerRoot(UiLayerId.MapUi), anchor, text, color);
			return frame;
		}
		
		public void ShowDissapearTextFrame(Transform anchor, string text, Color color)
		{
			// Unlike CreateDissapearTextFrame, this returns nothing and creates no frame when
			// CanShowFrame rejects the anchor.
			if (GameDissapearTextFrame.CanShowFrame(anchor))
			{
				var frame = GameObject.Instantiate(_dissapearTextFrame);
				frame.Initialize(this, GetLayerRoot(UiLayerId.MapUi), anchor, text, color);
			}
		}

		public IUiBuildingFrame CreateBuildingTaskProgressFrame (Transform anchor, float offsetY)
		{
			var frame = GameObject.Instantiate (_buildingFrame);
			frame.Initialize (this, GetLayerRoot (UiLayerId.MapUi), anchor, offsetY);
			return frame;
		}

		public IUnityUiFrame CreateAutoBattleUiFrame (UnitBattle unitBattle, Transform anchor, Transform secondAnchor)
		{
			var frame = GameObject.Instantiate (_autoBattleFrame);
			frame.Initialize (this, GetLayerRoot (UiLayerId.MapUi), anchor, secondAnchor, unitBattle);
			return frame;
		}
		
		public IUiRealmBuffFrame CreateRealmBuffFrame(RealmBuffInfo buffInfo, Transform anchor)
		{
			var frame = GameObject.Instantiate(_realmBuffFrame);
			frame.Initialize(this, GetLayerRoot(UiLayerId.MapUi), anchor, buffInfo);
			return frame;
		}
	
		public void CreateLootToHud (Transform anchor, IGameResources gameResources, RewardInfo rewards)
		{
			// Nothing is spawned while this component or its GameObject is inactive, so those
			// rewards get no animation.
			if (!isActiveAndEnabled)
				return;

			// Each created frame starts half a loot duration after the previous one. With Duration
			// 2, zero rating, some XP and two resources, the delays are 0, 1 and 2. cascadeId only
			// advances when a frame is made, so skipped entries leave no gap.
			float cascadeDuration = _lootFrame.Duration * 0.5f;
			int cascadeId = 0;

			if (rewards.Rating > 0)
				CreateLootToHudFrame (anchor, _gameHud.RatingCounter, gameResources.RatingIcon, rewards.Rating, cascadeDuration * (cascadeId++));

			if (rewards.Xp > 0)
				CreateLootToHudFrame (anchor, _gameHud.XpCounter, gameResources.XpIcon, rewards.Xp, cascadeDuration * (cascadeId++));

			for (int i = 0; i < rewards.Resources.Count; i++)
			{
				var resource = rewards.Resources [i];
				var resType = resource.Type;
				// Resources go to the storage counter by default. Hexacoins and Hexanite fly to
				// their own counters instead.
				var hudTarget = _gameHud.StorageCounter;
				if (resType == ResourceTypeId.Hexacoins)
					hudTarget = _gameHud.HexacoinsCounter;
				else if (resType == ResourceTypeId.Hexanite)
					hudTarget = _gameHud.HexaniteCounter;

				CreateLootToHudFrame (anchor, hudTarget, gameResources.GetResourceIcon(resType), resource.Value, cascadeDuration * (cascadeId++));
			}
		}

		public void CreateLootOnMap (Transform anchor, IGameResources gameResources, RewardInfo rewards)
		{
			// The null comparison uses Unity's destroyed-object check. StartCoroutine needs an
			// active GameObject, so an inactive UI shows no map loot at all.
			if (this != null && this.gameObject.activeInHierarchy)
				StartCoroutine (PlayLootonMapAnimation (anchor, gameResources, rewards));
		}

		#endregion


		IUiLootFrame CreateLootToHudFrame (Transform anchor, Transform hudTarget, Sprite resourceImage, int count, float delay)
		{
			var frame = GameObject.Instantiate (_lootFrame);
			frame.Initialize (this, GetLayerRoot (UiLayerId.MapUi), anchor, hudTarget, resourceImage, count, delay);
			return frame;
		}

		IUiLootFrame CreateLootToMapFrame (Transform anchor, Sprite resourceImage, int lootCount)
		{
			var frame = GameObject.Instantiate (_battleLootFrame);
			frame.Initialize (this, GetLayerRoot (UiLayerId.MapUi), anchor, resourceImage, lootCount);
			return frame;
		}

		IEnumerator PlayLootonMapAnimation (Transform anchor, IGameResources gameResources, RewardInfo rewards)
		{
			// A single wait object is reused for every step. Waiting half the battle loot duration
			// lets consecutive frames overlap, and a wait also follows the last frame.
			var wait = new WaitForSeconds (_battleLootFrame.Duration * 0.5f);
			if (rewards.Rating > 0)
			{
				CreateLootToMapFrame (anchor, gameResources.RatingIcon, rewards.Rating);
				yield return wait;
			}
			if (rewards.Xp > 0)
			{
				CreateLootToMapFrame (anchor, gameResources.XpIcon, rewards.Xp);
				yield return wait;
			}

			for (int i = 0; i < rewards.Resources.Count; i++)
			{
				var resource = rewards.Resources [i];
				var resType = resource.Type;
				// Unlike the HUD path, every resource entry spawns a frame, even one whose Value
				// is zero.
				CreateLootToMapFrame (anchor, gameResources.GetResourceIcon(resType), resource.Value);
				yield return wait;
			}
		}
	}
}
