/*
 * Serializable pair of integers, IdSucursal and NumeroDocumento, with no logic.
 */
using System;

[Serializable]
public class DocumentoPorNumeroViewModel
{
    public int IdSucursal { get; set; }
    public int NumeroDocumento { get; set; }
}
