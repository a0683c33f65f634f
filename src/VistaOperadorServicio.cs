/*
 * Lets the user pick an operator for a service and raises an event with both ids. On enable it
 * clears the name input, closes the dropdown and rebuilds the operator list from DataManager.
 * FormularioAsignarColaborador then fills the service labels and stores IdServicio.
 * AsignarColaborador checks the stored service id and the dropdown choice, then either raises
 * AsignarOperarioServicio with (IdColaborador, IdServicio) or shows the collected warnings through
 * Modal. Both ids persist between calls, so a service has to be loaded before assigning.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaOperadorServicio : MonoBehaviour
{

    [Header("Dropdown")]
    [Space]
    [SerializeField] private DropdownControllerWithSearch OperadoresDropdown;



    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    [SerializeField] private TMP_InputField NombreOperador;
    private string warning;
    public List<Colaborador> colaboradores = new List<Colaborador>();
    public GameEventIntIntSO AsignarOperarioServicio;
    public TMP_Text IdServicio_text;
    public TMP_Text Nombre_text;
    public TMP_Text HH_text;
    public TMP_Text Descripcion_text;
    public TMP_Text Precio_text;

    /// <summary>
    /// Zero means not set. ValidarColaborador rejects an IdServicio of 0, and IdColaborador is only
    /// written when a real option is selected.
    /// </summary>
    private int IdColaborador = 0;
    private int IdServicio = 0;

    private void OnEnable()
    {
        NombreOperador.text = "";
        OperadoresDropdown.CerrarDropdown();
        ColaboradoresHabilitados();
    }


    public void ColaboradoresHabilitados()
    {
        // The list is rebuilt from scratch each time, so enabling the view again does not
        // duplicate entries. Only collaborators of the current branch whose id_cargo is 1009 or
        // 1011 are kept.
        colaboradores = new List<Colaborador>();
        foreach (var colaborador in DataManager.Instance.colaboradores)
        {
            if (colaborador.id_sucursal == DataManager.Instance.sucursalActual.id
                && (colaborador.id_cargo == 1009 || colaborador.id_cargo == 1011))
            {
                colaboradores.Add(colaborador);
            }
        }

        PopulateDropdownOperadores();
    }


    public void PopulateDropdownOperadores()
    {
        // Each option shows the person's full name and carries the collaborator id, which
        // ValidarColaborador later reads back through SelectedId.
        var options = colaboradores
            .Select(col => new DropdownOption(col.Persona.nombre_completo, col.id))
            .ToList();

        OperadoresDropdown.SetOptions(options);
    }

    public void FormularioAsignarColaborador(int idServicio)
    {
        IdServicio = idServicio;
        Servicio servicioSeleccionado = DataManager.Instance.ObtenerServicioPorId(idServicio);
        IdServicio_text.text = servicioSeleccionado.Id.ToString();
        Nombre_text.text = servicioSeleccionado.Nombre.ToString();
        Descripcion_text.text = servicioSeleccionado.Descripcion.ToString();
        Precio_text.text = servicioSeleccionado.Precio.ToString();
        // A service without minutes shows 0.
        HH_text.text = ConvertirMinutosAHoras(servicioSeleccionado.Minutos.GetValueOrDefault());
    }

    public bool ValidarColaborador()
    {
        var flag = true;
        warning = "Revisar los siguientes valores : ";
        if (IdServicio == 0)
        {
            warning = warning + " Servicio invalido,";
            flag = false;

        }

        // Both null and -1 are treated as no selection.
        if (OperadoresDropdown.SelectedId == null || OperadoresDropdown.SelectedId == -1)
        {
            warning = warning + " Debe seleccionar un Operador,";
            flag = false;
        }
        else
        {
            IdColaborador = (int)OperadoresDropdown.SelectedId;
        }
        return flag;

    }
    public void AsignarColaborador()
    {
        if (ValidarColaborador())
        {
            AsignarOperarioServicio.Raise(IdColaborador, IdServicio);
        }
        else
        {
            // Every failed check appends text ending in a comma, so swapping the last character
            // for a period closes the message.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
    /// <summary>
    /// Splits minutes into whole hours and the remainder. For example, 135 gives "2 Horas 15 min",
    /// 60 gives "1 Hora" and 45 gives "45 min". Zero or negative input leaves the text empty and
    /// falls back to "0 min".
    /// </summary>
    public string ConvertirMinutosAHoras(int minutos)
    {
        // Calcular horas y minutos
        int horas = minutos / 60;
        int minutosRestantes = minutos % 60;

        // Construir el texto formateado
        string resultado = "";

        // Manejar pluralización de horas
        if (horas > 0)
        {
            resultado += horas == 1 ? $"{horas} Hora" : $"{horas} Horas";
        }

        // Agregar minutos si existen
        if (minutosRestantes > 0)
        {
            if (horas > 0) resultado += " ";
            resultado += $"{minutosRestantes} min";
        }

        return string.IsNullOrEmpty(resultado) ? "0 min" : resultado;
    }

}
