/*
 * Runs the vehicle form: it fills Campo fields from a work order or from
 * DataManager.Instance.VehiculoConsultado, copies and checks them back into vActual, and toggles
 * or clears the inputs. Plate and id lookups are sent to ApiController.Instance. PopulateVehiculo
 * only reads VehiculoConsultado, so the lookup result must already be stored there before it is
 * called. GetVehiculo is the way out for callers: it runs ValidarVehiculo, then returns vActual
 * when valid, or raises the collected warning through Modal and returns null. vActual and warning
 * are the state shared between these steps.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VehiculoHandler : MonoBehaviour
{
    [SerializeField] TMP_Text OutText;
    [Header("Datos Vehiculo")]
    [Space]
    [SerializeField] Campo Patente_field;
    [SerializeField] Campo Kilometraje_field;
    [SerializeField] Campo Kilometraje_Salida_field;
    [SerializeField] Campo ProximoServicio_field;
    [SerializeField] Campo Marca_field;
    [SerializeField] Campo Year_field;
    [SerializeField] Campo Version_field;
    [SerializeField] Campo Modelo_field;
    [SerializeField] Campo Motor_field;
    [SerializeField] Campo Chassis_field;
    [SerializeField] Campo Color_field;
    [SerializeField] Campo Delantera_field;
    [SerializeField] Campo Trasera_field;
    [SerializeField] Campo FAire_field;
    [SerializeField] Campo FAceite_field;
    [SerializeField] Campo FCabina_field;
    [SerializeField] Campo FComb_field;
    /// <summary>
    /// Looped over by LimpiarFormulario, DesabilitarCampos and HabilitarCampos, which each handle
    /// Patente_field with a separate call as well.
    /// </summary>
    [SerializeField] Campo[] Campos;
    public TMP_InputField[] inputFields;
    public GameEventStringSO ConsultarPatente;
    public Button BotonConsulta;
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    /// <summary>
    /// Built by ValidarVehiculo and shown by GetVehiculo; it holds only the text from the last
    /// validation.
    /// </summary>
    string warning;
    /// <summary>
    /// ValidarVehiculo writes into this instance, so a numeric input left empty keeps whatever
    /// value vActual already had.
    /// </summary>
    public Vehiculo vActual = new Vehiculo();
    public OTHandler OTHandler;
    private void Start()
    {
        // The form is cleared only when OTHandler.ordenConsultada has Id 0; any other id leaves
        // the fields untouched at startup.
        if (OTHandler.ordenConsultada.Id == 0) LimpiarVehiculo();
    }

    public void LimpiarVehiculo()
    {
        vActual = new();
        // Patente_field is cleared by its own call; LimpiarFormulario then clears the fields in
        // Campos and OutText.
        Patente_field.LimpiarInput();
        LimpiarFormulario();
    }
    public void CheckPatente(string _patente)
    {
        // Null and empty both disable BotonConsulta and show the required-plate message in
        // OutText.
        if (!string.IsNullOrEmpty(_patente))
        {
            OutText.text = "";
            BotonConsulta.interactable = true;
        }
        else
        {
            OutText.text = "Patente es obligatoria";
            BotonConsulta.interactable = false;
        }
    }
    
    
    public void ConsultarPatenteIngresada()
    {
        ApiController.Instance.ObtenerVehiculoPorPatente(Patente_field.GetInput());
    }

    public void ConsultarPatentePorId(int id)
    {
        ApiController.Instance.ObtenerVehiculoPorId(id);
    }

    /// <summary>
    /// Unlike PopulateVehiculo, this fills Kilometraje_Salida_field and does not touch vActual,
    /// which only picks these values up on the next ValidarVehiculo. CompletarTarea is called after
    /// every field is set.
    /// </summary>
    public void PopulateVehiculoConOT(OrdenDeTrabajo ot)
    {
        Patente_field.SetInput(ot.Patente);
        ProximoServicio_field.SetInput(ot.ProximoServicio.ToString());
        Kilometraje_field.SetInput(ot.Kilometraje.ToString());
        Kilometraje_Salida_field.SetInput(ot.KilometrajeSalida.ToString());
        Marca_field.SetInput(ot.Marca);
        Year_field.SetInput(ot.Year.ToString());
        Version_field.SetInput(ot.Version);
        Modelo_field.SetInput(ot.Modelo);
        Motor_field.SetInput(ot.Motor);
        Chassis_field.SetInput(ot.Chassis);
        Color_field.SetInput(ot.Color);
        Delantera_field.SetInput(ot.Delantera);
        Trasera_field.SetInput(ot.Trasera);
        FAire_field.SetInput(ot.Faire);
        FAceite_field.SetInput(ot.Faceite);
        FCabina_field.SetInput(ot.FCabina);
        FComb_field.SetInput(ot.FComb);
        OTHandler.CompletarTarea();
    }


    /// <summary>
    /// Kilometraje_Salida_field is not set here, so it keeps its previous content.
    /// </summary>
    public void PopulateVehiculo()
    {
        vActual = DataManager.Instance.VehiculoConsultado;
        Patente_field.SetInput(vActual.Patente);
        ProximoServicio_field.SetInput(vActual.ProximoServicio.ToString());
        Kilometraje_field.SetInput(vActual.Kilometraje.ToString());
        Marca_field.SetInput(vActual.Marca);
        Year_field.SetInput(vActual.Year.ToString());
        Version_field.SetInput(vActual.Version);
        Modelo_field.SetInput(vActual.Modelo);
        Motor_field.SetInput(vActual.Motor);
        Chassis_field.SetInput(vActual.Chassis);
        Color_field.SetInput(vActual.Color);
        Delantera_field.SetInput(vActual.Delantera);
        Trasera_field.SetInput(vActual.Trasera);
        FAire_field.SetInput(vActual.Faire);
        FAceite_field.SetInput(vActual.Faceite);
        FCabina_field.SetInput(vActual.Fcabina);
        FComb_field.SetInput(vActual.Fcomb);

    }
    /// <summary>
    /// Copies the form into vActual. A missing plate, a bad mileage (entry, exit or next service)
    /// or a bad year makes it return false.
    /// </summary>
    public bool ValidarVehiculo()
    {
        bool valido = true;
        // warning is reset on every call, and each failed check appends its own text, so several
        // failures read as one list.
        warning = "Revisar los siguientes valores : ";
        // Campos obligatorios

        string kmInput = Kilometraje_field.GetValue();
        string kmsInput = Kilometraje_Salida_field.GetValue();
        string proxInput = ProximoServicio_field.GetValue();
        string yearInput = Year_field.GetInput();
        var patenteInput = Patente_field.GetInput();
        // A null or empty plate fails, and vActual.Patente keeps its old value in that case.
        if(patenteInput != null && patenteInput != "")
        {
            vActual.Patente = patenteInput;
        }
        else
        {
            valido = false;
            warning = warning + " Debe ingresar una Patente,";
        }
        // Campos numéricos (nullable)
        if (kmInput != "")
        {

            // int.TryParse rejects decimals and thousands separators, so "12.500" fails and the
            // warning grows and valido is set to false.
            if (int.TryParse(kmInput, out int km))
                vActual.Kilometraje = km;
            else
            {
                warning = warning + "Kilometraje debe ser un número válido, ";
                valido = false;
            }

        }
        // As with Kilometraje, empty text skips this block and the value in vActual stays as it
        // was; only text that int.TryParse accepts is stored.
        if (proxInput != "")
        {

            if (int.TryParse(proxInput, out int prox))
                vActual.ProximoServicio = prox;
            else
            {
                warning = warning + "Proximo Servicio debe ser un número válido, ";
                valido = false;
            }

        }
        if (kmsInput != "")
        {
            if (int.TryParse(kmsInput, out int kms))
                vActual.KilometrajeSalida = kms;
            else
            {
                warning = warning + "Kilometraje Salida debe ser un número válido, ";
                valido = false;
            }

        }

        // Year
        if (yearInput != "")
        {

            // short holds -32768 to 32767, so "70000" fails here just like non-numeric text and
            // sets valido to false.
            if (short.TryParse(yearInput, out short year))
            {
                vActual.Year = year;
            }
            else
            {

                warning = warning + $"Year '{yearInput}' no es válido.";
                valido = false;
            }
        }


        // String sin validación especial
        vActual.Marca = Marca_field.GetInput();
        // The text fields from here on are copied as given, even when an earlier check failed, so
        // vActual changes whether or not the result is true.
        vActual.Version = Version_field.GetInput();
        vActual.Modelo = Modelo_field.GetInput();
        vActual.Motor = Motor_field.GetInput();
        
        // String automáticos

        vActual.Faire = FAire_field.GetInput();
        vActual.Faceite = FAceite_field.GetInput();
        vActual.Fcabina = FCabina_field.GetInput();
        vActual.Fcomb = FComb_field.GetInput();
        vActual.Trasera = Trasera_field.GetInput();
        vActual.Delantera = Delantera_field.GetInput();
        
        vActual.Chassis = Chassis_field.GetInput();
        vActual.Color = Color_field.GetInput();

       
        
        return valido;
        

    }

   

    public void DesabilitarCampos()
    {
        Patente_field.SetInteractable(false);
        foreach (var campo in Campos)
        {
            campo.SetInteractable(false);
        }
        BotonConsulta.interactable = false;
    }

    public void HabilitarCampos()
    {
        Patente_field.SetInteractable(true);
        foreach (var campo in Campos)
        {
            campo.SetInteractable(true);
        }
        BotonConsulta.interactable = true;
    }

    public Vehiculo GetVehiculo()
    {
        // Callers get null on failure and must check for it; the warning has already been shown
        // through Modal by then.
        if (ValidarVehiculo())
        {
            return vActual;
        }
        else
        {
            // Drops the last character and adds a period. With only the plate check failing,
            // "Revisar los siguientes valores :  Debe ingresar una Patente," becomes "...
            // Patente.".
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
            return null;
        }
    }
    /// <summary>
    /// Clears each Campo in Campos and OutText, but not Patente_field or vActual; LimpiarVehiculo
    /// covers those.
    /// </summary>
    public void LimpiarFormulario()
    {
        foreach (var campo in Campos)
        {
            campo.LimpiarInput();
        }
        OutText.text = "";
    }

    public void RespuestaConsulta(string _string)
    {
        // Writes the given text to OutText, the same label CheckPatente uses for its message.
        OutText.text = _string; 
    }
}
