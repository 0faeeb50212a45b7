using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// Сообщение подсказки обучения на экране
    /// </summary>
    public class TutorialHintUiController : MonoBehaviour
    {
        [SerializeField]
        private Text _hintText;

        private TutorialService _service;

        /// <summary>
        /// Сообщение убрано с экрана
        /// </summary>
        public event Action OnDestroyed;

        public void Initialize(TutorialService service, string hintMessage)
        {
            // The service is held only until destroy, when it is cleared.
            _service = service;
            _hintText.text = hintMessage;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Прячет сообщение и убирает его
        /// </summary>
        public void HideHint()
        {
            gameObject.SetActive(false);
            // Deactivating first hides the hint at once; Unity applies Destroy at the end of the
            // frame.
            Destroy(gameObject);
        }

        /// <summary>
        /// Убирает сообщение сразу
        /// </summary>
        public void DestroyHint()
        {
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            _service = null;
            // This is raised on every destroy, including scene unload, not only through HideHint
            // or DestroyHint.
            if (OnDestroyed != null)
            {
                OnDestroyed();
            }
        }
    }
}
