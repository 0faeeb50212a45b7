/*
 * Drives the main HUD. It covers the message and quest badges, the daily bonus marker, the world
 * time text, the resource panel, player level and avatar, the shield timer and the collect-all
 * button. It also exposes the rect transforms of the resource counters through IHudCounters. The
 * class is split into three partial parts: serialized references, the IGameUi_Hud members that
 * push values into child widgets, and the counter getters. The only state it keeps is the
 * collect-all visibility flag; everything else is forwarded to child behaviours or components.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using Foundation;
using Debug = UnityEngine.Debug;

namespace Garrolor.Game
{
    internal partial class GameHud : MonoBehaviour, IGameUi_Hud, IHudCounters
    {
        /// <summary>
        /// The badge object is shown only while the unread count is positive, with the count
        /// written into the matching text.
        /// </summary>
        [Header("IGameUi_Hud")]
        [SerializeField]
        private GameObject _unreadMessageCountGo;

        [SerializeField]
        private Text _unreadMessageCountText;

        /// <summary>
        /// The quest badge works the same way, driven by the current quest progress.
        /// </summary>
        [SerializeField]
        private GameObject _completedQuetstCountGo;

        [SerializeField]
        private Text _completedQuetstCountText;

        [SerializeField]
        private GameObject _daulyBonusMarker;

        [SerializeField]
        private Text _remainingTimeOfWorldText;

        [SerializeField]
        private Slider _worldProgress;

        [SerializeField]
        private HudUiResources _hudResourcesSeter;

        [SerializeField]
        private UserExperienceBehaviour _userXpSetter;

        [SerializeField]
        private Image _playerAvatar;

        [SerializeField]
        private RealmBuffTimeCounter _shiledBuffTimeCounter;

        [SerializeField]
        private Button _collectAllResourcesButton;
        /// <summary>
        /// Records the state the collect-all scale animation was last played toward; it is read
        /// back by IsCollectAllButtonLocked.
        /// </summary>
        private bool _isCollectAllVisible;

        /// <summary>
        /// The counter rect transforms below are returned unchanged through the IHudCounters
        /// properties.
        /// </summary>
        [Header("IHudCounters")]
        [SerializeField]
        private RectTransform _hexacoinsCounter;

        [SerializeField]
        private RectTransform _hexaniteCounter;

        [SerializeField]
        private RectTransform _storageCounter;

        [SerializeField]
        private RectTransform _xpCounter;

        [SerializeField]
        private RectTransform _ratingCounter;
    }

    internal partial class GameHud
    {
        /// <summary>
        /// Setting true plays the button's scale animation from 0 to 1, and setting false plays it
        /// from 1 to 0. The set is ignored, and the flag left unchanged, when the value matches the
        /// current one, when the button has no ScaleUiAnimation, or while that animation reports
        /// IsStarted. A toggle made during playback is therefore dropped, not queued.
        /// </summary>
        public bool IsCollectAllButtonLocked
        {
            get { return _isCollectAllVisible; }
            set
            {
                var animation = _collectAllResourcesButton.gameObject.GetComponent<ScaleUiAnimation>();
                if (value != _isCollectAllVisible && animation != null && !animation.IsStarted)
                {
                    if (value)
                        animation.Initialize(0f, 1f);
                    else
                        animation.Initialize(1f, 0f);

                    animation.Play();
                    _isCollectAllVisible = value;
                }
            }
        }

        public bool IsDailyBonusAvalibaleMarkerVisable
        {
            // Reads activeSelf, the marker's own active flag, so it stays true even while a parent
            // is inactive.
            get { return _daulyBonusMarker.activeSelf; }
            set { _daulyBonusMarker.SetActive(value); }
        }

        public IHudCounters HudCounters
        {
            // The HUD implements IHudCounters itself, so it hands back its own instance.
            get { return this; }
        }

        public void SetPlayerInfo(IUserInfo userInfo, Sprite avatarSprite)
        {
            // Arguments are passed as level XP, current XP, then level.
            _userXpSetter.SetPlayerLevelProgress(userInfo.Level.LevelXp, userInfo.Level.Xp, userInfo.Level.Level);
            _playerAvatar.sprite = avatarSprite;
        }

        /// <summary>
        /// Forwards four groups from the statistics to the resource panel: resources, unit count
        /// against its limit, builders, and storage.
        /// </summary>
        public void SetResourceStatistics(RealmStatistics stats)
        {
            var hudSeter = _hudResourcesSeter;
            hudSeter.SetResource(stats.Resources);
            hudSeter.SetLimit(stats.Count, stats.Limit);
            hudSeter.SetBuildersLimit(stats.AvailableBuilders, stats.TotalBuilders);
            hudSeter.SetStorage(stats.StorageFilling, stats.TotalStorageCapacity);
        }

        public void SetProgressOfWorld(string timeToEnd)
        {
            _remainingTimeOfWorldText.text = timeToEnd;
        }

        public void SetRealmSize(int currentRealmSize, int maxValueRealmSize)
        {
            _hudResourcesSeter.SetRealmSize(currentRealmSize, maxValueRealmSize);
        }

        /// <summary>
        /// A zero or negative count hides the badge instead of showing a number.
        /// </summary>
        public void SetUnreadedNotificationsCount(int count)
        {
            if (count > 0)
            {
                _unreadMessageCountGo.SetActive(true);
                _unreadMessageCountText.text = MessageHelpers.NotificationsCountToString(count);
            }
            else
            {
                _unreadMessageCountGo.SetActive(false);
            }
        }

        public void SetDailyQuestProgress(int currentProgress, int totalProgress)
        {
            // Only the current progress decides the badge and its text; totalProgress is not read
            // here.
            if (currentProgress > 0)
            {
                _completedQuetstCountGo.SetActive(true);
                _completedQuetstCountText.text = MessageHelpers.NotificationsCountToString(currentProgress);
            }
            else
            {
                _completedQuetstCountGo.SetActive(false);
            }
        }

        public void SetRealmShieldBuffInfo(RealmBuffInfo shield)
        {
            // Calling this again hands the new buff info to the counter.
            _shiledBuffTimeCounter.Initialize(shield);
        }

        public void SetHudVisible(bool isVisible)
        {
            // Unity's overloaded null check is true for a destroyed object, so a HUD that has been
            // destroyed is skipped instead of touched.
            if (this != null && gameObject != null)
            {
                gameObject.SetActive(isVisible);
            }
        }

        /// <summary>
        /// Exposes the button itself so the caller can reach it directly.
        /// </summary>
        [Tutorial]
        public Button GetCollectAllResourcesButton()
        {
            return _collectAllResourcesButton;
        }
    }

    internal partial class GameHud
    {
        public RectTransform HexacoinsCounter
        {
            get { return _hexacoinsCounter; }
        }

        public RectTransform HexaniteCounter
        {
            get { return _hexaniteCounter; }
        }

        public RectTransform StorageCounter
        {
            get { return _storageCounter; }
        }

        public RectTransform XpCounter
        {
            get { return _xpCounter; }
        }

        public RectTransform RatingCounter
        {
            get { return _ratingCounter; }
        }
    }
}
