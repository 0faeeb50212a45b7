/*
 * The result panel of an auto battle. Initialize picks the player's and the enemy's unit arrays by
 * who attacked and writes both sides' losses. When rewards are to be shown, it also fills the
 * reward views. PlayResultAnimation then activates the panel, picks victory or defeat and waits
 * for the show animation. The rewards root appears only when both the Initialize call and the play
 * call ask for rewards.
 */
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;
using System.Collections;

namespace Garrolor.Game
{
    /// <summary>Result of an auto battle: victory or defeat, the losses of both sides and the rewards.</summary>
    public class GameAutoBattleResultBehaviour : MonoBehaviour
    {
        [SerializeField]
        private GameObject _victoryRoot;

        [SerializeField]
        private GameObject _defeatRoot;

        [SerializeField]
        private Text _playerLossesText;

        [SerializeField]
        private Text _enemyLossesText;

        [SerializeField]
        private GameObject _rewardsRoot;

        [SerializeField]
        private ResourceValueBehaviour _xpReward;

        [SerializeField]
        private ResourceValueBehaviour _ratingReward;

        [SerializeField]
        private ResourceValueBehaviour[] _resourceRewards;

        [SerializeField]
        private UiAnimation _showAnimation;

        private bool _hasRewards;

        public void Initialize(GameInfo gameInfo, IGameResources gameResources, BattleResult result, bool hasPlayerWon, bool isPlayerAttacker, bool showRewards)
        {
            // The attacker's data sits in InitialUnits and UnitsLost and the defender's in the
            // Target arrays, so the player's side flips with isPlayerAttacker.
            int[] playerInitial = isPlayerAttacker ? result.InitialUnits : result.TargetInitialUnits;
            int[] playerLost = isPlayerAttacker ? result.UnitsLost : result.TargetUnitsLost;
            int[] enemyInitial = isPlayerAttacker ? result.TargetInitialUnits : result.InitialUnits;
            int[] enemyLost = isPlayerAttacker ? result.TargetUnitsLost : result.UnitsLost;

            // Losses read lost over initial across all unit types: lost [2, 3] of [10, 5] gives
            // 5/15.
            _playerLossesText.text = string.Format("{0}/{1}", Sum(playerLost), Sum(playerInitial));
            _enemyLossesText.text = string.Format("{0}/{1}", Sum(enemyLost), Sum(enemyInitial));

            RewardInfo rewards = result.Rewards;
            // Rewards need the flag, a win and reward data; otherwise the reward views are left
            // untouched.
            _hasRewards = showRewards && hasPlayerWon && rewards != null;
            if (_hasRewards)
            {
                SetReward(_xpReward, rewards.Xp, gameResources.XpIcon);
                SetReward(_ratingReward, rewards.Rating, gameResources.RatingIcon);

                // Reward slots beyond the server's resource list are hidden, and resources beyond
                // the slots are not shown.
                for (int i = 0; i < _resourceRewards.Length; i++)
                {
                    if (i < rewards.Resources.Count)
                    {
                        var resource = rewards.Resources[i];
                        SetReward(_resourceRewards[i], resource.Value, gameResources.GetResourceIcon(resource.Type));
                    }
                    else
                    {
                        _resourceRewards[i].Root.SetActive(false);
                    }
                }
            }
        }

        /// <summary>Shows the result and waits for its animation.</summary>
        public IEnumerator PlayResultAnimation(bool hasPlayerWon, bool showRewards)
        {
            gameObject.SetActive(true);
            _victoryRoot.SetActive(hasPlayerWon);
            _defeatRoot.SetActive(!hasPlayerWon);
            if (_rewardsRoot != null)
            {
                _rewardsRoot.SetActive(showRewards && _hasRewards);
            }

            if (_showAnimation != null)
            {
                _showAnimation.Play();
                // Yields once per frame while the animation is still started.
                while (_showAnimation.IsStarted)
                {
                    yield return null;
                }
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private static void SetReward(ResourceValueBehaviour view, int value, Sprite icon)
        {
            if (view == null)
            {
                return;
            }

            // Zero rewards are hidden, and the format puts a sign on non-zero values: 25 shows +25
            // and -5 shows -5.
            view.Root.SetActive(value != 0);
            view.Icon.sprite = icon;
            view.SetValue(value.ToString("+#;-#;0"));
        }

        private static int Sum(int[] values)
        {
            // A null array sums to 0.
            int sum = 0;
            if (values != null)
            {
                foreach (var value in values)
                {
                    sum += value;
                }
            }
            return sum;
        }
    }
}
