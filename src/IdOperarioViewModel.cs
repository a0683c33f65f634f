/*
 * Serializable wrapper around a single integer, IdOperario.
 */
using System;

[Serializable]
public class IdOperarioViewModel
{
    public int IdOperario { get; set; }
}
