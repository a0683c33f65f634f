using System.Text.RegularExpressions;

public static class EmailValidator
{
    // Regex básico aceptado para nombre@dominio.extensión
    private static readonly Regex emailRegex = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public static bool IsValidEmail(string email)
    {
        if (string.IsNullOrEmpty(email))
            return false;

        return emailRegex.IsMatch(email);
    }
}
