/*
 * Display-only row for a stock location, holding text fields, a background image and an id set
 * through SetId.
 */
using TMPro;
using UnityEngine;

using UnityEngine.UI;

public class FilaUbicacion : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Codigo;
    public TMP_Text Plaza;
    public TMP_Text Sucursal;
    public TMP_Text NombreUbicacion;
    [SerializeField] public Image Background;
    int idStock;
    public void SetId(int _id) { idStock = _id; }
}
