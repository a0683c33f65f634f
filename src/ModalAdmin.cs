/*
 * Checks administrator credentials inside a modal in the same way as the login screen, but sends
 * them to ApiController.ValidarAdministrador together with a validation type. ValidarRetiro,
 * ValidarDescuentoEnValor and ValidarOtros set that type to 1, 2 or 10, and it persists until
 * another of them is called, so the setter has to run before Login. On enable the RUT is filled
 * from PlayerPrefs and the password is cleared; failed checks raise a warning through Modal.
 */
using ExcelDataReader;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

public class ModalAdmin : MonoBehaviour
{
    private LoginClientViewModel ColaboradorLogin = new LoginClientViewModel();

    public void ValidarRetiro()
    {
        // The value is kept across later openings of the modal until another setter changes it.
        TipoValidacion = 1;
    }

    public void ValidarDescuentoEnValor()
    {
        TipoValidacion = 2;
    }

    public void ValidarOtros()
    {
        TipoValidacion = 10;
    }

    //1 para retiro de vehiculo
    //2 para descuento en valor
    //10 para otros
    private int TipoValidacion = 10;

    [SerializeField]
    private Campo Rut_field;
    [SerializeField]
    private Campo Password_field;
    private string warning;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    [SerializeField] private TMP_InputField passwordInputField;
    [SerializeField] private Toggle showPasswordToggle;
    private const string LastRutKey = "LastValidRut";

    private void OnEnable()
    {
        showPasswordToggle.isOn = passwordInputField.contentType != TMP_InputField.ContentType.Password;
        showPasswordToggle.onValueChanged.AddListener(OnToggleValueChanged);

        if (PlayerPrefs.HasKey(LastRutKey))
        {
            string lastRut = PlayerPrefs.GetString(LastRutKey);
            Rut_field.SetInput(lastRut);
        }
        // Clears the password each time the modal opens, so an earlier entry is never resent.
        Password_field.SetInput("");

    }

    private void Update()
    {
        // Detectar si se apriora enter para validar las credenciales
        if (Input.GetKeyDown(KeyCode.Return))
        {
            Login();
        }
    }

    /// <summary>
    /// Same checks and warning format as the login screen, including saving a valid RUT before the
    /// password is checked.
    /// </summary>
    public bool ValidarCredenciales()
    {
        bool isValidated = true;
        warning = "Revisar los siguientes valores : ";
        string rut = Rut_field.GetInput();
        string password = Password_field.GetInput();

        if (rut != "" && Rut.ValidaRut(rut))
        {
            ColaboradorLogin.rut = rut;
            PlayerPrefs.SetString(LastRutKey, rut);
            PlayerPrefs.Save();
        }
        else
        {
            warning = warning + " Rut,";
            isValidated = false;
        }

        if (!string.IsNullOrEmpty(password))
        {
            ColaboradorLogin.password = password;
        }
        else
        {
            warning = warning + " Ingrese su clave de acceso,";
            isValidated = false;
        }
        return isValidated;
    }

    /// <summary>
    /// Validar credenciales como administrador. Si falla retorna mensaje por el modal
    /// </summary>
    public void Login()
    {

        if (ValidarCredenciales())
        {
            // TipoValidacion is sent as currently set.
            ApiController.Instance.ValidarAdministrador(ColaboradorLogin, TipoValidacion);

        }
        else
        {
            // Turns the last comma into a period before the warning is shown.
            warning = warning.Substring(0, warning.Length - 1);
            warning = warning + ".";
            Modal.Raise(warning);
        }
    }
    private void OnToggleValueChanged(bool isOn)
    {
        // Cambiar el ContentType según el estado del toggle
        passwordInputField.contentType = isOn ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;

        // Refrescar el campo de entrada
        passwordInputField.ForceLabelUpdate();
    }

}
