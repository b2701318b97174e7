using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gathers vertices with their UVs and the triangles' indices, then turns them into a Mesh.
/// </summary>
public class MeshBuilder {
    private List<Vector3> vertices = new List<Vector3>();
    private List<Vector2> uvs = new List<Vector2>();
    private List<int> triangles = new List<int>();
    private Mesh mesh;

    /// <summary>
    /// Empties the builder for the next mesh; a Mesh already created keeps its data.
    /// </summary>
    public void Clear () {
        vertices.Clear ();
        uvs.Clear ();
        triangles.Clear ();
    }

    /// <summary>
    /// Returns the new vertex's index, for AddTriangle.
    /// </summary>
    public int AddVertex (Vector3 position, Vector2 uv) {
        vertices.Add (position);
        uvs.Add (uv);
        return vertices.Count - 1;
    }

    public void AddTriangle (int a, int b, int c) {
        triangles.Add (a);
        triangles.Add (b);
        triangles.Add (c);
    }

    /// <summary>
    /// With newMesh the result is a Mesh of its own that the caller may keep; otherwise the
    /// builder's last Mesh is filled again.
    /// </summary>
    public Mesh CreateMesh (bool newMesh) {
        if (newMesh || mesh == null) {
            mesh = new Mesh ();
        }
        mesh.vertices = vertices.ToArray ();
        mesh.uv = uvs.ToArray ();
        mesh.triangles = triangles.ToArray ();
        return mesh;
    }
}
