/*
 * Row widget for one collaborator: SetId stores the id, and each of the two buttons raises it
 * through its own GameEventIntSO, one to modify the collaborator and one to show its completed
 * services.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaColaborador : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdColaborador;
    public TMP_Text Nombre;
    public TMP_Text Rut;
    public TMP_Text Cargo;
    public TMP_Text Sucursal;
    public TMP_Text Email;
    public TMP_Text Estado;
    public TMP_Text Telefono;
    [SerializeField] public Image Background;
    [SerializeField] GameEventIntSO modificarColaborador;
    [SerializeField] GameEventIntSO VerServicosRealizados;

    /// <summary>
    /// Stays 0 until SetId runs.
    /// </summary>
    int idColaborador;

    public void SetId(int _id)
    {
        idColaborador = _id;
    }

    public void ModificarColaborador()
    {
        modificarColaborador.Raise(idColaborador);
    }
    public void VerServicos()
    {
        VerServicosRealizados.Raise(idColaborador);
    }
}
