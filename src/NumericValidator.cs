using System.Text.RegularExpressions;

/// <summary>
/// Digit-only check for phone numbers of at least 9 digits.
/// </summary>
public static class NumericValidator
{
    // Mínimo 9 dígitos, solo números
    private static readonly Regex numericRegex = new(@"^\d{9,}$", RegexOptions.Compiled);

    /// <summary>
    /// Verifica que el string contenga mínimo minLength dígitos (9 por defecto) y sea solo números.
    /// </summary>
    public static bool IsNumericAndMinLength(string input, int minLength = 9)
    {
        if (string.IsNullOrEmpty(input))
            return false;

        return input.Length >= minLength && Regex.IsMatch(input, @"^\d+$");
    }

    /// <summary>
    /// Verifica que el string sea solo números, con mínimo 9 dígitos.
    /// </summary>
    public static bool IsNumeric(string input)
    {
        if (string.IsNullOrEmpty(input))
            return false;

        return numericRegex.IsMatch(input);
    }
}
