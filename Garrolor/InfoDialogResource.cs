/*
 * Holds the UI references of one cost row, its icon and price text.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoDialogResource : MonoBehaviour
{
    public Text PriceText;
    public Image PreviewIcon;
}
