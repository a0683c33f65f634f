/*
 * Drives one form that creates or edits a discount tied either to a service or to a product. Each
 * Formulario method sets the mode: it loads the selected item from DataManager, fills the
 * read-only labels, hides every button and shows only that mode's save and calculate buttons, and,
 * when editing, puts the stored name and percentage into the fields. The calculate methods turn
 * the typed percentage into PorcentajeIngresado and preview the amounts. The save methods validate
 * into a request object and hand it to ApiController, or raise Modal with the joined warnings. The
 * validators read PorcentajeIngresado, not the field, so a percentage typed after the last
 * calculation is not what gets saved.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class VistaDescuento : MonoBehaviour
{
    [SerializeField] private TMP_Text TituloText;

    [Header("Datos Produco o Servicio")][Space]
    [SerializeField] private TMP_Text CodInterno_text;
    [SerializeField] private TMP_Text Descripcion_text;
    [SerializeField] private TMP_Text Nombre_text;
    [SerializeField] private TMP_Text PrecioActual_text;
    [SerializeField] private TMP_Text Descuento_text;
    [SerializeField] private TMP_Text ValorConDescuento_text;

    [SerializeField] private Campo DescripccionDescuento_field;
    [SerializeField] private Campo Procentaje_field;
    /// <summary>
    /// Every field LimpiarFormulario clears; the name and percentage fields above are read and
    /// written on their own.
    /// </summary>
    [SerializeField] private Campo[] Campos;
    /// <summary>
    /// Request for creating a service discount, replaced by a new instance each time the create
    /// form opens and filled by ValidarAltaDescuentoServicio.
    /// </summary>
    private CrearDescuentoYRelacionarServicioViewModel DescuentoServicio = new CrearDescuentoYRelacionarServicioViewModel();
    
    /// <summary>
    /// Request for creating a product discount, replaced on each product create form and filled by
    /// ValidarAltaDescuentoProducto.
    /// </summary>
    private CrearDescuentoYRelacionarProductoViewModel DescuentoProducto = new CrearDescuentoYRelacionarProductoViewModel();
    
    public TMP_Dropdown AltaOBaja;
    /// <summary>
    /// Maps the dropdown onto descuentoModificado.Estado; any value other than 0 or 1 leaves Estado
    /// as it was. The modify validators repeat this mapping just before sending.
    /// </summary>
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

    private DescuentoActivoServicioViewModel descuentoServicioSelecionado = new DescuentoActivoServicioViewModel();
    private DescuentoActivoProductoViewModel descuentoProductoSelecionado = new DescuentoActivoProductoViewModel();
    /// <summary>
    /// One instance reused for every edit in both modes; each modify validation overwrites its id,
    /// name, percentage, branch, SinTermino and Estado before it is sent.
    /// </summary>
    private Descuento descuentoModificado = new Descuento();
    private Producto productoSelecionado = new Producto();
    private Servicio servicioSelecionado = new Servicio();
    
    [Header("Eventos")][Space]
    public GameEventStringSO Modal;
    
    /// <summary>
    /// Built by appending "message," parts; each validation starts it empty.
    /// </summary>
    private string warning;
    /// <summary>
    /// Only the calculate methods set it to a value from 1 to 99; 0 means no valid percentage, and
    /// every validator rejects 0.
    /// </summary>
    private float PorcentajeIngresado = 0f;

    [Header("Botones")][Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAltaDescuentoServicio;
    [SerializeField] private GameObject BotonModificarDescuentoServicio;
    [SerializeField] private GameObject BotonCalcularDescuentoServicio;

    [SerializeField] private GameObject BotonAltaDescuentoProducto;
    [SerializeField] private GameObject BotonCalcularDescuentoProducto;
    [SerializeField] private GameObject BotonModificarDescuentoProducto;


    // * Eventos

    private void OnEnable() {
        // Paired with the removal in OnDisable, so re-enabling the view does not register the
        // handler twice.
        AltaOBaja.onValueChanged.AddListener(OnTipoAltaChanged);
    }

    private void OnDisable() {
        AltaOBaja.onValueChanged.RemoveListener(OnTipoAltaChanged);
    }
    // Método que se llama cuando cambia la selección
    private void OnTipoAltaChanged(int value) {
        // The passed value is ignored; AsignarAltaOBaja reads the dropdown directly.
        AsignarAltaOBaja();                
    }
    
    // * ------------------------------
    // *  Metodos Editar/Alta de descuentos Relacionado a Servicios

    public void FormularioAltaDescuentoServicio(){

        this.TituloText.text = "Crear Descuento";
        // A fresh request, so a name or percentage from an earlier creation does not carry over.
        this.DescuentoServicio = new CrearDescuentoYRelacionarServicioViewModel();
        // ServicioConsultado has to be set in DataManager before this form opens; the labels and
        // IdServicio come from it.
        this.servicioSelecionado = DataManager.Instance.ServicioConsultado;
        this.PorcentajeIngresado = 0;

        // Hidden because a new discount is always saved with Estado true by its validator.
        this.AltaOBaja.gameObject.SetActive(false);

        // Labels and fields are cleared before PopulateServicio writes the new values.
        this.LimpiarProducto();
        this.LimpiarFormulario();
        this.PopulateServicio();
        this.DesactivarBotones();
        this.BotonAltaDescuentoServicio.SetActive(true);
        this.BotonCalcularDescuentoServicio.SetActive(true);
    }

    /// <summary>
    /// The price is shown with default number formatting, unlike the previews, which use F0 or
    /// 0.00.
    /// </summary>
    public void PopulateServicio(){
        this.CodInterno_text.text = this.servicioSelecionado.Id.ToString();
        this.Descripcion_text.text = this.servicioSelecionado.Descripcion;
        this.Nombre_text.text = this.servicioSelecionado.Nombre;
        this.PrecioActual_text.text = this.servicioSelecionado.Precio.ToString();
        
    }
    /// <summary>
    /// Loads the stored discount by id into the fields. PorcentajeIngresado is reset to 0 and
    /// nothing is calculated here, so saving needs a press of the calculate button first.
    /// </summary>
    public void FormularioModificarDescuentoServicio(int id){
        
        this.TituloText.text = "Modificar Descuento";

        this.PrecioActual_text.gameObject.SetActive(true);

        this.descuentoServicioSelecionado = DataManager.Instance.ObtenerDescuentoServicioParticularPorId(id);

        this.servicioSelecionado = DataManager.Instance.ServicioConsultado;

        this.PorcentajeIngresado = 0;

        this.AltaOBaja.gameObject.SetActive(true);
        // Setting the value raises onValueChanged only when it actually changes; RefreshShownValue
        // then updates the caption.
        this.AltaOBaja.value = 0;
        this.AltaOBaja.RefreshShownValue();

        this.PopulateServicio();
        this.DesactivarBotones();
        this.BotonModificarDescuentoServicio.SetActive(true);
        this.BotonCalcularDescuentoServicio.SetActive(true);


        // Set directly because, when the dropdown already showed 0, no change event fired to do
        // it.
        this.descuentoModificado.Estado = true;
        this.DescripccionDescuento_field.SetInput(this.descuentoServicioSelecionado.NombreDescuento);
        
        this.Procentaje_field.SetInput(this.descuentoServicioSelecionado.ProcentajeDescuento.ToString());
        
    }

    public void FormularioAltaDescuentoProducto(){

        this.TituloText.text = "Crear Descuento";
        this.PrecioActual_text.gameObject.SetActive(true);

        this.DescuentoProducto = new CrearDescuentoYRelacionarProductoViewModel();
        // ProductoConsultado supplies the code, names and IdProducto; the price shown comes from
        // the business data instead.
        this.productoSelecionado = DataManager.Instance.ProductoConsultado;

        this.PorcentajeIngresado = 0;  

        this.AltaOBaja.gameObject.SetActive(false);
        this.AltaOBaja.value = 0;
        this.AltaOBaja.RefreshShownValue();

        this.LimpiarProducto();
        this.LimpiarFormulario();
        this.PopulateProducto();
        this.DesactivarBotones();
        this.BotonAltaDescuentoProducto.SetActive(true);
        this.BotonCalcularDescuentoProducto.SetActive(true);

        // Runs the calculation on an empty field, so only its fallback branch runs: the labels
        // show 0.00 and the business PrecioFinal.
        this.CalcularDescuentoProducto();
        
    }

    public void PopulateProducto(){
        this.CodInterno_text.text = this.productoSelecionado.CodigoInterno;
        this.Descripcion_text.text = this.productoSelecionado.DescripcionProducto;
        this.Nombre_text.text = this.productoSelecionado.NombreCorto;
        // PrecioFinal of NegocioConsultado is the same base CalcularDescuentoProducto uses, so the
        // shown price and the preview agree.
        this.PrecioActual_text.text = DataManager.Instance.NegocioConsultado.PrecioFinal.ToString();
    }

    public void LimpiarProducto(){
        this.CodInterno_text.text = "";
        this.Descripcion_text.text = "";
        this.Nombre_text.text = "";
        this.PrecioActual_text.text = "";
    }

    /// <summary>
    /// Unlike the service edit, this ends by calculating, so PorcentajeIngresado takes the stored
    /// percentage when its text parses as an int from 1 to 99, and otherwise 0.
    /// </summary>
    public void FormularioModificarDescuentoProducto(int id){
        
        this.TituloText.text = "Modificar Descuento";
        this.PrecioActual_text.gameObject.SetActive(true);

        this.descuentoProductoSelecionado = DataManager.Instance.ObtenerDescuentoProductoParticularPorId(id);

        this.productoSelecionado = DataManager.Instance.ProductoConsultado;

        this.AltaOBaja.gameObject.SetActive(true);
        this.AltaOBaja.value = 0;
        this.AltaOBaja.RefreshShownValue();

        this.PopulateProducto();
        this.DesactivarBotones();
        this.BotonModificarDescuentoProducto.SetActive(true);
        this.BotonCalcularDescuentoProducto.SetActive(true);


        this.descuentoModificado.Estado = true;
        this.DescripccionDescuento_field.SetInput(this.descuentoProductoSelecionado.NombreDescuento);
        
        this.Procentaje_field.SetInput(this.descuentoProductoSelecionado.PorcentajeDescuento.ToString());

        // Must follow the SetInput calls so the calculation reads the loaded percentage.
        this.CalcularDescuentoProducto();
    }

    // * ------------------------------
    // *  Metodos Validar Formularios

    public void AltaDescuentoProducto(){
        if(this.ValidarAltaDescuentoProducto()){
            ApiController.Instance.CrearDescuentoYRelacionarProducto(DescuentoProducto);
        }else{
            // Removes the trailing comma each validator adds after every message, and ends with a
            // period. Needs at least one message; with an empty warning the Substring call throws.
            warning = warning.Substring(0, warning.Length - 1);
            warning = warning + ".";
            // With both errors the message reads "Debe escribir un nombre para el descuento,Debe
            // calcular un porcetaje de descuento mayor a 0." with no space after the comma.
            this.Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Checks both rules without stopping at the first, so warning can hold both messages; the
    /// branch, SinTermino, Estado and product id are written even when it returns false.
    /// </summary>
    private bool ValidarAltaDescuentoProducto(){
        bool validado = true;
        warning = "";
        string nom = DescripccionDescuento_field.GetInput();

        if(nom != ""){
            this.DescuentoProducto.NombreDescuento = nom;
        }else{
            this.warning = this.warning + "Debe escribir un nombre para el descuento,";
            validado = false;
        }
        // Non-zero only after a calculation accepted a value from 1 to 99.
        if (this.PorcentajeIngresado != 0){
            this.DescuentoProducto.PorcentajeDescuento = this.PorcentajeIngresado;
        }else{
            this.warning = this.warning + "Debe calcular un porcetaje de descuento mayor a 0,";
            validado = false;
        }
        
        this.DescuentoProducto.IdSucursal = DataManager.Instance.sucursalActual.id;
        this.DescuentoProducto.SinTermino = true;
        this.DescuentoProducto.Estado = true;
        this.DescuentoProducto.IdProducto = this.productoSelecionado.Id;

        return validado;
    }

    public void ModificarDescuentoProducto(){
        if(this.ValidarModificarDescuentoProducto()){
            // Sends the shared descuentoModificado; the product link is not set here, only the
            // discount id.
            ApiController.Instance.CrearOModificarDescuento(this.descuentoModificado);
        }else{
            warning = warning.Substring(0, warning.Length - 1);
            warning = warning + ".";
            this.Modal.Raise(warning);
        }
    }

    private bool ValidarModificarDescuentoProducto(){
        bool validado = true;
        warning = "";
        string nom = DescripccionDescuento_field.GetInput();

        if(nom != ""){
            this.descuentoModificado.NombreDescuento = nom;
        }else{
            this.warning = this.warning + "Debe escribir un nombre para el descuento,";
            validado = false;
        }
        if (this.PorcentajeIngresado != 0){
            this.descuentoModificado.PorcentajeDescuento = this.PorcentajeIngresado;
        }else{
            this.warning = this.warning + "Debe calcular un porcetaje de descuento mayor a 0,";
            validado = false;
        }
        
        // The id comes from the discount loaded by FormularioModificarDescuentoProducto, so that
        // form must have run first.
        this.descuentoModificado.Id = this.descuentoProductoSelecionado.IdDescuento;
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

    /// <summary>
    /// Example: PrecioFinal 1500 at 10% gives a discount of 150 and a total of 1350, both shown
    /// with no decimals. Outside 1..99 or unparsable text, the labels show 0.00 and the full price,
    /// and PorcentajeIngresado goes to 0, so the form refuses to save.
    /// </summary>
    public void CalcularDescuentoProducto(){
        // int.TryParse rejects text such as "10.5" or "10%", which then takes the fallback branch.
        if (int.TryParse(Procentaje_field.GetInput(), out int Porcentaje))
        {
            if(Porcentaje >= 1 && Porcentaje <= 99){
                PorcentajeIngresado = Porcentaje;
                
                decimal PrecioPeso = DataManager.Instance.NegocioConsultado.PrecioFinal;
                
                // The cast to decimal comes before the division; integer division of 1 to 99 by
                // 100 would give 0.
                decimal Descuento = PrecioPeso * ((decimal)Porcentaje / 100);
                decimal ValorTotalDescuento = PrecioPeso - Descuento;

                // F0 rounds: PrecioFinal 999 at 15% gives 149.85 and 849.15, shown as 150 and 849.
                this.Descuento_text.text = Descuento.ToString("F0");
                this.ValorConDescuento_text.text = ValorTotalDescuento.ToString("F0");
            }else{
                PorcentajeIngresado = 0;
                this.Descuento_text.text = "0.00";
                this.ValorConDescuento_text.text = DataManager.Instance.NegocioConsultado.PrecioFinal.ToString("0.00");
            }
        }
        else
        {
            PorcentajeIngresado = 0;
            this.Descuento_text.text = "0.00";
            this.ValorConDescuento_text.text = DataManager.Instance.NegocioConsultado.PrecioFinal.ToString("0.00");
        }
    }

    /// <summary>
    /// Same steps as CalcularDescuentoProducto, using servicioSelecionado.Precio as the base; 2000
    /// at 25% shows 500 and 1500.
    /// </summary>
    public void CalcularDescuentoServicio(){
        if (int.TryParse(Procentaje_field.GetInput(), out int Porcentaje))
        {
            if(Porcentaje >= 1 && Porcentaje <= 99){
                PorcentajeIngresado = Porcentaje;
                
                // Services base the discount on their own Precio, as the fallback branches show it.
                decimal PrecioPeso = this.servicioSelecionado.Precio;
                
                decimal Descuento = PrecioPeso * ((decimal)Porcentaje / 100);
                decimal ValorTotalDescuento = PrecioPeso - Descuento;

                this.Descuento_text.text = Descuento.ToString("F0");
                this.ValorConDescuento_text.text = ValorTotalDescuento.ToString("F0");
            }else{
                PorcentajeIngresado = 0;
                this.Descuento_text.text = "0.00";
                this.ValorConDescuento_text.text = this.servicioSelecionado.Precio.ToString("0.00");
            }
        }
        else
        {
            PorcentajeIngresado = 0;
            this.Descuento_text.text = "0.00";
            this.ValorConDescuento_text.text = this.servicioSelecionado.Precio.ToString("0.00");
        }
    }

    public void LimpiarFormulario()
    {
        // Relies on every element being assigned in the inspector; a null entry would throw here.
        foreach (Campo campos in this.Campos)
        {
            campos.LimpiarInput();
        }
    }

    public void DesactivarBotones()
    {
        foreach (GameObject b in this.Botones)
        {
            b.SetActive(false);
        }
    }

    //* ------------------------------
    //* Validaciones Relacionado a Servicios

    public void AltaDescuentoServicio(){
        if(this.ValidarAltaDescuentoServicio()){
            // On success only the request is sent; the form is not cleared or closed here.
            ApiController.Instance.CrearDescuentoYRelacionarServicio(DescuentoServicio);
        }else{
            warning = warning.Substring(0, warning.Length - 1);
            warning = warning + ".";
            this.Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Same rules as the product validator, except the request is linked through IdServicio.
    /// </summary>
    private bool ValidarAltaDescuentoServicio(){
        bool validado = true;
        warning = "";
        string nom = DescripccionDescuento_field.GetInput();
        
        if(nom != ""){
            this.DescuentoServicio.NombreDescuento = nom;
        }else{
            this.warning = this.warning + "Debe escribir un nombre para el descuento,";
            validado = false;
        }
        if (this.PorcentajeIngresado != 0){
            this.DescuentoServicio.PorcentajeDescuento = this.PorcentajeIngresado;
        }else{
            this.warning = this.warning + "Debe calcular un porcetaje de descuento mayor a 0,";
            validado = false;
        }
        
        this.DescuentoServicio.IdSucursal = DataManager.Instance.sucursalActual.id;
        this.DescuentoServicio.SinTermino = true;
        this.DescuentoServicio.Estado = true;
        // Taken from the service loaded when the create form opened.
        this.DescuentoServicio.IdServicio = this.servicioSelecionado.Id;

        return validado;
    }

    public void ModificarDescuentoServicio(){
        if(this.ValidarModificarDescuentoServicio()){
            // Uses the same call as the product edit; both modes send a Descuento and differ only
            // in where its id comes from.
            ApiController.Instance.CrearOModificarDescuento(this.descuentoModificado);
        }else{
            warning = warning.Substring(0, warning.Length - 1);
            warning = warning + ".";
            this.Modal.Raise(warning);
        }
    }

    private bool ValidarModificarDescuentoServicio(){
        bool validado = true;
        warning = "";
        string nom = DescripccionDescuento_field.GetInput();
        
        if(nom != ""){
            this.descuentoModificado.NombreDescuento = nom;
        }else{
            this.warning = this.warning + "Debe escribir un nombre para el descuento,";
            validado = false;
        }
        if (this.PorcentajeIngresado != 0){
            this.descuentoModificado.PorcentajeDescuento = this.PorcentajeIngresado;
        }else{
            this.warning = this.warning + "Debe calcular un porcetaje de descuento mayor a 0,";
            validado = false;
        }
        
        // The id comes from the discount loaded by FormularioModificarDescuentoServicio.
        this.descuentoModificado.Id = this.descuentoServicioSelecionado.IdDescuento;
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
}
