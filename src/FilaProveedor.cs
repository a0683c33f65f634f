/*
 * Row widget for one provider: the id passed to SetId is kept in idProducto and raised through
 * modificarProveedor when ModificarProveedor is called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaProveedor : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdProveedor;
    public TMP_Text Rut;
    public TMP_Text Nombre;
    public TMP_Text CantidadProductos;
    public TMP_Text Estado;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO modificarProveedor;
   
    int idProducto;

    public void SetId(int _id)
    {
        idProducto = _id;
    }
    public void ModificarProveedor()
    {
        modificarProveedor.Raise(idProducto);
    }
}
