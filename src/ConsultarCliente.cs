/*
 * Formats and checks a client ID typed into an input field, and enables the query button only for
 * an accepted value. It then raises a person or company query event depending on the dropdown.
 * CheckRut runs on each edit, and foreign IDs skip formatting and validation.
 * ConsultarRutIngresado raises with the rut stored by AssingStringValue, not the field text, so
 * that must be assigned first. Replies are forwarded to the Modal event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ConsultarCliente : MonoBehaviour
{
    [SerializeField] private TMP_Text OutText;
    [SerializeField] private TMP_InputField Contenido;
    public GameEventStringSO Modal;
    public TMP_Dropdown TipoCliente;

    // Consultas
    public GameEventStringSO ConsultarRutPersona;
    public GameEventStringSO ConsultarRutEmpresa;
    private string rut;
    public Button BotonConsulta;

    public bool defaultEmpresa = false;
    public bool dniExtranjero = false;


    public void EsExtranjero(bool state){
        dniExtranjero = state;
    }

    /// <summary>
    /// Each enable disables the button and resets the foreign flag, so the input must be checked
    /// again; with defaultEmpresa the dropdown shows option 1.
    /// </summary>
    private void OnEnable() {
        BotonConsulta.interactable = false;
        dniExtranjero = false;
        if(defaultEmpresa){
            TipoCliente.value = 1;
            TipoCliente.RefreshShownValue();
        }
    }


    public void CheckRut(string _rut){
        // Foreign IDs are written back unchanged and always accepted, even when empty.
        if(dniExtranjero){
            SetInput(_rut);
            OutText.text = "";
            BotonConsulta.interactable = true;
        }else{

            int caretPosition = Contenido.caretPosition;
            // All typed hyphens are dropped and one is reinserted before the last character, so
            // "123456785" becomes "12345678-5"; a single character gets no hyphen.
            _rut = _rut.Replace("-", "");

            if (_rut.Length > 1)
            {
                _rut = _rut.Insert(_rut.Length - 1, "-");

                // Mueve el caret a la derecha si se está insertando
                if (_rut.Length == 3)
                    Contenido.stringPosition = Mathf.Min(caretPosition + 2, _rut.Length);
                else
                    Contenido.stringPosition = Mathf.Min(caretPosition + 1, _rut.Length);
            }

            SetInput(_rut);
            if(Rut.ValidaRut(_rut)){
                OutText.text = "";
                BotonConsulta.interactable = true;
            }else{
                OutText.text = "Rut inválido";
                Debug.LogWarning("Mostrando: Rut inválido");
                LayoutRebuilder.ForceRebuildLayoutImmediate(OutText.rectTransform);
                BotonConsulta.interactable = false;
            }
        }
    }

    public void AssingStringValue(string _string){
        rut = _string;
    }

    public void RespuestaConsulta(string _string){
        Debug.Log("RespuestaConsulta "+_string);
       Modal.Raise(_string);
    }

    public void ConsultarRutIngresado(){
        // Dropdown values other than 0 and 1 raise nothing.
        if(TipoCliente.value == 0){
            ConsultarRutPersona.Raise(rut);
        }else if(TipoCliente.value == 1){
           Debug.Log("ConsultarDatosEmpresa");
            ConsultarRutEmpresa.Raise(rut);
        }
    }

    public void ConsultarPersona(string rut){
        ConsultarRutPersona.Raise(rut);
    }

    public void ConsultarEmpresa(string rut){
        ConsultarRutEmpresa.Raise(rut);
    }

    public void SetInput(string _input){
        Contenido.text = _input;
    }


}
