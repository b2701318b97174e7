using UnityEngine;

/// <summary>
/// Stores a file name string on a GameObject, empty by default.
/// </summary>
public class FileDescription : MonoBehaviour {
    public string filename = "";
}
