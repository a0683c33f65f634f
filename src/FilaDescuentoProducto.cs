/*
 * Row with one stored discount id shared by two events: Quitar raises QuitarDescuento and
 * Modificar raises ModificarDescuento, each with that same id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaDescuentoProducto : MonoBehaviour
{
    public TMP_Text Numero, Descuento, Procentaje, Fecha, ValorConDescuento;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO QuitarDescuento, ModificarDescuento;
    int idDescuento;

    public void SetId(int _id) { idDescuento = _id; }
    public void Quitar() {  QuitarDescuento.Raise(idDescuento); }
    public void Modificar() { ModificarDescuento.Raise(idDescuento); }
}
