// The start: plays the engine's part for the real classes: builds the scene, runs its frames and takes typed commands.
using System;
using System.IO;
using UnityEngine;

public static class Programa
{
    public static void Main()
    {
        var escena = Escena.Cargar(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "escena"));
        var consola = new Consola(escena, Console.Out);
        Oir(escena, "Modal", texto => Console.WriteLine("Modal: " + texto));
        consola.Asentar();
        consola.Leer(Console.In);
    }

    /// <summary>Prints what a string event carries, as a listener of the scene would hear it.</summary>
    public static void Oir(Escena escena, string evento, Action<string> accion)
    {
        var objeto = new GameObject("Oyente " + evento);
        objeto.SetActive(false);
        objeto.transform.SetParent(escena.Raiz.transform, false);
        var oyente = objeto.AddComponent<GameEventStringListener>();
        oyente.Event = (GameEventStringSO)escena.Activos[evento];
        oyente.Response = new StringEvent();
        oyente.Response.AddListener(texto => accion(texto));
        objeto.SetActive(true);
    }
}
