/*
 * Keeps a list of child graphics tinted with the root button's normal or disabled color. Start
 * applies the color once and stores the current interactable state. Update applies the color again
 * only when that state has changed and the button uses a color-tint transition.
 */
namespace Garrolor.Game
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	
    /// <summary> Behaviour makes all child elements sync with theirs parents</summary>
	public class InteractableChildButtonElementsBehavior : MonoBehaviour
	{
	    [SerializeField]
	    private List<Graphic> _childElements;

	    [SerializeField]
	    private Button _rootButton;

	    /// <summary>
	    /// Holds the interactable state last applied to the children, not only the state at start.
	    /// </summary>
	    private bool _isInteractableOnStart;

	    /// <summary> Start of the unity lifecycle</summary>
	    private void Start()
	    {
	        _isInteractableOnStart = _rootButton.interactable;
	        UpdateChildElementsColor();
	    }

	    /// <summary> Update of the unity lifecycle</summary>
	    private void Update()
	    {
	        // With any other transition, changes in the interactable state are not tracked, so the
	        // children keep the last color applied.
	        if (_rootButton.transition == Selectable.Transition.ColorTint)
	        {
	            if (_isInteractableOnStart != _rootButton.interactable)
	            {
	                UpdateChildElementsColor();
	                _isInteractableOnStart = _rootButton.interactable;
	            }
	        }
	    }

	    private void Reset()
	    {
	        if (_rootButton == null)
	        {
	            _rootButton = GetComponent<Button>();
	        }
	    }

	    private void UpdateChildElementsColor()
	    {
	        foreach (var childElement in _childElements)
	        {
	            // Only the normal and disabled colors are used; highlighted and pressed tints are
	            // not copied.
	            childElement.color = _rootButton.interactable ? _rootButton.colors.normalColor : _rootButton.colors.disabledColor;
	        }
	    }
	}
}
