/*
 * Shows tutorial hint messages one at a time. ShowHint queues text, and TryShowHint spawns a
 * TutorialHintUiController from a prefab for the head of the queue while no hint is up and the
 * view is unlocked. The head message stays queued while on screen and is dequeued when its
 * controller reports destruction, after which the next one is tried. TutorialService pauses and
 * resumes display through the component's enabled flag and locks it with SetHintLockFlag.
 */
using System.Collections.Generic;
using PrineFen.Foundation.Unity;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Garrolor.Game
{
    /// <summary>
    /// Вид туториал сервиса подсказок
    /// </summary>
    public class TutorialServiceView : UnityMonoBehaviour
    {
        [SerializeField]
        private Transform _hintContainerTransform;

        [SerializeField]
        private TutorialHintUiController _hintPrefab;

        private TutorialHintUiController _hintUiController;

        /// <summary>
        /// Флаг блокировки
        /// </summary>
        private bool _hintLocked;
        private TutorialService _service;

        /// <summary>
        /// The head is the message on screen or next to show; TryShowHint only peeks it, and it is
        /// dequeued on hide, destroy or the destroyed callback.
        /// </summary>
        private readonly Queue<string> _hintMessageQueue = new Queue<string>();

        /// <summary>
        /// Метод показа сообщения подсказки
        /// </summary>
        /// <param name="hintMessage"> Сообщение </param>
        public void ShowHint(string hintMessage)
        {
            _hintMessageQueue.Enqueue(hintMessage);
            // While the component is disabled, messages only accumulate; ResumeHint shows them
            // later.
            if (isActiveAndEnabled)
            {
                TryShowHint();
            }
        }

        /// <summary>
        /// Метод прятки сообщения подсказки
        /// </summary>
        public void HideHint()
        {
            if (_hintUiController != null)
            {
                // Removes the head message itself, then asks the controller to hide the hint.
                _hintMessageQueue.Dequeue();
                _hintUiController.HideHint();
            }
        }

        /// <summary>
        /// Метод возобновления показа подсказок
        /// </summary>
        public void ResumeHint()
        {
            enabled = true;
            TryShowHint();
        }

        /// <summary>
        /// Метод приостановки показа подсказок
        /// </summary>
        public void PauseHint()
        {
            if (_hintUiController != null)
            {
                // Unlike DestroyHint this leaves the queue alone; with the component disabled,
                // later ShowHint calls only queue until ResumeHint.
                _hintUiController.DestroyHint();
            }
            enabled = false;
        }

        /// <summary>
        /// Метод уничтожения сообщения подсказки
        /// </summary>
        public void DestroyHint()
        {
            if (_hintUiController != null)
            {
                _hintMessageQueue.Dequeue();
                _hintUiController.DestroyHint();
            }
        }
        
        /// <summary>
        /// Метод установки флага блокировки сообщения
        /// </summary>
        public void SetHintLockFlag(bool value)
        {
            _hintLocked = value;
        }

        public void Init(TutorialService service)
        {
            _service = service;
        }

        private void OnHintDestroyed()
        {
            // Runs when the shown controller reports destruction: drops its message, unhooks and
            // clears the controller, then tries the next message.
            _hintMessageQueue.Dequeue();
            _hintUiController.OnDestroyed -= OnHintDestroyed;
            _hintUiController = null;
            TryShowHint();
        }
        
        /// <summary>
        /// Метод выполнения сообщения подсказки
        /// </summary>
        private void TryShowHint()
        {
            // The lock only blocks new hints; one already on screen stays.
            if (_hintUiController == null && _hintMessageQueue.Count > 0 && !_hintLocked)
            {
                string hintMessage = _hintMessageQueue.Peek();
                _hintUiController = Object.Instantiate(_hintPrefab);
                // Passing false keeps the prefab's local layout under the container instead of its
                // world position.
                _hintUiController.transform.SetParent(_hintContainerTransform, false);
                _hintUiController.Initialize(_service, hintMessage);
                _hintUiController.OnDestroyed += OnHintDestroyed;
            }
        }
    }
}
