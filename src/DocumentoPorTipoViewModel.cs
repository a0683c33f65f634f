/*
 * Serializable pair of integers, IdSucursal and IdTipoDocumento, with no logic.
 */
using System;

[Serializable]
public class DocumentoPorTipoViewModel
{
    public int IdSucursal { get; set; }
    public int IdTipoDocumento { get; set; }
}
