/*
 * Row widget for a product: SetId stores the product id, and VerProducto, QuitarProducto and
 * AgregarProducto each raise that same id on its own GameEventIntSO, so only the event chosen
 * differs.
 */
using System.ComponentModel.Design;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaProductoProveedor : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text CodInterno;
    public TMP_Text CodRef;
    public TMP_Text DescripcionFactura;
    [SerializeField] GameEventIntSO quitarProductoProveedor;
    [SerializeField] GameEventIntSO verProducto;
    [SerializeField] GameEventIntSO agregarProductoProveedor;
    [SerializeField] public Image Background;
    /// <summary>
    /// Defaults to 0 until SetId is called.
    /// </summary>
    int idProducto;

    public void SetId(int _id)
    {
        idProducto = _id;
    }
    public void VerProducto()
    {
        verProducto.Raise(idProducto);
    }
    public void QuitarProducto()
    {
        quitarProductoProveedor.Raise(idProducto);
    }
    public void AgregarProducto()
    {
        agregarProductoProveedor.Raise(idProducto);
    }
}
