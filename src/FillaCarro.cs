/*
 * Row for a saved list showing its id, comment, date and item count. Editar raises EditarLista
 * with the list id from SetId.
 */
using TMPro;
using UnityEngine;

using UnityEngine.UI;

public class FillaCarro : MonoBehaviour
{
    public TMP_Text Id;
    public TMP_Text Comentario;
    public TMP_Text Fecha;
    public TMP_Text Items;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO EditarLista;
    int idLista;
    public void SetId(int _id) { idLista = _id; }

    public void Editar()
    {
        EditarLista.Raise(idLista);
    }
}
