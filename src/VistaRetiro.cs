/*
 * Collects a cash withdrawal request for the current register and sends it after an administrator
 * step. PreapararFormularioRetiro resets the view model, clears the fields and fills the header
 * from DataManager.CajaActual and Credenciales. SolicitarRetiro validates the fields, copying
 * receiver, reason and amount into the shared retiro object, and invokes ModalAdmin on success.
 * GenerarRetiro then adds the administrator, branch, cashier and register ids and passes the
 * object to ApiController.IngresarRetiro. Because it sends whatever the last validation stored,
 * GenerarRetiro belongs after a successful SolicitarRetiro.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class VistaRetiro : MonoBehaviour
{
    //campos cabecera
    [SerializeField] private TMP_Text NombreCaja;
    [SerializeField] private TMP_Text IdCaja;
    [SerializeField] private TMP_Text NombreCajero;
    //campos de formulario
    [SerializeField] private Campo MotivoRetiro_field;    
    [SerializeField] private Campo ReceptorRetiro_field;    
    [SerializeField] private Campo MontoRetiro_field;    
    [SerializeField] private Campo[] Campos;
    public GameEventStringSO Modal;
    private string warning;
    public UnityEvent ModalAdmin;

    /// <summary>
    /// Shared by two methods: ValidarRetiro fills in the form values and GenerarRetiro adds the
    /// ids. It is replaced on every PreapararFormularioRetiro.
    /// </summary>
    private RetiroViewModel retiro = new RetiroViewModel();

    public void PreapararFormularioRetiro()
    {
        retiro = new RetiroViewModel();
        LimpiarFormulario();
        PopulateDatosCaja();
    }
    private void PopulateDatosCaja()
    {
        // Both the current register and the cashier credentials are required. If either is
        // missing, the header labels keep their previous text and a modal is raised instead.
        if (DataManager.Instance.CajaActual != null && DataManager.Instance.Credenciales != null)
        {
            var idCajero = DataManager.Instance.Credenciales.id;
            NombreCajero.text = DataManager.Instance.Credenciales.nombre;
            IdCaja.text = DataManager.Instance.CajaActual.Id.ToString();
            NombreCaja.text = DataManager.Instance.CajaActual.NombreCaja;

        }
        else
        {
            Modal.Raise("Debe contar con credenciales para solicitar retiro.");
        }

    }

    public void LimpiarFormulario()
    {
        foreach (var input in Campos)
        {
            input.LimpiarInput();
        }
    }
    public void SolicitarRetiro()
    {
        if(ValidarRetiro())
        {
            ModalAdmin.Invoke();
        }
        else
        {
            // Each warning fragment ends with a comma, so trimming the commas and adding a period
            // closes the message.
            warning = warning.TrimEnd(',')+".";
            Modal.Raise(warning);
        }
        
    }

    public void GenerarRetiro()
    {
        // CredencialesAdmin, Credenciales and CajaActual are read without checks, so all three
        // must be set by the time this runs.
        retiro.IdAdministrador = DataManager.Instance.CredencialesAdmin.id;
        retiro.IdSucursal = DataManager.Instance.sucursalActual.id;
        retiro.IdCajero = DataManager.Instance.Credenciales.id;
        retiro.IdCaja = DataManager.Instance.CajaActual.Id;
        ApiController.Instance.IngresarRetiro(retiro);
    }
    public bool ValidarRetiro()
    {
        bool flag = true;
        warning = "Revisar los siguientes valores : ";
        string motivo = MotivoRetiro_field.GetInput();
        string receptor = ReceptorRetiro_field.GetInput();
        string monto = MontoRetiro_field.GetValue();
        // Every check runs even after an earlier one fails, so the modal lists all problems at
        // once. Values that pass are still written into retiro.
        if (receptor != "")
        {
            retiro.Receptor = receptor;
        }
        else
        {
            flag = false;
            warning += " Debe ingresar quien recibe el dinero,";
        }

        if (motivo != "")
        {
            retiro.Comentario= motivo;
        }
        else
        {
            flag = false;
            warning += " Debe ingresar una descripcion del retiro,";
        }
        if (monto != "" && decimal.TryParse(monto, out decimal valorMonto))
        {
            // Empty or non-numeric text falls through to the warning below.
            retiro.Monto = valorMonto;

        }
        else
        {
            warning += "El Monto no es valido,";
            flag = false;
        }
        
        return flag;
    }

}
