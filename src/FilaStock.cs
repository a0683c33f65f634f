/*
 * Row widget for one stock entry: SetId stores the stock id, which ModificarStock and
 * HistorialStock raise through separate events, and DesabiltiarEdicion hides EditButton so the
 * edit action is not offered on that row.
 */
using System.ComponentModel.Design;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaStock : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Plaza;
    public TMP_Text Sucursal;
    public TMP_Text NombreUbicacion;
    public TMP_Text CodIntProducto;
    public TMP_Text DescripcionProducto;
    public TMP_Text Cantidad;
    public TMP_Text CantidadCritica;
    public TMP_Text FechaModificacion;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO modificarStock;
    [SerializeField] GameEventIntSO historialStock;
    public GameObject EditButton;

    int idStock;


    public void DesabiltiarEdicion()
    {
        // Only deactivates the button; nothing in this class turns it back on.
        EditButton.SetActive(false);    
    }
    public void SetId(int _id)
    {
        idStock = _id;
    }
    public void ModificarStock()
    {
        modificarStock.Raise(idStock);
    }
    public void HistorialStock()
    {
        historialStock.Raise(idStock);
    }
}
