/*
 * Row widget for one service: SetId keeps the service id, and ModificarServicio raises it through
 * modificarServicio so listeners learn which row was chosen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaServicio : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdServicio;
    public TMP_Text Categoria;
    public TMP_Text Nombre;
    public TMP_Text HH;
    public TMP_Text Descripcion;
    public TMP_Text Precio;
    public TMP_Text Bonificacion;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO modificarServicio;

    int id;
    public void SetId(int _id)
    {
        id = _id;
    }

    public void ModificarServicio()
    {
        modificarServicio.Raise(id);
    }
}
