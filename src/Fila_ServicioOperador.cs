/*
 * Row for a service inside a work order, with a dropdown for its state and a button to assign an
 * operator. Both actions first store this row's InstanciaId in
 * DataManager.Instance.InstanciaOperador and then raise an event with the service id, so the
 * shared value names this row when the event fires.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Fila_ServicioOperador : MonoBehaviour
{
    public TMP_Text Codigo;
    public TMP_Text Nombre;
    public TMP_Text NombreOperario;
    public TMP_Text TiempoEstimado;
    public OperadorServicio _operadorServicio;
    public TMP_Dropdown EstadoServicio;
    [SerializeField] GameEventIntSO AsignarOperador;
    [SerializeField] GameEventIntIntSO ActualizarEstadoOT;
    [SerializeField] public Image Background;
    public Button AsginarOperador;
    public int idServicio = 0;
    public int InstanciaId { get; set; } 

    public void SetId(int _id) { idServicio = _id; }
    public void Asignar() {
        DataManager.Instance.InstanciaOperador = this.InstanciaId;
        AsignarOperador.Raise(idServicio);
    }

    public void ActualizarEstadoServicio()
    {
        DataManager.Instance.InstanciaOperador = this.InstanciaId;
        // Dropdown indices start at 0 but the state sent starts at 1: option index 2 is sent as
        // state 3.
        ActualizarEstadoOT.Raise(idServicio, EstadoServicio.value + 1);
    }

    public void DesabilitarEdicion()
    {
        EstadoServicio.interactable = false;
        AsginarOperador.interactable = false;
    }
}
