/*
 * Home screen showing the logged-in collaborator's data, a live clock and the application version.
 * Start and every Update rewrite the clock from DateTime.Now. Landing first sets DataManager's
 * current branch from the credentials' branch id, then fills the labels, which read
 * sucursalActual, so that order matters.
 */
using System;
using TMPro;
using UnityEngine;

public class HomeHandler : MonoBehaviour
{
    public TMP_Text IdCliente;
    public TMP_Text Cargo;
    public TMP_Text Sucursal;
    public TMP_Text PlazaActual;
    public TMP_Text FechaYHora;
    public TMP_Text Nombre;
    private DateTime fechaActual;

    public TMP_Text versionText; // Nuevo campo para la versión

    private void Start()
    {
        RefrescarHora();

        // Asegúrate de que el campo versionText esté asignado en el Inspector
        if (versionText != null)
        {
            versionText.text = "Version: " + Application.version;
        }
        else
        {
            Debug.LogWarning("El campo versionText no está asignado.");
        }
    }
    public void Landing()
    {
       DataManager.Instance.AsignarSucursal(DataManager.Instance.Credenciales.id_sucursal);

       MostrarCredenciales();
    }

    private void Update()
    {
        RefrescarHora();
    }

    public void RefrescarHora()
    {
        fechaActual = DateTime.Now;
        // DateTime.ToString() uses the current culture's default format, and this text is
        // rewritten every frame.
        FechaYHora.text = "Hora : " + fechaActual.ToString();
    }

  

    public void MostrarCredenciales()
    {
        CredencialesColaborador credenciales = DataManager.Instance.Credenciales;

        // With no credentials loaded, the labels keep whatever text they already had.
        if (credenciales != null)
        {
            IdCliente.text = "Id : " + credenciales.id;
            Cargo.text = "Cargo : " + credenciales.cargo;
            Sucursal.text = "Sucursal : " + DataManager.Instance.sucursalActual.Nombre;
            PlazaActual.text = "Plaza : " + DataManager.Instance.ObtenerNombrePlazaPorIdSucursal(DataManager.Instance.sucursalActual.id);
            Nombre.text = "Nombre : " + credenciales.nombre;
        }
    }

}
