/*
 * Row for one voucher showing date, customer, seller and total. Seleccionar raises
 * SeleccionarVoucher with the voucher id stored by SetId.
 */
using TMPro;
using UnityEngine;

using UnityEngine.UI;

public class FilaVoucher : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Fecha;
    public TMP_Text RutCliente;
    public TMP_Text NombreCliente;
    public TMP_Text Vendedor;
    public TMP_Text Total;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO SeleccionarVoucher;
    int idVoucher;
    public void SetId(int _id) { idVoucher = _id; }

    public void Seleccionar()
    {
        SeleccionarVoucher.Raise(idVoucher);
    }
}
