/*
 * Wraps PoolsManager's spawn and despawn calls as GameObject extension methods, so callers can
 * write prefab.Spawn(pos, rot) and obj.Despawn(). DespawnIn sends its own object back to the pool
 * a set number of seconds after OnSpawn runs. CreateRoot puts each named root under one shared
 * "Instances" object.
 */
using UnityEngine;
using System.Collections;

namespace QuickPool
{
    public static class Extentions
    {
        public static GameObject Spawn(this GameObject prefabToSpawn, Vector3 pos, Quaternion rot)
        {
            return PoolsManager.Spawn(prefabToSpawn, pos, rot);
        }

        public static T Spawn<T>(this GameObject prefabToSpawn, Vector3 pos, Quaternion rot) where T : Component
        {

            // GetComponent returns null when the spawned object has no T, so typed callers must
            // check the result.
            return PoolsManager.Spawn(prefabToSpawn, pos, rot).GetComponent<T>();
        }

        public static void Despawn(this GameObject objToDespawn)
        {
            PoolsManager.Despawn(objToDespawn);
        }
    }

    public class DespawnIn : MonoBehaviour
    {
        public float time;

        public void OnSpawn()
        {
            StartCoroutine("Destroy");
        }

        private IEnumerator Destroy()
        {
            // Time is in seconds: with time = 2, the object is despawned two seconds after OnSpawn
            // starts the coroutine.
            yield return new WaitForSeconds(time);
            gameObject.Despawn();
        }
    }
    public static class Utils
    {
        public static GameObject CreateRoot(string name)
        {
            GameObject rootParent;
            // The first call creates "Instances" and later calls find and reuse it, so every pool
            // root shares one parent.
            rootParent = GameObject.Find("Instances");
            if (rootParent == null)
            {
                rootParent = new GameObject("Instances");
            }

            GameObject root = new GameObject(name + "_Root");
            root.transform.SetParent(rootParent.transform);

            return root;
        }
    }
}
