/*
 * Row that stores a discount id through SetIdDescuento and passes it to EditarDescuento when
 * Editar runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaDescuentoSucursal : MonoBehaviour
{
    public TMP_Text Numero, NombreDescuento, Porcentaje, Estado;
    int idDescuento;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO EditarDescuento;

    public void SetIdDescuento(int _id) { idDescuento = _id;}

    public void Editar() { EditarDescuento.Raise(idDescuento); }
}
