/*
 * Holds only a SpawnPointType, labeling this object as a character spawn point or one of four box
 * spawn points.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    public enum SpawnPointType
    {
        CHARACTER_SPAWN,
        EXPLOSIVE_BOX_SPAWN,
        MEDICAL_BOX_SPAWN,
        RANDOM_BOX_SPAWN,
        EXP_BOX_SPAWN
    }

    public SpawnPointType type;
}
