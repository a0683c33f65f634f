/*
 * Runs the extra-charge form. FormularioCargoExtra resets the inputs, and UpdateDescripcion stores
 * the description passed to it. AgregarCargoExtra validates, then either raises the CargoExtra
 * event with the amount and description or shows the warnings through Modal.
 */
using UnityEngine;
using TMPro;

public class VistaCargoExtra : MonoBehaviour
{
    private int valor = 0;

    public Campo descripccionInput;
    public Campo valorInput;

    [Header("Eventos")]

    [Space]
    public GameEventStringSO Modal;

    public GameEventIntStringSO CargoExtra;

    private string warning;
    /// <summary>
    /// Set only through UpdateDescripcion; validation reads this field, not descripccionInput.
    /// </summary>
    private string descripcion;
    public void FormularioCargoExtra ()
    {
        descripcion = "";
        valor = 0;
        descripccionInput.LimpiarInput();
        valorInput.LimpiarInput();
    }

    public bool ValidarCargoExtra ()
    {
        bool formOK = true;

        warning = "Revisar los siguientes valores : ";

        string valorText = valorInput.GetInput();
        if (!string.IsNullOrEmpty(valorText))
        {
            try
            {
                // Dots are removed before parsing, so '1.500' becomes 1500; non-numeric text or a
                // value of 0 or less fails.
                string cleanedValue = valorText.Replace(".", ""); // limpiar 
                if (int.TryParse(cleanedValue, out valor) && valor > 0)
                {
                    // Validación correcta
                }
                else
                {
                    warning += "Debe ingresar un valor mayor a 0, ";
                    formOK = false;
                }
            }
            catch
            {
                warning += "El valor ingresado no es un número válido, ";
                formOK = false;
            }
        }
        else
        {
            warning += "Debe ingresar un valor mayor a 0, ";
            formOK = false;
        }

        if (descripcion != "")
        {
        }
        else
        {
            warning += "Debre ingresar una Descripccin para el cargo, ";
            formOK = false;
        }

        return formOK;
    }

    public void UpdateDescripcion (string _string)
    {
        descripcion = _string;
    }
    public void AgregarCargoExtra()
    {
        

        if (ValidarCargoExtra())
        {
            CargoExtra.Raise(valor, descripcion);
        }
        else
        {
            // Replaces the final character of the built-up warning with a period before showing
            // it.
            warning = warning.Substring(0, warning.Length - 1);
            warning = warning + ".";
            Modal.Raise(warning);
        }
    }
}
