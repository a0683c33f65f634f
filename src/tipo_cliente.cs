/// <summary>
/// Customer type ids as the forms send them: 1003 a person, 1004 a company.
/// </summary>
public enum tipo_cliente
{
    Particular = 1003,
    Empresa = 1004,
    Colaborador = 1005
}
