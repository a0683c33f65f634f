// The start: builds in code the scene that the engine loaded, from the real classes of src/ and the
// scene files in escena/ (objects, settings and the listeners' joins).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;
using E = System.Linq.Expressions.Expression;

public class Escena
{
    const BindingFlags Miembros = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    static readonly Assembly Programa = typeof(ApiController).Assembly;

    public readonly GameObject Raiz = new GameObject("Escena");
    readonly GameObject prefabs = new GameObject("Prefabs");
    public readonly Dictionary<string, GameObject> Objetos = new Dictionary<string, GameObject>();
    public readonly Dictionary<string, ScriptableObject> Activos = new Dictionary<string, ScriptableObject>();
    readonly Dictionary<Type, Component> unicos = new Dictionary<Type, Component>();

    /// <summary>Builds the scene from the files of a folder and activates it, as a scene load does.</summary>
    public static Escena Cargar(string carpeta)
    {
        var escena = new Escena();
        var lineas = Directory.GetFiles(carpeta, "*.txt").OrderBy(f => f).SelectMany(File.ReadAllLines)
            .Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
            .Select(l => l.Split(new[] { ' ' }, 2)).ToList();
        escena.Raiz.SetActive(false);
        escena.Objetos["Escena"] = escena.Raiz;
        escena.prefabs.SetActive(false);
        escena.prefabs.transform.SetParent(escena.Raiz.transform, false);
        foreach (var l in lineas.Where(l => l[0] == "activo"))
        {
            var p = l[1].Split(' ');
            var activo = escena.Activo(p[0], Tipo(p[1]));
            foreach (var valor in p.Skip(2).Select(x => x.Split('=')))
            {
                var campo = activo.GetType().GetField(valor[0]);
                campo.SetValue(activo, Convertir(valor[1], campo.FieldType));
            }
        }
        var ventanas = new List<GameObject>();
        foreach (var l in lineas.Where(l => l[0] == "objeto"))
            escena.CrearObjeto(l[1].Split(' '), ventanas);
        foreach (var objeto in escena.Objetos.Values.ToList())
            foreach (var c in objeto.GetComponents<MonoBehaviour>())
                escena.Llenar(c, 0);
        escena.Poner("UIManager.Ventanas", ventanas);
        foreach (var l in lineas.Where(l => l[0] == "poner"))
        {
            var p = l[1].Split(new[] { ' ' }, 2);
            escena.Poner(p[0], escena.Valor(p[1]));
        }
        foreach (var l in lineas.Where(l => l[0] == "unir"))
            escena.Unir(l[1].Split(new[] { ' ' }, 3));
        escena.Raiz.SetActive(true);
        return escena;
    }

    /// <summary>Unloads the scene: every object of it is destroyed at the end of the next frame.</summary>
    public void Descargar()
    {
        Object.Destroy(Raiz);
        EngineLoop.RunFrame();
    }

    /// <summary>objeto [Padre/]Nombre [Componente...] [inactivo] [ventana]: one scene object; with no
    /// component named, the class of its own name if there is one.</summary>
    void CrearObjeto(string[] p, List<GameObject> ventanas)
    {
        var nombre = p[0].Split('/');
        p[0] = nombre.Last();
        var objeto = new GameObject(p[0], typeof(RectTransform));
        objeto.transform.SetParent(nombre.Length > 1 ? Objetos[nombre[0]].transform : Raiz.transform, false);
        Objetos[p[0]] = objeto;
        var clases = p.Skip(1).Where(x => x != "inactivo" && x != "ventana").ToList();
        if (clases.Count == 0 && Tipo(p[0]) != null) clases.Add(p[0]);
        foreach (var clase in clases)
        {
            var c = objeto.AddComponent(Tipo(clase) ?? throw new Exception("Clase desconocida: " + clase));
            if (c.GetType().Assembly == Programa && !unicos.ContainsKey(c.GetType())) unicos[c.GetType()] = c;
        }
        if (p.Contains("inactivo") || p.Contains("ventana")) objeto.SetActive(false);
        if (p.Contains("ventana")) ventanas.Add(objeto);
    }

    static Type Tipo(string nombre) => Programa.GetType(nombre) ?? typeof(GameObject).Assembly.GetTypes()
        .FirstOrDefault(t => t.Name == nombre && typeof(Object).IsAssignableFrom(t));

    /// <summary>Fills the serialized fields as the scene holds them: a value for each empty one, a
    /// new child for each widget (a button with its label), the scene's own component for another
    /// screen, a template for a row, a container (inside the component's scroll view, if it has one),
    /// and one shared asset per field name.</summary>
    void Llenar(Component c, int nivel)
    {
        for (var t = c.GetType(); t != null && t.Assembly == Programa; t = t.BaseType)
            foreach (var f in t.GetFields(Miembros | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                if (f.GetValue(c) is object actual && !(actual is Object o && o == null)) continue;
                var valor = Nuevo(f.FieldType, f.Name, c, nivel);
                if (valor != null) f.SetValue(c, valor);
            }
    }

    object Nuevo(Type tipo, string nombre, Component dueño, int nivel)
    {
        if (tipo == typeof(string)) return "";
        if (tipo.IsArray) return Array.CreateInstance(tipo.GetElementType(), 0);
        if (typeof(ScriptableObject).IsAssignableFrom(tipo)) return Activo(nombre, tipo);
        if (tipo == typeof(GameObject)) return Hijo(dueño, nombre).gameObject;
        if (typeof(Transform).IsAssignableFrom(tipo))
        {
            var desplazable = dueño.GetType().GetFields(Miembros).Select(f => f.GetValue(dueño)).OfType<UnityEngine.UI.ScrollRect>().FirstOrDefault();
            var contenedor = Hijo(desplazable ?? dueño, nombre);
            if (desplazable != null) desplazable.content = (RectTransform)contenedor;
            Hijo(contenedor, "Encabezado");
            return contenedor;
        }
        if (typeof(Component).IsAssignableFrom(tipo))
        {
            if (unicos.TryGetValue(tipo, out var escena) && !EsPlantilla(tipo, nombre)) return escena;
            if (nivel > 3) return null;
            var padre = EsPlantilla(tipo, nombre) ? prefabs.transform : dueño.transform;
            var hijo = new GameObject(nombre, typeof(RectTransform));
            hijo.transform.SetParent(padre, false);
            var nuevo = hijo.AddComponent(tipo.IsAbstract ? Concreto(tipo) : tipo);
            if (nuevo is UnityEngine.UI.Button) Hijo(nuevo, "Text (TMP)").gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            Llenar(nuevo, nivel + 1);
            return nuevo;
        }
        if (tipo.IsClass && !tipo.IsAbstract && tipo.GetConstructor(Type.EmptyTypes) != null
            && (tipo.IsSerializable || typeof(UnityEventBase).IsAssignableFrom(tipo) || typeof(IList).IsAssignableFrom(tipo)))
            return Activator.CreateInstance(tipo);
        return null;
    }

    /// <summary>The widget that a field of an abstract type holds in the scene: a TextMeshProUGUI for a
    /// TMP_Text, an Image for a Graphic.</summary>
    static Type Concreto(Type tipo) => tipo == typeof(TMPro.TMP_Text) ? typeof(TMPro.TextMeshProUGUI) : typeof(UnityEngine.UI.Image);

    static bool EsPlantilla(Type tipo, string campo) => tipo.Name.StartsWith("Fil") || tipo == typeof(ElementoDeTexto)
        || tipo == typeof(PanelCategoria) || campo.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0
        || campo.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0;

    static Transform Hijo(Component padre, string nombre)
    {
        var hijo = new GameObject(nombre, typeof(RectTransform));
        hijo.transform.SetParent(padre.transform, false);
        return hijo.transform;
    }

    public ScriptableObject Activo(string nombre, Type tipo)
    {
        if (!Activos.TryGetValue(nombre, out var activo) || !tipo.IsInstanceOfType(activo))
            Activos[nombre] = activo = ScriptableObject.CreateInstance(tipo);
        return activo;
    }

    /// <summary>A value written in a scene file: si/no, a number, a scene object or asset, a list
    /// separated by commas, or else the text itself.</summary>
    public object Valor(string texto)
    {
        if (texto.Contains(",")) return texto.Split(',').Select(x => Valor(x.Trim())).ToList();
        if (texto == "si") return true;
        if (texto == "no") return false;
        if (Objetos.ContainsKey(texto.Split('.', '[')[0])) return Resolver(texto);
        if (Activos.TryGetValue(texto, out var activo)) return activo;
        return texto;
    }

    /// <summary>Sets a field or property at the end of a path, converting the value to its type.</summary>
    public void Poner(string ruta, object valor)
    {
        var (dueño, miembro) = Dueño(ruta);
        var (objetivo, campo, propiedad) = Miembro(dueño, miembro);
        if (campo == null && propiedad == null) throw new Exception("No existe " + ruta);
        var tipo = campo?.FieldType ?? propiedad.PropertyType;
        var convertido = Convertir(valor, tipo);
        var anterior = campo?.GetValue(objetivo) as Object;
        if (anterior is Component || anterior is GameObject)
        {
            var viejo = anterior as GameObject ?? ((Component)anterior).gameObject;
            if (viejo.name == miembro && viejo != Convertir(convertido, typeof(GameObject)) as GameObject) Object.Destroy(viejo);
        }
        if (campo != null) campo.SetValue(objetivo, convertido); else propiedad.SetValue(objetivo, convertido);
    }

    public static object Convertir(object valor, Type tipo)
    {
        if (valor == null || tipo.IsInstanceOfType(valor)) return valor;
        if (tipo.IsArray || (tipo.IsGenericType && typeof(IList).IsAssignableFrom(tipo)))
        {
            var elemento = tipo.IsArray ? tipo.GetElementType() : tipo.GetGenericArguments()[0];
            var lista = ((valor as IEnumerable) is IEnumerable e && !(valor is string) ? e.Cast<object>() : new[] { valor })
                .Select(x => Convertir(x, elemento)).ToList();
            var arreglo = Array.CreateInstance(elemento, lista.Count);
            for (var i = 0; i < lista.Count; i++) arreglo.SetValue(lista[i], i);
            return tipo.IsArray ? arreglo : Activator.CreateInstance(tipo, arreglo);
        }
        if (valor is GameObject go && typeof(Component).IsAssignableFrom(tipo)) return go.GetComponent(tipo);
        if (valor is Component c && tipo == typeof(GameObject)) return c.gameObject;
        if (valor is Component k && typeof(Component).IsAssignableFrom(tipo)) return k.GetComponent(tipo);
        if (tipo.IsEnum) return Enum.Parse(tipo, valor.ToString(), true);
        if (valor is string texto && tipo.GetConstructor(new[] { typeof(string) }) is ConstructorInfo conTexto) return conTexto.Invoke(new object[] { texto });
        if (valor is string json && json.StartsWith("{")) return Newtonsoft.Json.JsonConvert.DeserializeObject(json, tipo);
        var destino = Nullable.GetUnderlyingType(tipo) ?? tipo;
        return System.Convert.ChangeType(valor, destino, CultureInfo.InvariantCulture);
    }

    /// <summary>unir Origen Destino [argumento] [en Objeto]: a scene listener. Origen is an event asset
    /// (a GameEvent*SO, heard by its GameEvent*Listener on the destination's object, on the scene root
    /// when the destination is SetActive, or on the object after "en") or the path of a UnityEvent;
    /// Destino is a method or property.</summary>
    void Unir(string[] p)
    {
        var resto = p.Length > 2 ? p[2].Split(' ').ToList() : new List<string>();
        string anfitrion = null, argumento = null;
        if (resto.Count >= 2 && resto[resto.Count - 2] == "en")
        {
            anfitrion = resto.Last();
            resto.RemoveRange(resto.Count - 2, 2);
        }
        if (resto.Count > 0) argumento = string.Join(" ", resto);
        var (dueño, metodo) = Dueño(p[1]);
        if (Activos.ContainsKey(p[0]) || !Objetos.ContainsKey(p[0].Split('.')[0]))
        {
            var evento = Activos.TryGetValue(p[0], out var a) ? a : throw new Exception("Evento sin uso: " + p[0]);
            var tipoOyente = Programa.GetType(evento.GetType().Name.Replace("SO", "Listener"));
            var oyente = Objetos[anfitrion ?? (metodo == "SetActive" ? "Escena" : p[1].Split('.', '[')[0])].AddComponent(tipoOyente);
            tipoOyente.GetField("Event").SetValue(oyente, evento);
            var respuesta = (UnityEventBase)Activator.CreateInstance(tipoOyente.GetField("Response").FieldType);
            tipoOyente.GetField("Response").SetValue(oyente, respuesta);
            Escuchar(respuesta, dueño, metodo, argumento);
        }
        else Escuchar((UnityEventBase)Resolver(p[0]), dueño, metodo, argumento);
    }

    /// <summary>Adds to a UnityEvent a call that takes the event's arguments, or the fixed one.</summary>
    void Escuchar(UnityEventBase evento, object dueño, string metodo, string argumento)
    {
        var invocar = evento.GetType().GetMethod("Invoke");
        var parametros = invocar.GetParameters().Select(x => x.ParameterType).ToArray();
        Action<object[]> llamar = args => Llamar(dueño, metodo, argumento != null ? new[] { Valor(argumento) } : args);
        var accion = parametros.Length == 0 ? typeof(UnityAction) : Type.GetType("UnityEngine.Events.UnityAction`" + parametros.Length + ", " + typeof(UnityAction).Assembly.FullName).MakeGenericType(parametros);
        // A join inside a row template is the template's own call, which Instantiate retargets into each row.
        if (argumento == null && dueño is Component propio && EnPlantilla(propio.transform) && propio.GetType().GetMethod(metodo, parametros) is MethodInfo suyo)
        {
            evento.GetType().GetMethod("AddPersistentListener").Invoke(evento, new object[] { Delegate.CreateDelegate(accion, propio, suyo) });
            return;
        }
        var args = parametros.Select((t, i) => E.Parameter(t, "a" + i)).ToArray();
        var cuerpo = E.Invoke(E.Constant(llamar),
            E.NewArrayInit(typeof(object), args.Select(x => E.Convert(x, typeof(object)))));
        var delegado = E.Lambda(accion, cuerpo, args).Compile();
        evento.GetType().GetMethod("AddListener").Invoke(evento, new object[] { delegado });
    }

    bool EnPlantilla(Transform t) => t != null && (t == prefabs.transform || EnPlantilla(t.parent));

    /// <summary>Calls a method of an object (of its GameObject or any of its components) with the
    /// arguments converted to the parameters, dropping those it does not take; or sets a property. A
    /// coroutine method is started on its behaviour.</summary>
    public object Llamar(object dueño, string nombre, object[] args)
    {
        foreach (var objetivo in Candidatos(dueño))
        {
            var metodos = objetivo.GetType().GetMethods(Miembros).Where(m => m.Name == nombre).OrderByDescending(m => m.GetParameters().Length);
            foreach (var m in metodos)
            {
                var ps = m.GetParameters();
                if (ps.Length > args.Length && !ps.Skip(args.Length).All(x => x.HasDefaultValue)) continue;
                var valores = ps.Select((x, i) => i < args.Length ? Convertir(args[i], x.ParameterType) : x.DefaultValue).ToArray();
                var resultado = m.Invoke(objetivo, valores);
                if (resultado is IEnumerator rutina && objetivo is MonoBehaviour comportamiento) comportamiento.StartCoroutine(rutina);
                return resultado;
            }
            var (o, campo, propiedad) = Miembro(objetivo, nombre);
            if (propiedad != null && propiedad.CanWrite && args.Length == 1)
            {
                propiedad.SetValue(o, Convertir(args[0], propiedad.PropertyType));
                return null;
            }
        }
        throw new Exception("No existe el método " + nombre);
    }

    static IEnumerable<object> Candidatos(object dueño)
    {
        yield return dueño;
        var go = dueño as GameObject ?? (dueño as Component)?.gameObject;
        if (go == null) yield break;
        if (!ReferenceEquals(go, dueño)) yield return go;
        foreach (var c in go.GetComponents<Component>()) if (!ReferenceEquals(c, dueño)) yield return c;
    }

    static (object, FieldInfo, PropertyInfo) Miembro(object dueño, string nombre)
    {
        foreach (var o in Candidatos(dueño))
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(nombre, Miembros | BindingFlags.DeclaredOnly);
                if (f != null) return (o, f, null);
                var p = t.GetProperty(nombre, Miembros | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return (o, null, p);
            }
        }
        return (dueño, null, null);
    }

    /// <summary>A path: a scene object's name, then fields or children separated by '.', and [n]
    /// for the n-th child of a Transform.</summary>
    public object Resolver(string ruta)
    {
        var (dueño, ultimo) = Dueño(ruta);
        return ultimo == null ? dueño : Paso(dueño, ultimo) ?? throw new Exception("No existe " + ruta);
    }

    /// <summary>Resolves a path but its last member; returns what holds it and its name.</summary>
    public (object, string) Dueño(string ruta)
    {
        var pasos = Pasos(ruta);
        if (!Objetos.TryGetValue(pasos[0], out var inicio)) throw new Exception("No existe el objeto " + pasos[0]);
        object actual = inicio;
        for (var i = 1; i < pasos.Count - 1; i++)
            actual = Paso(actual, pasos[i]) ?? throw new Exception("No existe " + string.Join(".", pasos.Take(i + 1)));
        return pasos.Count == 1 ? (actual, null) : (actual, pasos[pasos.Count - 1]);
    }

    static List<string> Pasos(string ruta) =>
        ruta.Replace("[", ".[").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).ToList();

    static object Paso(object actual, string paso)
    {
        if (paso.StartsWith("["))
        {
            var n = int.Parse(paso.Trim('[', ']'));
            var t = actual as Transform ?? (actual as GameObject)?.transform ?? (actual as Component)?.transform;
            if (t != null) return n < t.childCount ? t.GetChild(n).gameObject : null;
            return actual is IList lista && n < lista.Count ? lista[n] : null;
        }
        var (o, campo, propiedad) = Miembro(actual, paso);
        if (campo != null) return campo.GetValue(o);
        if (propiedad != null) return propiedad.GetValue(o);
        var transform = (actual as GameObject)?.transform ?? (actual as Component)?.transform;
        if (transform != null)
            foreach (Transform hijo in transform)
                if (hijo.name == paso) return hijo.gameObject;
        return null;
    }
}
