/*
 * Row for an operator's service. Ver raises VerOT with the work-order id previously stored by
 * SetId.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaServicoOperador : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Nombre;
    public TMP_Text Estado;
    public TMP_Text Valor;
    public TMP_Text Fecha;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO VerOT;
    int idOT;
    public void SetId(int _id) { idOT = _id; }

    public void Ver()
    {
        VerOT.Raise(idOT);
    }
}
