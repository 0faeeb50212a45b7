/*
 * Shows a bonus chest on one map tile and plays its open-and-collect sequence. OnReset fetches the
 * chest resource from the parent collection's game resources once, parents it under this object,
 * clears the Open animator flag and shows the glow. Collect sets Open, hides the glow and stores
 * the UI and rewards. OnFrameUpdate then polls animator layer 0: it starts the loot-to-HUD effect
 * once the AlmostOpened state is reached, and disposes the chest half a second after the Opened
 * state is reached. Dispose releases the resource and clears the stored rewards and both flags.
 */
using UnityEngine;

using PrineFen.Foundation.Unity;
using Garrolor.Game.Resources;


namespace Garrolor.Game
{
    /// <summary>
    /// Представление бонусного сундука по заданию.
    /// </summary>
    internal class GarrolorMapBonusChest : GarrolorMapObject, IBonusChestObject
    {
        #region Constants

        /// <summary>
        /// Имя состояния бонусного сундука, когда анимация завершилась.
        /// </summary>
        private const string _animationLastState = "Opened";

        /// <summary>
        /// Имя состояния бонусного сундука, когда анимация почти завершилась.
        /// </summary>
        private const string _animationAlmostOpenedState = "AlmostOpened";

        #endregion // Constants



        #region Fields

        /// <summary>
        /// Признак того, что открытие бонуса является открытием (анимация).
        /// </summary>
        private bool _isOpenAnimationPlaying;

        /// <summary>
        /// Признак того, что вывод награды также является анимацией.
        /// </summary>
        private bool _isCollectAnimationPlaying;

        /// <summary>
        /// Таймер уничтожения бонусного сундука.
        /// </summary>
        private float _disposeTimer;

        /// <summary>
        /// Ресурс бонусного сундука.
        /// </summary>
        private IBonusChestResource _bonusChest;

        /// <summary>
        /// Аниматор бонусного сундука.
        /// </summary>
        private Animator _animator;

        /// <summary>
        /// Игровой интерфейс.
        /// </summary>
        private IGameUi_Frames _gameUi;

        /// <summary>
        /// Награда.
        /// </summary>
        private RewardInfo _rewards;

        #endregion // Fields



        #region Properties

        /// <summary>
        /// Получить родительскую коллекцию бонусных сундуков.
        /// </summary>
        protected GarrolorMapBonusChestCollection ParentCollection
        { get { return GetViewManager() as GarrolorMapBonusChestCollection; } }

        #endregion



        #region Methods

        protected override Vector3 GetUnityPosition(Vector2 tilePosition2d)
        {
            // Lifts the chest 0.27 units above the tile plane, and UnityTileHelpers does the
            // tile-to-Unity conversion.
            float yOffset = 0.27f;
            return UnityTileHelpers.Tile2UnityPosition(tilePosition2d, yOffset);
        }

        public override bool IsLocked
        {
            get
            {
                // The chest reports itself locked from Collect until Dispose clears the flag, and
                // only while the object is active and enabled.
                return isActiveAndEnabled && _isOpenAnimationPlaying;
            }
        }
        #endregion // Methods

        protected override void OnReset(object arg)
        {
            base.OnReset(arg);

            // The resource is created only when none is held, so repeated resets of a pooled view
            // reuse the existing chest. Dispose nulls it, so the next reset fetches a fresh one.
            if (_bonusChest == null)
            {
                var gameResources = ParentCollection.GameResources;
                _bonusChest = gameResources.GetResource<IBonusChestResource>(gameResources.GetObjectTypeId(ObjectTypeId.BonusChest));
                _bonusChest.ParentTransform = transform;
                // A zero position relative to the new parent puts the model exactly at this view's
                // own position.
                _bonusChest.Position = Vector3.zero;

                _animator = _bonusChest.Animator;
                _animator.SetBool("Open", false);
                _bonusChest.Glow.SetActive(true);
            }
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
        }

        protected override void OnFrameUpdate()
        {
            base.OnFrameUpdate();

            if (_isOpenAnimationPlaying)
            {
                // Only animator layer 0 is checked. The Opened branch is tested first, so once
                // that state is reached the collect branch is no longer evaluated.
                AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
                if (stateInfo.IsName(_animationLastState))
                {
                    // Time spent in the Opened state adds up across frames. At 60 fps about 30
                    // frames pass before the 0.5 s threshold disposes the chest.
                    _disposeTimer += Time.deltaTime;
                    if (_disposeTimer >= 0.5f)
                    {
                        _disposeTimer = 0.0f;
                        Dispose();
                    }
                }
                else if (!_isCollectAnimationPlaying)
                {
                    // The collect flag is set only by a successful PlayCollectRewardsAnimation,
                    // and it keeps the loot effect from being created again on later frames spent
                    // in the same state.
                    if (stateInfo.IsName(_animationAlmostOpenedState))
                    {
                        PlayCollectRewardsAnimation();
                    }
                }
            }
        }

        public void Collect(IGameUi_Frames gameUi, RewardInfo rewards)
        {
            // A second call while the chest is already opening is ignored, so the first rewards
            // and UI stay in effect.
            if (!_isOpenAnimationPlaying)
            {
                _animator.SetBool("Open", true);
                _isOpenAnimationPlaying = true;
                _bonusChest.Glow.SetActive(false);

                _rewards = rewards;
                _gameUi = gameUi;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (_bonusChest != null)
            {
                _bonusChest.Dispose();
                _bonusChest = null;
            }

            _rewards = null;
            _gameUi = null;

            // Resetting both flags lets a pooled instance start closed and unlocked after its next
            // OnReset.
            _isOpenAnimationPlaying = false;
            _isCollectAnimationPlaying = false;

            base.Dispose(disposing);
        }

        #region PrivateMethods

        /// <summary>
        /// Воспроизвести анимацию добычи награды.
        /// </summary>
        private void PlayCollectRewardsAnimation()
        {
            // If either the rewards or the UI is missing, the flag stays false and the attempt
            // repeats on every frame spent in AlmostOpened.
            if (_rewards != null && _gameUi != null)
            {
                var gameResources = ParentCollection.GameResources;
                _gameUi.CreateLootToHud(transform, gameResources, _rewards);

                _isCollectAnimationPlaying = true;
            }
        }

        #endregion // PrivateMethods
    } // GarrolorMapBonusChest
} // Garrolor.Game
