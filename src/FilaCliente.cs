/*
 * Row widget for one client in a list: its TMP_Text fields are filled from outside, SetRut stores
 * the rut that ModificarCliente later raises through modificarCliente, and Copiar puts the row's
 * cliente into DataManager.Instance.ClienteCopiado and reports the outcome through modal.
 */
using System.ComponentModel.Design;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaCliente : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdCliente;
    public TMP_Text Tipo;
    public TMP_Text Rut;
    public TMP_Text Nombre;
    public TMP_Text Email;
    public TMP_Text Telefono;
    public TMP_Text Credito;
    public TMP_Text Estado;
    [SerializeField] public Image Background;
    tipo_cliente tipo;
    [SerializeField] GameEventStringSO modificarCliente;
    string rutCliente;
    public Cliente cliente;
    public GameEventStringSO modal;


    public void SetRut(string _rut)
    {
        rutCliente = _rut;
    }

    public void SetTipo(tipo_cliente _tipo)
    {
        tipo = _tipo;
    } 

    public void ModificarCliente()
    {
        modificarCliente.Raise(rutCliente);
    }

    public void Copiar()
    {
        // The success text is raised when ClienteCopiado reads back non-null after this
        // assignment, and the failure text otherwise.
        DataManager.Instance.ClienteCopiado = cliente;
        if(DataManager.Instance.ClienteCopiado != null)
        {
            modal.Raise("Datos del cliente copiados con exito.");
        }
        else
        {
            modal.Raise("Los datos del cliente no puedieron ser copiados.");
        }
    }
}
