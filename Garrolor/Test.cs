/*
 * A MonoBehaviour whose Awake has an empty body.
 */
using UnityEngine;
using UnityEngine.UI;

public class Test : MonoBehaviour
{
    void Awake()
    {
    }
}
