/*
 * Row showing one plaza. SetId stores its id, and ModificarPlaza raises modificarPlaza with it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaPlaza : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdPlaza;
    public TMP_Text Nombre;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO modificarPlaza;
    int id;
    public void SetId(int _id) { id = _id; }

    public void ModificarPlaza()
    {
        modificarPlaza.Raise(id);
    }
}
