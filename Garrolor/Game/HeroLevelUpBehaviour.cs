using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// Поведение отображения повышения уровня героя
    /// </summary>
    public class HeroLevelUpBehaviour : GarrolorBehaviour<HeroLevelUpDialog>
    {
        // Заголовок 
        [Header("Caption")]
        [SerializeField]
        private Text _caption;
        // Отображение текущего уроверня героя 
        [SerializeField]
        private Text _level;

        // префаб ячейки характеристики персонажа
        [Header("Characteristics")]
        [SerializeField]
        private CharacteristicView _characteristicViewPrefab;
        // объект, в который впихиваются все отображаемые вьюхи характеристик
        [SerializeField]
        private Transform _characteristicsRoot;

        // большая картинка  персонажа
        [Header("Preview")]
        [SerializeField]
        private Image _previewImage;

        /// <summary>
        /// The explicit backing delegate lets OnDestroy drop every subscriber at once.
        /// </summary>
        private Action _confirmButtonClicked;


        /// <summary>
        ///  Обработка нажатия кнопки подтверждения
        /// </summary>
        public event Action ConfirmButtonClicked
        {
            add { _confirmButtonClicked += value; }
            remove { _confirmButtonClicked -= value; }
        }

        /// <summary>
        /// Метод обработки нажатия кнопки подтверждения
        /// </summary>
        public void OnConfirmButtonClicked()
        {
            // With no subscribers the delegate is null, and invoking it would throw.
            if (_confirmButtonClicked != null)
            {
                _confirmButtonClicked();
            }
        }

        /// <summary>
        /// Метод установки заголовка
        /// </summary>
        /// <param name="caption"> Строка заголовка </param>
        public void SetCaption(string caption)
        {
            _caption.text = caption;
        }

        /// <summary>
        /// Метод установки уровня
        /// </summary>
        /// <param name="level"> Уровень </param>
        public void SetLevel(int level)
        {
            _level.text = level.ToString();
        }

        /// <summary>
        /// Метод установки характеристики
        /// </summary>
        /// <param name="name"> Имя </param>
        /// <param name="icon"> Иконка </param>
        /// <param name="value"> Значение </param>
        /// <param name="nextLevelValue"> Значение следующего уровня </param>
        public void AddCharachteristic(string name, Sprite icon, int value, int nextLevelValue = 0)
        {
            // Every call adds a new row; earlier rows are never removed here, so repeated calls
            // stack duplicates under the root.
            CharacteristicView characteristic = Instantiate(_characteristicViewPrefab);

            characteristic.Initialize(name, icon, value, nextLevelValue);
            // Passing false keeps the prefab's local layout relative to the root instead of
            // preserving its world position.
            characteristic.transform.SetParent(_characteristicsRoot, false);
            // Activated explicitly, so the row shows even if the prefab is stored inactive.
            characteristic.gameObject.SetActive(true);
        }

        /// <summary>
        /// Метод установки изображения
        /// </summary>
        /// <param name="previewImage"> Изображение </param>
        public void SetPreviewImage(Sprite previewImage)
        {
            _previewImage.sprite = previewImage;
        }

        private void Start()
        {
        }

        private void OnDestroy()
        {
            // Clearing subscribers keeps a destroyed behaviour from holding references to its
            // listeners.
            _confirmButtonClicked = null;
        }
    }
}
