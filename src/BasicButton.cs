using UnityEngine;

/// <summary>
/// A plain button; only its GameObject is used.
/// </summary>
public class BasicButton : MonoBehaviour
{
}
