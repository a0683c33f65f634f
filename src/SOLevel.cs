using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SOLevel", menuName = "SO/SOLevel")]
[Serializable]
public class SOLevel : ScriptableObject
{
    /// <summary>
    /// Layout data for this level; enemies are listed separately below.
    /// </summary>
    public SOMaze MazeData; // Configuración del laberinto
    public List<GameObject> Enemies;  // Lista de enemigos en el nivel
}
