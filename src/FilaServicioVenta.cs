/*
 * Row listing a service for sale. AgregarServicio raises agregarServico with the service id stored
 * by SetId.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaServicioVenta : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdServicio;
    public TMP_Text Categoria;
    public TMP_Text Nombre;
    public TMP_Text Descripcion;
    public TMP_Text HH;
    public TMP_Text Precio;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO agregarServico;
    int id;
    public void SetId(int _id) { id = _id; }

    public void AgregarServicio() {
        agregarServico.Raise(id);
    }
}
