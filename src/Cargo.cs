/*
 * Serializable pair of public fields: an integer id and a cargo string.
 */
using System;

[Serializable]
public class Cargo
{
    public int id;
    public string cargo;
}
