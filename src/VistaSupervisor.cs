/*
 * Lets the user pick a collaborator and raises ActualizarSupervisor with that collaborator's id.
 * On enable it clears the name input, closes the dropdown and lists every collaborator in
 * DataManager except those whose id_cargo is 1012, 1013 or 1014, with no branch filter.
 * AsignarColaborador checks the dropdown choice, storing it in IdColaborador, and then either
 * raises the event or shows the warning through Modal.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaSupervisor : MonoBehaviour
{

    [Header("Dropdown")]
    [Space]
    [SerializeField] private DropdownControllerWithSearch ColaboradoresDropdown;



    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    [SerializeField] private TMP_InputField NombreOperador;
    public GameEventIntSO ActualizarSupervisor;
    private string warning;
    public List<Colaborador> colaboradores = new List<Colaborador>();

    private int IdColaborador = 0;

    private void OnEnable()
    {
        NombreOperador.text = "";
        ColaboradoresDropdown.CerrarDropdown();
        ColaboradoresHabilitados();
    }


    public void ColaboradoresHabilitados()
    {
        // Rebuilt each time, so enabling the view again does not duplicate options.
        colaboradores = new List<Colaborador>();
        foreach (var colaborador in DataManager.Instance.colaboradores)
        {
            if (colaborador.id_cargo != 1012 && colaborador.id_cargo != 1013 && colaborador.id_cargo != 1014)
            {
                colaboradores.Add(colaborador);
            }
        }

        // Options show each person's full name and carry the collaborator id that
        // ValidarColaborador reads back.
        PopulateDropdownOperadores();
    }


    public void PopulateDropdownOperadores()
    {
        var options = colaboradores
            .Select(col => new DropdownOption(col.Persona.nombre_completo, col.id))
            .ToList();

        ColaboradoresDropdown.SetOptions(options);
    }

    public void FormularioAsignarColaborador()
    {
    }

    public bool ValidarColaborador()
    {
        var flag = true;
        warning = "Revisar los siguientes valores : ";
        // Both null and -1 mean nothing was chosen.
        if (ColaboradoresDropdown.SelectedId == null || ColaboradoresDropdown.SelectedId == -1)
        {
            warning = warning + " Debe seleccionar un Colaborador.";
            flag = false;
        }
        else
        {
            IdColaborador = (int)ColaboradoresDropdown.SelectedId;
        }
        return flag;

    }
    public void AsignarColaborador()
    {
        if (ValidarColaborador())
        {
            ActualizarSupervisor.Raise(IdColaborador);
        }
        else
        {
            // The only warning already ends with a period, so replacing its last character leaves
            // the text unchanged.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

}
