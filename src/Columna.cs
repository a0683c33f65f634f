/*
 * Adds text cells to a column by instantiating the Text prefab under ColumnTransform and setting
 * its TMP_Text content.
 */
using TMPro;
using UnityEngine;

public class Columna : MonoBehaviour
{
    [SerializeField] private TMP_Text Titulo;
    public GameObject Text;
    public Transform ColumnTransform;

    public void AddField(string text)
    {
        GameObject newText = Instantiate(Text, ColumnTransform);
        TMP_Text tmpText = newText.GetComponent<TMP_Text>();
        tmpText.text = text;
    }
}
