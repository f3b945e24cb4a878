/*
 * Dresses the character in a named skin, at Start when applySkinOnStart is set or whenever
 * ApplySkin is called. ApplySkin gets the skin from AssetBundleManager and swaps the renderer's
 * mesh and material. It then replaces the "_parts" children under headPosition and backPosition
 * with copies of the skin's parts.
 */
using UnityEngine;

public class SkinApplier : MonoBehaviour {
    [SerializeField]
    private bool applySkinOnStart;
    [SerializeField]
    private string skinName;
    [SerializeField]
    private Transform headPosition;
    [SerializeField]
    private Transform backPosition;

    public SkinApplier() {
    }
    public void Start() {
        if (applySkinOnStart) {
            ApplySkin(skinName);
        }
    }
    public void ApplySkin(string skinName) {
        if (skinName == string.Empty) { return; }
        this.skinName = skinName;
        Skin skin = AssetBundleManager.Instance.GetCharacterSkin(skinName);
        SkinnedMeshRenderer skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        // A null mesh or material leaves the current one in place, so a skin may change only one
        // of them.
        if (skin.mesh != null) {
            skinnedMeshRenderer.sharedMesh = skin.mesh;
        }
        if (skin.material != null) {
            skinnedMeshRenderer.material = skin.material;
        }

        //頭のパーツ
        foreach (Transform child in headPosition.GetComponentsInChildren<Transform>()) {
            // The list also holds headPosition itself and deeper transforms. The parent test keeps
            // removal to direct "_parts" children.
            if (child.parent == headPosition && child.name.Contains("_parts")) {
                Destroy(child.gameObject);
            }
        }
        foreach (Transform headPart in skin.headParts) {
            Transform partCopy = Instantiate(headPart);
            partCopy.SetParent(headPosition);
            partCopy.transform.localPosition = Vector3.zero;
            partCopy.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
            partCopy.transform.localScale = new Vector3(1f, 1f, 1f);
            // Instantiate adds "(Clone)", seven characters, to the copy's name. Cutting them and
            // adding "_parts" lets the next call find and remove this part: "Horn(Clone)" becomes
            // "Horn_parts".
            partCopy.name = string.Format("{0}_parts", partCopy.name.Substring(0, partCopy.name.Length - 7));
        }

        //背部パーツ
        foreach (Transform child in backPosition.GetComponentsInChildren<Transform>()) {
            if (child.parent == backPosition && child.name.Contains("_parts")) {
                Destroy(child.gameObject);
            }
        }
        foreach (Transform backPart in skin.backParts) {
            Transform partCopy = Instantiate(backPart);
            partCopy.SetParent(backPosition);
            partCopy.transform.localPosition = Vector3.zero;
            partCopy.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
            partCopy.transform.localScale = new Vector3(1f, 1f, 1f);
            partCopy.name = string.Format("{0}_parts", partCopy.name.Substring(0, partCopy.name.Length - 7));
        }

        // Destroyed once its mesh, material and parts have been used.
        Destroy(skin.gameObject);
    }
}
