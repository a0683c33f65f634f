/*
 * UI row for one work order. Its texts are filled from outside, SetId stores the order id, and
 * Editar raises the EditarOrden event carrying that id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaOrdenTrabajo : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Fecha;
    public TMP_Text NumeroOT;
    public TMP_Text Patente;
    public TMP_Text Modelo;
    public TMP_Text Cliente;
    public TMP_Text Solicitante;
    public TMP_Text Supervisor;
    public TMP_Text Estado;
    public TMP_Text Aviso;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO EditarOrden;
    int idOrden;
    public void SetId(int _id) { idOrden = _id; }

    public void Editar()
    {
        EditarOrden.Raise(idOrden);
    }
}
