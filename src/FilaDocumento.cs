/*
 * Holds one document row: the handler fills its texts and Background colour and calls SetId.
 * Seleccionar then raises SeleccionarVoucher with the stored id, which stays 0 until SetId runs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FilaDocumento : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Tipo;
    public TMP_Text Fecha;
    public TMP_Text RutCliente;
    public TMP_Text NombreCliente;
    public TMP_Text Vendedor;
    public TMP_Text Total;

    [SerializeField] public Image Background;
    [SerializeField] private GameEventIntSO SeleccionarVoucher;

    private int idVoucher;

    public void SetId(int _id)
    {
        idVoucher = _id;
    }

    public void Seleccionar()
    {
        SeleccionarVoucher.Raise(idVoucher);
    }

}
