/*
 * Holds the cart comment input and clears its text.
 */
using UnityEngine;
using TMPro;
using DraritorPOS.Vistas;
public class VistaCarro : MonoBehaviour
{

    public TMP_InputField ComentarioLista;

    public void LimpiarCampo()
    {
        ComentarioLista.text = "";
    }
}
