using UnityEngine;

/// <summary>
/// Holds the count that BlockBuilder raises and lowers for repeat shadow requests on one column.
/// </summary>
public class ShadowInfo : MonoBehaviour {
    public int count = 0;
}
