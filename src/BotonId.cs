/*
 * Shows a label and, when pressed, raises SendId with the id set earlier.
 */
using TMPro;
using UnityEngine;

public class BotonId : MonoBehaviour
{
    public TMP_Text Nombre;
    int id;
    public GameEventIntSO SendId;

    public void SetText(string _text)
    {
        Nombre.text = _text;
    }
    public void SetId(int _id)
    {
        id = _id;
    }

    public void OnButtonPressed()
    {
        SendId.Raise(id);
    }
}
