// The start: takes the user's input as typed commands, one a line, and runs frames until the screen settles.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Reads commands from a TextReader and resolves each path through the Escena it was given. It acts
/// on the widget it finds, then runs engine frames until the scene settles. All output, errors
/// included, goes to the TextWriter.
/// </summary>
public class Consola
{
    readonly Escena escena;
    readonly TextWriter salida;
    /// <summary>
    /// Only the salir command sets this; once it is true, Leer reads no further lines.
    /// </summary>
    bool salio;

    public Consola(Escena escena, TextWriter salida)
    {
        this.escena = escena;
        this.salida = salida;
    }

    /// <summary>
    /// This is also true when the application has asked to quit, so a quit caused by a command ends
    /// the reading loop too.
    /// </summary>
    public bool Terminado => salio || Application.QuitRequested;

    /// <summary>Runs frames until no request is pending and a few frames pass quietly.</summary>
    public void Asentar()
    {
        // The 60 second limit stops a request that never finishes from blocking forever; after it
        // the loop returns even if requests are still pending.
        var limite = DateTime.Now.AddSeconds(60);
        for (var quietos = 0; quietos < 3 && DateTime.Now < limite;)
        {
            EngineLoop.RunFrame();
            // A pending request resets the count, so three frames in a row with nothing pending
            // are needed; the short sleep gives the request time instead of spinning.
            if (EngineLoop.PendingRequests > 0) { quietos = 0; Thread.Sleep(5); }
            else quietos++;
        }
    }

    public void Leer(TextReader entrada)
    {
        string linea;
        while (!Terminado && (linea = entrada.ReadLine()) != null)
        {
            // Blank lines and lines starting with # are comments in a command script and are not
            // echoed.
            if (linea.Trim().Length == 0 || linea.TrimStart().StartsWith("#")) continue;
            // The command is echoed before it runs, so any output or error appears under the line
            // that caused it.
            salida.WriteLine("> " + linea);
            Ejecutar(linea);
        }
    }

    /// <summary>One command: abrir, cerrar, escribir, elegir, marcar, pulsar, tecla, ver or salir.</summary>
    public void Ejecutar(string linea)
    {
        // The line splits into at most three parts (command, path and rest), so typed text keeps
        // its spaces; "escribir Login.usuario juan perez" gives resto "juan perez".
        var p = linea.Trim().Split(new[] { ' ' }, 3);
        var resto = p.Length > 2 ? p[2] : "";
        try
        {
            switch (p[0])
            {
                case "abrir":
                    var panel = Widget<GameObject>(escena.Resolver(p[1]));
                    panel.SetActive(true);
                    // Moving the panel to the last sibling makes it draw above its siblings.
                    panel.transform.SetAsLastSibling();
                    break;
                case "cerrar": Widget<GameObject>(escena.Resolver(p[1])).SetActive(false); break;
                case "escribir": Escribir(Widget<TMP_InputField>(escena.Resolver(p[1])), resto); break;
                case "elegir": Elegir(Widget<TMP_Dropdown>(escena.Resolver(p[1])), resto); break;
                // Only the exact word si checks the toggle; anything else, including an empty
                // rest, unchecks it.
                case "marcar": Widget<Toggle>(escena.Resolver(p[1])).isOn = resto == "si"; break;
                // Arguments are split on single spaces, so no argument can contain a space.
                case "pulsar": Pulsar(p[1], p.Length > 2 ? resto.Split(' ') : new string[0]); break;
                // Key names match ignoring case, so "return" parses as KeyCode.Return.
                case "tecla": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), p[1], true)); break;
                case "ver": Ver(p.Length > 1 ? p[1] : null); break;
                // salir and unknown commands return before Asentar, so no frames run after them.
                case "salir": salio = true; return;
                default: salida.WriteLine("Comando desconocido: " + p[0]); return;
            }
        }
        catch (Exception e)
        {
            // The inner exception is preferred because errors from methods called by reflection
            // arrive wrapped in a TargetInvocationException.
            salida.WriteLine("Error: " + (e.InnerException ?? e).Message);
        }
        // Asentar also runs after an error, so the scene still settles from whatever the failed
        // command had already changed.
        Asentar();
    }

    /// <summary>Types as the user does: the field takes the focus, its text changes, and leaving it ends the edit.</summary>
    static void Escribir(TMP_InputField campo, string texto)
    {
        // A blocked or hidden field is refused, since the user could not type in it.
        if (!campo.IsInteractable() || !campo.gameObject.activeInHierarchy) throw new Exception("El campo no admite escritura.");
        EventSystem.current.SetSelectedGameObject(campo.gameObject);
        campo.text = texto;
        EventSystem.current.SetSelectedGameObject(null);
    }

    static void Elegir(TMP_Dropdown lista, string opcion)
    {
        // A number is taken as the index; otherwise the option whose text matches ignoring case is
        // used, and FindIndex gives -1 when none does. "2" selects the third option even if some
        // option's text is "2".
        var i = int.TryParse(opcion, out var n) ? n
            : lista.options.FindIndex(o => string.Equals(o.text, opcion, StringComparison.OrdinalIgnoreCase));
        // This rejects both unknown text and an index out of range, such as 5 on a list of three.
        if (i < 0 || i >= lista.options.Count) throw new Exception("No existe la opción " + opcion);
        lista.value = i;
    }

    /// <summary>Clicks a button, or calls a method as its button does.</summary>
    void Pulsar(string ruta, string[] args)
    {
        // Dueño resolves every step but the last; for a path that names only an object, miembro is
        // null and that object is the target.
        var (dueño, miembro) = escena.Dueño(ruta);
        object objetivo = miembro == null ? dueño : null;
        // When the last step resolves to nothing (for example, a method name), the exception is
        // swallowed and objetivo stays null, which leads to a method call.
        try { objetivo ??= escena.Resolver(ruta); } catch (Exception) { }
        var boton = objetivo is Button b ? b : (objetivo as GameObject)?.GetComponent<Button>();
        // A path that reaches no button falls back to Escena.Llamar, which calls the member named
        // by the last step on its owner with the arguments converted.
        if (boton != null)
        {
            if (!boton.IsInteractable() || !boton.gameObject.activeInHierarchy) throw new Exception("El botón no está disponible.");
            // OnSubmit invokes the button's click as a press would; no event data is passed.
            boton.OnSubmit(null);
        }
        else escena.Llamar(dueño, miembro, args);
    }

    /// <summary>The widget of a type at a path: the thing itself, a component of its object, or the
    /// first field of that type in the object's components.</summary>
    static T Widget<T>(object o) where T : class
    {
        if (o is T t) return t;
        var go = o as GameObject ?? (o as Component)?.gameObject;
        // For GameObject, a component at the path is turned into its own object; the result is
        // null when o is neither.
        if (typeof(T) == typeof(GameObject)) return go as T;
        var directo = go?.GetComponent(typeof(T)) as T;
        if (directo != null) return directo;
        // Fields are read by reflection, private ones included, so a widget that a script holds is
        // found even when it sits on another object.
        foreach (var c in go?.GetComponents<MonoBehaviour>() ?? new MonoBehaviour[0])
            foreach (var f in c.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                if (typeof(T).IsAssignableFrom(f.FieldType) && f.GetValue(c) is T valor) return valor;
        // This is also reached when o is null or is not a scene object.
        throw new Exception("No hay " + typeof(T).Name + " ahí.");
    }

    /// <summary>Prints what a part of the scene shows; with no path, the active panels.</summary>
    void Ver(string ruta)
    {
        // With no path, this prints the names of the active objects placed directly under the
        // scene root.
        if (ruta == null)
        {
            foreach (var objeto in escena.Objetos.Values)
                if (objeto.activeSelf && objeto.transform.parent == escena.Raiz.transform) salida.WriteLine(objeto.name);
            return;
        }
        var o = escena.Resolver(ruta);
        var go = o as GameObject ?? (o as Component)?.gameObject;
        // Values that are not scene objects print as they are when they are strings or value
        // types, and as indented JSON otherwise.
        if (go == null) salida.WriteLine(ruta + ": " + (o is string || o is ValueType ? o : JsonConvert.SerializeObject(o, Formatting.Indented)));
        else if (!go.activeInHierarchy) salida.WriteLine(ruta + ": (oculto)");
        else if (!Mostrar(go, ruta)) salida.WriteLine(ruta + ": (visible)");
    }

    /// <summary>
    /// Prints one line for each component that shows something, then recurses into active children.
    /// It returns whether any line was printed, so Ver can fall back to "(visible)".
    /// </summary>
    bool Mostrar(GameObject go, string ruta)
    {
        var algo = false;
        foreach (var c in go.GetComponents<Component>())
        {
            // A button prints only when it is disabled, and a text only when it is non-empty;
            // other components give null and print nothing.
            var linea = c switch
            {
                TMP_InputField i => " = \"" + i.text + "\"" + (i.contentType == TMP_InputField.ContentType.Password ? " (oculto)" : "") + (i.interactable ? "" : " (bloqueado)"),
                TMP_Dropdown d => ": " + (d.options.Count > 0 ? d.options[d.value].text : "") + " (" + d.value + " de " + string.Join(" | ", d.options.Select(x => x.text)) + ")",
                Toggle t => ": [" + (t.isOn ? "x" : " ") + "]",
                Button b when !b.interactable => ": (botón desactivado)",
                TMP_Text x when !string.IsNullOrEmpty(x.text) => ": " + x.text,
                _ => null
            };
            if (linea != null) salida.WriteLine(ruta + linea);
            algo |= linea != null;
        }
        // n counts every child, active or not, so a clone's [n] matches the child index that
        // Escena.Resolver uses; the third row prints as Lista[2].
        var n = 0;
        foreach (Transform hijo in go.transform)
        {
            // Inactive children are skipped; cloned children are named by index, the others by
            // name.
            if (hijo.gameObject.activeSelf)
                algo |= Mostrar(hijo.gameObject, ruta + (hijo.name.EndsWith("(Clone)") ? "[" + n + "]" : "." + hijo.name));
            n++;
        }
        return algo;
    }
}
