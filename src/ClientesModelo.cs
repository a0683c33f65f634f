/// <summary>
/// Two field-only client shapes with public fields and no logic: ClienteParticular carries
/// nombre_completo and fecha_nacimiento, ClienteEmpresa carries razon_social and giro, and both
/// share address, phone, email, password, id_tipoCliente, id_direccion and id_contacto.
/// </summary>
public class ClienteParticular
{
    public string rut;
    public string nombre_completo;
    public string fecha_nacimiento;
    public string direccion;
    public string comuna;
    public string ciudad;
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
    public int id_tipoCliente;
    public string password;
    public int id_direccion ;
    public int id_contacto ;
}

public class ClienteEmpresa
{
    public string rut;
    public string razon_social;
    public string giro;
    public string direccion;
    public string comuna;
    public string ciudad;
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
    public int id_tipoCliente;
    public string password;
    public int id_direccion;
    public int id_contacto;
}
