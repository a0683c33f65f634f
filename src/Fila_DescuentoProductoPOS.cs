/*
 * Row for one discount entry. Aplicar raises either the product or the service discount event with
 * the discount id, chosen by TipoProducto.
 */
using TMPro;
using UnityEngine;

using UnityEngine.UI;

public class Fila_DescuentoProductoPOS : MonoBehaviour
{

    public int TipoProducto = 0;
    public TMP_Text Numero;
    public TMP_Text Descuento;
    public TMP_Text Procentaje;
    public TMP_Text ValorConDescuento;
    public TMP_Text Fecha;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO AplicarDescuentoProducto;
    [SerializeField] GameEventIntSO AplicarDescuentoServicio;
    int idDescuento;
    public void SetId(int _id) { idDescuento = _id; }

    public void Aplicar()
    {
        // A TipoProducto of 1 picks the product event and 2 the service event. The default 0, or
        // any other value, raises nothing.
        if (TipoProducto == 1)
        {
            AplicarDescuentoProducto.Raise(idDescuento);
        }
        else if(TipoProducto == 2)
        {
            AplicarDescuentoServicio.Raise(idDescuento);
        }
        
    }
}
