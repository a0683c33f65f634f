/*
 * Reads user-chosen .xlsx spreadsheets and turns their rows into product, service or business
 * records for bulk upload. Every public method shows a single-file panel, puts the chosen file
 * name in infoText and passes the path to a private loader. When no path comes back, it shows a
 * modal and raises OffCarga instead. The three Planilla loaders skip the header row and validate
 * each data row. They collect one message per rejected row, show those messages together in one
 * modal, then hand the valid list to ApiController.Instance. If no rows remain, they report that
 * and raise OffCarga. Exceptions inside a loader's try block go to MostrarErrorDeLectura.
 */
using SFB;
using TMPro;
using UnityEngine;
using System.Text;
using ExcelDataReader;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;

public class ExcelFileLoader : MonoBehaviour
{
    /// <summary>
    /// Status label that is overwritten as a flow progresses, for example first the selected file
    /// name, then the success or error text.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI infoText;

    /// <summary>
    /// Event channel that receives whole message strings for a modal; validation errors arrive as
    /// one multi-line string built with AppendLine.
    /// </summary>
    public GameEventStringSO Modal;
    /// <summary>
    /// Raised whenever a flow ends in this class without handing data to ApiController: no file
    /// chosen, read error, no valid rows, or the end of LoadExcelData.
    /// </summary>
    public GameEventSO OffCarga;
    public GameEventSO OnCarga;

    public void OpenFileDialog()
    {

        string filePath = string.Empty;

        // Crear el panel del buscador de archivos
        var paths = StandaloneFileBrowser.OpenFilePanel(
            "Seleccionar archivo Excel",   // Título del panel
            "",                            // Directorio por defecto
            "xlsx",                        // Extensión permitida
            false);                        // Múltiple selección: 'false' para seleccionar solo un archivo

        // OpenFilePanel returns an array of paths; with multiselect off only the first is used,
        // and an empty array leaves filePath empty so the else branch runs.
        if (paths.Length > 0)
        {
            filePath = paths[0];  // Obtener la ruta del archivo seleccionado
        }

        // Verificar si el archivo fue seleccionado
        if (!string.IsNullOrEmpty(filePath))
        {
            Debug.Log("Archivo seleccionado: " + filePath);
            // Path.GetFileName keeps only the name, so the label shows "data.xlsx" while the log
            // line above keeps the full path.
            infoText.text = "Archivo seleccionado: " + Path.GetFileName(filePath);
            LoadExcelData(filePath);  // Llamar a la función para cargar y leer el archivo Excel
        }
        else
        {
            infoText.text = "No se seleccionó ningún archivo.";
            // No file means no load, so the loading state is ended here as well as reported in a
            // modal.
            Modal.Raise("No se seleccionó ningún archivo.");
            OffCarga.Raise();
        }
    }

    /// <summary>
    /// Reads every sheet and only logs the first column of each row; no records are built and
    /// nothing is sent on.
    /// </summary>
    private void LoadExcelData(string path)
    {
        infoText.text = "Cargando archivo: " + Path.GetFileName(path);

        try
        {
            // Leer el archivo Excel
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                // CreateReader picks the reader from the stream contents; a file it cannot read as
                // a workbook throws here and lands in the catch.
                using (var reader = ExcelReaderFactory.CreateReader(stream))
                {
                    // Leer todas las filas y columnas
                    do
                    {
                        // The surrounding do/while moves to the next sheet with NextResult once
                        // this sheet's rows are exhausted, so rows of all sheets are visited in
                        // order.
                        while (reader.Read()) // Itera por las filas
                        {
                            // Leer los valores de cada celda en la fila
                            if (!reader.IsDBNull(0)) // Comprueba que la celda no esté vacía
                            {
                                // GetFieldType returns the cell's type, not its value; only string
                                // and double cells are logged, so cells of any other type are
                                // passed over silently.
                                var cellValue = reader.GetFieldType(0); // Obtiene el tipo de dato

                                // Convertir los valores si es necesario
                                if (cellValue == typeof(string))
                                {
                                    Debug.Log(reader.GetString(0)); // Imprime el valor de la primera columna
                                }
                                else if (cellValue == typeof(double))
                                {
                                    Debug.Log(reader.GetDouble(0)); // Imprime el valor numérico de la primera columna
                                }
                            }
                        }
                    } while (reader.NextResult()); // Continúa leyendo si hay más hojas
                }
            }

            // Reached only if reading threw nothing, so the success text and OffCarga are not
            // shown for a failed read.
            infoText.text = "Datos del archivo cargados correctamente.";
            OffCarga.Raise();
        }
        catch (System.Exception ex)
        {
            MostrarErrorDeLectura(ex);
        }
    }

    /// <summary>
    /// Same file-selection steps as OpenFileDialog, but the path goes to the product loader.
    /// </summary>
    public void OpenFileAndLoadPlanillaProductos()
    {
        string filePath = string.Empty;

        // Crear el panel del buscador de archivos
        var paths = StandaloneFileBrowser.OpenFilePanel(
            "Seleccionar archivo Excel",   // Título del panel
            "",                            // Directorio por defecto
            "xlsx",                        // Extensión permitida
            false);                        // Múltiple selección: 'false' para seleccionar solo un archivo

        if (paths.Length > 0)
        {
            filePath = paths[0];  // Obtener la ruta del archivo seleccionado
        }

        // Verificar si el archivo fue seleccionado
        if (!string.IsNullOrEmpty(filePath))
        {
            Debug.Log("Archivo seleccionado: " + filePath);
            infoText.text = "Archivo seleccionado: " + Path.GetFileName(filePath);
            LoadExcelProductoData(filePath);  // Llamar a la función para cargar y leer el archivo Excel
        }
        else
        {
            infoText.text = "No se seleccionó ningún archivo.";
            Modal.Raise("No se seleccionó ningún archivo.");
            OffCarga.Raise();
        }
    }

    /// <summary>
    /// Shows a file that could not be opened or read, and ends the loading state.
    /// </summary>
    private void MostrarErrorDeLectura(System.Exception ex)
    {
        // The exception message goes unchanged into the log, the status label and the modal, each
        // time behind the same prefix.
        Debug.LogError("Error al leer el archivo Excel: " + ex.Message);
        infoText.text = "Error al leer el archivo Excel: " + ex.Message;
        Modal.Raise("Error al leer el archivo Excel: " + ex.Message);
        OffCarga.Raise();
    }

    /// <summary>
    /// As in LoadExcelData, an open or read error is shown in a modal and raises OffCarga.
    /// </summary>
    private void LoadExcelProductoData(string filePath)
    {
        // A rejected row does not stop the load: it adds one line here and the loop continues, so
        // a sheet with some bad rows still uploads its good ones.
        System.Text.StringBuilder validationErrors = new System.Text.StringBuilder();

        try
        {
        // Only the first sheet is read, since NextResult is never called in this method.
        using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                List<Producto> productos = new List<Producto>();
                // Codes already seen in this file; HashSet.Add returns false on a repeat, which is
                // how duplicates are detected. The default comparer is ordinal and case-sensitive,
                // so "ab1" and "AB1" count as different codes.
                HashSet<string> codigosInternos = new HashSet<string>();
                bool isHeader = true;
                int rowIndex = 0;

                while (reader.Read())
                {
                    // The counter moves before the header skip, so the header is row 1, the first
                    // data row is reported as "Fila 2", and numbering stays right across discarded
                    // rows.
                    rowIndex++; // Incrementar el número de fila para mensajes de error más precisos
                    if (isHeader)
                    {
                        isHeader = false; // Saltar la primera fila (cabecera)
                        continue;
                    }

                    // Rows with fewer than 20 fields are rejected before any GetValue call,
                    // because indexes 0 to 19 are read below.
                    if (reader.FieldCount < 20) // Verifica que hay al menos 20 columnas
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: No contiene suficientes columnas. Producto descartado.");
                        continue;
                    }

                    // Obtener y validar campos mínimos
                    string codigoInterno = reader.GetValue(0)?.ToString()?.Trim(); // Columna A
                    // An empty cell gives null from GetValue, so the ?. chain yields null instead
                    // of throwing, and the checks below treat null and whitespace alike.
                    string descripcion = reader.GetValue(4)?.ToString()?.Trim(); // Columna E (descripción del producto)

                    if (string.IsNullOrWhiteSpace(codigoInterno))
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: Código Interno vacío. Producto descartado.");
                        continue;
                    }

                    // Validar duplicado de código interno
                    if (!codigosInternos.Add(codigoInterno))
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: Código Interno '{codigoInterno}' duplicado. Producto descartado.");
                        continue;
                    }

                    // The code was already added to codigosInternos above, so a row rejected here
                    // still reserves its code, and a later row with the same code is reported as a
                    // duplicate. The placeholder text is matched in any letter case.
                    if (string.IsNullOrWhiteSpace(descripcion) || descripcion.Equals("SIN DESCRIPCIÓN", System.StringComparison.OrdinalIgnoreCase))
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: Descripción del Producto inválida. Producto descartado.");
                        continue;
                    }

                    // Crear el objeto Producto a partir de la fila del Excel
                    Producto producto = new Producto
                    {
                        CodigoInterno = codigoInterno, // Columna A
                        CodigoProveedor = reader.GetValue(1)?.ToString()?.Trim(), // Columna B
                        CodigoReferencia = reader.GetValue(2)?.ToString()?.Trim(), // Columna C
                        NombreCorto = !string.IsNullOrWhiteSpace(reader.GetValue(3)?.ToString()) ? reader.GetValue(3)?.ToString()?.Trim() : "SIN NOMBRE", // Columna D
                        DescripcionProducto = descripcion, // Columna E
                        IdOrigen = DataManager.Instance.GetIdOrigenByName(reader.GetValue(5)?.ToString()?.Trim()), // Columna F
                        IdMarca = DataManager.Instance.GetIdMarcaByName(reader.GetValue(6)?.ToString()?.Trim()), // Columna G
                        IdCategoria = DataManager.Instance.GetIdCategoriaByName(reader.GetValue(7)?.ToString()?.Trim()), // Columna H
                        IdSubcategoria = DataManager.Instance.GetIdSubcategoriaByName(reader.GetValue(8)?.ToString()?.Trim()), // Columna I
                        Medida = reader.GetValue(9)?.ToString()?.Trim(), // Columna J
                                                                         // Columnas K a O
                        Oems = new List<string>
    {
        reader.GetValue(10)?.ToString()?.Trim(),
        reader.GetValue(11)?.ToString()?.Trim(),
        reader.GetValue(12)?.ToString()?.Trim(),
        reader.GetValue(13)?.ToString()?.Trim(),
        reader.GetValue(14)?.ToString()?.Trim()
    }.Where(oem => !string.IsNullOrWhiteSpace(oem)).ToList(),

                        // Columnas P a T
                        NumerosParte = new List<string>
    {
        reader.GetValue(15)?.ToString()?.Trim(),
        reader.GetValue(16)?.ToString()?.Trim(),
        reader.GetValue(17)?.ToString()?.Trim(),
        reader.GetValue(18)?.ToString()?.Trim(),
        reader.GetValue(19)?.ToString()?.Trim()
    }.Where(num => !string.IsNullOrWhiteSpace(num)).ToList(),

                    };

                    productos.Add(producto);
                }

                // Mostrar errores acumulados al final
                if (validationErrors.Length > 0)
                {
                    // All rejection lines are shown in one modal before the upload, so the user
                    // sees them even when valid rows are still sent.
                    Modal.Raise(validationErrors.ToString());
                    Debug.LogWarning(validationErrors.ToString());
                }

                if (productos.Count > 0)
                {
                    // Valid products are handed off here; this method raises no OffCarga on this
                    // path.
                    ApiController.Instance.CargaMasivaProductos(productos);
                }
                else
                {
                    // Reached when every data row was rejected or the sheet held only a header.
                    // This is a second Modal.Raise after the error list, and then loading ends.
                    UnityEngine.Debug.LogError("No se encontraron productos válidos en el archivo Excel.");
                    Modal.Raise("No se encontraron productos válidos en el archivo Excel.");
                    OffCarga.Raise();
                }
            }
        }
        }
        catch (System.Exception ex)
        {
            // Exceptions from opening, reading, a DataManager lookup or the upload call all arrive
            // here, since they all run inside the try.
            MostrarErrorDeLectura(ex);
        }
    }


    /// <summary>
    /// Same file-selection steps as the other public methods, with the path going to the service
    /// loader.
    /// </summary>
    public void OpenFileAndLoadPlanillaServicios()
    {
        string filePath = string.Empty;

        var paths = StandaloneFileBrowser.OpenFilePanel(
            "Seleccionar archivo Excel",
            "",
            "xlsx",
            false);

        if (paths.Length > 0)
        {
            filePath = paths[0];
        }

        if (!string.IsNullOrEmpty(filePath))
        {
            Debug.Log("Archivo seleccionado: " + filePath);
            infoText.text = "Archivo seleccionado: " + Path.GetFileName(filePath);
            LoadExcelServicioData(filePath);
        }
        else
        {
            infoText.text = "No se seleccionó ningún archivo.";
            Modal.Raise("No se seleccionó ningún archivo.");
            OffCarga.Raise();
        }
    }

    /// <summary>
    /// Builds Servicio records from columns A to E of the first sheet only. Unlike the product
    /// loader there is no duplicate check, so repeated names are all kept.
    /// </summary>
    private void LoadExcelServicioData(string filePath)
    {
        System.Text.StringBuilder validationErrors = new System.Text.StringBuilder();

        try
        {
        using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                List<Servicio> servicios = new List<Servicio>();
                bool isHeader = true;
                int rowIndex = 0;

                while (reader.Read())
                {
                    rowIndex++;
                    if (isHeader)
                    {
                        isHeader = false; // Saltar la primera fila (cabecera)
                        continue;
                    }

                    // Rows with fewer than six fields are rejected before any cell is read.
                    if (reader.FieldCount < 6) // Verifica que hay al menos 6 columnas
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: No contiene suficientes columnas. Servicio descartado.");
                        continue;
                    }

                    // Obtener y validar campos mínimos
                    string nombreServicio = reader.GetValue(0)?.ToString()?.Trim();
                    string descripcion = reader.GetValue(1)?.ToString()?.Trim();

                    if (string.IsNullOrWhiteSpace(nombreServicio))
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: Nombre del servicio vacío. Servicio descartado.");
                        continue;
                    }

                    // Same rule as for products: a blank description, or "SIN DESCRIPCIÓN" in any
                    // letter case, rejects the row.
                    if (string.IsNullOrWhiteSpace(descripcion) || descripcion.Equals("SIN DESCRIPCIÓN", System.StringComparison.OrdinalIgnoreCase))
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: Descripción del servicio inválida. Servicio descartado.");
                        continue;
                    }

                    // Crear el objeto Servicio
                    Servicio servicio = new Servicio
                    {
                        Nombre = nombreServicio, // Columna A
                        Descripcion = descripcion, // Columna B
                        Precio = decimal.TryParse(reader.GetValue(2)?.ToString(), out var precio) ? precio : 0, // Columna C
                        Minutos = int.TryParse(reader.GetValue(3)?.ToString(), out var minutos) ? minutos : (int?)null, // Columna D
                        IdTipoServicio = DataManager.Instance.GetIdTipoServicioByName(reader.GetValue(4)?.ToString()?.Trim()) ?? 0, // Columna E
                        IdSucursal = DataManager.Instance.sucursalActual.id // El Id de la sucursal actual
                    };

                    // In the service added here, Precio falls back to 0 and Minutos to null when
                    // their cells do not parse. IdTipoServicio becomes 0 when the lookup returns
                    // null, and IdSucursal comes from DataManager.Instance.sucursalActual. Parsing
                    // uses the current culture's number format.
                    servicios.Add(servicio);
                }

                // Mostrar errores acumulados al final
                if (validationErrors.Length > 0)
                {
                    Modal.Raise(validationErrors.ToString());
                    Debug.LogWarning(validationErrors.ToString());
                }

                if (servicios.Count > 0)
                {
                    // Valid services are handed off here; no OffCarga is raised on this path in
                    // this method.
                    ApiController.Instance.CargaMasivaServicios(servicios);
                }
                else
                {
                    // Every data row was rejected or none existed, so a second modal follows the
                    // error list and loading ends.
                    Debug.LogError("No se encontraron servicios válidos en el archivo Excel.");
                    Modal.Raise("No se encontraron servicios válidos en el archivo Excel.");
                    OffCarga.Raise();
                }
            }
        }
        }
        catch (System.Exception ex)
        {
            MostrarErrorDeLectura(ex);
        }
    }


    /// <summary>
    /// Same file-selection steps as the other public methods, with the path going to the business
    /// loader.
    /// </summary>
    public void OpenFileAndLoadPlanillaNegocios()
    {
        string filePath = string.Empty;

        // Buscar archivo Excel
        var paths = StandaloneFileBrowser.OpenFilePanel(
            "Seleccionar archivo Excel",
            "",
            "xlsx",
            false);

        if (paths.Length > 0)
        {
            filePath = paths[0];
        }

        // Verificar si el archivo fue seleccionado
        if (!string.IsNullOrEmpty(filePath))
        {
            Debug.Log("Archivo seleccionado: " + filePath);
            infoText.text = "Archivo seleccionado: " + Path.GetFileName(filePath);
            LoadExcelNegocioData(filePath);  // Llamar a la función para cargar y leer el archivo Excel
        }
        else
        {
            infoText.text = "No se seleccionó ningún archivo.";
            Modal.Raise("No se seleccionó ningún archivo.");
            OffCarga.Raise();
        }

    }

    /// <summary>
    /// Builds NegocioCargaViewModel records from columns A to L of the first sheet. Optional cost
    /// cells default to 0, but costo factura neto, precio final, cantidad and the stock location
    /// must be valid or the row is discarded.
    /// </summary>
    private void LoadExcelNegocioData(string filePath)
    {
        StringBuilder validationErrors = new StringBuilder(); // Para acumular mensajes de error

        try
        {
        using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                List<NegocioCargaViewModel> updates = new List<NegocioCargaViewModel>();
                // Per-file set of accepted codes, with the same ordinal, case-sensitive duplicate
                // rule as the product loader.
                HashSet<string> codigosInternos = new HashSet<string>();

                bool isHeader = true;
                int rowIndex = 0;

                while (reader.Read())
                {
                    rowIndex++;
                    if (isHeader)
                    {
                        isHeader = false; // Saltar cabecera
                        continue;
                    }

                    // Validar si la fila tiene las columnas necesarias
                    if (reader.FieldCount < 13)
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: No contiene suficientes columnas. Negocio descartado.");
                        continue;
                    }

                    // Obtener y validar campos mínimos
                    string codigoInterno = reader.GetValue(0)?.ToString()?.Trim(); // CODIGO INTERNO

                    if (string.IsNullOrWhiteSpace(codigoInterno))
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: Código Interno vacío. Negocio descartado.");
                        continue;
                    }

                    // Validar duplicado de código interno
                    if (!codigosInternos.Add(codigoInterno))
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: Código Interno '{codigoInterno}' duplicado. Negocio descartado.");
                        continue;
                    }

                    float fletePorcentaje = 0;
                    // The TryParse result is ignored: on failure the out value is 0, which the
                    // mapping below turns into null, so a blank FLETE (%) cell gives
                    // FletePorcentaje null.
                    float.TryParse(reader.GetValue(1)?.ToString(), out fletePorcentaje); // FLETE (%) o null

                    decimal flete = 0;
                    // A blank or non-numeric FLETE becomes 0, adds nothing to totalCosto and is
                    // stored as null.
                    if (!decimal.TryParse(reader.GetValue(2)?.ToString(), out flete)) // FLETE
                    {
                        flete = 0;
                    }

                    float ley40Porcentaje = 0;
                    float.TryParse(reader.GetValue(3)?.ToString(), out ley40Porcentaje); // LEY REP. (%) o null

                    decimal ley40 = 0;
                    if (!decimal.TryParse(reader.GetValue(4)?.ToString(), out ley40)) // LEY REP.
                    {
                        ley40 = 0;
                    }

                    float creditoPorcentaje = 0;
                    float.TryParse(reader.GetValue(5)?.ToString(), out creditoPorcentaje); // CREDITO (%) o null

                    decimal otroCosto = 0;
                    if (!decimal.TryParse(reader.GetValue(6)?.ToString(), out otroCosto)) // OTROS COSTOS
                    {
                        otroCosto = 0;
                    }

                    // The value must parse and be strictly positive; 0 or a negative number
                    // discards the row just like unparsable text.
                    if (!decimal.TryParse(reader.GetValue(7)?.ToString(), out decimal costoFacturaNeto) || costoFacturaNeto <= 0) // COSTO FACTURA NETO
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: Costo Factura Neto inválido o menor o igual a 0. Negocio descartado.");
                        continue;
                    }

                    if (!decimal.TryParse(reader.GetValue(8)?.ToString(), out decimal precioFinal) || precioFinal <= 0) // PRECIO FINAL
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: Precio Final inválido o menor o igual a 0. Negocio descartado.");
                        continue;
                    }

                    int? cantidad = null;
                    // A cell holding the whole number 5 turns into "5" and parses, but 5.5 or text
                    // fails, leaving cantidad null so the check below discards the row.
                    if (int.TryParse(reader.GetValue(9)?.ToString(), out int cantidadValue))
                    {
                        cantidad = cantidadValue;
                    }

                    if (!cantidad.HasValue || cantidad <= 0)
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: Cantidad inválida, vacía o igual a 0. Negocio descartado.");
                        continue;
                    }

                    int stockCritico = 0;
                    // Stock crítico is optional; a blank or non-integer cell leaves 0.
                    int.TryParse(reader.GetValue(10)?.ToString(), out stockCritico);

                    string estanteria = reader.GetValue(11)?.ToString()?.Trim();
                    // The location is looked up by its name together with the current branch id; a
                    // null result discards the row, and the message repeats the name as read.
                    int? idUbicacionStock = DataManager.Instance.GetIdUbicacionStockByName(estanteria, DataManager.Instance.sucursalActual.id);
                    if (!idUbicacionStock.HasValue)
                    {
                        validationErrors.AppendLine($"Fila {rowIndex}: Ubicación Stock '{estanteria}' no encontrada. Negocio descartado.");
                        continue;
                    }

                    // Adds the three absolute cost cells and the invoice cost, leaving out the
                    // percentage cells: flete 100, ley 0, otros 50 and neto 1000 give 1150.
                    decimal totalCosto = flete + ley40 + otroCosto + costoFacturaNeto;
                    // Mapeo al ViewModel
                    NegocioCargaViewModel updateNegocio = new NegocioCargaViewModel
                    {
                        CodigoInterno = codigoInterno,
                        FletePorcentaje = fletePorcentaje > 0 ? fletePorcentaje : (float?)null,
                        Flete = flete > 0 ? flete : (decimal?)null,
                        LeyRepPorcentaje = ley40Porcentaje > 0 ? ley40Porcentaje : (float?)null,
                        LeyRep = ley40 > 0 ? ley40 : (decimal?)null,
                        CreditoPorcentaje = creditoPorcentaje > 0 ? creditoPorcentaje : (float?)null,
                        OtrosCostos = otroCosto > 0 ? otroCosto : (decimal?)null,
                        CostoFacturaNeto = costoFacturaNeto,
                        CostoTotal = totalCosto,
                        PrecioFinal = precioFinal,
                        Cantidad = cantidad.Value,
                        StockCritico = stockCritico,
                        IdUbicacionStock = idUbicacionStock.Value,
                        IdSucursal = DataManager.Instance.sucursalActual.id,
                        Neto = Math.Round(precioFinal / 1.19m, 2),
                        Iva = Math.Round(precioFinal - (precioFinal / 1.19m), 2)
                    };

                    // In the record added here, each optional cost or percentage of 0 or less
                    // becomes null. Neto and Iva split precioFinal by 1.19, each rounded to two
                    // places from the unrounded quotient: 1190 gives 1000.00 and 190.00, and 1000
                    // gives 840.34 and 159.66.
                    updates.Add(updateNegocio);
                }

                // Mostrar errores acumulados al final
                if (validationErrors.Length > 0)
                {
                    Modal.Raise(validationErrors.ToString());
                    Debug.LogWarning(validationErrors.ToString());
                }

                // Procesar los datos válidos
                if (updates.Count > 0)
                {
                  // Valid rows are handed off here; no OffCarga is raised on this path in this
                  // method.
                  ApiController.Instance.CargaMasivaNegocios(updates);
                }
                else
                {
                    // Every data row was rejected or none existed, so a second modal follows the
                    // error list and loading ends.
                    Debug.LogError("No se encontraron negocios válidos en el archivo Excel.");
                    Modal.Raise("No se encontraron negocios válidos en el archivo Excel.");
                    OffCarga.Raise();
                }
            }
        }
        }
        catch (System.Exception ex)
        {
            MostrarErrorDeLectura(ex);
        }
    }


    /// <summary>
    /// Null or blank input counts as true. Otherwise the text is trimmed and lower-cased, and it is
    /// true only for "1", "sí", "si" or "true", so " SI " is true while "no" or "0" is false.
    /// </summary>
    private bool ParseBoolean(string value = null)
    {
        if (string.IsNullOrWhiteSpace(value))
            return true;

        value = value.Trim().ToLower();
        return value == "1" || value == "sí" || value == "si" || value == "true";
    }
}
