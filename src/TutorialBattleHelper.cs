using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the scene references the tutorial battle uses: player, enemy-wave, medical and robot spawn
/// points, two springboards, and a guide arrow.
/// </summary>
public class TutorialBattleHelper : MonoBehaviour
{
    [SerializeField]
    public SpawnPoint playerSpawnPoint0;
    public SpawnPoint playerSpawnPoint1;
    public SpawnPoint playerSpawnPoint2;

    public List<SpawnPoint> enemySpawnPointWave1;
    public List<SpawnPoint> enemySpawnPointWave2;

    public SpawnPoint medicalSpawnPoint;
    public SpawnPoint robotSpawnPoint;

    public Springboard springboardHide;
    public Springboard springboardOrigin;

    public Transform arrowGuide;

    /// <summary>
    /// The inspector limits this to 0 to 7.
    /// </summary>
    [Range(0, 7)]
    public int randomBoxType = 7;
}
