/*
 * Document list row that stores an id through SetId and raises SeleccionarDocumentoFactura with it
 * when Seleccionar runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaDocumentoFactura : MonoBehaviour
{
    public TMP_Text 
        Numero, Fecha, RutEmisor, NombreEmisor;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO SeleccionarDocumentoFactura;
    int idVoucher;

    public void SetId(int _id){ idVoucher = _id; }
    public void Seleccionar() { SeleccionarDocumentoFactura.Raise(idVoucher); }

}
