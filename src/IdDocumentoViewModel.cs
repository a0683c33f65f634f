/*
 * Serializable wrapper around a single integer, IdDocumento.
 */
using System;

[Serializable]
public class IdDocumentoViewModel
{
    public int IdDocumento { get; set; }
}
