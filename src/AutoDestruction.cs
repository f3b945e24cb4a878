/*
 * Adds frame time to lifePassed and destroys the GameObject on the first frame after it reaches
 * life, which is 0.5 s by default.
 */
using UnityEngine;

public class AutoDestruction : MonoBehaviour
{
    // --- Variables ---
    [SerializeField]
    float   life = 0.5F;
    float   lifePassed;
    // --- Variables ---

    void Update()
    {
        if (lifePassed < life)
            lifePassed += Time.deltaTime;
        else
            Destroy(gameObject);
    }
}
