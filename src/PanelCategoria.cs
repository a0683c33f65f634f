/*
 * Holds a TMP label and writes a given category name into it.
 */
using UnityEngine;
using TMPro;

public class PanelCategoria : MonoBehaviour
{
    public TMP_Text Nombre;

    public void SetText(string _text)
    {
        Nombre.text = _text;
    }
}
