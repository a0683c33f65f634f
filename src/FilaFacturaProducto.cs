/*
 * Text row for one document with a clickable button; VerDocumento raises VerDescuento with the id
 * stored by SetId, which is 0 if SetId never ran.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaFacturaProducto : MonoBehaviour
{
    public TMP_Text Numero; // Número de la fila.
    public TMP_Text NumeroFactura;
    public TMP_Text Proveedor;
    public TMP_Text PrecioUnitario;
    public TMP_Text Cantidad;
    public TMP_Text Fecha;

    [SerializeField]
    public Image Background;

    [SerializeField] private GameEventIntSO VerDescuento;

    private int idDocumento;

    public Button boton;

    public void SetId(int _id)
    {
        idDocumento = _id;
    }

    public void VerDocumento()
    {
        VerDescuento.Raise(idDocumento);
    }
}
