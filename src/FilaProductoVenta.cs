/*
 * Row for a product offered for sale. SetId and SetIdUbicacionStock store the product and
 * stock-location ids. VerVistaDetalle raises the detail event with the product id, and
 * AgregarProducto either raises the cart event with both ids or shows a modal message.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaProductoVenta : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text CodInterno;
    public TMP_Text CodProveedor;
    public TMP_Text Descripcion;
    public TMP_Text Marca;
    public TMP_Text Subgrupo;
    public TMP_Text Medida;
    public TMP_Text Stock;
    public TMP_Text Ubicacion;
    public TMP_Text Precio;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntIntSO AgregarProductoACarro ;
    [SerializeField] GameEventIntSO VistaDetalle;
    public GameEventStringSO Modal;
    int idProducto;
    int idUbicacionStock;
    public int StockAmount = 0;
    public void SetId(int _id) { idProducto = _id; }
    public void SetIdUbicacionStock(int _id) { idUbicacionStock = _id; }

    public void VerVistaDetalle() {             
        VistaDetalle.Raise(idProducto);
    }
    public void AgregarProducto() { 

        // StockAmount is set from outside and defaults to 0, so a row whose stock was never
        // assigned always shows "Stock Insuficiente".
        if(StockAmount > 0)
        {
            AgregarProductoACarro.Raise(idProducto,idUbicacionStock);
        }
        else
        {
            Modal.Raise("Stock Insuficiente");
        }
    }
}
