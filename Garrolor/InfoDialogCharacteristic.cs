/*
 * Holds the UI references of one stat row that the dialog states fill in.
 */
using UnityEngine;
using UnityEngine.UI;


public class InfoDialogCharacteristic : MonoBehaviour

{
    public Text DescriptionText;
    public Image Icon;
    public Text ValueText;
    public Text NextLevelValueText;
}
