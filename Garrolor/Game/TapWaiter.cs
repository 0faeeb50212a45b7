/*
 * Wraps a UI Button as a tap catcher. Show and Hide toggle the button's GameObject, and each click
 * is forwarded as the Tap event with the Button as sender. Disabling the component drops every Tap
 * subscriber, so listeners must subscribe again afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
  public class TapWaiter : MonoBehaviour, ITapWaiter
  {
    [SerializeField, Header("Content")]
    private Button _root;

    public event EventHandler Tap;

    public void Hide()
    {
      _root.gameObject.SetActive(false);
    }

    public void Show()
    {
      _root.gameObject.SetActive(true);
    }

    private void Awake()
    {
      _root.onClick.AddListener(OnTap);
    }

    private void OnDisable()
    {
      Tap = null;
    }

    private void OnTap()
    {
      if (Tap != null) {
        Tap(_root, EventArgs.Empty);
      }
    }
  }
}
