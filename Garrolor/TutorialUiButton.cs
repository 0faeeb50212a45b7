using UnityEngine;

/// <summary>
/// Класс сущность - кнопки подсказки внутри UiFrame
/// </summary>
public class TutorialUiButton : MonoBehaviour
{
    [SerializeField]
    private GameObject _glowGameObject;

    /// <summary>
    ///  Метод установки флага показывания индикатора новой подсказки
    /// </summary>
    /// <param name="value"> Новый доступ до подсказки </param>
    public void SetGlowFlag(bool value)
    {
        _glowGameObject.SetActive(value);
    }
    
    /// <summary> 
    /// Метод пересчета и возврата позиции кнопки 
    /// </summary>
    public Vector2 GetViewportPoint()
    {
        // Needs a Camera on this object or a parent; the depth value is dropped when converting to
        // Vector2.
        return GetComponentInParent<Camera>().WorldToViewportPoint(transform.position);
    }
}
