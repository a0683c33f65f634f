/*
 * Formats a client ID the same way as the client lookup, but has no foreign-ID mode. It also
 * rejects input made only of zeros before formatting. It shows the query reply in its own text
 * rather than raising an event. ConsultarRutIngresado clears the previous reply and raises with
 * the rut stored by AssingStringValue.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ConsultarRutCliente : MonoBehaviour
{
    [SerializeField] private TMP_Text OutText;
    [SerializeField] private TMP_InputField Contenido;
    [SerializeField] private TMP_Text OutConsultaText;
    public GameEventStringSO ConsultarRut;
    private string rut;
     public Button BotonConsulta;

     private void OnEnable() {
          BotonConsulta.interactable = false;
     }


     public void CheckRut(string _rut){

        int caretPosition = Contenido.caretPosition;

        _rut = _rut.Replace("-", ""); // si usas separador, lo removes para la lógica
        // Verificar si todos los carácteres restantes son '0'
        if (_rut.All(c => c == '0'))
        {
            // All is true for an empty string, so clearing the field lands here with no message
            // but still disables the button; "000" shows the zeros message.
            OutText.text = _rut.Length == 0 ? "" : "Rut inválido - solo contiene ceros";
            BotonConsulta.interactable = false;
            return;
        }

        if (_rut.Length > 1)
        {
            _rut = _rut.Insert(_rut.Length - 1, "-");

            // Mueve el caret a la derecha si se está insertando
            if (_rut.Length == 3)
                 Contenido.stringPosition = Mathf.Min(caretPosition + 2, _rut.Length);
            else
                Contenido.stringPosition = Mathf.Min(caretPosition + 1, _rut.Length);
        }

        // The field is rewritten even when the ID is invalid, so the hyphen appears as the user
        // types.
        SetInput(_rut);

        if(Rut.ValidaRut(_rut)){
           OutText.text = "";
           BotonConsulta.interactable = true;
        }else{
           OutText.text = "Rut inválido";
           BotonConsulta.interactable = false;
        }


     }

     public void AssingStringValue(string _string){
          rut = _string;
     }

     public void RespuestaConsulta(string _string){
        Debug.Log("RespuestaConsulta "+_string);
        OutConsultaText.text = _string;
     }

     public void ConsultarRutIngresado(){
        OutConsultaText.text = "";
        ConsultarRut.Raise(rut);
     }


     public void SetInput(string _input){
          Contenido.text = _input;
     }


}
