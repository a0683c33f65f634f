/*
 * Wraps a TextMeshPro input field with required-field checks, format validators and a colored
 * border. OnEnable applies the character limit and subscribes handlers to the field's select,
 * deselect, value-change and end-edit events, and OnDisable removes the same four, so the two
 * lists must stay matched. Selection swaps the border between selected and normal colors, while
 * UpdateOutText pairs a message with the border: an empty message restores normal, any other shows
 * error. Every value change may first regroup digits with thousands separators and then reruns the
 * required-field check.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;




public class Campo : MonoBehaviour
{

    public int maxCharacters = 10;

    public bool EsNumeroTelefonico = false;

    public bool PermitoCampoVacio = true;

    /// <summary>
    /// When true, every value change regroups the digits with thousands separators.
    /// </summary>
    public bool EnterosAmiles = false;



    [Header("Textos")]
    [Space]
    [SerializeField]
    public TMP_InputField Contenido;
    [SerializeField]
    private TMP_Text OutText;
    /// <summary>
    /// When true, the text is uppercased when editing ends.
    /// </summary>
    public bool soloMayusculas = true;

    [Header("Bordes")]
    [Space]
    [SerializeField]
    private Image InputFieldBorder;
    [SerializeField]
    private ColorSetting borderColorNormalSetting;
    [SerializeField]
    private ColorSetting borderColorSelectedSetting;
    [SerializeField]
    private ColorSetting borderColorErrorSetting;

    private void OnEnable()
    {
        // Applied only on enable, so a later change to maxCharacters waits for the next enable.
        Contenido.characterLimit = maxCharacters;
        Contenido.onSelect.AddListener(OnInputFieldSelected);
        Contenido.onDeselect.AddListener(OnInputFieldDeselected);
        Contenido.onValueChanged.AddListener(OnInputFieldValueChanged);
        Contenido.onEndEdit.AddListener(ConvertirAMayusculas); // Añade el listener


        // Required fields start with the error border before anything is typed.
        if (!PermitoCampoVacio)
        {
            InputFieldBorder.color = borderColorErrorSetting.color;
        }
        else
        {
            InputFieldBorder.color = borderColorNormalSetting.color;

        }

    }
    public void CheckField()
    {
        // Only the empty required case writes a message; the border is left as it is.
        if (!PermitoCampoVacio && Contenido.text == "")
        {
            DatoObligatorio();
        }
        else
        {

            if (OutText == null)
            {
                return;
            }
            else
            {
                OutText.text = "";
            }

        }
    }
    private void ConvertirAMayusculas(string texto)
    {
        if (!soloMayusculas) return;
        // Assigning text raises onValueChanged, which reruns formatting and the empty check on the
        // uppercased value.
        Contenido.text = texto.ToUpper(); // Convierte el input a mayúsculas
    }
    private void OnDisable()
    {
        Contenido.onSelect.RemoveListener(OnInputFieldSelected);
        Contenido.onDeselect.RemoveListener(OnInputFieldDeselected);
        Contenido.onValueChanged.RemoveListener(OnInputFieldValueChanged);
        Contenido.onEndEdit.RemoveListener(ConvertirAMayusculas);
    }

    private void OnInputFieldSelected(string text)
    {
        InputFieldBorder.color = borderColorSelectedSetting.color;
    }

    private void OnInputFieldDeselected(string text)
    {
        InputFieldBorder.color = borderColorNormalSetting.color;
    }

    private void OnInputFieldValueChanged(string text)
    {
        if (EnterosAmiles == true)
        {
            FormatearNumeroConMiles();
        }


        CheckEmpty();
    }

    public void UpdateOutText(string mensaje)
    {
        if (OutText == null)
        {
            return;
        }

        OutText.text = mensaje;
        if (string.IsNullOrEmpty(mensaje))
        {
            InputFieldBorder.color = borderColorNormalSetting.color;
        }
        else
        {
            InputFieldBorder.color = borderColorErrorSetting.color;
        }

    }

    public void CheckRut(string _rut)
    {
        int caretPosition = Contenido.caretPosition;
        // Example: "123456789" becomes "12345678-9". The caret moves one place forward, or two
        // when the result is three characters long, such as "1-2", capped at the text length.
        _rut = _rut.Replace("-", ""); // Elimina el guion si existe
        // All is true for an empty string, so clearing the field removes the message and returns
        // without calling SetInput.
        if (_rut.All(c => c == '0'))
        {
            UpdateOutText(_rut.Length == 0 ? "" : "Rut inválido - solo contiene ceros");
        }
        else
        {
            if (_rut.Length > 1)
            {
                _rut = _rut.Insert(_rut.Length - 1, "-");
                if (_rut.Length == 3)
                {
                    Contenido.stringPosition = Mathf.Min(caretPosition + 2, _rut.Length);
                }
                else
                {
                    Contenido.stringPosition = Mathf.Min(caretPosition + 1, _rut.Length);
                }
            }

            // Writing the hyphenated text back raises onValueChanged again.
            SetInput(_rut);

            if (Rut.ValidaRut(_rut))
            {
                UpdateOutText("");
            }
            else
            {
                UpdateOutText("Rut inválido");
            }
        }

    }

    public void CheckEmail(string _email)
    {
        // Shorter input returns early and leaves any earlier message in place.
        if (_email.Length < 8) return;

        if (EmailValidator.IsValidEmail(_email))
        {
            UpdateOutText("");
        }
        else
        {
            UpdateOutText("Email inválido");
        }
    }


    public void CheckNumber1(string _number)
    {
        if (_number.Length < 8) return;
        // Valid only with a leading '+' followed by at least ten characters that NumericValidator
        // accepts, such as "+56912345678", whose eleven digits pass.
        if (_number.StartsWith("+") && _number.Length > 1)
        {
            string numeroSinCero = _number.Substring(1);

            if (numeroSinCero.Length >= 10 && NumericValidator.IsNumeric(numeroSinCero))
            {
                UpdateOutText("");
            }
            else
            {
                UpdateOutText("Número inválido");
            }
        }
        else
        {
            UpdateOutText("Número inválido");
        }
    }

    public bool CheckNumber(string _number)
    {
        // Short input returns false without touching the message or the border.
        if (_number.Length < 8) return false;
        if (_number.StartsWith("+") && _number.Length > 1)
        {
            string numeroSinCero = _number.Substring(1);

            if (numeroSinCero.Length >= 10 && NumericValidator.IsNumeric(numeroSinCero))
            {
                UpdateOutText("");
                return true;
            }
            else
            {
                UpdateOutText("Número inválido");
                return false;
            }
        }
        else
        {
            UpdateOutText("Número inválido");
            return false;
        }
    }

    public void DatoObligatorio()
    {
        if (OutText == null) return;
        OutText.text = "Dato Obligatorio";
    }


    public string GetValue()
    {
        string inputValue = Contenido.text;
        // Removes the grouping dots and spaces, so "1.234.567" is returned as "1234567".
        string inputSinPuntos = inputValue.Replace(".", "").Replace(" ", "");
        return inputSinPuntos;
    }

    public void CheckEmpty()
    {

        // Optional fields, and fields without a message label, leave both the border and the text
        // untouched.
        if (PermitoCampoVacio || OutText == null) return;


        if (Contenido.text == "")
        {

            OutText.text = "Dato obligatorio";
            InputFieldBorder.color = borderColorErrorSetting.color;
        }
        else
        {
            OutText.text = "";
            InputFieldBorder.color = borderColorNormalSetting.color;
        }


        // Regenerates the label mesh at once, so the new message shows in this frame.
        OutText.ForceMeshUpdate();
    }
    public void LimpiarInput()
    {
        Contenido.text = "";
    }

    public string GetInput()
    {
        return Contenido.text;
    }

    public void SetInput(string _input)
    {
        Contenido.text = _input;
    }

    public void SetInteractable(bool _state)
    {
        Contenido.interactable = _state;
    }


    public void AddPrefix()
    {

        // Replaces the whole content with the prefix, which supplies the leading '+' that
        // CheckNumber requires.
        Contenido.text = "+56";
    }

    private void FormatearNumeroConMiles()
    {
        int cursorPosicionOriginal = Contenido.stringPosition;
        string numeroSinPuntos = "";
        foreach (char caracter in Contenido.text)
        {
            if (System.Char.IsDigit(caracter))
            {
                numeroSinPuntos += caracter.ToString();
            }
        }

        // Parsing fails on an empty digit string or a value beyond the long range, and the text is
        // then left as typed.
        if (long.TryParse(numeroSinPuntos, out long valorEntero))
        {
            // es-CL groups with dots, so typing "1234" with the caret at 4 gives "1.234", a length
            // difference of 1 and a caret at 5. The nested change event that the assignment raises
            // meets text that is already grouped.
            string numeroFormateado = valorEntero.ToString("N0", new System.Globalization.CultureInfo("es-CL"));
            int diferenciaLongitud = numeroFormateado.Length - Contenido.text.Length;
            Contenido.text = numeroFormateado;

            // Ajustar la posición del cursor basado en el cambio de longitud
            int nuevaCursorPosicion = cursorPosicionOriginal + diferenciaLongitud;
            Contenido.stringPosition = Mathf.Clamp(nuevaCursorPosicion, 0, Contenido.text.Length);
        }
    }

}
