/*
 * Plays a burst of flying purchase icons. Awake collects StorePurchaseAnimationItem components
 * from direct children. Initialize reparents them once to the nearest parent Canvas and aims them
 * at a target. Play activates them one after another, then waits for one item's duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrolor.Game
{
    public class StorePurchaseAnimation : MonoBehaviour
    {
        private List<StorePurchaseAnimationItem> _elements;
	    private bool _isInitialized;
        
        internal void Initialize(Transform targetTransform, Canvas canvas)
        {
	        if (!_isInitialized)
	        {
		        // Takes the canvas above this object, not the canvas passed in; that one is only
		        // given to the items for position math.
		        Transform canvasParent = GetComponentInParent<Canvas>().transform;
		        
		        foreach (StorePurchaseAnimationItem item in _elements)
		        {
			        // Keeping world position leaves each item where it appears on screen when it
			        // changes parent.
			        item.transform.SetParent(canvasParent, true);
			        item.Initialize(targetTransform, canvas, 0f);
		        }
		        _isInitialized = true;
	        }
        }

        internal IEnumerator Play()
        {
            for (int i = 0; i < _elements.Count; i++)
            {
                StorePurchaseAnimationItem item = _elements[i];
                // Delays alternate between 0.06 s and 0.01 s. For example, four items are
                // staggered over 0.14 s before the final wait.
                float delay = ((i % 2 == 0 /*<-- even number*/) ? 0.06f : 0.01f);
                item.gameObject.SetActive(true);
                item.Play();

                yield return new WaitForSeconds(delay);
            }

            // Needs at least one collected item; with none, indexing the list throws.
            yield return new WaitForSeconds(_elements[0].Duration);
        }

        private void Awake()
        {
            int count = transform.childCount;
            _elements = new List<StorePurchaseAnimationItem>(count);

            for (int i = 0; i < count; i++)
            {
                StorePurchaseAnimationItem item = transform.GetChild(i).gameObject.GetComponent<StorePurchaseAnimationItem>();
                if (item != null)
                {
                    _elements.Add(item);
                }
            }
        }
    }
}
