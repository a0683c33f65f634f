/*
 * Holds the form data for creating or updating a collaborator: personal and contact text, the role
 * and branch ids, and an optional password and status.
 */
using System;

public class AltaColaboradorPersonaViewModel
{
    // Campos que pueden ser nulos para actualizaciones parciales
    public int? IdColaborador { get; set; }        // Nullable para Update
    public string RutPersona { get; set; } = string.Empty;
    public string NombreCompleto { get; set; } = string.Empty;
    /// <summary>
    /// Birth date is kept as text and is not parsed here.
    /// </summary>
    public string? FechaNacimiento { get; set; }
    public string Direccion { get; set; } = string.Empty;
    public string Comuna { get; set; } = string.Empty;
    public string Ciudad { get; set; } = string.Empty;
    public string TelefonoPrincipal { get; set; } = string.Empty;
    public string? TelefonoSecundario { get; set; }
    public string Email { get; set; } = string.Empty;

    public int IdCargo { get; set; }
    public int IdSucursal { get; set; }

    public string? Password { get; set; }          // Nullable para Update
    /// <summary>
    /// Starts as true, so a new instance reports an active status unless a caller sets it
    /// otherwise.
    /// </summary>
    public bool? Estado { get; set; } = true;      // Nullable para Update
}
