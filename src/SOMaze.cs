using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Vector2Int = UnityEngine.Vector2Int;

/// <summary>
/// マップ生成に必要な入力情報を格納するクラスです.
/// </summary>
[CreateAssetMenu(fileName = "SOMaze", menuName = "SO/SOMaze")]
[Serializable]
public class SOMaze : ScriptableObject
{
    public Vector2Int entry;

    public Vector2Int initialPosition;

    public Vector2Int exit1;

    public Vector2Int exit2;

    public Vector2Int Boss1;
    public Vector2Int Boss2;

    /// <summary>
    /// Default map is 17 by 17 tiles.
    /// </summary>
    [SerializeField]
    public int mapSizeX = 17;

    [SerializeField]
    public int mapSizeY = 17;

    // Diccionario para almacenar el estado de cada tile
    // La clave es la posición en el mapa (x, y) y el valor es un entero que representa el estado:
    // 0 = caminable, 1 = impedido, 2 = entrada, 3 = salida, etc.
    [SerializeField]
    public Dictionary<Vector2Int, int> Tiles = new Dictionary<Vector2Int, int>();

    public int centerX = 0;
    public int centerY = 0;

    public List<Vector2Int> EnemyTiles = new List<Vector2Int>();
    // Lista de posiciones en el perímetro del mapa
    public List<Vector2Int> perimeterPositions = new List<Vector2Int>() ;

    // Lista de baldosas en el interior del mapa
    public List<Vector2Int> interiorTiles = new List<Vector2Int>();

    /// <summary>
    /// Also a Dictionary, so it is not saved with the asset and must be rebuilt at runtime.
    /// </summary>
    public Dictionary<Vector2Int, List<Vector2Int>> tileNeighbors = new Dictionary<Vector2Int, List<Vector2Int>>();
}
