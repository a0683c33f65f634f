/*
 * Checks a RUT and password entered on the login screen, and only when both pass sends them to
 * ApiController.LoginColaborador; otherwise Modal receives a warning that names each failing
 * field. A RUT that passes Rut.ValidaRut is stored in PlayerPrefs and filled back in on enable. A
 * toggle shows or masks the password, and Enter runs Login.
 */
using ExcelDataReader;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

public class LoginHandler : MonoBehaviour
{
    private LoginClientViewModel ColaboradorLogin = new LoginClientViewModel();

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
    /// <summary>
    /// ModalAdmin uses the same PlayerPrefs key, so a RUT validated on either screen is offered on
    /// both.
    /// </summary>
    private const string LastRutKey = "LastValidRut";

    private void OnEnable()
    {
        // Sets the toggle to match the field's current masking before its listener is attached.
        showPasswordToggle.isOn = passwordInputField.contentType != TMP_InputField.ContentType.Password;
        showPasswordToggle.onValueChanged.AddListener(OnToggleValueChanged);

        if (PlayerPrefs.HasKey(LastRutKey))
        {
            string lastRut = PlayerPrefs.GetString(LastRutKey);
            Rut_field.SetInput(lastRut);
        }
    }

    private void Update()
    {
        // Detectar si se apriora enter para iniciar sesion
        if (Input.GetKeyDown(KeyCode.Return))
        { 
            Login();
        }
    }



    /// <summary>
    /// Builds warning by appending one comma-ended entry per failing field; with both fields empty
    /// it ends in " Rut, Ingrese su clave de acceso,".
    /// </summary>
    public bool valdiarLogin()
    {
        bool isValidated = true;
        warning = "Revisar los siguientes valores : ";
        string rut = Rut_field.GetInput();        
        string password = Password_field.GetInput();

        // The RUT is saved as soon as it passes, even if the password then fails.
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

    public void Login()
    {

        if (valdiarLogin())
        {
            ApiController.Instance.LoginColaborador(ColaboradorLogin);
         
        }
        else
        {
            // Removes the last entry's trailing comma and ends the text with a period, so a bad
            // RUT alone gives "... : Rut.".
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
