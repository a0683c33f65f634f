/*
 * Row that stores a discount id. AplicarDescuento passes it to the event field named
 * EditarDescuento; the row has no other logic.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.GraphicsBuffer;

public class FilaDescuentoSucursalPOS : MonoBehaviour
{
    public TMP_Text Numero, NombreDescuento, Porcentaje, PrecioConDescuento;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO EditarDescuento;
    int idDescuento;

    public void SetIdDescuento(int _id) { idDescuento = _id; }

    public void AplicarDescuento() { EditarDescuento.Raise(idDescuento);  }
}
