/*
 * Sends receipts, quotations, barcode labels, cash-closing reports, cash-withdrawal slips,
 * warehouse pick slips and work orders to an installed Windows printer, drawing each page with
 * System.Drawing from a Unity component. Start fills a dropdown with the installed printers and
 * restores the last name saved in PlayerPrefs. That name, selectedPrinter, is the state every
 * print method shares. The Formulario methods set the on-screen caption and show only the buttons
 * for the current document. Those buttons call print methods that read DataManager.Instance,
 * attach a PrintPage handler that advances a y cursor, and call Print inside a try/catch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

public class PrinterSelector : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key under which OnPrinterSelected stores the chosen printer name and
    /// LoadLastSelectedPrinter reads it back, so the choice survives restarts.
    /// </summary>
    private const string PrinterPrefKey = "LastSelectedPrinter";
    [SerializeField] private TMP_Dropdown printerDropdown;
    /// <summary>
    /// Caption shown above the print buttons; each Formulario method or header setter overwrites it
    /// with a short description of what will be printed.
    /// </summary>
    [SerializeField] private TMP_Text Output_Text;
    /// <summary>
    /// Name every print method targets. It stays null until LoadPrinters finds a printer or a saved
    /// or chosen name is applied, and every print method that uses it returns early with an error
    /// log while it is null or empty.
    /// </summary>
    private string selectedPrinter;

    /// <summary>
    /// Disk path read only by PrintTestPage through System.IO.File; the other layouts load the logo
    /// through Resources instead.
    /// </summary>
    [SerializeField]  
    private string logoPath = "Assets/Resources/Logo.png";

    /// <summary>
    /// Every button listed here is hidden by DesactivarBotones, and the individual button fields
    /// below are then shown selectively, so a button must be in this array for the forms to hide it
    /// when the document changes.
    /// </summary>
    [Header("Botones")]
    [Space]
    [SerializeField] private GameObject[] Botones;

    [SerializeField] private GameObject BotonImprimirFlejeProducto;
    [SerializeField] private GameObject BotonImprimirVoucher;
    [SerializeField] private GameObject BotonImprimirVoucherEnCodigo;
    [SerializeField] private GameObject BotonImprimirComprobantePago;
    [SerializeField] private GameObject BotonImprimirOT;
    [SerializeField] private GameObject BotonImprimirRetiroDeBodega;
    [SerializeField] private GameObject BotonImprimirPruebaLogo;
    [SerializeField] private GameObject BotonImprimirPruebaTexto;
    [SerializeField] private GameObject BotonImprimirCierreDeCaja;
    [SerializeField] private GameObject BotonImprimirCotizacion;
    [SerializeField] private GameObject BotonImprimirRetiro;
    
    /// <summary>
    /// Raised with a message text when a header setter finds no data to show.
    /// </summary>
    public GameEventStringSO Modal;
    /// <summary>
    /// Product found by FormularioFlejeProducto and read later by ImprimirFlejeProducto, so the
    /// form must run and find a product before the label can be printed.
    /// </summary>
    private Producto ProductoSeleccionado;

    /// <summary>
    /// Character limit for the character-based wrap in PrintRetiroDeBodega and PrintTestPage; the
    /// voucher layout passes a literal 40 to PrintWrappedText instead.
    /// </summary>
    [SerializeField]
    private int maxCharsPerLine = 40;

    /// <summary>
    /// Printers are loaded before the saved choice is restored, because the saved name is matched
    /// against the dropdown's option texts.
    /// </summary>
    private void Start()
    {
        LoadPrinters();
        LoadLastSelectedPrinter();
    }

    public void DesactivarBotones()
    {
        // Empty slots in the array are skipped, so unassigned inspector entries don't throw.
        foreach (var item in Botones)
        {
            if (item != null)
            {
                item.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Unity runs OnEnable before Start on first activation, so this first restore can run before
    /// LoadPrinters has filled the dropdown; Start repeats the lookup once the printers are listed.
    /// Hiding every button and then showing only the voucher button makes the voucher the default
    /// view each time the panel opens.
    /// </summary>
    private void OnEnable()
    {
        DesactivarBotones();
        BotonImprimirVoucher.SetActive(true);
        LoadLastSelectedPrinter();
    }

    /// <summary>
    /// Attached by LoadPrinters to the dropdown's onValueChanged, it takes the printer name from
    /// the chosen option's text.
    /// </summary>
    private void OnPrinterSelected(int index)
    {
        selectedPrinter = printerDropdown.options[index].text;
        Debug.Log("Impresora seleccionada: " + selectedPrinter);

        // Save writes PlayerPrefs to disk at once instead of waiting for a normal application
        // exit, so the choice is kept even if the app is closed abruptly.
        PlayerPrefs.SetString(PrinterPrefKey, selectedPrinter);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Restores the saved printer only if an option with exactly the same text exists. A printer
    /// that was renamed or removed leaves the dropdown and selectedPrinter as LoadPrinters set them
    /// and only logs a warning.
    /// </summary>
    private void LoadLastSelectedPrinter()
    {
        if (PlayerPrefs.HasKey(PrinterPrefKey))
        {
            string lastSelectedPrinter = PlayerPrefs.GetString(PrinterPrefKey);
            int index = printerDropdown.options.FindIndex(option => option.text == lastSelectedPrinter);

            if (index != -1)
            {
                // The listener from LoadPrinters is already attached, so changing value here can
                // raise onValueChanged and store the same name again; RefreshShownValue updates
                // the caption on the closed dropdown.
                printerDropdown.value = index;
                printerDropdown.RefreshShownValue();
                selectedPrinter = lastSelectedPrinter;
                Debug.Log("Impresora cargada desde PlayerPrefs: " + lastSelectedPrinter);
            }
            else
            {
                Debug.LogWarning("La impresora guardada no está disponible.");
            }
        }
        else
        {
            Debug.Log("No se encontró una impresora guardada.");
        }
    }

    /// <summary>
    /// Only updates the caption and buttons; the closing figures themselves are read when
    /// PrintCierreDeCaja runs.
    /// </summary>
    public void FormularioCierreDeCaja()
    {
        Output_Text.text = "Imprimir Cierre de Caja " + DataManager.Instance.CajaActual.NombreCaja;
        DesactivarBotones();
        BotonImprimirCierreDeCaja.SetActive(true);
    }
    
    /// <summary>
    /// Each form sets the caption first, then hides all buttons, then shows its own; the showing
    /// must come after DesactivarBotones or those buttons would be hidden again. A voucher offers
    /// the normal print, the barcode print and the warehouse pick slip.
    /// </summary>
    public void FormularioImprimirVoucher()
    {
        SetDocumentHeader();
        DesactivarBotones();
        BotonImprimirVoucher.SetActive(true);
        BotonImprimirVoucherEnCodigo.SetActive(true);
        BotonImprimirRetiroDeBodega.SetActive(true);
    }

    public void FormularioImprimirComprobantePago()
    {
        SetDocumentHeader();
        DesactivarBotones();
        BotonImprimirComprobantePago.SetActive(true);
        BotonImprimirRetiroDeBodega.SetActive(true);
    }

    public void FormularioImprimirCotizacion()
    {
        SetDocumentHeader();
        DesactivarBotones();
        BotonImprimirCotizacion.SetActive(true);
    }

    /// <summary>
    /// Work orders get their caption from SetOTHeader and also offer the warehouse pick slip
    /// alongside the work-order print.
    /// </summary>
    public void FormularioImprimirOT()
    {
        SetOTHeader();
        DesactivarBotones();
        BotonImprimirOT.SetActive(true);
        BotonImprimirRetiroDeBodega.SetActive(true);
    }

    /// <summary>
    /// The withdrawal button is shown even when SetRetiroHeader finds no withdrawal and raises the
    /// modal.
    /// </summary>
    public void FormularioImprimirRetiro()
    {
        SetRetiroHeader();
        DesactivarBotones();
        BotonImprimirRetiro.SetActive(true);
    }

    /// <summary>
    /// When retiroIngresado is null the modal is raised and the previous caption stays on screen.
    /// </summary>
    public void SetRetiroHeader()
    {
        if (DataManager.Instance.retiroIngresado != null)
        {
            Output_Text.text = " Retiro de Efectivo " ;
        }else{
            Modal.Raise("Retiro no econtrado");
        }
    }

    /// <summary>
    /// Passes retiroIngresado as it stands; PrintRetiroDeEfectivo reads its fields while drawing,
    /// so the withdrawal has to exist when this button is pressed.
    /// </summary>
    public void ImprimirRetiroEfectivo()
    {
        PrintRetiroDeEfectivo(DataManager.Instance.retiroIngresado);
    }

    /// <summary>
    /// The caption shows at most 50 characters of the description: for a 72-character description
    /// longitud is Min(72, 50) = 50. A null description becomes an empty string so Substring has
    /// something to cut. If no product has that id the label button is still shown and the caption
    /// is left as it was.
    /// </summary>
    public void FormularioFlejeProducto(int _id)
    {
        DesactivarBotones();

        BotonImprimirFlejeProducto.SetActive(true);
        
        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(_id);
        
        if (ProductoSeleccionado != null)
        {
            string descripcion = ProductoSeleccionado.DescripcionProducto ?? "";
            int longitud = Mathf.Min(descripcion.Length, 50);
            Output_Text.text = "Cod: " + ProductoSeleccionado.CodigoInterno + " , Desc: " + descripcion.Substring(0,longitud) ;
        }
    }

    /// <summary>
    /// Encodes the document number as a barcode titled with the document type name; nothing happens
    /// when no document is set for printing.
    /// </summary>
    public void ImprimirVoucherEnCodigo()
    {
        if (DataManager.Instance.documentoParaImpresion != null)
        {
            string titulo = ParsearIdTipoDocumento(DataManager.Instance.documentoParaImpresion.IdTipoDocumento);
            ImprimCodigo(titulo, DataManager.Instance.documentoParaImpresion.NumeroDocumento.ToString());
        }
    }

    /// <summary>
    /// The title gets the same 50-character cut as the caption, and the product's internal code is
    /// the value encoded in the barcode.
    /// </summary>
    public void ImprimirFlejeProducto()
    {
        string titulo = ProductoSeleccionado.DescripcionProducto ?? "";
        titulo = titulo.Substring(0, Mathf.Min(50, titulo.Length));
        ImprimCodigo(titulo, ProductoSeleccionado.CodigoInterno);
    }

    /// <summary>
    /// Prints one label with the title, a barcode, the code as text and the print date, each
    /// centred horizontally. Returns without printing when no printer is chosen or the name doesn't
    /// match a valid printer.
    /// </summary>
    public void ImprimCodigo(string titulo, string codigoFleje)
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        // IsValid is checked after the name is assigned, since it reports whether that name
        // matches an installed printer.
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }

        // PaperSize and Margins take hundredths of an inch, so the label is 2.95 by 2.50 inches
        // with 0.05-inch margins on every side.
        PaperSize paperSize = new PaperSize("Fleje", 295, 250);
        printDocument.DefaultPageSettings.PaperSize = paperSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5);

        // The handler runs during Print, and it captures titulo and codigoFleje from this call's
        // arguments.
        printDocument.PrintPage += (sender, e) =>
        {
            // Fonts are created on each page; title and code share a bold 12-point face and the
            // date uses 10 points.
            System.Drawing.Font fontTitulo = new System.Drawing.Font("Courier New", 12, System.Drawing.FontStyle.Bold);
            System.Drawing.Font fontCodigo  = new System.Drawing.Font("Courier New", 12, System.Drawing.FontStyle.Bold);
            System.Drawing.Font fontFecha   = new System.Drawing.Font("Courier New", 10, System.Drawing.FontStyle.Bold);

            // 1. Medir el título
            SizeF tituloSize = e.Graphics.MeasureString(titulo, fontTitulo);

            // 2. Generar el bitmap y medir su altura
            var writer = new BarcodeWriter<Bitmap>
            {
                Format  = BarcodeFormat.CODE_39,
                Options = new EncodingOptions { Height = 75, Width = 500,
                    Margin = 10 },
                Renderer = new MyBitmapRenderer()
            };
            // The bitmap's pixel size comes from the matrix ZXing builds for the width, height and
            // margin options, with one pixel per matrix cell through MyBitmapRenderer.
            Bitmap barcodeBitmap = writer.Write(codigoFleje);

            // 3. Medir el código de barras en texto
            SizeF codigoSize = e.Graphics.MeasureString(codigoFleje, fontCodigo);

            // 4. Calcular altura total
            float totalHeight = tituloSize.Height + 5 
                              + barcodeBitmap.Height + 5 
                              + codigoSize.Height;

            // 5. Calcular offset vertical para centrar en MarginBounds
            float yStart = e.MarginBounds.Top 
                        + (e.MarginBounds.Height - totalHeight) / 2f;

            // 6. Dibujar en YStart
            float y = yStart;
            // Each element is centred by adding half of the margin width left over after its
            // measured width; the y cursor starts at the centring offset computed above and steps
            // down by each element's height plus 10.
            float tituloX = e.MarginBounds.Left 
                            + (e.MarginBounds.Width - tituloSize.Width) / 2f;
            e.Graphics.DrawString(titulo, fontTitulo, Brushes.Black, tituloX, y);
            y += tituloSize.Height + 10;

            // The barcode is never drawn wider than the margin box and keeps its aspect ratio. For
            // a 500 by 75 bitmap in a 285-wide box, barcodeWidth is 285 and barcodeHeight is 75 *
            // 285 / 500 = 42 in integer arithmetic. A bitmap narrower than the box keeps its own
            // size.
            int barcodeWidth = Math.Min(barcodeBitmap.Width, e.MarginBounds.Width);
            int barcodeHeight = barcodeBitmap.Height * barcodeWidth / barcodeBitmap.Width;
            // The integer division by 2 drops any odd half unit when centring the barcode.
            float x = e.MarginBounds.Left + (e.MarginBounds.Width - barcodeWidth) / 2;
            e.Graphics.DrawImage(barcodeBitmap, new Rectangle((int)x, (int)y, barcodeWidth, barcodeHeight));
            y += barcodeHeight + 10;

            float codigoX = e.MarginBounds.Left 
                            + (e.MarginBounds.Width - codigoSize.Width) / 2f;
            e.Graphics.DrawString(codigoFleje, fontCodigo, Brushes.Black, codigoX, y);
            y += codigoSize.Height + 10;

            // The date printed is the moment of printing, not a date from the product or document.
            string fechaActual = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            string textoFecha = "Fecha : " + fechaActual;
            
            
            float textoFechaX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics
                .MeasureString(textoFecha, fontFecha).Width) / 2f;
            
            e.Graphics.DrawString(textoFecha, fontFecha, System.Drawing.Brushes.Black, textoFechaX, y);
        };

        try
        {
            // Any exception raised by Print is only logged, so callers get no signal that the
            // label did not print.
            printDocument.Print();
            Debug.Log("Fleje enviado a la impresora: " + selectedPrinter);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error al imprimir fleje: " + ex.Message);
        }
    }

    /// <summary>
    /// Converts ZXing's BitMatrix into a System.Drawing bitmap so the barcode can be drawn with
    /// GDI+ on the print page.
    /// </summary>
    public class MyBitmapRenderer : IBarcodeRenderer<Bitmap>
    {
        /// <summary>
        /// Copies each matrix cell into one pixel, black where the cell is set and white elsewhere,
        /// so the bitmap has exactly the matrix's width and height. The options argument is not
        /// read.
        /// </summary>
        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            int width = matrix.Width;
            int height = matrix.Height;

            Bitmap bitmap = new Bitmap(width, height);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    bitmap.SetPixel(x, y, matrix[x, y] ? System.Drawing.Color.Black : System.Drawing.Color.White);
                }
            }

            return bitmap;
        }

        /// <summary>
        /// The three-argument form forwards null options to the four-argument form, which doesn't
        /// read them.
        /// </summary>
        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }
    }

    /// <summary>
    /// When documentoConsultado is null the caption is left as it was and no modal is raised.
    /// </summary>
    public void SetDocumentHeader()
    {
        if (DataManager.Instance.documentoConsultado != null)
        {
            Output_Text.text = ParsearIdTipoDocumento(DataManager.Instance.documentoParaImpresion.IdTipoDocumento) + " N° Documento : " +
                                DataManager.Instance.documentoParaImpresion.NumeroDocumento.ToString();
        }
    }

    /// <summary>
    /// When OTActual is null the caption stays as it was and the modal asks the user to save the
    /// work order and print again.
    /// </summary>
    public void SetOTHeader()
    {
        if(DataManager.Instance.OTActual !=null){
            Output_Text.text = " N° OT : " +
                                DataManager.Instance.ordenConsultada.NumeroOrden.ToString();
        }else{
            Modal.Raise("Documento no econtrado, Guarde OT y intentie imprimir denuevo");
        }

    }

    /// <summary>
    /// Shows the two test-print buttons without hiding the others, so they are added to whatever
    /// form is already on screen.
    /// </summary>
    public void ModoDePrueba()
    {
        BotonImprimirPruebaLogo.SetActive(true);
        BotonImprimirPruebaTexto.SetActive(true);
    }

    /// <summary>
    /// Rebuilds the options from the Windows printer list. With no printers it shows a single
    /// placeholder option and disables the dropdown; otherwise the first installed printer becomes
    /// selectedPrinter until LoadLastSelectedPrinter replaces it.
    /// </summary>
    private void LoadPrinters()
    {
        printerDropdown.ClearOptions();

        List<string> printerNames = new List<string>();
        foreach (string printer in PrinterSettings.InstalledPrinters)
        {
            printerNames.Add(printer);
        }

        if (printerNames.Count == 0)
        {
            printerNames.Add("No se encontraron impresoras");
            printerDropdown.interactable = false;
        }
        else
        {
            printerDropdown.interactable = true;
        }

        printerDropdown.AddOptions(printerNames);

        // The placeholder check keeps the placeholder text out of selectedPrinter, so the print
        // methods keep rejecting the empty choice.
        if (printerNames.Count > 0 && printerNames[0] != "No se encontraron impresoras")
        {
            selectedPrinter = printerNames[0];
        }

        // Attached after the options are added and before LoadLastSelectedPrinter sets the value.
        // Start calls this once; each further call would attach another listener.
        printerDropdown.onValueChanged.AddListener(OnPrinterSelected);
    }

    public string GetSelectedPrinter()
    {
        return selectedPrinter;
    }

    /// <summary>
    /// Prints only when there are payment rows; a null or empty list prints nothing and logs
    /// nothing.
    /// </summary>
    public void PrintCierreDeCaja()
    {
        if (DataManager.Instance.importesDelDia != null && DataManager.Instance.importesDelDia.Count > 0)
        {
            PrintCierreDeCaja(DataManager.Instance.importesDelDia);
        }
    }

    /// <summary>
    /// Lays out the daily closing on the roll with the logo, register name, branch and cashier
    /// first. Then come the date of the first row and one row per payment with time, voucher
    /// numbers and amount. It ends with the sum of each payment method and the day's total.
    /// </summary>
    public void PrintCierreDeCaja(List<PagosPorCajaYDiaViewModel> importesDelDia)
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }

        // The width of 275 matches the voucher layout in PrintDocument; the height of 0 is passed
        // as given.
        PaperSize customSize = new PaperSize("Custom75mm", 275, 0);
        printDocument.DefaultPageSettings.PaperSize = customSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5);

        printDocument.PrintPage += (sender, e) =>
        {
            float yPos = e.MarginBounds.Top;
            System.Drawing.Font titleFont = new System.Drawing.Font("Courier New", 12, System.Drawing.FontStyle.Bold);
            System.Drawing.Font detailFont = new System.Drawing.Font("Courier New", 10, System.Drawing.FontStyle.Bold);
            System.Drawing.Font tableFont = new System.Drawing.Font("Courier New", 8);
            System.Drawing.Font totalFont = new System.Drawing.Font("Courier New", 10, System.Drawing.FontStyle.Bold);
            

            // Agregar el logo antes de todo
            Texture2D logo = Resources.Load<Texture2D>("Logo");
            // The Unity texture is re-encoded as PNG into a temporary file because System.Drawing
            // cannot read a Texture2D. The using block disposes the Image so the file is not left
            // open when the next print overwrites it. EncodeToPNG requires the texture to be
            // readable.
            if (logo != null)
            {
                byte[] textureBytes = logo.EncodeToPNG();
                string tempPath = System.IO.Path.Combine(Application.persistentDataPath, "logo_temp.png");
                System.IO.File.WriteAllBytes(tempPath, textureBytes);

                using (System.Drawing.Image img = System.Drawing.Image.FromFile(tempPath))
                {
                    // The logo is drawn at 120 by 120 and centred using integer halves of the free
                    // width; the text cursor is then placed at logoY + 110.
                    float logoXLogo = e.MarginBounds.Left + (e.MarginBounds.Width - 120) / 2;
                    float logoYLogo = e.MarginBounds.Top + 5;
                    e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    e.Graphics.DrawImage(img, logoXLogo, logoYLogo, 120, 120);
                    yPos = logoYLogo + 100 + 10;
                }
            }
            else
            {
                Debug.LogWarning("No se pudo cargar el logo desde Resources.");
            }

            string nombreCajaTitle = "CIERRE DE CAJA";
            // The register name goes on its own line after a colon and is centred like the title
            // above it.
            string nombreCajaDetail = ": " + DataManager.Instance.CajaActual.NombreCaja;
            
            float xPosNombreCajaTitle = e.MarginBounds.Left + 
                                        (e.MarginBounds.Width - e.Graphics.MeasureString(nombreCajaTitle, titleFont).Width) / 2f;
            
            e.Graphics.DrawString(nombreCajaTitle, titleFont, Brushes.Black, xPosNombreCajaTitle, yPos);
            yPos += titleFont.Height;
            
            xPosNombreCajaTitle = e.MarginBounds.Left + 
                                        (e.MarginBounds.Width - e.Graphics.MeasureString(nombreCajaDetail, titleFont).Width) / 2f;
            
            e.Graphics.DrawString(nombreCajaDetail, titleFont, System.Drawing.Brushes.Black, 
                xPosNombreCajaTitle, yPos);
            yPos += titleFont.Height + 10;

            string sucursal = "Sucursal: " + DataManager.Instance.sucursalActual.Nombre;
            e.Graphics.DrawString(sucursal, detailFont, Brushes.Black, e.MarginBounds.Left, yPos);
            yPos += detailFont.Height + 10;
            
            string cajero = "Cajero: " + DataManager.Instance.Credenciales.nombre;
            e.Graphics.DrawString(cajero, detailFont, Brushes.Black, e.MarginBounds.Left, yPos);
            yPos += detailFont.Height + 10;

            // The date line comes from the first row only, and it is left out when the list is
            // empty.
            if (importesDelDia.Any())
            {
                string fecha = importesDelDia.First().FechaHoraPago.ToString("dd/MM/yyyy");
                e.Graphics.DrawString("Fecha: " + fecha, tableFont, Brushes.Black, e.MarginBounds.Left, yPos);
                yPos += tableFont.Height + 5;
            }

            // Encabezados con mejor alineación
            e.Graphics.DrawString("HORA", tableFont, Brushes.Black, e.MarginBounds.Left, yPos);
            // Columns start at Left, Left + 80 and Left + 200; the voucher column is wrapped to
            // 120 units so it ends before the total column.
            e.Graphics.DrawString("COMPROBANTES", tableFont, Brushes.Black, e.MarginBounds.Left + 80, yPos);
            e.Graphics.DrawString("TOTAL", tableFont, Brushes.Black, e.MarginBounds.Left + 200, yPos);
            yPos += tableFont.Height + 5;
            
            foreach (var item in importesDelDia)
            {
                string hora = item.FechaHoraPago.ToString("HH:mm");
                // Row totals use es-ES grouping with no decimals, so 1234567 prints as
                // "1.234.567".
                string total = item.TotalPagado.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));

                e.Graphics.DrawString(hora, tableFont, Brushes.Black, e.MarginBounds.Left, yPos);
                // Only the first wrapped line shares the row with the time and total; the other
                // lines are drawn below in the same column, each adding one line height.
                var lineasComprobanteWrap = WrapTextPorAncho(
                    e.Graphics, 
                    item.NumerosComprobante,
                    tableFont,
                    120 // maxWidth en puntos
                );
                // Escribe la primera línea junto a la hora y el total
                if (lineasComprobanteWrap.Count > 0)
                {
                    e.Graphics.DrawString(
                        lineasComprobanteWrap[0],
                        tableFont, Brushes.Black,
                        e.MarginBounds.Left + 80,
                        yPos
                    );
                }
                e.Graphics.DrawString(total, tableFont, Brushes.Black, e.MarginBounds.Left + 200, yPos);
                // Each row advances at least one line, plus one more for every extra wrapped
                // voucher line.
                yPos += tableFont.Height;

                for (int i = 1; i < lineasComprobanteWrap.Count; i++)
                {
                    e.Graphics.DrawString(
                        lineasComprobanteWrap[i],
                        tableFont, Brushes.Black,
                        e.MarginBounds.Left + 80,
                        yPos
                    );
                    yPos += tableFont.Height;
                }
            }
            yPos += 10;

            // Calcular totales por método de pago
            decimal totalGeneral = importesDelDia.Sum(p => p.TotalPagado);
            // Each payment-method sum covers every row, and an empty list gives 0 for each.
            decimal totalEfectivo = importesDelDia.Sum(p => p.Efectivo);
            decimal totalCredito = importesDelDia.Sum(p => p.TarjetaCredito);
            decimal totalDebito = importesDelDia.Sum(p => p.TarjetaDebito);
            decimal totalTransferencia = importesDelDia.Sum(p => p.TransferenciaBancaria);
            decimal totalCheque = importesDelDia.Sum(p => p.Cheque);
            decimal totalCuentaCorriente = importesDelDia.Sum(p => p.CuentaCorriente);

            // Mostrar totales
            e.Graphics.DrawString("TOTALES:", tableFont, Brushes.Black, e.MarginBounds.Left, yPos);
            yPos += tableFont.Height;

            // These totals use N0 with the current culture's grouping, while the row amounts above
            // use es-ES.
            e.Graphics.DrawString($"Efectivo: {totalEfectivo:N0}", tableFont, Brushes.Black, e.MarginBounds.Left, yPos);
            yPos += tableFont.Height;

            e.Graphics.DrawString($"Crédito: {totalCredito:N0}", tableFont, Brushes.Black, e.MarginBounds.Left, yPos);
            yPos += tableFont.Height;

            e.Graphics.DrawString($"Débito: {totalDebito:N0}", tableFont, Brushes.Black, e.MarginBounds.Left, yPos);
            yPos += tableFont.Height;

            e.Graphics.DrawString($"Transferencias: {totalTransferencia:N0}", tableFont, Brushes.Black, e.MarginBounds.Left, yPos);
            yPos += tableFont.Height;

            e.Graphics.DrawString($"Cheque: {totalCheque:N0}", tableFont, Brushes.Black, e.MarginBounds.Left, yPos);
            yPos += tableFont.Height;

            e.Graphics.DrawString($"Cta. Corriente: {totalCuentaCorriente:N0}", tableFont, Brushes.Black, e.MarginBounds.Left, yPos);
            yPos += tableFont.Height;

            e.Graphics.DrawString($"Total del día: {totalGeneral:N0}", tableFont, Brushes.Black, e.MarginBounds.Left, yPos);
            // The emission date is the moment of printing, not the date of the payments.
            var fechaActual = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            yPos += tableFont.Height;
            e.Graphics.DrawString("Fecha de Emisión: " + fechaActual, tableFont, Brushes.Black, 
                e.MarginBounds.Left, yPos);
            
        };

        try
        {
            printDocument.Print();
            Debug.Log("Cierre de caja enviado a la impresora: " + selectedPrinter);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error al imprimir: " + ex.Message);
        }
    }

    /// <summary>
    /// Prints documentoParaImpresion as a roll receipt with logo, type and number, payment type,
    /// head-office and branch data and seller. Then come one block per item, right-aligned totals
    /// and the emission date, plus a notice for quotations. Company data comes from CasaMatriz and
    /// branch data from sucursalActual.
    /// </summary>
    public void PrintDocument()
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }

        // Configurar tamaño de papel y márgenes
        PaperSize customSize = new PaperSize("Custom75mm", 275, 0); // ancho 275 puntos ≈ 75mm
        printDocument.DefaultPageSettings.PaperSize = customSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5);

        printDocument.PrintPage += (sender, e) =>
        {
            // x stays at the left margin for all left-aligned text, while y is the running cursor
            // every block advances.
            float x = e.MarginBounds.Left;
            float y = e.MarginBounds.Top;

            // Fonts
            System.Drawing.Font titleFont       = new System.Drawing.Font("Courier New", 14, System.Drawing.FontStyle.Bold);
            System.Drawing.Font boldFont        = new System.Drawing.Font("Courier New", 10, System.Drawing.FontStyle.Bold);
            System.Drawing.Font smallFont       = new System.Drawing.Font("Courier New", 8);
            System.Drawing.Font largeFont        = new System.Drawing.Font("Courier New", 8,System.Drawing.FontStyle
                .Bold);
            System.Drawing.Font calculoFont     = new System.Drawing.Font("Courier New", 10, System.Drawing.FontStyle.Regular);
            System.Drawing.Font numDocFont      = new System.Drawing.Font("Courier New", 12, System.Drawing.FontStyle.Bold);
            // Line heights are measured against this page's Graphics, so spacing follows the units
            // of the printer's drawing surface.
            float smallLineHeight = smallFont.GetHeight(e.Graphics);
            float boldLineHeight  = boldFont.GetHeight(e.Graphics);

            // The document and company are read when the page is drawn, inside the handler.
            Documento doc = DataManager.Instance.documentoParaImpresion;
            Empresa empresa = DataManager.Instance.CasaMatriz;

            // --- LOGO ---
            Texture2D logo = Resources.Load<Texture2D>("Logo");
            // Same PNG round-trip as the closing report, but into logo.png; the using block
            // releases the file before the next print writes it again.
            if (logo != null)
            {
                byte[] textureBytes = logo.EncodeToPNG();
                string tempPath = System.IO.Path.Combine(Application.persistentDataPath, "logo.png");
                System.IO.File.WriteAllBytes(tempPath, textureBytes);

                using (System.Drawing.Image img = System.Drawing.Image.FromFile(tempPath))
                {
                    float logoX = e.MarginBounds.Left + (e.MarginBounds.Width - 120) / 2;
                    float logoY = e.MarginBounds.Top + 5;
                    e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    e.Graphics.DrawImage(img, logoX, logoY, 120, 120);
                    y = logoY + 100 + 10;
                }
            }
            else
            {
                Debug.LogWarning("No se pudo cargar el logo desde Resources.");
            }

            // --- CABECERA DEL DOCUMENTO ---
            string tipoDocTexto = ParsearIdTipoDocumento(doc.IdTipoDocumento);
            string numDocTexto = $"N° {doc.NumeroDocumento}";
            // Each header line is centred from its own width measured in numDocFont.
            float xPos = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(tipoDocTexto, numDocFont).Width) / 2f;
            e.Graphics.DrawString(tipoDocTexto, numDocFont, Brushes.Black, xPos, y);
            y += smallLineHeight + 5;
            xPos = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(numDocTexto, 
                numDocFont).Width) / 2f;
            e.Graphics.DrawString(numDocTexto, numDocFont, Brushes.Black, xPos, y);
            y += smallLineHeight + 5;
            
            y += 5;
            // The payment-type line is skipped when IdTipoPago is 0 or null.
            if ((doc.IdTipoPago ?? 0) != 0 ){
                // Value is only read after the check above has excluded null; ids outside 1 to 7
                // print the unknown payment type text.
                string textoTipoPago = "Tipo de pago: " + ParsearTipoDePago(doc.IdTipoPago.Value);
                xPos = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(textoTipoPago, boldFont).Width) / 2f;
                e.Graphics.DrawString(textoTipoPago, boldFont, Brushes.Black, xPos, y);
                y += smallLineHeight + 5;
            }

            // --- DATOS DE LA EMPRESA ---
            string[] empresaLines = new string[]
            {
                $"RUT: {empresa.rut_empresa}",
                empresa.razon_social,
                empresa.giro
            };
            // Company lines are wrapped by character count at 40 through PrintWrappedText, and
            // each wrapped line moves down by smallLineHeight.
            foreach (var line in empresaLines)
            {
                y = PrintWrappedText(e, line, boldFont, Brushes.Black, x, y, 40, smallLineHeight);
            }
            y += 5;

            e.Graphics.DrawString("Casa Matriz", boldFont, Brushes.Black, x, y); 
            y += boldLineHeight;
            y = PrintWrappedText(e, "Dirección: " + empresa.direccion.direccion, smallFont, Brushes.Black, x, y, 40, smallLineHeight);
            y = PrintWrappedText(e, $"{empresa.direccion.comuna}, {empresa.direccion.ciudad}", smallFont, Brushes.Black, x, y, 40, smallLineHeight);
            y = PrintWrappedText(e, "Teléfono: " + empresa.contacto.telefono_principal, smallFont, Brushes.Black, x, y, 40, smallLineHeight);
            // The email line appears only when the email is present, while the phone line is
            // always printed.
            if (!string.IsNullOrEmpty(empresa.contacto.email))
                y = PrintWrappedText(e, "Email: " + empresa.contacto.email, smallFont, Brushes.Black, x, y, 40, smallLineHeight);
            y += 5;

            // --- DATOS DE LA SUCURSAL ---
            Sucursal sucursal = DataManager.Instance.sucursalActual;
            y = PrintWrappedText(e, "SUCURSAL: " + sucursal.Nombre, boldFont, Brushes.Black, x, y, 40, smallLineHeight);
            // The branch name always prints, and its two address lines print only when Direccion
            // exists.
            if (sucursal.Direccion != null)
            {
                y = PrintWrappedText(e, sucursal.Direccion.direccion, smallFont, Brushes.Black, x, y, 40, smallLineHeight);
                y = PrintWrappedText(e, $"{sucursal.Direccion.comuna}, {sucursal.Direccion.ciudad}", smallFont, Brushes.Black, x, y, 40, smallLineHeight);
            }
            
            y += 5;
            y = PrintWrappedText(e, "Vendedor: " + doc.NombreVendedor, smallFont, Brushes.Black, x, y, 40, smallLineHeight);
            y += 5;

            // --- SUBTÍTULO PARA LA LISTA DE ITEMS ---
            y = PrintWrappedText(e, "Item.Cantidad.V.Unidad.Desc. V.Total", largeFont, Brushes.Black, x, y, 40, smallLineHeight);
            y += 5 ;

            // --- IMPRESIÓN DE ITEMS ---
            var listaItems = doc.ListaItem?.Items ?? new List<Item>();
    
            // A missing ListaItem or Items list becomes an empty list, so a document without items
            // prints the header and totals with no item rows.
            foreach (var item in listaItems)
            {
                // FormatearDecimal rounds to whole units before grouping, so a quantity of 1.5
                // prints as "2" and a unit price of 9990.4 as "9.990".
                var cantidadTxt = FormatearDecimal((decimal)item.Cantidad);
                var precioUnitTxt = FormatearDecimal(item.PrecioUnitario);
                // Discount text appears only when DescuentoTotal is above zero; a null discount
                // compares false and adds nothing. The non-breaking spaces keep "-" and "$" joined
                // to the amount, because WrapTextPorAncho splits only on ordinary spaces.
                var dctoTotalTxt = item.DescuentoTotal > 0 ? "-\u00A0$" + FormatearDecimal(item.DescuentoTotal.Value) : "";
                var valorTotalTxt = "\u00A0$" + FormatearDecimal(item.ValorTotal);
                
                // Composición de la línea de detalle:
                // → descripción + " x " + Cantidad + " $" + PrecioUnitario + " " + DctoTotal
                string descripcionPlana = (item.Descripcion + " x " + cantidadTxt + " $" + precioUnitTxt + " " + dctoTotalTxt)
                    .Trim();
                
                // Medimos cuánto espacio tenemos mientras restamos también el ancho del ValorTotal y un pequeño margen
                float maxWidthForDescripcion = e.MarginBounds.Width 
                                               - e.Graphics.MeasureString(valorTotalTxt, smallFont).Width 
                                               - 10; // 10px de separación extra

                // With a 265-wide margin box (275 minus two 5 margins) and a total measuring 40,
                // the description wraps at 265 - 40 - 10 = 215. descripcionPlana always contains "
                // x " and the amounts, so the wrap returns at least one line and lineasItem[0]
                // exists.
                List<string> lineasItem = WrapTextPorAncho(
                    e.Graphics, 
                    descripcionPlana, 
                    smallFont, 
                    maxWidthForDescripcion
                );

                // Dibujamos la primera línea:
                e.Graphics.DrawString(
                    lineasItem[0], 
                    smallFont, 
                    Brushes.Black, 
                    x, 
                    y
                );

                // Dibujamos el ValorTotal a partir del mismo meridiano y yPos
                float posValorTotalX = e.MarginBounds.Right - e.Graphics.MeasureString(valorTotalTxt, smallFont).Width - 5;
                // The total sits 5 units inside the right margin on the item's first line, however
                // many description lines follow.
                e.Graphics.DrawString(valorTotalTxt, smallFont, Brushes.Black, posValorTotalX, y);

                // Si quedaron más líneas de descripción, las dibujamos debajo:
                for (int i = 1; i < lineasItem.Count; i++)
                {
                    // Continuation lines move the cursor before drawing. After the item another
                    // 1.5 line heights are added, so a one-line item takes 1.5 lines in all.
                    y += smallLineHeight; 
                    e.Graphics.DrawString(lineasItem[i], smallFont, Brushes.Black, x, y);
                }

                // Avanzamos el cursor vertical + un pequeño espacio
                y += smallLineHeight * 1.5f;
            }

            y += 10;
            // Total Descuentos
            float rightX = e.MarginBounds.Right;
            // A null total discount prints as 0.
            string textoTotalDescuentos = "Total Descuentos: $" + FormatearDecimal(doc.TotalDescuentos ?? 0);
            float posTotalDescuentosX = rightX - e.Graphics.MeasureString(textoTotalDescuentos, calculoFont).Width;
            e.Graphics.DrawString(textoTotalDescuentos, boldFont, Brushes.Black, posTotalDescuentosX, y);
            y += smallLineHeight;

      
            // NETO
            string textoNeto = "Neto: $" + FormatearDecimal(doc.Neto);
            float posNetoX = rightX - e.Graphics.MeasureString(textoNeto, calculoFont).Width;
            e.Graphics.DrawString(textoNeto, boldFont, Brushes.Black, posNetoX, y);
            y += smallLineHeight;
        
            // IVA
            string textoIva = "IVA 19%: $" + FormatearDecimal(doc.Iva);
            // The "19%" in the label is fixed text; the amount shown is doc.Iva as stored, not
            // computed here.
            float posIvaX = rightX - e.Graphics.MeasureString(textoIva, calculoFont).Width;
            e.Graphics.DrawString(textoIva, boldFont, Brushes.Black, posIvaX, y);
            y += smallLineHeight;

            // TOTAL (negrita)
            string textoTotal = "TOTAL: $" + FormatearDecimal(doc.Total);
            float posTotalX = rightX - e.Graphics.MeasureString(textoTotal, boldFont).Width;
            e.Graphics.DrawString(textoTotal, boldFont, Brushes.Black, posTotalX, y);
            y += smallLineHeight;
            y += 10;

            // --- FECHA DE EMISIÓN ---
            string textoFecha = $"Fecha de Emisión: {doc.FechaEmision:dd/MM/yyyy HH:mm}";
            float posFechaX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(textoFecha, smallFont).Width) / 2f;
            e.Graphics.DrawString(textoFecha, smallFont, Brushes.Black, posFechaX, y);

            y += 10;

            // --- ADICIONALES COTIZACIÓN ---
            if(doc.IdTipoDocumento == 4){
                var mensajeCotizacion = "Esta cotizacion no genera una reserva de stock, los productos señalados pueden no estar disponibles en el futuro y los precios referidos pueden variar.";
                y = PrintWrappedText(e, mensajeCotizacion, largeFont, Brushes.Black, x, y, 40, smallLineHeight);
                y += 10;
            }

            
        };

        try
        {
            printDocument.Print();
            Debug.Log("Documento enviado a la impresora: " + selectedPrinter);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error al imprimir: " + ex.Message);
        }
    }
    
    /// <summary>
    /// Divide un texto en líneas usando GDI measure, hasta caber en maxWidth.
    /// </summary>
    private List<string> WrapTextPorAncho(
        System.Drawing.Graphics graphics,
        string text,
        System.Drawing.Font font,
        float maxWidth
    )
    {
        // Greedy wrap by measured width. Each word is tried on the current line, and if the trial
        // is wider than maxWidth the current line is stored and the word starts a new one. For "A
        // B C", where "A B" fits but "A B C" does not, the result is ["A B", "C"]. A word is never
        // split, and an empty text returns an empty list.
        var lines = new List<string>();
        var builder = new System.Text.StringBuilder();

        // Splitting on single spaces turns runs of spaces into empty words, which are joined back
        // with one space each.
        string[] words = text.Split(' ');
        foreach (var word in words)
        {
            string testLine = builder.Length == 0 
                ? word 
                : $"{builder} {word}";

            float testWidth = graphics.MeasureString(testLine, font).Width;

            if (testWidth > maxWidth)
            {
                // Esta palabra no cabe en la línea actual → guardo y empiezo línea nueva
                lines.Add(builder.ToString());
                builder.Clear().Append(word);
            }
            else
            {
                // Sí cabe → la agrego a la línea actual
                builder.Append((builder.Length == 0 ? "" : " ") + word);
            }
        }

        // Última línea (si quedó algo)
        if (builder.Length > 0)
        {
            lines.Add(builder.ToString());
        }

        return lines;
    }

    /// <summary>
    /// Prints a warehouse pick slip for documentoParaImpresion with a title, the branch and one
    /// block per item of type 1. Each block shows code and description in the left half, and
    /// quantity and stock location in the right half.
    /// </summary>
    public void PrintRetiroDeBodega()
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }

        // Configurar tamaño de papel personalizado
        PaperSize customSize = new PaperSize("Custom75mm", 295, 0);
        printDocument.DefaultPageSettings.PaperSize = customSize;
        // Margins takes left, right, top and bottom, so the right and bottom margins are 7 here
        // and the left and top are 5.
        printDocument.DefaultPageSettings.Margins = new Margins(5, 7, 5, 7);

        printDocument.PrintPage += (sender, e) =>
        {
            float x = e.MarginBounds.Left;
            float y = e.MarginBounds.Top;

            // Definir fuentes y altura de línea
            System.Drawing.Font titleFont = new System.Drawing.Font("Courier New", 14, System.Drawing.FontStyle.Bold);
            System.Drawing.Font boldFont = new System.Drawing.Font("Courier New", 10, System.Drawing.FontStyle.Bold);
            System.Drawing.Font smallFont = new System.Drawing.Font("Courier New", 8);
            System.Drawing.Font tableFont = new System.Drawing.Font("Courier New", 8, System.Drawing.FontStyle.Bold);
            float smallLineHeight = smallFont.GetHeight(e.Graphics);
            float boldLineHeight = boldFont.GetHeight(e.Graphics);

            Documento doc = DataManager.Instance.documentoParaImpresion;
            Sucursal sucursal = DataManager.Instance.sucursalActual;

            // --- TÍTULO DEL DOCUMENTO ---
            string titulo = "Retiro de Bodega";
            float tituloX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(titulo, titleFont).Width) / 2f;
            e.Graphics.DrawString(titulo, titleFont, Brushes.Black, tituloX, y);
            y += titleFont.GetHeight(e.Graphics) + 5;

            // --- DATOS DE LA SUCURSAL ---
            y = PrintWrappedText(e, "SUCURSAL: " + sucursal.Nombre, boldFont, Brushes.Black, x, y, maxCharsPerLine, boldLineHeight);
            if (sucursal.Direccion != null)
            {
                y = PrintWrappedText(e, sucursal.Direccion.direccion, smallFont, Brushes.Black, x, y, maxCharsPerLine, smallLineHeight);
                y = PrintWrappedText(e, $"{sucursal.Direccion.comuna}, {sucursal.Direccion.ciudad}", smallFont, Brushes.Black, x, y, maxCharsPerLine, smallLineHeight);
            }
            y += 5;

            // --- LISTADO DE PRODUCTOS ---
            string productLabel = "Código. Descrip. Cant. Ubicación";
            e.Graphics.DrawString(productLabel, boldFont, Brushes.Black, x, y);
            y += boldLineHeight;
            
            // Only items with IdTipoItem 1 are listed; a missing list or no matching items prints
            // the placeholder line instead.
            var listaItems = doc.ListaItem?.Items?.FindAll(i => i.IdTipoItem == 1) ?? new List<Item>();
            
            if (listaItems.Count == 0)
            {
                y = PrintWrappedText(e, "No hay productos disponibles.", smallFont, Brushes.Black, x, y, 40, smallLineHeight);
            }
            else
            {
                foreach (var p in listaItems)
                {
                    // Each column gets half the margin width: with a 283-wide box (295 minus 5 and
                    // 7) each is 141.5, and the right column starts one unit past the middle.
                    float colIzq = e.MarginBounds.Width * 0.5f;
                    float colDer = e.MarginBounds.Width * 0.5f;

                    // --- COLUMNA IZQUIERDA: Código interno + Descripción envueltos ---
                    string textoIzq = $"{p.CodigoInterno} {p.Descripcion}";
                    List<string> lineasIzq = WrapTextPorAncho(e.Graphics, textoIzq, smallFont, colIzq);

                    // --- COLUMNA DERECHA: Cantidad + Ubicación envueltos ---
                    string textoDer = $"x {p.Cantidad:N0} | {DataManager.Instance.ObtenerNombreUbicacionPorId(p.IdUbicacionStock.GetValueOrDefault())}";
                    // Quantity uses N0 formatting, and a location id without a value is passed as
                    // 0 to ObtenerNombreUbicacionPorId.
                    List<string> lineasDer = WrapTextPorAncho(e.Graphics, textoDer, smallFont, colDer);

                    // An item takes as many rows as its longer column, so 3 left lines and 1 right
                    // line give 3 rows with blanks on the right.
                    int totalFilas = Mathf.Max(lineasIzq.Count, lineasDer.Count);

                    for (int i = 0; i < totalFilas; i++)
                    {
                        if (i < lineasIzq.Count)
                        {
                            // Dibujar línea en columna IZQ
                            e.Graphics.DrawString(lineasIzq[i], smallFont, Brushes.Black, x, y);
                        }
                        if (i < lineasDer.Count)
                        {
                            // Dibujar línea en columna DER, con un pequeño offset
                            float xDer = x + colIzq + 1;
                            e.Graphics.DrawString(lineasDer[i], smallFont, Brushes.Black, xDer, y);
                        }
                        y += smallLineHeight;
                    }

                    // Espacio extra tras cada ítem para separar visualmente
                    y += smallLineHeight * 0.5f;
                }
            }

            y += 10;

            // --- FECHA DE EMISIÓN ---
            string fecha = $"Fecha de Emisión: {doc.FechaEmision:dd/MM/yyyy HH:mm}";
            float fechaX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(fecha, boldFont).Width) / 2f;
            e.Graphics.DrawString(fecha, boldFont, Brushes.Black, fechaX, y);
        };

        try
        {
            printDocument.Print();
            Debug.Log("Guía de despacho enviada a la impresora: " + selectedPrinter);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error al imprimir: " + ex.Message);
        }
    }

    /// <summary>
    /// Prints a cash-withdrawal slip with logo, title, date, branch, amount, cashier, receiver and
    /// an optional comment, then a signature rule. The retiro argument is dereferenced while
    /// drawing, so it has to be non-null.
    /// </summary>
    public void PrintRetiroDeEfectivo(RetiroResultViewModel retiro)
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }

        // Tamaño personalizado ~75mm
        PaperSize customSize = new PaperSize("Custom75mm", 295, 0);
        printDocument.DefaultPageSettings.PaperSize = customSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 7, 5, 7);

        printDocument.PrintPage += (sender, e) =>
        {
            float x = e.MarginBounds.Left;
            float y = e.MarginBounds.Top;

            System.Drawing.Font titleFont = new System.Drawing.Font("Courier New", 12, System.Drawing.FontStyle.Bold);
            System.Drawing.Font normalFont = new System.Drawing.Font("Courier New", 10);
            System.Drawing.Font boldFont = new System.Drawing.Font("Courier New", 10, System.Drawing.FontStyle.Bold);

            // --- LOGO ---
            Texture2D logo = Resources.Load<Texture2D>("Logo");
            if (logo != null)
            {
                byte[] textureBytes = logo.EncodeToPNG();
                string tempPath = System.IO.Path.Combine(Application.persistentDataPath, "logo_temp.png");
                System.IO.File.WriteAllBytes(tempPath, textureBytes);

                using (System.Drawing.Image img = System.Drawing.Image.FromFile(tempPath))
                {
                    float logoX = e.MarginBounds.Left + (e.MarginBounds.Width - 120) / 2;
                    float logoY = e.MarginBounds.Top + 5;
                    e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    e.Graphics.DrawImage(img, logoX, logoY, 120, 120);
                    y = logoY + 100 + 10;
                }
            }
            else
            {
                Debug.LogWarning("No se pudo cargar el logo desde Resources.");
            }

            // --- Título ---
            string titulo = "COMPROBANTE RETIRO DE EFECTIVO";
            float xTitulo = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(titulo, titleFont).Width) / 2;
            e.Graphics.DrawString(titulo, titleFont, Brushes.Black, xTitulo, y);
            y += titleFont.GetHeight(e.Graphics) + 5;

            e.Graphics.DrawString("Fecha: " + retiro.Fecha.ToString("dd/MM/yyyy HH:mm"), normalFont, Brushes.Black, x, y);
            y += normalFont.GetHeight(e.Graphics) + 3;
            
            e.Graphics.DrawString("Sucursal : " + retiro.NombreSucursal, normalFont, Brushes.Black, x, y);
            y += normalFont.GetHeight(e.Graphics) + 3;
            
            // The amount uses N0 with the current culture's grouping and no decimals.
            e.Graphics.DrawString("Monto: $" + retiro.Monto.ToString("N0"), normalFont, Brushes.Black, x, y);
            y += normalFont.GetHeight(e.Graphics) + 3;
            e.Graphics.DrawString("Cajero: " + retiro.NombreCajero, normalFont, Brushes.Black, x, y);
            y += normalFont.GetHeight(e.Graphics) + 3;
            e.Graphics.DrawString("Receptor: " + retiro.Receptor, normalFont, Brushes.Black, x, y);
            y += normalFont.GetHeight(e.Graphics) + 3;

            // The comment line appears only when the comment is not empty, and it is drawn on one
            // line without wrapping.
            if (!string.IsNullOrEmpty(retiro.Comentario))
            {
                e.Graphics.DrawString("Comentario: " + retiro.Comentario, normalFont, Brushes.Black, x, y);
                y += normalFont.GetHeight(e.Graphics) + 3;
            }

            // The 100 units leave space for a handwritten signature above the rule, which spans
            // the full margin width.
            y += 100;
            // --- Firma ---
            e.Graphics.DrawLine(Pens.Black, x, y, e.MarginBounds.Right, y);
            y += 5;
            e.Graphics.DrawString("Firma:", normalFont, Brushes.Black, x, y);
        };

        try
        {
            printDocument.Print();
            Debug.Log("Comprobante Retiro de Efectivo enviado a la impresora: " + selectedPrinter);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error al imprimir comprobante: " + ex.Message);
        }
    }

    /// <summary>
    /// Prints a test page on the printer's default paper using absolute page coordinates instead of
    /// margins. The logo from logoPath goes at (80, 0), and the company data is wrapped by
    /// maxCharsPerLine at x = 1. The text starts at 130 from the top whether or not the logo file
    /// exists.
    /// </summary>
    public void PrintTestPage()
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }

        printDocument.PrintPage += (sender, e) =>
        {
            float xStart = 80; // Posición X inicial fija
            float yPos = 0;    // Posición Y inicial fija
            float logoWidth = 120;
            float logoHeight = 120;

            // A relative logoPath is resolved against the process's working directory by
            // File.Exists and Image.FromFile.
            if (!string.IsNullOrEmpty(logoPath) && System.IO.File.Exists(logoPath))
            {
                System.Drawing.Image logoImage = System.Drawing.Image.FromFile(logoPath);
                e.Graphics.DrawImage(logoImage, xStart, yPos, logoWidth, logoHeight);
                yPos += logoHeight + 5;
            }

            float x = 1;
            float yLogo = logoHeight + 10;

            Empresa empresa = DataManager.Instance.CasaMatriz;
            System.Drawing.Font headerFont = new System.Drawing.Font("Courier New", 10, System.Drawing.FontStyle.Bold);
            System.Drawing.Font smallFont = new System.Drawing.Font("Courier New", 8);
            float headerFontLineHeight = headerFont.GetHeight(e.Graphics);
            float smallFontLineHeight = smallFont.GetHeight(e.Graphics);

            yLogo = PrintWrappedText(e, "RUT: " + empresa.rut_empresa, headerFont, Brushes.Black, x, yLogo, maxCharsPerLine, headerFontLineHeight);
            yLogo = PrintWrappedText(e, empresa.razon_social, headerFont, Brushes.Black, x, yLogo, maxCharsPerLine, headerFontLineHeight);
            yLogo = PrintWrappedText(e, empresa.giro, headerFont, Brushes.Black, x, yLogo, maxCharsPerLine, headerFontLineHeight);
            yLogo += 5;
            yLogo = PrintWrappedText(e, empresa.direccion.direccion, smallFont, Brushes.Black, x, yLogo, maxCharsPerLine, smallFontLineHeight);
            yLogo = PrintWrappedText(e, empresa.direccion.comuna + ", " + empresa.direccion.ciudad, smallFont, Brushes.Black, x, yLogo, maxCharsPerLine, smallFontLineHeight);
            yLogo = PrintWrappedText(e, "Teléfono: " + empresa.contacto.telefono_principal, smallFont, Brushes.Black, x, yLogo, maxCharsPerLine, smallFontLineHeight);

            if (!string.IsNullOrEmpty(empresa.contacto.email))
            {
                yLogo = PrintWrappedText(e, "Email: " + empresa.contacto.email, smallFont, Brushes.Black, x, yLogo, maxCharsPerLine, smallFontLineHeight);
            }
        };

        try
        {
            printDocument.Print();
            Debug.Log("Se ha enviado una página de prueba a la impresora: " + selectedPrinter);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error al imprimir: " + ex.Message);
        }
    }

    /// <summary>
    /// Logs an error and returns when there is no current work order; otherwise it prints that
    /// order.
    /// </summary>
    public void PrintOT()
    {
        if (DataManager.Instance.OTActual == null)
        {
            Debug.LogError("Sin datos de OT.");
            return;
        }

        PrintAltaOrdenDeTrabajo(DataManager.Instance.OTActual);
    }

    /// <summary>
    /// Prints an A4 work order with dates, status, requester, supervisor and client, then a vehicle
    /// grid and comment boxes with ruled lines. After them come product and service tables,
    /// assigned mechanics, totals and a signature line. The number in the job name and title comes
    /// from ordenConsultada.
    /// </summary>
    public void PrintAltaOrdenDeTrabajo(AltaOrdenDeTrabajoViewModel ot)
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }
        
        int NumeroOT = DataManager.Instance.ordenConsultada.NumeroOrden;
        
        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }

        // 827 by 1169 hundredths of an inch is 8.27 by 11.69 inches, the A4 size.
        PaperSize customSize = new PaperSize("A4", 827, 1169);
        printDocument.DefaultPageSettings.PaperSize = customSize;
        printDocument.DefaultPageSettings.Margins = new Margins(20, 20, 20, 20);

        if (ot != null)
        {
            string numeroOTCustom = NumeroOT.ToString() ?? "SinNumero";
            string currentDateCustom = DateTime.Now.ToString("dd-MM-yyyy");
            // The job name follows OT_<number>_<dd-MM-yyyy>, which is the name shown for the job
            // in the print queue.
            printDocument.DocumentName = $"OT_{numeroOTCustom}_{currentDateCustom}";
        }
        else
        {
            printDocument.DocumentName = "OT_SinDatos";
        }

        printDocument.PrintPage += (sender, e) =>
        {
            float x = e.MarginBounds.Left;
            float y = e.MarginBounds.Top;
            System.Drawing.Font titleFont = new System.Drawing.Font("Arial", 14, System.Drawing.FontStyle.Bold);
            System.Drawing.Font normalFont = new System.Drawing.Font("Arial", 10);
            System.Drawing.Font boldFont = new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Bold);
            float normalFontHeight = normalFont.GetHeight(e.Graphics);
            float titleFontHeight = titleFont.GetHeight(e.Graphics);

            string titulo = $"Orden de Trabajo - N° {NumeroOT}";
            float tituloX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(titulo, titleFont).Width) / 2;
            e.Graphics.DrawString(titulo, titleFont, Brushes.Black, tituloX, y);
            y += titleFontHeight + 5;

            e.Graphics.DrawString("Fecha Entrada:", boldFont, Brushes.Black, x, y);
            // Dates without a value print as a blank line to fill in by hand, and the exit date
            // pair starts 400 units right of the entry date label.
            e.Graphics.DrawString(ot.FechaEntrada?.ToString("dd/MM/yyyy HH:mm") ?? "_________", normalFont, Brushes.Black, x + 150, y);
            e.Graphics.DrawString("Fecha Salida:", boldFont, Brushes.Black, x + 400, y);
            e.Graphics.DrawString(ot.FechaSalida?.ToString("dd/MM/yyyy HH:mm") ?? "_________", normalFont, Brushes.Black, x + 550, y);
            y += normalFontHeight + 5;

            // The header splits into two columns with separate cursors, and the section below
            // starts at whichever column ended lower.
            float leftColumn = x;
            float rightColumn = x + e.MarginBounds.Width / 2;
            float leftY = y;
            float rightY = y;

            // Columna izquierda: Estado y Solicitante
            e.Graphics.DrawString("Estado:", boldFont, Brushes.Black, leftColumn, leftY);
            // Status ids outside 1 to 4 print as "Desconocido".
            e.Graphics.DrawString(ConvertirEstadoOT(ot.IdEstadoOT), normalFont, Brushes.Black, leftColumn + 100, leftY);
            leftY += normalFontHeight + 5;

            e.Graphics.DrawString("Solicitante:", boldFont, Brushes.Black, leftColumn, leftY);
            e.Graphics.DrawString(ot.Solicitante ?? "_________", normalFont, Brushes.Black, leftColumn + 100, leftY);
            leftY += normalFontHeight;
            e.Graphics.DrawString("Supervisor:", boldFont, Brushes.Black, leftColumn, leftY);
            var supervisorNombre = DataManager.Instance.ObtenerNombreColaboradorPorId(ot.IdSupervisor);
            e.Graphics.DrawString(supervisorNombre, normalFont, Brushes.Black, leftColumn + 100, leftY);
            leftY += normalFontHeight;

            // Columna derecha: Cliente y demás campos
            e.Graphics.DrawString("Cliente:", boldFont, Brushes.Black, rightColumn, rightY);
            // Client and address are wrapped to half the width minus the 100-unit label offset,
            // while telephone and email are drawn on a single line each.
            rightY = PrintWrappedTextWithMaxWidth(e, $"{ot.NombreCliente} ({ot.RutCliente})", normalFont, Brushes.Black,
                                                   rightColumn + 100, rightY, e.MarginBounds.Width / 2 - 100, normalFontHeight);
            if (!string.IsNullOrEmpty(ot.DireccionCliente))
            {
                e.Graphics.DrawString("Dirección:", boldFont, Brushes.Black, rightColumn, rightY);
                rightY = PrintWrappedTextWithMaxWidth(e, ot.DireccionCliente, normalFont, Brushes.Black,
                                                       rightColumn + 100, rightY, e.MarginBounds.Width / 2 - 100, normalFontHeight);
            }
            if (!string.IsNullOrEmpty(ot.TelefonoCliente))
            {
                e.Graphics.DrawString("Teléfono:", boldFont, Brushes.Black, rightColumn, rightY);
                e.Graphics.DrawString(ot.TelefonoCliente, normalFont, Brushes.Black, rightColumn + 100, rightY);
                rightY += normalFontHeight;
            }
            if (!string.IsNullOrEmpty(ot.EmailCliente))
            {
                e.Graphics.DrawString("Email:", boldFont, Brushes.Black, rightColumn, rightY);
                e.Graphics.DrawString(ot.EmailCliente, normalFont, Brushes.Black, rightColumn + 100, rightY);
                rightY += normalFontHeight;
            }
            y = Math.Max(leftY, rightY);
            y += 5;

            // Sección Vehículo
            e.Graphics.DrawString("Vehículo:", boldFont, Brushes.Black, x, y);
            y += normalFontHeight;

            string[][] vehicleDetails = new string[][]
            {
                new string[] { "Patente:", !string.IsNullOrEmpty(ot.PatenteVehiculo) ? ot.PatenteVehiculo : "__________" },
                new string[] { "Marca:", !string.IsNullOrEmpty(ot.Marca) ? ot.Marca : "__________" },
                new string[] { "Modelo:", !string.IsNullOrEmpty(ot.Modelo) ? ot.Modelo : "__________" },
                new string[] { "Año:", ot.Year.HasValue ? ot.Year.ToString() : "__________" },
                new string[] { "Kilometraje Entrada:", ot.Kilometraje.HasValue ? $"{ot.Kilometraje}" : "__________" },
                new string[] { "Kilometraje Salida:", ot.KilometrajeSalida.HasValue ? $"{ot.KilometrajeSalida}" : "__________" },
                new string[] { "Chasis:", !string.IsNullOrEmpty(ot.Chassis) ? ot.Chassis : "__________" },
                new string[] { "Versión:", !string.IsNullOrEmpty(ot.Version) ? ot.Version : "__________" },
                new string[] { "Motor:", !string.IsNullOrEmpty(ot.Motor) ? ot.Motor : "__________" },
                new string[] { "Filt.Aire:", !string.IsNullOrEmpty(ot.Faire) ? ot.Faire : "__________" },
                new string[] { "Filt.Aceite:", !string.IsNullOrEmpty(ot.Faceite) ? ot.Faceite : "__________" },
                new string[] { "Filt.Comb:", !string.IsNullOrEmpty(ot.Fcomb) ? ot.Fcomb : "__________" },
                new string[] { "Color:", !string.IsNullOrEmpty(ot.Color) ? ot.Color : "__________" },
                new string[] { "Trasera:", !string.IsNullOrEmpty(ot.Trasera) ? ot.Trasera : "__________" },
                new string[] { "Delantera:", !string.IsNullOrEmpty(ot.Delantera) ? ot.Delantera : "__________" },
                new string[] { "Próximo Servicio:", ot.ProximoServicio.HasValue ? $"{ot.ProximoServicio} km" : "__________" }
            };

            // MarginBounds.Width is an int, so this is integer division: with 787 (827 minus two
            // 20 margins) each cell is 196. After the fourth cell x reaches Left + 784, and one
            // more cell would pass the right edge, so the row wraps. The 16 entries fill four rows
            // of four, each value drawn 5 units after its own label's width.
            float vehicleItemWidth = e.MarginBounds.Width / 4;
            float vehicleX = x;
            float vehicleY = y;
            foreach (var item in vehicleDetails)
            {
                string label = item[0];
                string value = item[1];
                e.Graphics.DrawString(label, normalFont, Brushes.Black, vehicleX, vehicleY);
                e.Graphics.DrawString(value, normalFont, Brushes.Black, vehicleX + e.Graphics.MeasureString(label, normalFont).Width + 5, vehicleY);
                vehicleX += vehicleItemWidth;
                if (vehicleX + vehicleItemWidth > e.MarginBounds.Right)
                {
                    vehicleX = x;
                    vehicleY += normalFontHeight;
                }
            }
            // After the 16th entry the wrap has already advanced vehicleY, so the comments start
            // two line heights below the last grid row, plus 5.
            y = vehicleY + normalFontHeight;
            y += 5;

            e.Graphics.DrawString("Comentarios de Entrada:", boldFont, Brushes.Black, x, y);
            y += normalFontHeight;
            string comentarioTextEntrada = !string.IsNullOrEmpty(ot.Comentario) ? ot.Comentario : "Sin comentarios de Entrada";
            y = PrintWrappedTextWithMaxWidth(e, comentarioTextEntrada, normalFont, Brushes.Black, x, y, e.MarginBounds.Width, normalFontHeight);
            // Moving back one line puts the first of the 13 ruled lines on the row of the
            // comment's last line, and the rules give space for handwritten notes.
            y -= normalFontHeight;
            for (int i = 0; i < 13; i++)
            {
                // Each rule is 100 underscores in the normal font, so its length is not measured
                // against the page width.
                e.Graphics.DrawString("_".PadRight(100, '_'), normalFont, Brushes.Black, x, y);
                y += normalFontHeight;
            }
            y += 5;

            e.Graphics.DrawString("Comentarios de Salida:", boldFont, Brushes.Black, x, y);
            y += normalFontHeight;
            string comentarioTextSalida = !string.IsNullOrEmpty(ot.ComentarioSalida) ? ot.ComentarioSalida : "Sin comentarios de salida";
            y = PrintWrappedTextWithMaxWidth(e, comentarioTextSalida, normalFont, Brushes.Black, x, y, e.MarginBounds.Width, normalFontHeight);
            y -= normalFontHeight;
            for (int i = 0; i < 13; i++)
            {
                e.Graphics.DrawString("_".PadRight(100, '_'), normalFont, Brushes.Black, x, y);
                y += normalFontHeight;
            }
            y += normalFontHeight;

            // Ítems de productos
            if (ot.ListaItem.Items.Any(i => i.IdTipoItem != 2))
            {
                // Products are every item whose IdTipoItem is not 2 and services are those with 2,
                // so each item lands in exactly one table and one subtotal. ListaItem and Items
                // are read without null checks, so the work order must carry both.
                e.Graphics.DrawString("Ítems - Productos", boldFont, Brushes.Black, x, y);
                y += normalFontHeight;

                string[] itemHeaders = new string[] { "Código Interno", "Descripción", "Cantidad", "Valor Total" };
                // The column widths add up to 780, inside the 787-wide margin box; code and
                // description are truncated with "..." to their column widths.
                float[] itemColumnWidths = new float[] { 150, 400, 80, 150 };
                DrawRow(e, itemHeaders, boldFont, Brushes.Black, x, y, itemColumnWidths);
                y += normalFontHeight;

                foreach (var item in ot.ListaItem.Items.Where(i => i.IdTipoItem != 2))
                {
                    string[] values = new string[]
                    {
                        TruncateText(item.CodigoInterno, e, itemColumnWidths[0], normalFont),
                        TruncateText(item.Descripcion, e, itemColumnWidths[1], normalFont),
                        $"{item.Cantidad}",
                        $"${item.ValorTotal:N0}"
                    };
                    DrawRow(e, values, normalFont, Brushes.Black, x, y, itemColumnWidths);
                    y += normalFontHeight;
                }
            }
            else
            {
                e.Graphics.DrawString("No hay productos en esta OT.", normalFont, Brushes.Black, x, y);
                y += normalFontHeight;
            }

            y += 5;

            // Ítems de servicios
            if (ot.ListaItem.Items.Any(i => i.IdTipoItem == 2))
            {
                e.Graphics.DrawString("Ítems - Servicios", boldFont, Brushes.Black, x, y);
                y += normalFontHeight;

                string[] itemHeaders = new string[] { "Código Interno", "Descripción", "Cantidad", "Valor Total" };
                float[] itemColumnWidths = new float[] { 150, 400, 80, 150 };
                DrawRow(e, itemHeaders, boldFont, Brushes.Black, x, y, itemColumnWidths);
                y += normalFontHeight;

                foreach (var item in ot.ListaItem.Items.Where(i => i.IdTipoItem == 2))
                {
                    string[] values = new string[]
                    {
                        TruncateText(item.CodigoInterno, e, itemColumnWidths[0], normalFont),
                        TruncateText(item.Descripcion, e, itemColumnWidths[1], normalFont),
                        $"{item.Cantidad}",
                        $"${item.ValorTotal:N0}"
                    };
                    DrawRow(e, values, normalFont, Brushes.Black, x, y, itemColumnWidths);
                    y += normalFontHeight;
                }
            }
            else
            {
                e.Graphics.DrawString("No hay servicios en esta OT.", normalFont, Brushes.Black, x, y);
                y += normalFontHeight;
            }

            y += 5;

            // Operadores
            if (ot.OperadoresServicios.Any())
            {
                // OperadoresServicios is read without a null check, and each entry's service and
                // mechanic names are looked up in DataManager.
                e.Graphics.DrawString("Mecanicos", boldFont, Brushes.Black, x, y);
                y += normalFontHeight;

                string[] servicioHeaders = new string[] { "Nombre Servicio", "Mecanico", "Precio" };
                float[] servicioColumnWidths = new float[] { 300, 300, 150 };
                DrawRow(e, servicioHeaders, boldFont, Brushes.Black, x, y, servicioColumnWidths);
                y += normalFontHeight;

                foreach (var op in ot.OperadoresServicios)
                {
                    // A service that is not found prints "No disponible", and its price cell
                    // becomes just "$" because a null interpolates as empty. IdOperador is cast to
                    // int for the lookup.
                    var servicio = DataManager.Instance.ObtenerServicioPorId(op.IdServicio);
                    var operadorNombre = DataManager.Instance.ObtenerNombreColaboradorPorId((int)op.IdOperador);
                    string[] values = new string[]
                    {
                        TruncateText(servicio?.Nombre ?? "No disponible", e, servicioColumnWidths[0], normalFont),
                        TruncateText(operadorNombre ?? "No disponible", e, servicioColumnWidths[1], normalFont),
                        $"${servicio?.Precio.ToString("N0")}"
                    };
                    DrawRow(e, values, normalFont, Brushes.Black, x, y, servicioColumnWidths);
                    y += normalFontHeight;
                }
            }
            else
            {
                e.Graphics.DrawString("No hay Mecanicos asignados en esta OT.", normalFont, Brushes.Black, x, y);
                y += normalFontHeight;
            }
            y += 5;
            
            var itemsProductOt = ot.ListaItem.Items.Where(i => i.IdTipoItem != 2).ToList();
            var itemsServicioOt = ot.ListaItem.Items.Where(i => i.IdTipoItem == 2).ToList();
            // The totals use the same two filters as the tables, so TOTAL GENERAL equals the sum
            // of ValorTotal over all items.
            decimal totalProductos = itemsProductOt.Sum(i => i.ValorTotal);
            decimal totalServicios = itemsServicioOt.Sum(i => i.ValorTotal);
            decimal totalGral = totalProductos + totalServicios;

            e.Graphics.DrawString($"Total Productos: ${totalProductos:N0}", boldFont, Brushes.Black, x, y);
            y += normalFontHeight;

            e.Graphics.DrawString($"Total Servicios: ${totalServicios:N0}", boldFont, Brushes.Black, x, y);
            y += normalFontHeight;

            e.Graphics.DrawString($"TOTAL GENERAL: ${totalGral:N0}", titleFont, Brushes.Black, x, y);
            y += normalFontHeight * 2;

            // The disclaimer is drawn with a single DrawString and is not wrapped.
            var textoConclusion = "Esta OT no representa una boleta o voucher de pago," +
                                  " los valores señalados pueden variar.";
            e.Graphics.DrawString(textoConclusion, normalFont, Brushes.Black, x, y);
            y += normalFontHeight * 3;
            e.Graphics.DrawString("Firma Cliente recibe conforme __________________________", boldFont, Brushes.Black, x, y);
        };

        try
        {
            printDocument.Print();
            Debug.Log("OT enviada a la impresora: " + selectedPrinter);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error al imprimir OT: " + ex.Message);
        }
    }
    
    /// <summary>
    /// Dibuja una fila con los textos recibidos en el eje Y, usando anchos de columna personalizados.
    /// </summary>
    private void DrawRow(System.Drawing.Printing.PrintPageEventArgs e, string[] values, System.Drawing.Font font, 
        System.Drawing.Brush brush, float x, float y, float[] columnWidths)
    {
        // Values go left to right, each starting after the sum of the previous column widths, and
        // columnWidths needs at least as many entries as values. Text is not clipped to its
        // column.
        float currentX = x;
        for (int i = 0; i < values.Length; i++)
        {
            e.Graphics.DrawString(values[i], font, brush, currentX, y);
            currentX += columnWidths[i];
        }
    }

    /// <summary>
    /// Trunca el texto para que se ajuste al ancho indicado.
    /// </summary>
    private string TruncateText(string text, System.Drawing.Printing.PrintPageEventArgs e, float maxWidth, System.Drawing.Font font)
    {
        // Text that fits is returned unchanged without an ellipsis. Otherwise one character at a
        // time is removed until the text plus "..." fits, and if nothing fits the result is just
        // "...".
        if (e.Graphics.MeasureString(text, font).Width <= maxWidth)
            return text;
        while (e.Graphics.MeasureString(text + "...", font).Width > maxWidth && text.Length > 0)
        {
            text = text.Substring(0, text.Length - 1);
        }
        return text + "...";
    }

    /// <summary>
    /// Draws text wrapped by measured width and returns the y below the last line, so calls can be
    /// chained. Each trial line carries a trailing space that counts toward the width. If only "Av.
    /// Principal " fits, "Av. Principal 123" draws two lines and returns y plus two line heights.
    /// Empty text still draws one line holding a single space.
    /// </summary>
    private float PrintWrappedTextWithMaxWidth(
        System.Drawing.Printing.PrintPageEventArgs e,
        string text,
        System.Drawing.Font font,
        System.Drawing.Brush brush,
        float x,
        float y,
        float maxWidth,
        float lineHeight)
    {
        // Dividir el texto en palabras
        string[] words = text.Split(' ');
        string currentLine = "";

        foreach (string word in words)
        {
            string testLine = currentLine + word + " ";
            // Medir el ancho de la línea de prueba
            float testWidth = e.Graphics.MeasureString(testLine, font).Width;

            if (testWidth > maxWidth)
            {
                // Si el ancho excede el máximo, dibujar la línea actual y comenzar una nueva
                e.Graphics.DrawString(currentLine, font, brush, x, y);
                y += lineHeight;
                currentLine = word + " ";
            }
            else
            {
                // Si no excede, agregar la palabra a la línea actual
                currentLine = testLine;
            }
        }

        // Dibujar la última línea si quedó algo
        if (!string.IsNullOrEmpty(currentLine))
        {
            e.Graphics.DrawString(currentLine, font, brush, x, y);
            y += lineHeight;
        }

        return y;
    }

    /// <summary>
    /// Convierte el id de estado a un texto legible.
    /// </summary>
    private string ConvertirEstadoOT(int idEstado)
    {
        return idEstado switch
        {
            1 => "Sin Iniciar",
            2 => "Iniciado",
            3 => "Cerrado",
            4 => "Cancelado",
            _ => "Desconocido"
        };
    }
    
    // Función auxiliar que divide un texto en líneas (envuelve el texto) usando WrapText y lo dibuja.
    // La función retorna la posición Y final tras imprimir todas las líneas.
    private float PrintWrappedText(System.Drawing.Printing.PrintPageEventArgs e, string text,
        System.Drawing.Font font, System.Drawing.Brush brush, 
        float x, float y, int maxCharsPerLine, float lineHeight)
    {
        // The maxCharsPerLine parameter hides the field of the same name, so each caller's value
        // sets the wrap. Lines are drawn at fixed lineHeight steps, and the y after the last one
        // is returned.
        List<string> lines = WrapText(text, maxCharsPerLine);
        foreach (var line in lines)
        {
            e.Graphics.DrawString(line, font, brush, x, y);
            y += lineHeight;
        }
        
        return y;
    }
    
    private string FormatearDecimal(decimal value)
    {
        // The amount is rounded to whole pesos before formatting with es-ES grouping. For
        // example, 1234567.89 prints as "1.234.568" and 99.99 prints as "100".
        string RoundedValue = System.Math.Round((decimal)value, 0).ToString("N0", 
            System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        return RoundedValue;
    }

    // Función auxiliar que envuelve (wrap) el texto: divide el texto en líneas sin superar el número máximo de caracteres por línea.
    private List<string> WrapText(string text, int maxCharsPerLine)
    {
        // The check counts the trailing space already on currentLine. For "Hola mundo grande" with
        // a limit of 10, "Hola mundo" is exactly 10 and fits, and "grande" starts the next line,
        // giving ["Hola mundo", "grande"]. An empty text yields one empty line.
        List<string> lines = new List<string>();
        string[] words = text.Split(' ');
        string currentLine = "";
        
        foreach (var word in words)
        {
            if ((currentLine + word).Length > maxCharsPerLine)
            {
                lines.Add(currentLine.TrimEnd());
                currentLine = word + " ";
            }
            else
            {
                currentLine += word + " ";
            }
        }
        if (!string.IsNullOrEmpty(currentLine))
        {
            lines.Add(currentLine.TrimEnd());
        }
        return lines;
    }

    /// <summary>
    /// Draws a ruled table with headers across the top, a rule under the header and under each row,
    /// and vertical rules at each column start plus one at x + tableWidth. Columns whose index is
    /// listed in centeredColumns have their text centred within the column width.
    /// </summary>
    private void DrawTableWithCenteredColumns(System.Drawing.Printing.PrintPageEventArgs e,
        string[] headers, List<string[]> rows, System.Drawing.Font font, 
        float x, float y, float tableWidth, float[] columnWidths,
        float rowHeight, int[] centeredColumns)
    {
        float currentY = y;
        float currentX = x;

        foreach (var header in headers)
        {
            e.Graphics.DrawString(header, font, System.Drawing.Brushes.Black, currentX, currentY);
            currentX += columnWidths[System.Array.IndexOf(headers, header)];
        }

        currentY += rowHeight;
        e.Graphics.DrawLine(System.Drawing.Pens.Black, x, currentY, x + tableWidth, currentY);

        foreach (var row in rows)
        {
            currentX = x;
            for (int i = 0; i < row.Length; i++)
            {
                if (centeredColumns.Contains(i))
                {
                    var textSize = e.Graphics.MeasureString(row[i], font);
                    var centeredX = currentX + (columnWidths[i] - textSize.Width) / 2;
                    e.Graphics.DrawString(row[i], font, System.Drawing.Brushes.Black, centeredX, currentY);
                }
                else
                {
                    e.Graphics.DrawString(row[i], font, System.Drawing.Brushes.Black, currentX, currentY);
                }
                currentX += columnWidths[i];
            }
            currentY += rowHeight;
            e.Graphics.DrawLine(System.Drawing.Pens.Black, x, currentY, x + tableWidth, currentY);
        }

        currentX = x;
        for (int i = 0; i < columnWidths.Length; i++)
        {
            e.Graphics.DrawLine(System.Drawing.Pens.Black, currentX, y, currentX, currentY);
            currentX += columnWidths[i];
        }
        e.Graphics.DrawLine(System.Drawing.Pens.Black, x + tableWidth, y, x + tableWidth, currentY);
    }

    /// <summary>
    /// Draws a left-aligned ruled table whose header row is boxed above and below. Its verticals
    /// are drawn over the header first, then again over the full height after the rows. The loops
    /// run headers.Length + 1 times, adding 0 once columnWidths runs out, so the last vertical
    /// falls at the sum of the widths.
    /// </summary>
    private void DrawTable(System.Drawing.Printing.PrintPageEventArgs e, string[] headers, List<string[]> rows, 
        System.Drawing.Font font, float x, float y, float tableWidth, float[] columnWidths, float rowHeight)
    {
        float currentY = y;
        float currentX = x;

        for (int h = 0; h < headers.Length; h++)
        {
            e.Graphics.DrawString(headers[h], font, System.Drawing.Brushes.Black, currentX, currentY);
            currentX += columnWidths[h];
        }

        currentY += rowHeight;
        e.Graphics.DrawLine(System.Drawing.Pens.Black, x, currentY - rowHeight, x + tableWidth, currentY - rowHeight);
        e.Graphics.DrawLine(System.Drawing.Pens.Black, x, currentY, x + tableWidth, currentY);

        currentX = x;
        for (int i = 0; i <= headers.Length; i++)
        {
            e.Graphics.DrawLine(System.Drawing.Pens.Black, currentX, y, currentX, currentY);
            currentX += columnWidths.Length > i ? columnWidths[i] : 0;
        }

        foreach (var row in rows)
        {
            currentX = x;
            for (int i = 0; i < row.Length; i++)
            {
                e.Graphics.DrawString(row[i], font, System.Drawing.Brushes.Black, currentX, currentY);
                currentX += columnWidths[i];
            }
            currentY += rowHeight;
            e.Graphics.DrawLine(System.Drawing.Pens.Black, x, currentY, x + tableWidth, currentY);
        }

        currentX = x;
        for (int i = 0; i <= headers.Length; i++)
        {
            e.Graphics.DrawLine(System.Drawing.Pens.Black, currentX, y, currentX, currentY);
            currentX += columnWidths.Length > i ? columnWidths[i] : 0;
        }
    }

    /// <summary>
    /// Maps document type ids to captions; ids 9 to 12 and any other unlisted id return "Documento
    /// Desconocido".
    /// </summary>
    private string ParsearIdTipoDocumento(int idTipoDocumento)
    {
        return idTipoDocumento switch
        {
            1 => "Factura",
            2 => "Boleta",
            3 => "Guía de despacho",
            4 => "Cotización",
            5 => "Voucher - Venta de Sala",
            6 => "Comprobante de pago",
            7 => "Factura de Compra",
            8 => "Factura de Compra Ingresada",
            13 => "Voucher - Orden de trabajo",
            14 => "Nota de Credito",
            15 => "Reserva de Stock",
            _ => "Documento Desconocido"
        };
    }

    /// <summary>
    /// Maps payment type ids 1 to 7 to names, and any other id returns the unknown text.
    /// </summary>
    private string ParsearTipoDePago(int idTipoPago)
    {
        return idTipoPago switch
        {
            1 => "Efectivo",
            2 => "Tarjeta de Crédito",
            3 => "Tarjeta de Débito",
            4 => "Transferencia Bancaria",
            5 => "Cheque",
            6 => "Cuenta Corriente",
            7 => "Exenta",
            _ => "Tipo de Pago Desconocido"
        };
    }
    
    // ---------------------------------------------------------------------
    // SOLUCIÓN ALTERNATIVA: Impresión básica mediante Notepad (sin márgenes ni control de fuente)
    // ---------------------------------------------------------------------
    public void PrintPruebaBasicaPorNotepad()
    {
        // Writes a short test text under persistentDataPath and starts Notepad with /p to print
        // it, which uses the system default printer, not selectedPrinter. Process.Start returns
        // once Notepad starts, so the success log only means the process was launched. Failures to
        // write the file or start Notepad are logged.
        try
        {
            // 1. Se crea el contenido de prueba.
            string testContent = "TEST DE IMPRESIÓN BÁSICA\nFecha: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            string tempPath = System.IO.Path.Combine(Application.persistentDataPath, "prueba.txt");
            System.IO.File.WriteAllText(tempPath, testContent);
            Debug.Log("Archivo de prueba creado en: " + tempPath);

            // 2. Se invoca a Notepad para imprimir el archivo en modo silencioso.
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("notepad.exe", "/p \"" + tempPath + "\"");
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            System.Diagnostics.Process.Start(psi);

            Debug.Log("Impresión básica enviada mediante Notepad.");
        }
        catch (Exception ex)
        {
            Debug.LogError("Error en impresión básica: " + ex.Message);
        }
    }

}
