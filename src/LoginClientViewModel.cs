/// <summary>
/// Carries the rut and password a client logs in with, both starting empty.
/// </summary>
public class LoginClientViewModel
{
    public string rut { get; set; } = string.Empty;
    public string password { get; set; } = string.Empty;
}
