using UnityEngine;

/// <summary>
/// A skin prefab's parts, read and applied by SkinApplier.
/// </summary>
public class Skin : MonoBehaviour
{
    public Mesh mesh;
    public Material material;
    public Transform[] headParts = new Transform[0];
    public Transform[] backParts = new Transform[0];
}
