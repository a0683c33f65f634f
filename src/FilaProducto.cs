/*
 * Row widget for one product: SetId stores the product id, and ModificarProducto and
 * ModificarNegocio raise that same id through two separate events, so listeners tell the actions
 * apart by which event fired.
 */
using System.ComponentModel.Design;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaProducto : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text CodInterno;
    public TMP_Text CodRef;
    public TMP_Text CodProveedor;
    public TMP_Text Nombre;
    public TMP_Text Descripcion;
    public TMP_Text Marca;
    public TMP_Text Medida;
    public TMP_Text Origen;
    public TMP_Text OEMs;
    public TMP_Text NPartes;
    public TMP_Text FechaModificacion;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO modificarProducto;
    [SerializeField] GameEventIntSO modificarNegocio;
    /// <summary>
    /// Defaults to 0, which is the value raised if SetId is never called.
    /// </summary>
    int idProducto;

    public void SetId(int _id)
    {
        idProducto = _id;
    }
    public void ModificarProducto()
    {
        modificarProducto.Raise(idProducto);
    }
    public void ModificarNegocio()
    {
        modificarNegocio.Raise(idProducto);
    }
}
