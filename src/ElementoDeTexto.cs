/*
 * Sets the text of one TMP label, Nombre, on request.
 */
using TMPro;
using UnityEngine;

public class ElementoDeTexto : MonoBehaviour
{

    public TMP_Text Nombre;

    public void SetText(string _text)
    {
        Nombre.text = _text;
    }
}
