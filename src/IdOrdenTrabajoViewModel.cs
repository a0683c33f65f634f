/*
 * Serializable wrapper around a single integer, IdOrdenTrabajo.
 */
using System;

[Serializable]
public class IdOrdenTrabajoViewModel
{
    public int IdOrdenTrabajo { get; set; }
}
