/*
 * Replaces the text of one serialized TMP label when ChangeText is called.
 */
using TMPro;
using UnityEngine;

public class TextUpdater : MonoBehaviour
{
    [SerializeField] private TMP_Text OutText;

    public void ChangeText(string text)
    {
        OutText.text = text;
    }
}
