/*
 * Like DocumentoPorTipoViewModel, but with a list of type ids that is null until set.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DocumentosPorTiposViewModel
{
    public int IdSucursal { get; set; }
    public List<int> IdsTipoDocumento { get; set; }
}
