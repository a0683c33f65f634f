/*
 * Row of a stock-movement listing with quantities, operation and document data. VerDocumento
 * raises VerFactura with the document id from SetId. DesabiltiarBotonDeBusqueda makes the Ver
 * button non-interactable so it can no longer trigger that.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaRotacionStock : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Ubicacion;
    public TMP_Text CantidadAntetior;
    public TMP_Text CantidadModificada;
    public TMP_Text CantidadTotal;
    public TMP_Text Operacion;
    public TMP_Text Motivo;
    public TMP_Text Fecha;
    public TMP_Text TipoDocumento;
    public TMP_Text NumeroDocumento;
    public Button Ver;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO VerFactura;
    int idDocumento;

    public void SetId(int _id) { idDocumento = _id; }

    public void VerDocumento()
    {
        VerFactura.Raise(idDocumento);
    }

    public void DesabiltiarBotonDeBusqueda()
    {
        Ver.interactable = false;
    }
}
