/*
 * Row widget for one branch: SetId stores the branch id, and ModificarSucursal raises it through
 * modificarSucursal for the listeners of that event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaSucursal : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdSucursal;
    public TMP_Text Nombre;
    public TMP_Text Telefono;
    public TMP_Text Email;
    public TMP_Text Plaza;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO modificarSucursal;

    int id;
    public void SetId(int _id)
    {
        id = _id;
    }

    public void ModificarSucursal()
    {
        modificarSucursal.Raise(id);
    }
}
