/*
 * Serializable holder of two integer ids, IdOrdenTrabajo and IdDocumento, with no logic.
 */
using System;

[Serializable]
public class AsignarDocumentoAOrdenViewModel
{
    public int IdOrdenTrabajo { get; set; }
    public int IdDocumento { get; set; }
}
