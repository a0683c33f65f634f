/*
 * Display-only report row: text fields and a background, no behaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaCategoriaReporte : MonoBehaviour
{
    public TMP_Text
        Numero, Categoria, CantidadTotal, ValorTotal;
    [SerializeField] public Image Background;
}
