/*
 * Validates Chilean RUT strings in number-dash-check-digit form and computes the check digit with
 * the modulo 11 scheme. ValidaRut strips dots and upper-cases the input, returns false for null or
 * short input, checks the shape, then compares the given digit with Digito of the number part.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

internal class Rut
{
    public static bool ValidaRut(string rut)
    {
        //Si llega como 1.111.111-1 se deja en 1111111-1
        rut = rut?.Replace(".", "").ToUpper();
        if (string.IsNullOrEmpty(rut) || rut.Length < 3)
        {
            return false;
        }
        else
        {
            Regex expresion = new Regex("^([0-9]+-[0-9K])$");
            // Taken before the regex check; once the regex passes, it is a digit or K.
            string dv = rut.Substring(rut.Length - 1, 1);
            if (!expresion.IsMatch(rut))
            {
                return false;
            }
            char[] charCorte = { '-' };
            string[] rutTemp = rut.Split(charCorte);
            // The regex does not limit the number part's length; one too long for an int is not
            // valid.
            if (!int.TryParse(rutTemp[0], out int numero) || dv != Digito(numero))
            {
                return false;
            }
            return true;
        }
    }

    public static bool ValidaRut(string rut, string dv)
    {
        return ValidaRut(rut + "-" + dv);
    }

    /// <summary>
    /// Weights 2 to 7 cycle over the digits from the right. For 12: 2*2 + 1*3 = 7, then 11 - 7 = 4,
    /// so the result is "4". A result of 11 maps to "0" and 10 maps to "K".
    /// </summary>
    public static string Digito(int rut)
    {
        int suma = 0;
        int multiplicador = 1;
        while (rut != 0)
        {
            multiplicador++;
            if (multiplicador == 8)
                multiplicador = 2;
            suma += ((rut % 10) * multiplicador);
            rut = rut / 10;
        }
        suma = 11 - (suma % 11);
        if (suma == 11)
        {
            return "0";
        }
        else if (suma == 10)
        {
            return "K";
        }
        else
        {
            return suma.ToString();
        }
    }
}
