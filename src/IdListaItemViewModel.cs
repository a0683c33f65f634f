/*
 * Serializable wrapper around a single integer, IdListaItem.
 */
using System;

[Serializable]
public class IdListaItemViewModel
{
    public int IdListaItem { get; set; }
}
