/*
 * List row that keeps the id given to SetId and raises modificarCaja with it when Modificar runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaCaja : MonoBehaviour
{

    public TMP_Text Numero, IdCaja, Sucursal, Nombre;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO modificarCaja;
    int id;

    public void SetId(int _id)
    {
        id = _id;
    }

    public void Modificar()
    {
        modificarCaja.Raise(id);
    }

}
