/*
 * Row of a sales-item report with codes, quantities, discount, value and date. VerDocumento raises
 * VerFactura with the document id from SetId. DesabiltiarBotonDeBusqueda turns the Ver button off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaVentaItemReporte : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text CodigoInterno;
    public TMP_Text CodigoProveedor;
    public TMP_Text CantidadTotal;
    public TMP_Text DescuentoTotal;
    public TMP_Text ValorTotal;
    public TMP_Text TipoItem;
    public TMP_Text Categoria;
    public TMP_Text Fecha;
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
