/*
 * Appends Unity errors, exceptions and assertion failures, with their stack traces, to
 * crash_log.txt under the persistent data folder, starting each session with a timestamped header.
 */
using UnityEngine;
using System.IO;

public class LoggerPersistente : MonoBehaviour
{
    private string rutaArchivo;

    void Awake()
    {
        // Ruta en almacenamiento interno persistente
        rutaArchivo = Path.Combine(Application.persistentDataPath, "crash_log.txt");

        Application.logMessageReceived += RegistrarLog;
        Application.logMessageReceivedThreaded += RegistrarLog; // Algunos errores ocurren en threads

        EscribirLog("== INICIO DE SESIÓN - " + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ==");
    }

    private void RegistrarLog(string logString, string stackTrace, LogType tipo)
    {
        // Warnings and plain logs are skipped, which also keeps the LogWarning in EscribirLog out
        // of the file.
        if (tipo == LogType.Error || tipo == LogType.Exception || tipo == LogType.Assert)
        {
            EscribirLog($"{tipo}: {logString}\n{stackTrace}");
        }
    }

    private void EscribirLog(string mensaje)
    {
        try
        {
            // Each entry is followed by a blank line. A failed write is reported as a warning
            // instead of throwing.
            File.AppendAllText(rutaArchivo, mensaje + "\n\n");
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Error al escribir log persistente: " + e.Message);
        }
    }

    void OnDestroy()
    {
        // Unsubscribing stops the static log events from calling into a destroyed component.
        Application.logMessageReceived -= RegistrarLog;
        Application.logMessageReceivedThreaded -= RegistrarLog;
    }
}
