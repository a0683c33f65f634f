/*
 * Tests the form widgets by building each one's object tree in code, filling its serialized fields
 * by reflection, and only then activating the shared root, so components start as they do when a
 * scene loads. Each test then drives the widget through selection, typed text, key presses or
 * direct calls, and asserts on what it produces: field text, warning text, border colors, option
 * lists, selected ids and raised events. All wiring has to happen before Raiz.SetActive(true).
 * Dispose destroys the root and advances a frame, so the next test starts from an empty scene. The
 * last class drives whole screens through the Prueba command helpers instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Objects built as the scene holds them, under a root that is activated as a scene loads
/// and destroyed after each test.</summary>
public abstract class Objetos : IDisposable
{
    /// <summary>
    /// Root of every object a test makes. It carries a RectTransform so its children lay out as UI,
    /// and the constructor deactivates it so no component enables before the test has set its
    /// fields.
    /// </summary>
    protected readonly GameObject Raiz = new GameObject("Pruebas", typeof(RectTransform));

    protected Objetos() => Raiz.SetActive(false);

    /// <summary>A new child object with this component.</summary>
    protected T Nuevo<T>(string nombre, Component padre = null) where T : Component
    {
        // Every object is created with a RectTransform, so Nuevo<RectTransform> finds that one and
        // adds nothing.
        var objeto = new GameObject(nombre, typeof(RectTransform));
        // worldPositionStays is false so the child keeps its local layout. Without a parent the
        // object goes straight under Raiz and stays inactive with it.
        objeto.transform.SetParent(padre != null ? padre.transform : Raiz.transform, false);
        return objeto.GetComponent<T>() ?? objeto.AddComponent<T>();
    }

    /// <summary>A serialized setting, as the inspector holds it.</summary>
    protected static void Poner(object o, string campo, object valor) =>
        o.GetType().GetField(campo, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, valor);

    /// <summary>Types as the user does: the field takes the focus, its text changes, and it loses the focus.</summary>
    protected static void Escribir(TMP_InputField campo, string texto)
    {
        // The order is the point: select, change, deselect. The Campo tests expect uppercase and
        // thousands formatting to appear only after the field loses focus, so setting the text
        // without the final deselect would leave the raw text.
        EventSystem.current.SetSelectedGameObject(campo.gameObject);
        campo.text = texto;
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void Dispose()
    {
        // Destroy is deferred, so one frame is run to let the root and everything under it,
        // EventSystem included, actually go before the next test builds its own.
        UnityEngine.Object.Destroy(Raiz);
        EngineLoop.RunFrame();
    }
}

public class WidgetsTests : Objetos
{
    /// <summary>
    /// Three distinct colors, so a border assertion shows which of the three settings the field
    /// applied.
    /// </summary>
    static readonly Color Normal = Color.white, Elegido = Color.blue, Error = Color.red;

    /// <summary>
    /// Each test needs its own EventSystem, because selection goes through EventSystem.current,
    /// which is only set once this object is enabled by activating the root.
    /// </summary>
    public WidgetsTests() => Nuevo<EventSystem>("EventSystem");

    /// <summary>
    /// Builds a Campo with its input child, warning text and border image, and hands back the last
    /// two so tests can read what the field writes there.
    /// </summary>
    Campo NuevoCampo(string nombre, out TMP_Text aviso, out Image borde)
    {
        var campo = Nuevo<Campo>(nombre);
        campo.Contenido = Nuevo<TMP_InputField>("Contenido", campo);
        // OutText and InputFieldBorder are set by reflection, not as properties, so renaming
        // either field makes setup throw.
        Poner(campo, "OutText", aviso = Nuevo<TextMeshProUGUI>("OutText", campo));
        Poner(campo, "InputFieldBorder", borde = Nuevo<Image>("Borde", campo));
        // Field names are assembled from the pair, so "Selected" becomes
        // borderColorSelectedSetting, with one ColorSetting asset per state.
        foreach (var (ajuste, color) in new[] { ("Normal", Normal), ("Selected", Elegido), ("Error", Error) })
        {
            var activo = ScriptableObject.CreateInstance<ColorSetting>();
            activo.color = color;
            Poner(campo, "borderColor" + ajuste + "Setting", activo);
        }
        return campo;
    }

    [Fact]
    public void CampoRevisaRutCorreoYTelefono()
    {
        var rut = NuevoCampo("Rut_field", out var aviso, out var borde);
        // With CheckRut on onValueChanged, every text change revalidates, whether typed or set
        // through SetInput.
        rut.Contenido.onValueChanged.AddPersistentListener(rut.CheckRut);
        Raiz.SetActive(true);
        // Nine bare characters come back with a dash before the last one, and 5 is accepted as the
        // check digit for 12345678.
        Escribir(rut.Contenido, "123456785");
        Assert.Equal(("12345678-5", "", Normal), (rut.GetInput(), aviso.text, borde.color));
        // Changing only the check digit to 9 makes the same number invalid, which turns the border
        // red and writes the warning.
        rut.SetInput("12345678-9");
        Assert.Equal(("Rut inválido", Error), (aviso.text, borde.color));
        // A lowercase k check digit is stored uppercase and passes.
        Escribir(rut.Contenido, "10000013k");
        Assert.Equal(("10000013-K", ""), (rut.GetInput(), aviso.text));
        // An all-zero entry is left unformatted and gets its own message.
        Escribir(rut.Contenido, "000");
        Assert.Equal(("000", "Rut inválido - solo contiene ceros"), (rut.GetInput(), aviso.text));

        rut.CheckEmail("correo@dominio");
        Assert.Equal("Email inválido", aviso.text);
        rut.CheckEmail("a@b.cl");
        Assert.Equal("Email inválido", aviso.text);
        rut.CheckEmail("correo@dominio.cl");
        Assert.Equal("", aviso.text);

        // CheckNumber returns its verdict. A number that is only too short returns false but
        // leaves the warning empty, while one containing a space also writes "Número inválido".
        Assert.True(rut.CheckNumber("+56912345678"));
        Assert.False(rut.CheckNumber("+5691"));
        Assert.Equal("", aviso.text);
        Assert.False(rut.CheckNumber("+56 9123456"));
        Assert.Equal("Número inválido", aviso.text);
        rut.CheckNumber1("+56912345678");
        Assert.Equal("", aviso.text);
        // CheckNumber1 only writes the warning, and it rejects the same digits once the leading
        // plus is missing.
        rut.CheckNumber1("56912345678");
        Assert.Equal("Número inválido", aviso.text);
    }

    [Fact]
    public void CampoObligatorioMarcaSuBordeLimitaYPasaAMayusculas()
    {
        // PermitoCampoVacio false makes Nombre mandatory, and maxCharacters 6 caps its length.
        // Giro keeps the defaults and serves as the optional field to compare against.
        var nombre = NuevoCampo("Nombre_field", out var aviso, out var borde);
        (nombre.PermitoCampoVacio, nombre.maxCharacters) = (false, 6);
        var giro = NuevoCampo("Giro_field", out var avisoGiro, out var bordeGiro);
        Raiz.SetActive(true);
        // Straight after activation the empty mandatory field is already red, while the optional
        // one stays normal.
        Assert.Equal((Error, Normal), (borde.color, bordeGiro.color));
        EventSystem.current.SetSelectedGameObject(nombre.Contenido.gameObject);
        Assert.Equal(Elegido, borde.color);
        // While focused, "juan perez" is cut to six characters and stays lowercase. The uppercase
        // only appears on deselect.
        nombre.Contenido.text = "juan perez";
        Assert.Equal(("juan p", ""), (nombre.GetInput(), aviso.text));
        EventSystem.current.SetSelectedGameObject(null);
        Assert.Equal(("JUAN P", Normal), (nombre.GetInput(), borde.color));
        // Clearing a mandatory field marks it red again with a warning.
        nombre.LimpiarInput();
        Assert.Equal(("Dato obligatorio", Error), (aviso.text, borde.color));
        // CheckField writes its own message, compared here exactly as written, and writes nothing
        // for the optional field.
        nombre.CheckField();
        giro.CheckField();
        Assert.Equal(("Dato Obligatorio", ""), (aviso.text, avisoGiro.text));
    }

    [Fact]
    public void CampoDeMilesAgregaPuntosYGetValueLosQuita()
    {
        var monto = NuevoCampo("Monto_field", out _, out _);
        monto.EnterosAmiles = true;
        Raiz.SetActive(true);
        // Dots are inserted every three digits from the right (1234567 becomes 1.234.567), and
        // GetValue gives the digits back without them.
        Escribir(monto.Contenido, "1234567");
        Assert.Equal(("1.234.567", "1234567"), (monto.GetInput(), monto.GetValue()));
        // Non-digits are dropped before grouping, so "12a34" becomes 1234 and then "1.234".
        Escribir(monto.Contenido, "12a34");
        Assert.Equal("1.234", monto.GetInput());
        // Text with no digits at all is not grouped. It only gets uppercased.
        Escribir(monto.Contenido, "abc");
        Assert.Equal("ABC", monto.GetInput());
    }

    [Fact]
    public void ElDesplegableTraduceOpcionesAIds()
    {
        var lista = Nuevo<TMP_Dropdown>("CargoDropdown");
        var control = lista.gameObject.AddComponent<DropdownController>();
        var oidos = new List<int?>();
        // Every id the controller reports is collected in order, so the final assertion also shows
        // which changes raised the event.
        control.OnValueChanged.AddListener(oidos.Add);
        Raiz.SetActive(true);
        control.SetOptions(new List<DropdownOption> { new DropdownOption("Norte", 5), new DropdownOption("Sur", 7), new DropdownOption("Ninguna", -1) });
        // SetOptions puts the placeholder " Seleccione" at index 0, so option n of the list is
        // dropdown index n+1.
        Assert.Equal(new[] { " Seleccione", "Norte", "Sur", "Ninguna" }, lista.options.Select(o => o.text));
        // Index 2 is the second option, Sur, so id 7.
        lista.value = 2;
        Assert.Equal(7, control.SelectedId);
        // "Ninguna" carries id -1, which the controller reports as no selection (null).
        lista.value = 3;
        Assert.Null(control.SelectedId);
        // SelectById finds id 5 at index 1. An id that is not among the options falls back to the
        // placeholder, index 0, with a null id.
        control.SelectById(5);
        Assert.Equal((1, 5), (lista.value, control.SelectedId));
        control.SelectById(99);
        Assert.Equal((0, (int?)null), (lista.value, control.SelectedId));
        // Both user changes and SelectById calls raised the event: 7, null, 5, null.
        Assert.Equal(new int?[] { 7, null, 5, null }, oidos);
        // Selecting 7 first shows that InitializeWithNoOptions resets the value and the id rather
        // than only replacing the options.
        control.SelectById(7);
        control.InitializeWithNoOptions();
        Assert.Equal(("Sin Opciones", 0, (int?)null), (lista.options.Single().text, lista.value, control.SelectedId));
    }

    /// <summary>A list with a search field, a scroll view and a row template, as the scene holds it.</summary>
    (TMP_InputField, ScrollRect, RectTransform) Lista(Component lista, string entrada = "inputField")
    {
        // Builds the search field, the scroll view and its content under the list component, with
        // the field name the component expects.
        var campo = Nuevo<TMP_InputField>(entrada, lista);
        var vista = Nuevo<ScrollRect>("scrollRect", lista);
        var contenido = Nuevo<RectTransform>("content", vista);
        var plantillas = Nuevo<RectTransform>("Plantillas");
        // The template sits under an inactive holder, so it never shows as a row itself.
        plantillas.gameObject.SetActive(false);
        var plantilla = Nuevo<Button>("itemTemplate", plantillas);
        // A 30-unit template height gives the row height that the content size check relies on.
        plantilla.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 30);
        Nuevo<TextMeshProUGUI>("Text (TMP)", plantilla);
        // Assigns the four serialized references by the same names the component declares.
        foreach (var (nombre, valor) in new (string, object)[] { (entrada, campo), ("scrollRect", vista), ("content", contenido), ("itemTemplate", plantilla) })
            Poner(lista, nombre, valor);
        return (campo, vista, contenido);
    }

    static string[] Filas(RectTransform contenido)
    {
        // A frame runs before reading, so row changes the list makes during the frame are in
        // place. Texts are read in child order from each row's first TMP_Text.
        EngineLoop.RunFrame();
        return contenido.Cast<Transform>().Select(f => f.GetComponentInChildren<TMP_Text>().text).ToArray();
    }

    [Fact]
    public void ElBuscadorFiltraYEligePorId()
    {
        var buscador = Nuevo<DropdownControllerWithSearch>("SucursalDropdown");
        var (campo, vista, contenido) = Lista(buscador);
        var oidos = new List<int?>();
        buscador.OnValueChanged.AddListener(oidos.Add);
        Raiz.SetActive(true);
        buscador.SetOptions(new List<DropdownOption> { new DropdownOption("Xabc", 1), new DropdownOption("Abcd", 2), new DropdownOption("Abc", 3), new DropdownOption("Otra", 4) });
        // Setting options alone does not open the list. It opens when the field is focused.
        Assert.False(vista.gameObject.activeSelf);
        EventSystem.current.SetSelectedGameObject(campo.gameObject);
        Assert.Equal(new[] { "Xabc", "Abcd", "Abc", "Otra" }, Filas(contenido));
        campo.text = "aB";
        // The search ignores case and puts prefix matches (Abc, Abcd) before the one that only
        // contains the text (Xabc).
        Assert.Equal(new[] { "Abc", "Abcd", "Xabc" }, Filas(contenido));
        // Content height follows the row count: 3 rows × 30 = 90.
        Assert.Equal(90, contenido.sizeDelta.y);
        campo.text = "zz";
        // A filter with no matches hides the whole scroll view.
        Assert.False(vista.gameObject.activeSelf);
        campo.text = "ab";
        // The rows are rebuilt for "ab" before one is pressed, so child 1 is Abcd.
        Filas(contenido);
        // Submitting a row fills the field with its text, selects its id and closes the list.
        contenido.GetChild(1).GetComponent<Button>().OnSubmit(null);
        Assert.Equal(("Abcd", 2, false), (campo.text, buscador.SelectedId, vista.gameObject.activeSelf));
        buscador.SelectById(3);
        Assert.Equal(("Abc", 3, false), (campo.text, buscador.SelectedId, vista.gameObject.activeSelf));
        // An unknown id clears both the field and the selection.
        buscador.SelectById(-1);
        Assert.Equal(("", (int?)null), (campo.text, buscador.SelectedId));
        Assert.Equal(new int?[] { 2 }, oidos);
    }

    [Fact]
    public void LaListaDeSugerenciasLeeSuColumnaFiltraYCompletaElCampo()
    {
        var comunas = Nuevo<CustomDropdownWithScroll>("ComunaDropdown");
        var (campo, vista, contenido) = Lista(comunas);
        // Names are preset, and with no spreadsheet in the temporary working directory, activation
        // keeps these three.
        comunas.allNames = new List<string> { "Pasando", "Santiago", "Talca" };
        // A fresh temporary folder becomes the working directory, so the list's relative
        // spreadsheet path resolves inside it.
        var carpeta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pos-sugerencias", Guid.NewGuid().ToString()));
        var anterior = Environment.CurrentDirectory;
        Environment.CurrentDirectory = carpeta.FullName;
        try
        {
            Raiz.SetActive(true);
            Assert.Equal(3, comunas.allNames.Count);
            campo.text = "SAN";
            // Matching ignores case, and the prefix match Santiago comes before Pasando, which
            // only contains "san".
            Assert.Equal(new[] { "Santiago", "Pasando" }, Filas(contenido));
            contenido.GetChild(1).GetComponent<Button>().OnSubmit(null);
            Assert.Equal(("Pasando", false), (campo.text, vista.gameObject.activeSelf));
            Directory.CreateDirectory("Assets/StreamingAssets");
            // The header row and a row whose comuna cell is empty do not become names. Only the
            // two filled comunas load.
            Hoja("Assets/StreamingAssets/DataSet.xlsx", new[] { "Region", "comuna" }, new[] { "RM", "Maipú" }, new[] { "RM", "" }, new[] { "VII", "Curicó" });
            // The spreadsheet is only read on activation, so the root is cycled to make the list
            // load it.
            Raiz.SetActive(false);
            Raiz.SetActive(true);
            Assert.Equal(new[] { "Maipú", "Curicó" }, comunas.allNames);
        }
        finally
        {
            // The working directory is restored first, so the folder is no longer in use when it
            // is deleted.
            Environment.CurrentDirectory = anterior;
            carpeta.Delete(true);
        }
    }

    /// <summary>Writes a one-sheet .xlsx with these rows of inline text cells.</summary>
    static void Hoja(string ruta, params string[][] filas)
    {
        const string ns = "http://schemas.openxmlformats.org/";
        // Only the workbook, its relationships and one sheet are written, which is enough for the
        // reader to find sheet1 through rId1.
        using (var zip = new ZipArchive(File.Create(ruta), ZipArchiveMode.Create))
        {
            // Each part is written and its stream closed before the next entry is created, because
            // a ZipArchive in Create mode allows only one open entry at a time.
            void Parte(string nombre, string xml) { using (var w = new StreamWriter(zip.CreateEntry(nombre).Open())) w.Write(xml); }
            Parte("xl/workbook.xml", $"<workbook xmlns=\"{ns}spreadsheetml/2006/main\" xmlns:r=\"{ns}officeDocument/2006/relationships\"><sheets><sheet name=\"Hoja1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
            Parte("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"{ns}package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{ns}officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
            // Cell references come from the column index and the 1-based row index, so column 1 of
            // the first row is B1. Letters only cover columns A to Z.
            Parte("xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"{ns}spreadsheetml/2006/main\"><sheetData>" + string.Concat(filas.Select((f, i) =>
                $"<row r=\"{i + 1}\">" + string.Concat(f.Select((c, j) => $"<c r=\"{(char)('A' + j)}{i + 1}\" t=\"inlineStr\"><is><t>{c}</t></is></c>")) + "</row>")) + "</sheetData></worksheet>");
        }
    }

    [Fact]
    public void ElSelectorDeFechaConListasArmaLosDiasDelMes()
    {
        var fecha = Nuevo<DatePicker>("date");
        var (dia, mes, año) = (Nuevo<TMP_Dropdown>("Dia", fecha), Nuevo<TMP_Dropdown>("Mes", fecha), Nuevo<TMP_Dropdown>("Año", fecha));
        (fecha.dayDropdown, fecha.monthDropdown, fecha.yearDropdown) = (dia, mes, año);
        // The month change is wired through onValueChanged as in the scene, so changing mes.value
        // rebuilds the days.
        mes.onValueChanged.AddPersistentListener(_ => fecha.OnMonthOrYearChanged());
        Raiz.SetActive(true);
        var hoy = DateTime.Today;
        // The years run from 2024 to the current one. In 2026, for example, Range(2024, 3) gives
        // 2024, 2025, 2026.
        Assert.Equal(Enumerable.Range(2024, hoy.Year - 2023).Select(a => a.ToString()), año.options.Select(o => o.text));
        Assert.Equal(hoy, fecha.GetSelectedDate());
        Assert.Equal("12", mes.options.Last().text);
        // Dropdown values are zero-based, so the month and day indices are one less than the date,
        // and the day count matches the selected month.
        Assert.Equal((hoy.Month - 1, hoy.Day - 1, DateTime.DaysInMonth(fecha.GetSelectedYear(), hoy.Month)), (mes.value, dia.value, dia.options.Count));
        // 2024 is a leap year, so February shows 29 days.
        fecha.SetDate(new DateTime(2024, 2, 29));
        Assert.Equal((new DateTime(2024, 2, 29), 29, 2024, 2), (fecha.GetSelectedDate(), dia.options.Count, fecha.GetSelectedYear(), fecha.GetSelectedMonth()));
        // Value 3 is April, so the days drop to 30 and the date moves to April of the same year.
        mes.value = 3;
        Assert.Equal(30, dia.options.Count);
        Assert.Equal((2024, 4), (fecha.GetSelectedDate().Year, fecha.GetSelectedDate().Month));
        // 2030 is not among the years, so the year dropdown keeps 2024.
        fecha.SetDate(new DateTime(2030, 1, 1));
        Assert.Equal(2024, fecha.GetSelectedYear());
        fecha.SetDatePickerEnabled(false);
        Assert.False(dia.interactable || mes.interactable || año.interactable);
    }

    [Fact]
    public void ElSelectorDeFechaConCamposRechazaLoInvalidoYLoFuturo()
    {
        var fecha = Nuevo<DatePicker>("date");
        // Switching to input-field mode before activation makes the picker use the three text
        // fields instead of the dropdowns.
        fecha.usarInputFields = true;
        var (dia, mes, año) = (Nuevo<TMP_InputField>("Dia", fecha), Nuevo<TMP_InputField>("Mes", fecha), Nuevo<TMP_InputField>("Año", fecha));
        (fecha.dayInput, fecha.monthInput, fecha.yearInput) = (dia, mes, año);
        Raiz.SetActive(true);
        Assert.Equal(DateTime.Today, fecha.GetSelectedDate());
        fecha.SetDate(new DateTime(2023, 3, 5));
        // Day and month are written with two digits.
        Assert.Equal(("05", "03", "2023"), (dia.text, mes.text, año.text));
        Assert.Equal((new DateTime(2023, 3, 5), 2023, 3), (fecha.GetSelectedDate(), fecha.GetSelectedYear(), fecha.GetSelectedMonth()));
        // Text edited directly is only checked when read. 31 February throws with the combination
        // message.
        dia.text = "31";
        mes.text = "02";
        Assert.Equal("Fecha inválida: combinación de día, mes y año no válida.", Assert.ThrowsAny<Exception>(() => fecha.GetSelectedDate()).Message);
        // A non-numeric year fails the date with one message and the year on its own with another.
        // Both are compared exactly.
        año.text = "dos mil";
        Assert.Equal("Fecha inválida: valores no numéricos.", Assert.ThrowsAny<Exception>(() => fecha.GetSelectedDate()).Message);
        Assert.Equal("Año inválido en input.", Assert.ThrowsAny<Exception>(() => fecha.GetSelectedYear()).Message);
        // SetDate still writes tomorrow into the fields, but reading it back throws because future
        // dates are rejected.
        fecha.SetDate(DateTime.Today.AddDays(1));
        Assert.Equal("La fecha no puede ser futura.", Assert.ThrowsAny<Exception>(() => fecha.GetSelectedDate()).Message);
        fecha.SetDatePickerEnabled(false);
        Assert.False(dia.interactable || mes.interactable || año.interactable);
    }

    [Fact]
    public void TabRecorreLosCamposEnOrdenYDaLaVuelta()
    {
        var formulario = Nuevo<TabNavigation>("Formulario");
        var campos = new[] { "Uno", "Dos", "Tres" }.Select(n => Nuevo<TMP_InputField>(n, formulario)).ToArray();
        var otro = Nuevo<TMP_InputField>("Otro");
        Raiz.SetActive(true);
        // A frame runs so the navigation component can start and gather the input fields under it
        // before any Tab is pressed.
        EngineLoop.RunFrame();
        TMP_InputField Tab(TMP_InputField desde, bool atras = false)
        {
            EventSystem.current.SetSelectedGameObject(desde.gameObject);
            // Shift is pressed in the same frame as Tab, so the step counts as backwards.
            if (atras) Input.PressKey(KeyCode.LeftShift);
            Input.PressKey(KeyCode.Tab);
            EngineLoop.RunFrame();
            return EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>();
        }
        // Tab moves to the next field and wraps from the last back to the first. Shift+Tab from
        // the first wraps to the last.
        Assert.Equal(new[] { campos[1], campos[2], campos[0] }, campos.Select(c => Tab(c)));
        Assert.Equal(campos[2], Tab(campos[0], true));
        // A field that is not in the list keeps the focus.
        Assert.Equal(otro, Tab(otro));
        formulario.AgregarInputField(otro);
        // Adding the same field twice leaves one entry, and removing Dos closes the gap: Uno,
        // Tres, Otro.
        formulario.AgregarInputField(otro);
        formulario.QuitarInputField(campos[1]);
        Assert.Equal(new[] { campos[2], otro, campos[0] }, new[] { campos[0], campos[2], otro }.Select(c => Tab(c)));
    }

    [Fact]
    public void ElCalculoPasaDePorcentajeAMontoYVuelta()
    {
        var calculo = Nuevo<InpunfieldConCalculo>("Descuento");
        var (porcentaje, monto) = (Nuevo<TMP_InputField>("Porcentaje", calculo), Nuevo<TMP_InputField>("Monto", calculo));
        Poner(calculo, "Porcentaje", porcentaje);
        Poner(calculo, "Monto", monto);
        SOFloat Valor(float v) { var a = ScriptableObject.CreateInstance<SOFloat>(); a.SetFloat(v); return a; }
        (calculo.valorRef, calculo.valor, calculo.valores) = (Valor(200), Valor(0), new[] { Valor(120), Valor(80.25f) });
        Raiz.SetActive(true);
        porcentaje.text = "25";
        // 25% of 200 gives 50 in the amount field and in valor.
        calculo.CalcularMontoConProcentageIngresado();
        Assert.Equal(("50", 50f), (monto.text, calculo.valor.GetFloat()));
        // A zero percentage leaves both the amount and valor as they were.
        porcentaje.text = "0";
        calculo.CalcularMontoConProcentageIngresado();
        Assert.Equal(("50", 50f), (monto.text, calculo.valor.GetFloat()));
        monto.text = "100";
        // 100 out of 200 gives 50%, and valor takes the typed amount.
        calculo.CalcularProcentageConMonto();
        Assert.Equal(("50", 100f), (porcentaje.text, calculo.valor.GetFloat()));
        calculo.porcentaje = 0.75f;
        // The default percentage is a fraction: 0.75 × 200 gives 150.
        calculo.CalcularProcentageConDefault();
        Assert.Equal(("150", 150f), (monto.text, calculo.valor.GetFloat()));
        // 120 + 80.25 = 200.25, written with one decimal in the current culture. valor holds the
        // parsed text, not the exact sum.
        calculo.AsignarSumatoria();
        Assert.Equal((200.25f.ToString("F1"), float.Parse(monto.text)), (monto.text, calculo.valor.GetFloat()));
        calculo.valorRef.SetFloat(33.33f);
        porcentaje.text = "7";
        calculo.CalcularMontoConProcentageIngresado();
        // 33.33 × 7 / 100 = 2.3331, stored rounded to 2.33.
        Assert.Equal(2.33f, calculo.valor.GetFloat());
        // With a zero reference, no percentage is written, so the field keeps "7".
        calculo.valorRef.SetFloat(0);
        calculo.CalcularProcentageConMonto();
        Assert.Equal("7", porcentaje.text);
    }

    [Fact]
    public void ElFundidoAparecePocoAPocoEnCadaActivacion()
    {
        var panel = Nuevo<CanvasGroup>("Panel");
        // Two passes check that the fade starts over on every activation, not only the first.
        Poner(panel.gameObject.AddComponent<CanvasGroupFade>(), "fadeDuration", 0.3f);
        for (var vez = 0; vez < 2; vez++)
        {
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Raiz.SetActive(true);
            var inicio = panel.alpha;
            // The panel is neither interactive nor blocks raycasts while the fade runs.
            Assert.Equal((false, false), (panel.interactable, panel.blocksRaycasts));
            Thread.Sleep(5);
            EngineLoop.RunFrame();
            // After 5 ms and one frame, alpha must have risen by at least 0.01 but still be well
            // short of 1 in a 0.3 s fade.
            Assert.InRange(panel.alpha, inicio + 0.01f, 0.9f);
            // Frames run until the panel becomes interactive, with 5 seconds as the limit, so a
            // fade that never ends fails below instead of hanging.
            for (var limite = DateTime.Now.AddSeconds(5); !panel.interactable && DateTime.Now < limite; Thread.Sleep(10)) EngineLoop.RunFrame();
            Assert.Equal((1f, true, true), (panel.alpha, panel.interactable, panel.blocksRaycasts));
            Raiz.SetActive(false);
        }
    }

    [Fact]
    public void ElGiroVaEnGradosPorSegundo()
    {
        var rueda = Nuevo<RotateTransform>("Cargando");
        (rueda.axis, rueda.speed) = (new Vector3(0, 0, 1), 90);
        Raiz.SetActive(true);
        EngineLoop.RunFrame();
        // The angle is read through reflection from the transform's private stored field, so this
        // check depends on that field existing.
        var angulo = typeof(Transform).GetField("m_LocalEulerAngles", BindingFlags.Instance | BindingFlags.NonPublic);
        var (antes, desde) = ((Vector3)angulo.GetValue(rueda.transform), Time.time);
        for (var i = 0; i < 5; i++, Thread.Sleep(10)) EngineLoop.RunFrame();
        var despues = (Vector3)angulo.GetValue(rueda.transform);
        // Rotation follows elapsed game time. At 90 degrees per second, 0.05 s adds 4.5 degrees
        // around z, checked to three decimals.
        Assert.Equal(90 * (Time.time - desde), despues.z - antes.z, 3);
        Assert.Equal((0f, 0f), (despues.x, despues.y));
    }

    [Fact]
    public void LosAyudantesDeVistaSiguenASuObjetoYASusEventos()
    {
        var boton = Nuevo<Image>("Boton");
        var marca = Nuevo<RectTransform>("Marca", boton);
        var cambio = marca.gameObject.AddComponent<SpriteSwaper>();
        (cambio.targetImage, cambio.SelectecImage, cambio.normalImage) = (boton, new Sprite(), new Sprite());
        marca.gameObject.AddComponent<EnablerChecker>();
        var texto = Nuevo<TextMeshProUGUI>("Titulo");
        Poner(texto.gameObject.AddComponent<TextUpdater>(), "OutText", texto);
        var evento = ScriptableObject.CreateInstance<GameEventStringSO>();
        var oyente = texto.gameObject.AddComponent<GameEventStringListener>();
        oyente.Event = evento;
        oyente.Response.AddPersistentListener(texto.GetComponent<TextUpdater>().ChangeText);
        var avisos = new List<string>();
        // Log messages are collected to check EnablerChecker's output. The handler is removed in
        // finally so later tests don't collect them.
        Application.LogCallback anotar = (t, _, __) => avisos.Add(t);
        Application.logMessageReceived += anotar;
        try
        {
            Raiz.SetActive(true);
            // Enabling puts the selected sprite on the image, and disabling puts the normal one
            // back.
            Assert.Same(cambio.SelectecImage, boton.sprite);
            boton.gameObject.SetActive(false);
            Assert.Same(cambio.normalImage, boton.sprite);
            // One message per enable and per disable, each ending in the object's name.
            Assert.Equal(new[] { "AM ENABLE!Marca", "AM DISABLE!Marca" }, avisos);
        }
        finally { Application.logMessageReceived -= anotar; }
        // Titulo is outside Boton and stays active, so its listener still passes the raised text
        // through TextUpdater.ChangeText to the text.
        evento.Raise("Ventas del día");
        Assert.Equal("Ventas del día", texto.text);
    }
}

public class WidgetsEnEscenaTests : Prueba
{
    [Fact]
    public void ElBuscadorDeUnaPantallaFiltraYEligeUnaOpcion()
    {
        // Typing in a real screen's search field filters the list loaded for that screen.
        Ejecutar("abrir CambioDeSucursal", "escribir CambioDeSucursal.PlazasDropdown.inputField centro");
        Assert.Contains("CambioDeSucursal.PlazasDropdown.scrollRect.content[0].Text (TMP): Plaza Centro", Ejecutar("ver CambioDeSucursal.PlazasDropdown"));
        Ejecutar("pulsar CambioDeSucursal.PlazasDropdown.scrollRect.content[0]");
        Assert.Equal(1, Ver<int?>("CambioDeSucursal.PlazasDropdown.SelectedId"));
        // After a pick, the list closes, so the listing shows only the field with the chosen text.
        Assert.Equal("CambioDeSucursal.PlazasDropdown.inputField = \"Plaza Centro\"", Ejecutar("ver CambioDeSucursal.PlazasDropdown").Trim());
        // Ejecutar runs both commands in order and returns the output that includes the second
        // one's listing.
        Assert.Contains("content[0].Text (TMP): Casa Matriz", Ejecutar("escribir CambioDeSucursal.SucursalDropdown.inputField casa", "ver CambioDeSucursal.SucursalDropdown"));
    }

    [Fact]
    public void ElMenuDeAdministracionSeOcultaParaOtroCargo()
    {
        IniciarSesion();
        Assert.True(Ver<GameObject>("MenuAdministracion").activeSelf);
        // Changing the stored cargo and raising LoginSuccessful again makes the screen re-apply
        // its rules, and the administration menu hides for a non-admin cargo.
        DataManager.Instance.Credenciales.cargo = "Vendedor";
        ((GameEventSO)Escena.Activos["LoginSuccessful"]).Raise();
        Assert.False(Ver<GameObject>("MenuAdministracion").activeSelf);
    }
}
