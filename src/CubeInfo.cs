/*
 * Stores an integer material ID on a GameObject, defaulting to zero.
 */
using UnityEngine;

public class CubeInfo : MonoBehaviour {
    public int materialID = 0;
}
