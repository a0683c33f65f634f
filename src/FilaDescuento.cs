/*
 * List row holding both a discount id and a product id. Editar raises EditarDescuento with the
 * discount id only.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaDescuento : MonoBehaviour
{

    public TMP_Text Numero, NombreDescuento, Procentaje, DescripccionProducto;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO EditarDescuento;
    int idDescuento, idProducto;

    public void SetIdDescuento(int _id) { idDescuento = _id; }
    public void SetIdProducto(int _id) { idProducto = _id; }

    public void Editar()
    {
        EditarDescuento.Raise(idDescuento);
    }
}
