/*
 * Shows a tutorial character portrait with a speech text, sliding the panel from its start
 * position to the anchored origin and back. At most one show or hide coroutine runs at a time:
 * every entry point stops the active one before starting its own. A state field moves through
 * Opening, Opened, Closing and Closed. Start must run before any show or hide, because it records
 * the start position that both animations and Hide return to.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;


namespace Garrolor.Game
{
    public class HintCharacter : MonoBehaviour, IHideablePanel, ICharacterHint
    {
        #region Serialized Fields

		[UnityEngine.HeaderAttribute("Characters")]
        [SerializeField]
		private Sprite _molly;
        [SerializeField]
        private Sprite _king;
        [SerializeField]
        private Sprite _diploGuy;


        [UnityEngine.HeaderAttribute("Content")]
        [SerializeField]
        private GameObject _root;
        [SerializeField]
        private GameObject _background;
        [SerializeField]
        private Image _characterImage;
        [SerializeField]
        private Text _text;
        [SerializeField]
        private Text _tapToContinueText;

		[UnityEngine.HeaderAttribute("Animation")]
		[SerializeField]
		private MoveUIAnimation _moveAnimation;

        #endregion //Serialized Fields


        #region fields

        /// <summary>
        /// Read by ShowHint to decide whether the slide-in animation is needed, and exposed through
        /// Stat.
        /// </summary>
        private ContainerStateId _currentState;
        private Vector2 _startHintPosition;
        /// <summary>
        /// The coroutine currently animating. It is cleared when stopped, so StopActiveRoutine can
        /// be called repeatedly.
        /// </summary>
        private Coroutine _activeRoutine;

        #endregion //fields


        #region Public Interface

		public void Show(HintCharacterId characterId, string text) 
		{
			StopActiveRoutine();
			_activeRoutine = StartCoroutine(ShowHint(characterId, text, true));
        }
        /// <summary>
        /// The background is switched off immediately, so it stays hidden even when the panel is
        /// already open and no animation runs.
        /// </summary>
        public void ShowWithoutBackground(HintCharacterId characterId, string text)
        {
            StopActiveRoutine();
            _background.SetActive(false);
            _activeRoutine = StartCoroutine(ShowHint(characterId, text, false));
        }
        #endregion //Public Interface


        #region IHideablePanel Members

        public IAsyncWaitHandle HideAsync()
        {
			StopActiveRoutine();
			_activeRoutine = StartCoroutine(PlayHideAnimation());
			// The returned wait object wraps the hide coroutine; a later Show or Hide stops that
			// coroutine.
			return UnityUtility.CreateWaitObject(this, _activeRoutine);
        }
        public ContainerStateId Stat { get { return _currentState; } }
        /// <summary>
        /// Shows the Molly portrait with an empty text.
        /// </summary>
        public void Show()
        {
            Show(HintCharacterId.Molly, string.Empty);
        }
        /// <summary>
        /// Hides at once without animation and puts the panel back at its start position, so the
        /// next show slides from there.
        /// </summary>
        public void Hide()
        {
            StopActiveRoutine();
            _currentState = ContainerStateId.Closed;
			
			_background.SetActive(false);
			
			_root.SetActive(false);
			(_root.transform as RectTransform).anchoredPosition = _startHintPosition;
        }
        #endregion //IHideablePanel Members


        #region Private

        private void Start()
        {
            _startHintPosition = (_root.transform as RectTransform).anchoredPosition;
        }

        private IEnumerator ShowHint(HintCharacterId characterId, string text, bool withBackground)
        {
            SetupImage(characterId);
            SetupText(text);
            // Image and text are always replaced. The slide-in plays only from Closed or Closing,
            // so a call while Opening or Opened just swaps the content and leaves the background
            // as it was.
            if(_currentState == ContainerStateId.Closed || _currentState == ContainerStateId.Closing)
                yield return PlayShowAnimation(withBackground); 
        }
        private void SetupImage(HintCharacterId characterId)
        {
            switch(characterId)
            {
                case HintCharacterId.Molly:
                    _characterImage.sprite = _molly;
                    break;

                case HintCharacterId.King:
                    _characterImage.sprite = _king;
                    break;
                case HintCharacterId.DiplomacyGuy:
                    _characterImage.sprite = _diploGuy;
                    break;
                default:
                    // An unknown id keeps the previous sprite and only logs an error.
                    Debug.LogError("Unknown character " + characterId);
                    break;
            }
        }
        private void SetupText(string text)
        {
            _tapToContinueText.text = "tutorial.tap_to_continue".Localized();
            _text.text = text;
        }
        

        private IEnumerator PlayHideAnimation()
		{
            _currentState = ContainerStateId.Closing;
			_moveAnimation.Initialize(Vector2.zero, _startHintPosition);
			_moveAnimation.Play();
			_background.SetActive(false);
			yield return new WaitForSeconds(_moveAnimation.Duration);
			// The root is deactivated only if nothing changed the state during the wait.
			if(_currentState == ContainerStateId.Closing)
			{
				_root.SetActive(false);
				_currentState = ContainerStateId.Closed;
			}
        }
        private IEnumerator PlayShowAnimation(bool showBackground)
		{
            _currentState = ContainerStateId.Opening;
            _root.SetActive(true);
			_moveAnimation.Initialize(_startHintPosition, Vector3.zero);
            
			_moveAnimation.Play();
			// ShowHint passes true from Show and false from ShowWithoutBackground; the hide paths
			// switch the background off.
			_background.SetActive(showBackground);
			yield return new WaitForSeconds(_moveAnimation.Duration);
			if(_currentState == ContainerStateId.Opening)
				_currentState = ContainerStateId.Opened;
        }
		private void StopActiveRoutine()
		{
			if(_activeRoutine != null)
			{
				StopCoroutine(_activeRoutine);
				_activeRoutine = null;
			}
		}
        #endregion //Private
    }
}
