/*
 * Plain holder of text labels and a background image for one read-only document line; it has no
 * logic of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaItemDocumento : MonoBehaviour
{
    [SerializeField]
    public Image Background;

    public TMP_Text CodInterno;
    public TMP_Text Descripcion;
    public TMP_Text PrecioUnitario;
    public TMP_Text Descuento;
    public TMP_Text Tipo;
    public TMP_Text DescuentoTotal;
    public TMP_Text cantidad;
    public TMP_Text Valor;
}
