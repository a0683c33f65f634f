/*
 * Drives the administration screens end to end through text commands and checks what they show and
 * store. Every test first calls IniciarSesion, then sends commands such as abrir, pulsar,
 * escribir, elegir and cerrar through Ejecutar. It reads results back from label and field text
 * through Ver or Texto, from the text Ejecutar returns (modal messages appear there after "Modal:
 * "), and from the lists and selections held by DataManager.Instance. The helpers only build
 * command arrays, so steps are joined with Concat before one Ejecutar call. Table rows are read
 * 1-based: list index i is child [i + 1] of the table's transform.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class AdministracionTests : Prueba
{
    /// <summary>
    /// Tests read these lists (sucursales, clientes, colaboradores, cajasConsultadas) to find where
    /// a new record landed and to check stored values that no label shows.
    /// </summary>
    static DataManager Datos => DataManager.Instance;

    /// <summary>Picks an option of a searchable dropdown as the user does: types, then clicks the first match.</summary>
    static string[] Elegir(string lista, string texto) => new[] { "escribir " + lista + " " + texto, "pulsar " + lista + ".content[0]" };

    /// <summary>
    /// Email, primary phone and address are fixed, so only the RUT, the name and the optional
    /// secondary phone vary; with the default telefono2 the secondary-phone command types an empty
    /// value.
    /// </summary>
    static string[] AltaPersona(string rut, string nombre, string telefono2 = "") => new[]
    {
        "abrir ClientesHandler", "abrir VistaClienteParticular", "pulsar VistaClienteParticular.FormularioAltaPersonaCliente",
        "escribir VistaClienteParticular.Rut_field " + rut, "escribir VistaClienteParticular.NombreCompleto_field " + nombre,
        "escribir VistaClienteParticular.Email_field cliente@correo.cl", "escribir VistaClienteParticular.telefono_principal_field +56911112222",
        "escribir VistaClienteParticular.telefono_secundario_field " + telefono2, "escribir VistaClienteParticular.calle_field Los Aromos 12",
        "escribir VistaClienteParticular.comuna_field Nunoa", "escribir VistaClienteParticular.ciudad_field Santiago",
        "pulsar VistaClienteParticular.AltaCliente", "cerrar VistaClienteParticular"
    };

    /// <summary>A staff member made from a stored person found by the form's RUT lookup.</summary>
    static string[] AltaColaborador(string rut, string cargo, string clave) => new[]
    {
        "abrir ColaboradoresHandler", "abrir VistaColaborador", "pulsar VistaColaborador.FormularioAltaColaborador",
        "escribir BuscadorRut.Contenido " + rut, "pulsar BuscadorRut.BotonConsulta", "escribir VistaColaborador.Password_field " + clave
    }.Concat(Elegir("VistaColaborador.CargoDropdown", cargo)).Concat(Elegir("VistaColaborador.SucursalDropdown", "Casa Matriz"))
        .Concat(new[] { "pulsar VistaColaborador.AltaColaborador" }).ToArray();

    string Texto(string ruta) => Ver<TMP_Text>(ruta).text;

    /// <summary>
    /// Expects the starting data to hold the branch Casa Matriz in Plaza Centro and a till named
    /// Caja 1, each in row [1] of its table.
    /// </summary>
    [Fact]
    public void AlAbrirSucursalesSeListanSucursalesPlazasYCajas()
    {
        IniciarSesion();
        Ejecutar("abrir SucursalesHandler");
        Assert.Equal("Casa Matriz", Texto("SucursalesHandler.SucursalesTransform[1].Nombre"));
        Assert.Equal("Plaza Centro", Texto("SucursalesHandler.SucursalesTransform[1].Plaza"));
        Assert.Equal("Plaza Centro", Texto("SucursalesHandler.PlazasTransform[1].Nombre"));
        Assert.Equal("Caja 1", Texto("SucursalesHandler.CajasTransform[1].Nombre"));
        Assert.Equal("Casa Matriz", Texto("SucursalesHandler.CajasTransform[1].Sucursal"));
    }

    /// <summary>
    /// Names and streets typed into the form come back upper-cased (Sucursal Oriente is stored as
    /// SUCURSAL ORIENTE), while phones are kept as typed. The row path comes from the branch's
    /// index in Datos.sucursales, so index 1 gives SucursalesTransform[2]. The same path is reused
    /// after renaming, so the edit is expected to keep the branch in place.
    /// </summary>
    [Fact]
    public void SeCreaYSeModificaUnaSucursal()
    {
        IniciarSesion();
        var salida = Ejecutar(new[] { "abrir SucursalesHandler", "abrir VistaSucursal", "pulsar VistaSucursal.FormularioAltaSucursal",
            "escribir VistaSucursal.NombreSucursal_field Sucursal Oriente", "escribir VistaSucursal.Email_field oriente@empresa-demo.example",
            "escribir VistaSucursal.telefono_principal_field +56922223333", "escribir VistaSucursal.calle_field Avenida Oriente 456" }
            .Concat(Elegir("VistaSucursal.PlazasDropdownWithSearch", "Centro")).Concat(new[] { "pulsar VistaSucursal.AltaSucursal" }).ToArray());
        Assert.Contains("Modal: Sucursal creada con éxito.", salida);
        var fila = "SucursalesHandler.SucursalesTransform[" + (Datos.sucursales.FindIndex(s => s.Nombre == "SUCURSAL ORIENTE") + 1) + "]";
        Assert.Equal("+56922223333", Texto(fila + ".Telefono"));
        Assert.Equal("Plaza Centro", Texto(fila + ".Plaza"));
        // Opening the row for editing must load the stored values back into the form, checked here
        // on the street field's inner Contenido input.
        Ejecutar("pulsar " + fila + ".ModificarSucursal");
        Assert.Equal("AVENIDA ORIENTE 456", Ver<TMP_InputField>("VistaSucursal.calle_field.Contenido").text);
        Assert.Contains("Modal: Sucursal actualizada con éxito.",
            Ejecutar("escribir VistaSucursal.NombreSucursal_field Sucursal Oriente Alto", "pulsar VistaSucursal.AltaSucursal"));
        Assert.Equal("SUCURSAL ORIENTE ALTO", Texto(fila + ".Nombre"));
        // A malformed secondary phone is refused; a good one stays with its branch and is not sent when editing another
        Assert.Contains("Teléfono secundario debe tener al menos 10 dígitos", Ejecutar("pulsar " + fila + ".ModificarSucursal",
            "escribir VistaSucursal.telefono_secundario_field +5622", "pulsar VistaSucursal.AltaSucursal"));
        Ejecutar("escribir VistaSucursal.telefono_secundario_field +56922220001", "pulsar VistaSucursal.AltaSucursal",
            "pulsar SucursalesHandler.SucursalesTransform[1].ModificarSucursal", "pulsar VistaSucursal.AltaSucursal");
        Assert.Equal(("+56922220001", ""), (Datos.sucursales.Single(s => s.Nombre == "SUCURSAL ORIENTE ALTO").Contacto.telefono_secundario,
            Datos.sucursales.Single(s => s.id == 1).Contacto.telefono_secundario));
    }

    /// <summary>
    /// Plaza names are upper-cased the same way: Plaza Poniente is stored and listed as PLAZA
    /// PONIENTE, and FindIndex and the edit field both expect that stored form.
    /// </summary>
    [Fact]
    public void SeCreaYSeRenombraUnaPlaza()
    {
        IniciarSesion();
        Assert.Contains("Modal: Plaza creada con éxito.", Ejecutar("abrir SucursalesHandler", "abrir VistaPlaza", "pulsar VistaPlaza.FormularioAltaPlaza",
            "escribir VistaPlaza.NombrePlazaIngresado Plaza Poniente", "pulsar VistaPlaza.AgregarPlaza"));
        var fila = "SucursalesHandler.PlazasTransform[" + (Datos.Plazas.FindIndex(p => p.NombrePlaza == "PLAZA PONIENTE") + 1) + "]";
        Ejecutar("pulsar " + fila + ".ModificarPlaza");
        Assert.Equal("PLAZA PONIENTE", Ver<TMP_InputField>("VistaPlaza.NombrePlazaModificado.Contenido").text);
        Assert.Contains("Modal: Plaza actualizada con éxito.",
            Ejecutar("escribir VistaPlaza.NombrePlazaModificado Plaza Costa", "pulsar VistaPlaza.ModificarPlaza"));
        Assert.Equal("PLAZA COSTA", Texto(fila + ".Nombre"));
    }

    /// <summary>
    /// Elegir with the partial text Casa clicks content[0], so the search must list Casa Matriz
    /// first. The row index comes from Datos.cajasConsultadas, and editing must show the till's
    /// branch in the dropdown's inputField.
    /// </summary>
    [Fact]
    public void SeCreaYSeModificaUnaCaja()
    {
        IniciarSesion();
        Ejecutar(new[] { "abrir SucursalesHandler", "abrir VistaCaja", "pulsar VistaCaja.FormularioAltaCaja", "escribir VistaCaja.NombreCaja_field Caja Norte" }
            .Concat(Elegir("VistaCaja.SucursalDropdown", "Casa")).Concat(new[] { "pulsar VistaCaja.AltaCaja" }).ToArray());
        var fila = "SucursalesHandler.CajasTransform[" + (Datos.cajasConsultadas.FindIndex(c => c.NombreCaja == "CAJA NORTE") + 1) + "]";
        Assert.Equal("Casa Matriz", Texto(fila + ".Sucursal"));
        Ejecutar("pulsar " + fila + ".Modificar");
        Assert.Equal("Casa Matriz", Ver<TMP_InputField>("VistaCaja.SucursalDropdown.inputField").text);
        Ejecutar("escribir VistaCaja.NombreCaja_field Caja Express", "pulsar VistaCaja.AltaCaja");
        Assert.Equal("CAJA EXPRESS", Texto(fila + ".Nombre"));
    }

    /// <summary>
    /// Creates a plaza and a branch in it, then switches the operating branch through the two
    /// dropdowns, plaza first and branch second. Afterwards the home labels show the upper-cased
    /// names, the PlayerPrefs key SucursalSeleccionada holds the new branch's id, and
    /// cajasConsultadas is expected to be empty because no till was created for Sucursal Sur.
    /// </summary>
    [Fact]
    public void CambiarLaSucursalDeOperacionActualizaElInicioYLasCajas()
    {
        IniciarSesion();
        Ejecutar(new[] { "abrir SucursalesHandler", "abrir VistaPlaza", "pulsar VistaPlaza.FormularioAltaPlaza",
            "escribir VistaPlaza.NombrePlazaIngresado Plaza Sur", "pulsar VistaPlaza.AgregarPlaza", "abrir VistaSucursal",
            "pulsar VistaSucursal.FormularioAltaSucursal", "escribir VistaSucursal.NombreSucursal_field Sucursal Sur",
            "escribir VistaSucursal.Email_field sur@empresa-demo.example", "escribir VistaSucursal.telefono_principal_field +56922224444" }
            .Concat(Elegir("VistaSucursal.PlazasDropdownWithSearch", "Plaza Sur")).Concat(new[] { "pulsar VistaSucursal.AltaSucursal", "abrir CambioDeSucursal" })
            .Concat(Elegir("CambioDeSucursal.PlazasDropdown", "Plaza Sur")).Concat(Elegir("CambioDeSucursal.SucursalDropdown", "Sucursal Sur"))
            .Concat(new[] { "pulsar CambioDeSucursal.CambiarSucursal" }).ToArray());
        Assert.Equal("Sucursal : SUCURSAL SUR", Texto("HomeHandler.Sucursal"));
        Assert.Equal("Plaza : PLAZA SUR", Texto("HomeHandler.PlazaActual"));
        Assert.Equal(Datos.sucursalActual.id, PlayerPrefs.GetInt("SucursalSeleccionada"));
        Assert.Empty(Datos.cajasConsultadas);
    }

    /// <summary>
    /// CambioDeCaja is opened before the till is created, so its dropdown must also offer a till
    /// added while it is open; the chosen till's Id is expected under the PlayerPrefs key
    /// CajaSeleccionada.
    /// </summary>
    [Fact]
    public void CambiarLaCajaDeOperacionQuedaRecordada()
    {
        IniciarSesion();
        Ejecutar(new[] { "abrir SucursalesHandler", "abrir CambioDeCaja", "abrir VistaCaja", "pulsar VistaCaja.FormularioAltaCaja", "escribir VistaCaja.NombreCaja_field Caja Rapida" }
            .Concat(Elegir("VistaCaja.SucursalDropdown", "Casa")).Concat(new[] { "pulsar VistaCaja.AltaCaja" })
            .Concat(Elegir("CambioDeCaja.CajasDropdown", "Rapida")).Concat(new[] { "pulsar CambioDeCaja.CambiarCaja" }).ToArray());
        Assert.Equal("CAJA RAPIDA", Datos.CajaActual.NombreCaja);
        Assert.Equal(Datos.CajaActual.Id, PlayerPrefs.GetInt("CajaSeleccionada"));
        // Login steps for the existing colaborador 12345678-5, kept as commands so they can lead
        // each Arrancar run.
        var ingreso = new[] { "escribir LoginHandler.Rut_field 12345678-5", "escribir LoginHandler.Password_field ADMIN123", "pulsar LoginHandler.Login", "abrir SucursalesHandler" };
        Arrancar(ingreso.Concat(new[] { "abrir CambioDeCaja" }).Concat(Elegir("CambioDeCaja.CajasDropdown", "Rapida")).Append("pulsar CambioDeCaja.CambiarCaja").ToArray());
        // This run picks no till, so CAJA RAPIDA on the voucher screen and in the printed
        // DataManager.CajaActual can only come from the choice saved earlier.
        var otraVez = Arrancar(ingreso.Concat(new[] { "abrir VoucherHandler", "ver VoucherHandler.CajaActual_Text", "ver DataManager.CajaActual" }).ToArray());
        Assert.Contains("VoucherHandler.CajaActual_Text: CAJA : CAJA RAPIDA", otraVez);
        Assert.Contains("\"NombreCaja\": \"CAJA RAPIDA\"", otraVez);
    }

    /// <summary>
    /// Two clients are added, elementosPorPagina is set to 1, and the screen is closed and reopened
    /// before anything is read. With one client per page the page count equals the client count:
    /// with 3 clients the three labels read 3, 1 and 3. The second page must then show
    /// Datos.clientes[1].
    /// </summary>
    [Fact]
    public void LosClientesSeListanBuscanYPaginan()
    {
        IniciarSesion();
        Ejecutar(AltaPersona("20111222-2", "Rosa Zapata").Concat(AltaPersona("9876543-3", "Luis Zamora")).ToArray());
        Escena.Poner("ClientesHandler.elementosPorPagina", 1);
        Ejecutar("cerrar ClientesHandler", "abrir ClientesHandler");
        var total = Datos.clientes.Count;
        Assert.Equal((total.ToString(), "1", total.ToString()), (Texto("ClientesHandler.totalElementosText"), Texto("ClientesHandler.paginaActualText"), Texto("ClientesHandler.TotalPaginasText")));
        Ejecutar("pulsar ClientesHandler.botonPaginaSiguiente");
        Assert.Equal(("2", Datos.clientes[1].nombre), (Texto("ClientesHandler.paginaActualText"), Texto("ClientesHandler.ColumnTransform[1].Nombre")));
        // Search is expected to ignore case (zapata finds ROSA ZAPATA) and to reset the total to
        // the number of matches; a search with no match reports 0 in OutConsultaText.
        Ejecutar("escribir ClientesHandler.searchInputField zapata");
        Assert.Equal(("1", "ROSA ZAPATA"), (Texto("ClientesHandler.totalElementosText"), Texto("ClientesHandler.ColumnTransform[1].Nombre")));
        Ejecutar("escribir ClientesHandler.searchInputField nadie");
        Assert.Equal("0 Clientes encontrados.", Texto("ClientesHandler.OutConsultaText"));
    }

    /// <summary>
    /// The RUT is typed as bare digits, 76543216, and the client found must carry 7654321-6. A
    /// found client narrows the table to one row, giving childCount 2 because rows start at child
    /// [1]; a miss leaves childCount 1.
    /// </summary>
    [Fact]
    public void ConsultarUnClientePorSuRut()
    {
        IniciarSesion();
        Ejecutar(AltaPersona("7654321-6", "Marta Rios"));
        Ejecutar("abrir ConsultarRutCliente", "escribir ConsultarRutCliente.Contenido 76543216", "pulsar ConsultarRutCliente.BotonConsulta");
        Assert.Equal("Cliente encontrado.", Texto("ConsultarRutCliente.OutConsultaText"));
        Assert.Equal("7654321-6", Datos.clienteConsultado.id_rut);
        Assert.Equal((2, "MARTA RIOS"), (Ver<Transform>("ClientesHandler.ColumnTransform").childCount, Texto("ClientesHandler.ColumnTransform[1].Nombre")));
        // A lookup in the staff form's BuscadorRut must leave ConsultarRutCliente's result text
        // unchanged, so the two searchers keep separate outputs.
        Ejecutar("abrir ColaboradoresHandler", "abrir VistaColaborador", "escribir BuscadorRut.Contenido 123456785", "pulsar BuscadorRut.BotonConsulta");
        Assert.Equal(("Persona encontrada", "Cliente encontrado."), (Texto("BuscadorRut.OutConsultaText"), Texto("ConsultarRutCliente.OutConsultaText")));
        Ejecutar("escribir ConsultarRutCliente.Contenido 102030400", "pulsar ConsultarRutCliente.BotonConsulta");
        Assert.Equal((1, "0 Clientes encontrados."), (Ver<Transform>("ClientesHandler.ColumnTransform").childCount, Texto("ClientesHandler.OutConsultaText")));
        // ConsultarCliente must show the person modal and load the person into
        // VistaClienteParticular, seen in the upper-cased name in its field.
        Assert.Contains("Modal: Persona encontrada.", Ejecutar("abrir ConsultarCliente", "escribir ConsultarCliente.Contenido 76543216", "pulsar ConsultarCliente.BotonConsulta"));
        Assert.Equal("MARTA RIOS", Ver<TMP_InputField>("VistaClienteParticular.NombreCompleto_field.Contenido").text);
    }

    [Fact]
    public void SeCreanYSeModificanClientesPersonaYEmpresa()
    {
        IniciarSesion();
        Assert.Contains("Modal: Cliente creado con éxito.", Ejecutar(AltaPersona("16000001-5", "Jorge Pinto")));
        Ejecutar("abrir VistaClienteEmpresa", "pulsar VistaClienteEmpresa.FormularioAltaEmpresaCliente", "escribir VistaClienteEmpresa.comuna_field maip");
        // Typing maip must list these three communes in this order, so the match ignores case and
        // can fall anywhere in the name; content[0] then picks Maipú. The city search for santi
        // must give Santiago alone.
        Assert.Equal(new[] { "Maipú", "Isla de Maipo", "San José de Maipo" }, Ver<Transform>("VistaClienteEmpresa.ComunaDropdown.content").Cast<Transform>().Select(t => t.GetComponentInChildren<TMP_Text>().text));
        Ejecutar("pulsar VistaClienteEmpresa.ComunaDropdown.content[0]", "escribir VistaClienteEmpresa.ciudad_field santi");
        Assert.Equal(new[] { "Santiago" }, Ver<Transform>("VistaClienteEmpresa.CiudadDropdown.content").Cast<Transform>().Select(t => t.GetComponentInChildren<TMP_Text>().text));
        Assert.Contains("Modal: Cliente creado con éxito.", Ejecutar("pulsar VistaClienteEmpresa.CiudadDropdown.content[0]", "escribir VistaClienteEmpresa.Rut_field 76543210-3", "escribir VistaClienteEmpresa.NombreRazonSocial_field Taller Los Andes SpA",
            "escribir VistaClienteEmpresa.Email_field contacto@losandes.cl", "escribir VistaClienteEmpresa.telefono_principal_field +56225556666",
            "pulsar VistaClienteEmpresa.AltaCliente", "cerrar VistaClienteEmpresa"));
        Ejecutar("escribir ClientesHandler.searchInputField pinto", "pulsar ClientesHandler.ColumnTransform[1].ModificarCliente");
        Assert.Equal("16000001-5", Ver<TMP_InputField>("VistaClienteParticular.Rut_field.Contenido").text);
        Ejecutar("escribir VistaClienteParticular.NombreCompleto_field Jorge Pinto Vega", "pulsar VistaClienteParticular.AltaCliente",
            "escribir ClientesHandler.searchInputField andes", "pulsar ClientesHandler.ColumnTransform[1].ModificarCliente");
        Assert.Equal("TALLER LOS ANDES SPA", Ver<TMP_InputField>("VistaClienteEmpresa.NombreRazonSocial_field.Contenido").text);
        // Commune and city are expected as picked from the lists, Maipú and Santiago, and not
        // upper-cased like the company name.
        Assert.Equal(("Maipú", "Santiago"), (Ver<TMP_InputField>("VistaClienteEmpresa.comuna_field.Contenido").text, Ver<TMP_InputField>("VistaClienteEmpresa.ciudad_field.Contenido").text));
        Ejecutar("escribir VistaClienteEmpresa.telefono_principal_field +56225557777", "pulsar VistaClienteEmpresa.AltaCliente",
            "escribir ClientesHandler.searchInputField los andes");
        Assert.Equal("+56225557777", Texto("ClientesHandler.ColumnTransform[1].Telefono"));
        Ejecutar("escribir ClientesHandler.searchInputField vega");
        Assert.Equal("JORGE PINTO VEGA", Texto("ClientesHandler.ColumnTransform[1].Nombre"));
        // VistaClienteEmpresa is still open from the edit, so its new-company button is pressed
        // directly to start a fresh form for Taller Los Lagos.
        Assert.Contains("Modal: Cliente creado con éxito.", Ejecutar("pulsar VistaClienteEmpresa.FormularioAltaEmpresaCliente", "escribir VistaClienteEmpresa.Rut_field 77222333-1",
            "escribir VistaClienteEmpresa.NombreRazonSocial_field Taller Los Lagos SpA", "escribir VistaClienteEmpresa.Email_field contacto@loslagos.cl",
            "escribir VistaClienteEmpresa.telefono_principal_field +56225558888", "pulsar VistaClienteEmpresa.AltaCliente"));
        // A company edited right after another keeps nothing of the first one's giro or secondary phone.
        Ejecutar("escribir ClientesHandler.searchInputField los andes", "pulsar ClientesHandler.ColumnTransform[1].ModificarCliente", "escribir VistaClienteEmpresa.Giro_field Repuestos",
            "escribir VistaClienteEmpresa.telefono_secundario_field 225559999", "pulsar VistaClienteEmpresa.AltaCliente", "escribir ClientesHandler.searchInputField los lagos",
            "pulsar ClientesHandler.ColumnTransform[1].ModificarCliente", "pulsar VistaClienteEmpresa.AltaCliente", "escribir ClientesHandler.searchInputField lagos",
            "pulsar ClientesHandler.ColumnTransform[1].ModificarCliente");
        // Los Lagos is saved once after the Los Andes edit and then reopened, so any giro or
        // secondary phone carried over in the form would have been stored and would show here.
        Assert.Equal(("", ""), (Ver<TMP_InputField>("VistaClienteEmpresa.Giro_field.Contenido").text, Ver<TMP_InputField>("VistaClienteEmpresa.telefono_secundario_field.Contenido").text));
    }

    /// <summary>
    /// The expected modal text spells exito without an accent, unlike the other success messages,
    /// and must match it exactly.
    /// </summary>
    [Fact]
    public void SeCopianLosDatosDeUnCliente()
    {
        IniciarSesion();
        Ejecutar(AltaPersona("13579246-2", "Elena Copia"));
        Assert.Contains("Modal: Datos del cliente copiados con exito.", Ejecutar("escribir ClientesHandler.searchInputField copia", "pulsar ClientesHandler.ColumnTransform[1].Copiar"));
        Assert.Equal(("13579246-2", "ELENA COPIA"), (Datos.ClienteCopiado.id_rut, Datos.ClienteCopiado.nombre));
    }

    /// <summary>
    /// With one row per page, row [1] of the first page is the administrator and the page count
    /// equals Datos.colaboradores.Count; page 2 must show colaboradores[1].
    /// </summary>
    [Fact]
    public void LosColaboradoresSeListanYPaginan()
    {
        IniciarSesion();
        Ejecutar(AltaPersona("17222333-8", "Tomas Pagina").Concat(AltaColaborador("17222333-8", "Ayudante", "clave1")).ToArray());
        Escena.Poner("ColaboradoresHandler.elementosPorPagina", 1);
        Ejecutar("cerrar ColaboradoresHandler", "abrir ColaboradoresHandler");
        Assert.Equal(("Administrador General", "Administrador"), (Texto("ColaboradoresHandler.ColumnTransform[1].Nombre"), Texto("ColaboradoresHandler.ColumnTransform[1].Cargo")));
        Assert.Equal(Datos.colaboradores.Count.ToString(), Texto("ColaboradoresHandler.TotalPaginasText"));
        Ejecutar("pulsar ColaboradoresHandler.botonPaginaSiguiente");
        Assert.Equal(("2", Datos.colaboradores[1].Persona.nombre_completo), (Texto("ColaboradoresHandler.paginaActualText"), Texto("ColaboradoresHandler.ColumnTransform[1].Nombre")));
    }

    /// <summary>
    /// The staff RUT is entered as bare digits, 187654327, and the colaborador is found by
    /// 18765432-7. The row shows the person's upper-cased name, Cargo as picked (Cajero), and Casa
    /// Matriz as Sucursal, because AltaColaborador always picks that branch.
    /// </summary>
    [Fact]
    public void SeCreaUnColaboradorDesdeLaBusquedaDelRutSeModificaEIngresa()
    {
        IniciarSesion();
        Ejecutar(AltaPersona("18765432-7", "Pablo Nuevo"));
        var salida = Ejecutar(AltaColaborador("187654327", "Cajero", "clave123"));
        Assert.Contains("Modal: Colaborador creado con éxito.", salida);
        Assert.Equal("Persona encontrada", Texto("BuscadorRut.OutConsultaText"));
        var fila = "ColaboradoresHandler.ColumnTransform[" + (Datos.colaboradores.FindIndex(c => c.rut_persona == "18765432-7") + 1) + "]";
        Assert.Equal(("PABLO NUEVO", "Cajero", "Casa Matriz"), (Texto(fila + ".Nombre"), Texto(fila + ".Cargo"), Texto(fila + ".Sucursal")));
        Ejecutar("pulsar " + fila + ".ModificarColaborador");
        Assert.Equal("18765432-7", Ver<TMP_InputField>("VistaColaborador.Rut_field.Contenido").text);
        Assert.Contains("Modal: Colaborador actualizado con éxito.", Ejecutar(
            "escribir VistaColaborador.telefono_principal_field +56955556666", "pulsar VistaColaborador.AltaColaborador"));
        Assert.Equal("+56955556666", Texto(fila + ".Telefono"));
        // LoginHandler is opened again so the new colaborador can log in with the password set at
        // creation; the home Cargo label then shows that colaborador's role.
        Ejecutar("abrir LoginHandler");
        Assert.Contains("Modal: Login exitoso.", IniciarSesion("18765432-7", "clave123"));
        Assert.Equal("Cargo : Cajero", Texto("HomeHandler.Cargo"));
    }

    /// <summary>
    /// The administrator sees MenuAdministracion, and after logging in as a Vendedor the same
    /// object must be inactive.
    /// </summary>
    [Fact]
    public void LoQueElCargoNoPuedeUsarQuedaOcultoTrasIngresar()
    {
        IniciarSesion();
        Assert.True(Ver<GameObject>("MenuAdministracion").activeSelf);
        Ejecutar(AltaPersona("22222222-2", "Vera Vendedora").Concat(AltaColaborador("22222222-2", "Vendedor", "venta1")).ToArray());
        Ejecutar("abrir LoginHandler");
        Assert.Contains("Modal: Login exitoso.", IniciarSesion("22222222-2", "venta1"));
        Assert.Equal("Cargo : Vendedor", Texto("HomeHandler.Cargo"));
        Assert.False(Ver<GameObject>("MenuAdministracion").activeSelf);
    }

    /// <summary>
    /// Each form is submitted empty or with bad values and must answer with what to fix. The
    /// unchanged Datos.sucursales count shows the empty branch form stored nothing. The expected
    /// texts keep two spaces after the colon, and where they end in a comma only the start of the
    /// message is compared.
    /// </summary>
    [Fact]
    public void LosFormulariosAvisanLoQueFaltaSinConsultarAlServidor()
    {
        IniciarSesion();
        var sucursales = Datos.sucursales.Count;
        var aviso = Ejecutar("abrir SucursalesHandler", "abrir VistaSucursal", "pulsar VistaSucursal.FormularioAltaSucursal", "pulsar VistaSucursal.AltaSucursal");
        Assert.Contains("Modal: Revisar los siguientes valores :  Email, Nombre completo,", aviso);
        Assert.Contains("Debe seleccionar Plaza.", aviso);
        Assert.Equal(sucursales, Datos.sucursales.Count);
        Assert.Contains("Modal: Revisar los siguientes valores :  Nombre completo.", Ejecutar("abrir VistaPlaza", "pulsar VistaPlaza.AgregarPlaza"));
        Assert.Contains("Modal: Revisar los siguientes valores :  Debe ingresar un nombre para la Caja, Debe seleccionar una Sucursal.",
            Ejecutar("abrir VistaCaja", "pulsar VistaCaja.FormularioAltaCaja", "pulsar VistaCaja.AltaCaja"));
        // 12345678-9 differs from the valid 12345678-5 only in its check digit, and Replace turns
        // the fixed email into one without @, so both Rut and Email must be reported.
        Assert.Contains("Modal: Revisar los siguientes valores :  Rut, Email,", Ejecutar(AltaPersona("12345678-9", "Rut Malo").Select(c => c.Replace("cliente@correo.cl", "cliente.correo.cl")).ToArray()));
        // Every required company field is filled, so only the short secondary phone +5622555 is
        // left to be named.
        Assert.Contains(" Telefono secundario.", Ejecutar("abrir VistaClienteEmpresa", "pulsar VistaClienteEmpresa.FormularioAltaEmpresaCliente",
            "escribir VistaClienteEmpresa.Rut_field 76543210-3", "escribir VistaClienteEmpresa.NombreRazonSocial_field Otra SpA",
            "escribir VistaClienteEmpresa.Email_field otra@correo.cl", "escribir VistaClienteEmpresa.telefono_principal_field +56225556666",
            "escribir VistaClienteEmpresa.telefono_secundario_field +5622555", "pulsar VistaClienteEmpresa.AltaCliente"));
        // The administrator's RUT is found, so only the two dropdown choices are missing.
        Assert.Contains("Modal: Revisar los siguientes valores :  Debe seleccionar Cargo, Debe seleccionar Sucursal.", Ejecutar("abrir ColaboradoresHandler",
            "abrir VistaColaborador", "pulsar VistaColaborador.FormularioAltaColaborador", "escribir BuscadorRut.Contenido 123456785",
            "pulsar BuscadorRut.BotonConsulta", "pulsar VistaColaborador.AltaColaborador"));
        Assert.Contains("Modal: Debe seleccionar una Sucursal para operar.", Ejecutar("abrir CambioDeSucursal", "pulsar CambioDeSucursal.CambiarSucursal"));
        Assert.Contains("Modal: Debe seleccionar una Caja para operar.", Ejecutar("abrir CambioDeCaja", "pulsar CambioDeCaja.CambiarCaja"));
    }

    /// <summary>
    /// Typing 153456780 is formatted as 15345678-0 and refused, which disables BotonConsulta, and
    /// pressing it then reports the button as unavailable. The same digits with check digit K,
    /// typed with dots, are accepted; K is the Chilean modulo-11 digit for 15345678. All zeros get
    /// their own message, and 11 digits are refused again.
    /// </summary>
    [Fact]
    public void LaConsultaSoloSeHabilitaConUnRutValido()
    {
        IniciarSesion();
        var boton = Ver<UnityEngine.UI.Button>("ConsultarRutCliente.BotonConsulta");
        Ejecutar("abrir ConsultarRutCliente", "escribir ConsultarRutCliente.Contenido 153456780");
        Assert.Equal(("15345678-0", "Rut inválido", false), (Ver<TMP_InputField>("ConsultarRutCliente.Contenido").text, Texto("ConsultarRutCliente.OutText"), boton.interactable));
        Assert.Contains("El botón no está disponible.", Ejecutar("pulsar ConsultarRutCliente.BotonConsulta"));
        Ejecutar("escribir ConsultarRutCliente.Contenido 000");
        Assert.Equal("Rut inválido - solo contiene ceros", Texto("ConsultarRutCliente.OutText"));
        Ejecutar("escribir ConsultarRutCliente.Contenido 15.345.678K");
        Assert.Equal(("", true), (Texto("ConsultarRutCliente.OutText"), boton.interactable));
        Ejecutar("escribir ConsultarRutCliente.Contenido 98765432101");
        Assert.Equal(("Rut inválido", false), (Texto("ConsultarRutCliente.OutText"), boton.interactable));
    }

    /// <summary>
    /// 102030400 is used as a RUT with no client, company or person behind it, and each form must
    /// show the not-found message. The duplicate and empty-password cases must leave
    /// Datos.colaboradores without 14888999-6.
    /// </summary>
    [Fact]
    public void LoQueNoExisteLoDiceElServidor()
    {
        IniciarSesion();
        Ejecutar("abrir ConsultarRutCliente", "escribir ConsultarRutCliente.Contenido 102030400", "pulsar ConsultarRutCliente.BotonConsulta");
        Assert.Equal("Cliente no encontrado.", Texto("ConsultarRutCliente.OutConsultaText"));
        // elegir switches ConsultarCliente to company lookup, so a miss is reported as Empresa no
        // encontrada.
        Assert.Contains("Modal: Empresa no encontrada.", Ejecutar("abrir ConsultarCliente", "elegir ConsultarCliente.TipoCliente Empresa",
            "escribir ConsultarCliente.Contenido 102030400", "pulsar ConsultarCliente.BotonConsulta"));
        Assert.Contains("Modal: Persona no encontrada", Ejecutar("abrir ColaboradoresHandler", "abrir VistaColaborador",
            "pulsar VistaColaborador.FormularioAltaColaborador", "escribir BuscadorRut.Contenido 102030400", "pulsar BuscadorRut.BotonConsulta"));
        Assert.Equal("Persona no registrada", Texto("BuscadorRut.OutConsultaText"));
        Assert.Contains("Modal: Ya existe un colaborador con el RUT 12345678-5.", Ejecutar(AltaColaborador("12345678-5", "Cajero", "otra")));
        Ejecutar(AltaPersona("14888999-6", "Sin Clave"));
        // With an empty clave, AltaColaborador types an empty value into Password_field, which
        // must be refused; the next assert checks that nothing was stored.
        Assert.Contains("Modal: Debe ingresar una contraseña.", Ejecutar(AltaColaborador("14888999-6", "Cajero", "")));
        Assert.DoesNotContain(Datos.colaboradores, c => c.rut_persona == "14888999-6");
    }

    /// <summary>
    /// AltaPersona always fills the primary phone with +56911112222, so the list shows that number,
    /// while the edit form's secondary field must hold the extra number given here.
    /// </summary>
    [Fact]
    public void ElTelefonoSecundarioDelClienteSeGuardaComoSecundario()
    {
        IniciarSesion();
        Ejecutar(AltaPersona("12121212-9", "Dos Fonos", "+56933334444").Concat(new[] { "escribir ClientesHandler.searchInputField dos fonos" }).ToArray());
        Assert.Equal("+56911112222", Texto("ClientesHandler.ColumnTransform[1].Telefono"));
        Ejecutar("pulsar ClientesHandler.ColumnTransform[1].ModificarCliente");
        Assert.Equal("+56933334444", Ver<TMP_InputField>("VistaClienteParticular.telefono_secundario_field.Contenido").text);
    }

    /// <summary>
    /// The first branch is opened for editing before the new-branch form is used. A new branch must
    /// then be added while Datos.sucursales[0] keeps the name Casa Matriz.
    /// </summary>
    [Fact]
    public void UnaAltaTrasModificarCreaOtraSucursal()
    {
        IniciarSesion();
        Ejecutar(new[] { "abrir SucursalesHandler", "pulsar SucursalesHandler.SucursalesTransform[1].ModificarSucursal", "pulsar VistaSucursal.FormularioAltaSucursal",
            "escribir VistaSucursal.NombreSucursal_field Sucursal Nueva", "escribir VistaSucursal.Email_field nueva@empresa-demo.example",
            "escribir VistaSucursal.telefono_principal_field +56922225555" }.Concat(Elegir("VistaSucursal.PlazasDropdownWithSearch", "Centro"))
            .Concat(new[] { "pulsar VistaSucursal.AltaSucursal" }).ToArray());
        Assert.Equal("Casa Matriz", Datos.sucursales[0].Nombre);
        Assert.Contains(Datos.sucursales, s => s.Nombre == "SUCURSAL NUEVA");
    }

    /// <summary>
    /// Estado is expected to be hidden after creation. Editing, choosing De Baja and saving must
    /// show De Baja in the row, and the right password is then refused with the same message as a
    /// wrong one.
    /// </summary>
    [Fact]
    public void UnColaboradorDadoDeBajaYaNoIngresa()
    {
        IniciarSesion();
        Ejecutar(AltaPersona("19444555-5", "Baja Pronto").Concat(AltaColaborador("19444555-5", "Mecánico", "clave9")).ToArray());
        Assert.False(Ver<GameObject>("VistaColaborador.Estado").activeSelf);
        var fila = "ColaboradoresHandler.ColumnTransform[" + (Datos.colaboradores.FindIndex(c => c.rut_persona == "19444555-5") + 1) + "]";
        Ejecutar("pulsar " + fila + ".ModificarColaborador", "elegir VistaColaborador.Estado De Baja", "pulsar VistaColaborador.AltaColaborador");
        Assert.Equal("De Baja", Texto(fila + ".Estado"));
        Ejecutar("abrir LoginHandler");
        Assert.Contains("Modal: RUT o contraseña incorrectos.", IniciarSesion("19444555-5", "clave9"));
    }
}
