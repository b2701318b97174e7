/*
 * Builds each cube's own mesh from a six-bit mask in which a set bit drops one face of a unit cube
 * centred on the object. BlockBuilder supplies the mask through SetNeighbours and then edits
 * single bits through AddNeighbour and RemoveNeighbour; every change rebuilds the mesh using one
 * MeshBuilder shared by all cubes. Two-sided cubes map their faces to bands of the texture's v
 * range instead of the full range. Each finished mesh is written into a static 64-slot array for
 * its sidedness, indexed by mask.
 */
using UnityEngine;

public class BlockMeshScript : MonoBehaviour {
    /// <summary>
    /// Bit 1 hides the +y face, 2 the -y face, 4 the -x face, 8 the +x face, 16 the -z face and 32
    /// the +z face, matching the cells BlockBuilder tests for each bit.
    /// </summary>
    private int neighbours = 0;
    private bool twoSided = false;
    private bool transparent = false;
    private MeshFilter meshFilter;
    /// <summary>
    /// Shared by every instance, so GetMesh clears it at the start of every build.
    /// </summary>
    private static MeshBuilder meshBuilder = new MeshBuilder();
    private static Mesh[] cachedMeshes = new Mesh[64];
    private static Mesh[] cachedMeshesTwoSided = new Mesh[64];

    /// <summary>
    /// Unity runs Awake inside AddComponent, so these components exist before BlockBuilder sets the
    /// flags or the mask.
    /// </summary>
    private void Awake () {
        neighbours = 0;
        twoSided = false;
        meshFilter = gameObject.AddComponent<MeshFilter> ();
        BoxCollider boxCollider = gameObject.AddComponent<BoxCollider> ();
        // One unit per side, matching the quads built at ±0.5.
        boxCollider.size = new Vector3 (1f, 1f, 1f);
        gameObject.AddComponent<MeshRenderer> ();
    }

    public void SetTwoSided (bool twoSided) {
        this.twoSided = twoSided;
    }

    public void SetTransparent (bool transparent) {
        this.transparent = transparent;
    }

    public bool IsTransparent () {
        return transparent;
    }

    public void SetNeighbours (int neighbours) {
        this.neighbours = neighbours;
        UpdateMesh ();
    }

    /// <summary>
    /// A neighbour whose transparency differs is ignored, so that shared face stays visible.
    /// </summary>
    public void AddNeighbour (int neighbour, bool neighbourIsTransparent) {
        if (neighbourIsTransparent ^ transparent) {
            return;
        }

        neighbours |= neighbour;
        UpdateMesh ();
    }

    public void RemoveNeighbour (int neighbour) {
        // Clears the bit whatever the neighbour's transparency. Clearing a bit that was never set
        // still rebuilds the mesh.
        neighbours &= ~neighbour;
        UpdateMesh ();
    }

    private void UpdateMesh () {
        meshFilter.mesh = GetMesh (neighbours);
    }

    /// <summary>
    /// Masks outside 0..63 are clamped, so -5 is treated as 0 (all six faces drawn) and 70 as 63
    /// (no faces drawn).
    /// </summary>
    private Mesh GetMesh (int neighbours) {
        // clamp input..
        if (neighbours < 0) {
            neighbours = 0;
        }
        if (neighbours >= 64) {
            neighbours = 63;
        }

        // get the proper cache pointer..
        Mesh[] cache = twoSided ? cachedMeshesTwoSided : cachedMeshes; 

        // clear mesh builder..
        meshBuilder.Clear ();

        // build the mesh..
        int a, b, c, d;
        // Half the side length; each face is a quad whose corners lie at ±0.5 on the two other
        // axes.
        float size = 0.5f;
        // A clear bit means the face is drawn. Mask 9 skips the top and +x faces and builds the
        // other four, eight triangles in all.
        if ((neighbours & 1) == 0) {
            // For two-sided cubes the top face samples v from 0.5 to 1; otherwise it spans the
            // full range from 0 to 1.
            float v3 = twoSided ? 0.5f : 0f;
            a = meshBuilder.AddVertex (new Vector3 (-size,  size,  size), new Vector2 (0f, 1f));
            b = meshBuilder.AddVertex (new Vector3 ( size,  size,  size), new Vector2 (1f, 1f));
            c = meshBuilder.AddVertex (new Vector3 ( size,  size, -size), new Vector2 (1f, v3));
            d = meshBuilder.AddVertex (new Vector3 (-size,  size, -size), new Vector2 (0f, v3));

            // Each face is two triangles that share the a–c diagonal.
            meshBuilder.AddTriangle (a, b, c);
            meshBuilder.AddTriangle (c, d, a);
        }

        if ((neighbours & 2) == 0) {
            // Two-sided bottom faces sample v from 0 to 0.25, while the four side faces below use
            // 0 to 0.5.
            float v3 = twoSided ? 0.25f : 1f;
            a = meshBuilder.AddVertex (new Vector3 (size, -size,  size), new Vector2 (0f, v3));
            b = meshBuilder.AddVertex (new Vector3 (-size, -size,  size), new Vector2 (1f, v3));
            c = meshBuilder.AddVertex (new Vector3 (-size, -size, -size), new Vector2 (1f, 0f));
            d = meshBuilder.AddVertex (new Vector3 ( size, -size, -size), new Vector2 (0f, 0f));

            meshBuilder.AddTriangle (a, b, c);
            meshBuilder.AddTriangle (c, d, a);
        }

        if ((neighbours & 4) == 0) {
            float v3 = twoSided ? 0.5f : 1f;
            a = meshBuilder.AddVertex (new Vector3 (-size,  size,  size), new Vector2 (0f, v3));
            b = meshBuilder.AddVertex (new Vector3 (-size,  size, -size), new Vector2 (1f, v3));
            c = meshBuilder.AddVertex (new Vector3 (-size, -size, -size), new Vector2 (1f, 0f));
            d = meshBuilder.AddVertex (new Vector3 (-size, -size,  size), new Vector2 (0f, 0f));

            meshBuilder.AddTriangle (a, b, c);
            meshBuilder.AddTriangle (c, d, a);
        }

        if ((neighbours & 8) == 0) {
            float v3 = twoSided ? 0.5f : 1f;
            a = meshBuilder.AddVertex (new Vector3 ( size, -size,  size), new Vector2 (0f, v3));
            b = meshBuilder.AddVertex (new Vector3 ( size, -size, -size), new Vector2 (1f, v3));
            c = meshBuilder.AddVertex (new Vector3 ( size,  size, -size), new Vector2 (1f, 0f));
            d = meshBuilder.AddVertex (new Vector3 ( size,  size,  size), new Vector2 (0f, 0f));

            meshBuilder.AddTriangle (a, b, c);
            meshBuilder.AddTriangle (c, d, a);
        }

        if ((neighbours & 16) == 0) {
            float v3 = twoSided ? 0.5f : 1f;
            a = meshBuilder.AddVertex (new Vector3 (-size,  size, -size), new Vector2 (0f, v3));
            b = meshBuilder.AddVertex (new Vector3 ( size,  size, -size), new Vector2 (1f, v3));
            c = meshBuilder.AddVertex (new Vector3 ( size, -size, -size), new Vector2 (1f, 0f));
            d = meshBuilder.AddVertex (new Vector3 (-size, -size, -size), new Vector2 (0f, 0f));

            meshBuilder.AddTriangle (a, b, c);
            meshBuilder.AddTriangle (c, d, a);
        }

        if ((neighbours & 32) == 0) {
            float v3 = twoSided ? 0.5f : 1f;
            a = meshBuilder.AddVertex (new Vector3 ( size,  size,  size), new Vector2 (0f, v3));
            b = meshBuilder.AddVertex (new Vector3 (-size,  size,  size), new Vector2 (1f, v3));
            c = meshBuilder.AddVertex (new Vector3 (-size, -size,  size), new Vector2 (1f, 0f));
            d = meshBuilder.AddVertex (new Vector3 ( size, -size,  size), new Vector2 (0f, 0f));

            meshBuilder.AddTriangle (a, b, c);
            meshBuilder.AddTriangle (c, d, a);
        }

        Mesh mesh = meshBuilder.CreateMesh(true);
        mesh.Optimize ();
        mesh.RecalculateBounds ();
        mesh.RecalculateNormals ();

        // A later build for the same mask and sidedness overwrites this slot.
        cache[neighbours] = mesh;

        return mesh;
    }
}
