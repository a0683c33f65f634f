// Stands in for the engine's .NET Standard 2.1 scripting profile, which has members that .NET Framework 4.8 lacks.
using System;

/// <summary>
/// string.Contains(string, StringComparison), which the engine's .NET Standard 2.1 profile has and
/// .NET Framework 4.8 lacks.
/// </summary>
public static class CadenaExtensiones
{
    public static bool Contains(this string texto, string valor, StringComparison comparacion)
    {
        return texto.IndexOf(valor, comparacion) >= 0;
    }
}
