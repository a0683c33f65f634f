/*
 * Serializable record whose numbers, Id, Kilometraje, KilometrajeSalida, Year and ProximoServicio,
 * are all nullable, so an unset one reads null rather than 0; Year is a short?, which holds values
 * up to 32767.
 */
using System;

[Serializable]
public class Vehiculo
{
    public int? Id { get; set; }
    public string Patente { get; set; }
    public int? Kilometraje { get; set; }
    public int? KilometrajeSalida { get; set; }
    public string Marca { get; set; }
    public short? Year { get; set; }
    public string Version { get; set; }
    public string Modelo { get; set; }
    public string Motor { get; set; }
    public string Chassis { get; set; }
    public string Color { get; set; }
    public string Faire { get; set; }
    public string Faceite { get; set; }
    public string Fcabina { get; set; }
    public string Fcomb { get; set; }
    public string Trasera { get; set; }
    public string Delantera { get; set; }
    public int? ProximoServicio { get; set; }
}
