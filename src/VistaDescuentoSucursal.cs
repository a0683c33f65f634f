using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Form for a discount that applies to the whole current branch. Unlike the product view, the
/// percentage is read from the field at validation time, with no Calcular step.
/// </summary>
public class VistaDescuentoSucursal : MonoBehaviour
{
    [SerializeField] private TMP_Text TituloText;

    [SerializeField] private Campo DescripccionDescuento_field;
    [SerializeField] private Campo Procentaje_field;
    [SerializeField] private Campo[] Campos;
    private ViewModelDescuentoSucursal descuentoSucursal = new ViewModelDescuentoSucursal();

    public TMP_Dropdown AltaOBaja;
    public void AsignarAltaOBaja(){
        // 0 = Ingreso
        // 1 = Baja
        if (AltaOBaja.value == 0)
            this.descuentoModificado.Estado = true;
        else if (AltaOBaja.value == 1)
        {
            Debug.LogWarning("BAJA ESTADO");
            this.descuentoModificado.Estado = false;    
        }
    }

    /// <summary>
    /// Shared by every edit and never recreated; Id is taken again from the selected discount on
    /// each validation.
    /// </summary>
    private Descuento descuentoModificado = new Descuento();
    private Descuento descuentoSucursalSeleccionado = new Descuento();

    [Header("Eventos")][Space]
    public GameEventStringSO Modal;
    
    /// <summary>
    /// Built by appending "message," parts; each validation starts it empty.
    /// </summary>
    private string warning;
    private float PorcentajeIngresado = 0f;

    [Header("Botones")][Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAltaDescuentoSucursal;
    [SerializeField] private GameObject BotonModificarDescuentoSucursal;


    // * Eventos

    private void OnEnable() {
        // Keeps Estado in sync with the dropdown while the view is active.
        AltaOBaja.onValueChanged.AddListener(OnTipoAltaChanged);
    }

    private void OnDisable() {
        AltaOBaja.onValueChanged.RemoveListener(OnTipoAltaChanged);
    }
    // Método que se llama cuando cambia la selección
    private void OnTipoAltaChanged(int value) {
        AsignarAltaOBaja();                
    }
    
    // * ------------------------------
    // *  Metodos Editar/Alta de descuentos Relacionado a Sucursales

    public void FormularioAltaDescuentoSucursal(){

        this.TituloText.text = "Crear Descuento";

        //* Creamos el viewmode que se utilizara para la api
        this.descuentoSucursal = new ViewModelDescuentoSucursal();

        //* Desactivamos el selector de alta o baja
        this.AltaOBaja.gameObject.SetActive(false);

        this.LimpiarFormulario();
        this.DesactivarBotones();
        this.BotonAltaDescuentoSucursal.SetActive(true);
    }

    public void FormularioModificarDescuentoSucursal(int id){
        
        this.TituloText.text = "Modificar Descuento";

        //* Descuento de la sucursal que se mostrara en el formulario
        this.descuentoSucursalSeleccionado = DataManager.Instance.ObtenerDescuentoSucursalPorId(id);

        // Pre-seeded from the stored discount, but each validator overwrites it with the parsed
        // field value.
        this.PorcentajeIngresado = this.descuentoSucursalSeleccionado.PorcentajeDescuento;

        //* Se activa el select para seleccionar alta o baja
        this.AltaOBaja.gameObject.SetActive(true);

        //* Se asigna por defecto la opcion de alta
        this.AltaOBaja.value = 0;

        //* Refresca la opcion de seleccion seleccionada por defecto
        this.AltaOBaja.RefreshShownValue();
        
        this.DesactivarBotones();
        this.BotonModificarDescuentoSucursal.SetActive(true);

        //* Asigna como modificacion por defecto alta
        this.descuentoModificado.Estado = true;

        //* Cargar descripccion en el campo descripccion
        this.DescripccionDescuento_field.SetInput(this.descuentoSucursalSeleccionado.NombreDescuento);
        
        //* Cargar porcentaje en el campo porcentaje
        this.Procentaje_field.SetInput(this.descuentoSucursalSeleccionado.PorcentajeDescuento.ToString());
        
    }

    // * ------------------------------
    // *  Metodos Validar Formularios

    //* Valida y crea un descuento para la sucursal
    public void AltaDescuentoSucursal(){
        // If validation fails, the request is not sent and the collected messages are shown
        // instead.
        if(this.ValidarAlatDescuentoSucursal()){
            ApiController.Instance.CrearDescuentoSucursal(descuentoSucursal);
        }else{
            // Trims the final comma and adds a period. Needs at least one message, which validado
            // false guarantees.
            warning = warning.Substring(0, warning.Length - 1);
            warning = warning + ".";
            this.Modal.Raise(warning); //* Mensaje de no valido
        }
    }

    //* Validacion de alta de descuento de sucursal
    private bool ValidarAlatDescuentoSucursal(){
        // The create request fields are set on every call, even when validation fails.
        bool validado = true;
        warning = "";
        string nom = DescripccionDescuento_field.GetInput();
        
        //* Se obtiene el porcentaje
        if (int.TryParse(Procentaje_field.GetInput(), out int Porcentaje))
        {
            if(Porcentaje >= 1 && Porcentaje <= 99){
                PorcentajeIngresado = Porcentaje;
            }else{
                PorcentajeIngresado = 0;
            }
        }
        else
        {
            PorcentajeIngresado = 0;
        }

        //* Valida que se haya escrito una descripcion
        if(nom != ""){
            this.descuentoSucursal.NombreDescuento = nom;
        }else{
            this.warning = this.warning + "Debe escribir un nombre para el descuento,";
            validado = false;
        }

        //* Valida que el porcentaje sea mayor a 0
        if (this.PorcentajeIngresado != 0){
            this.descuentoSucursal.PorcentajeDescuento = this.PorcentajeIngresado;
        }else{
            this.warning = this.warning + "Debe ingresar un porcetaje de descuento mayor a 0,";
            validado = false;
        }
        
        // New branch discounts always belong to the current branch, have no end date and start
        // active.
        this.descuentoSucursal.IdSucursal = DataManager.Instance.sucursalActual.id;
        this.descuentoSucursal.SinTermino = true;
        this.descuentoSucursal.Estado = true;

        return validado;
    }

    //* Validar y modificar descuento de sucursal
    public void ModificarDescuentoSucusarl(){
        if(this.ValidarModificarDescuentoSucusarl()){
            ApiController.Instance.CrearOModificarDescuento(this.descuentoModificado);
        }else{
            warning = warning.Substring(0, warning.Length - 1);
            warning = warning + ".";
            this.Modal.Raise(warning); //* Si no se valida se envia un mensaje
        }
    }

    private bool ValidarModificarDescuentoSucusarl(){
        // Same parsing as create, but writes into descuentoModificado, which also carries Estado
        // from the dropdown.
        bool validado = true;
        warning = "";
        string nom = DescripccionDescuento_field.GetInput();

        //* se obtiene el porcentajes
        if (int.TryParse(Procentaje_field.GetInput(), out int Porcentaje))
        {
            if(Porcentaje >= 1 && Porcentaje <= 99){
                PorcentajeIngresado = Porcentaje;
            }else{
                PorcentajeIngresado = 0;
            }
        }
        else
        {
            PorcentajeIngresado = 0;
        }
        
        //* valida que se haya escrito un nombre o descripcion
        if(nom != ""){
            this.descuentoModificado.NombreDescuento = nom;
        }else{
            this.warning = this.warning + "Debe escribir un nombre para el descuento,";
            validado = false;
        }

        //* valida que el porcentaje sea mayor a 0
        if (this.PorcentajeIngresado != 0){
            this.descuentoModificado.PorcentajeDescuento = this.PorcentajeIngresado;
        }else{
            this.warning = this.warning + "Debe ingresar un porcetaje de descuento mayor a 0,";
            validado = false;
        }
        
        // The record id comes from the discount loaded by FormularioModificarDescuentoSucursal.
        this.descuentoModificado.Id = this.descuentoSucursalSeleccionado.Id;
        this.descuentoModificado.IdSucursal = DataManager.Instance.sucursalActual.id;
        this.descuentoModificado.SinTermino = true;
        
        // 0 = Ingreso
        // 1 = Baja
        if (this.AltaOBaja.value == 0)
            this.descuentoModificado.Estado = true;
        else if (this.AltaOBaja.value == 1)
        {
            Debug.LogWarning("BAJA ESTADO");
            this.descuentoModificado.Estado = false;    
        }
        return validado;
    }


    //* Limpiar los campos de ingreso
    public void LimpiarFormulario()
    {
        foreach (Campo campos in this.Campos)
        {
            campos.LimpiarInput();
        }
    }

    //* Desactivar los userinterface de botones
    public void DesactivarBotones()
    {
        foreach (GameObject b in this.Botones)
        {
            b.SetActive(false);
        }
    }
}
