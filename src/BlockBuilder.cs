/*
 * Keeps every cube in a sparse grid keyed by integer z, y, x and every shadow in a grid keyed by
 * z, x, with flat lists of both so RemoveAll can destroy them all. CreateCube snaps a world
 * position to a cell, attaches a BlockMeshScript and claims the cell, then trades face bits with
 * the six adjacent cells so each mesh can omit faces hidden by a cube of matching transparency.
 * DestroyCube clears those bits before freeing the cell. Shadows are reference counted through
 * ShadowInfo.count: there is one object per column, and extra adds and removes only adjust the
 * count.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockBuilder {
    /// <summary>
    /// Lookup order is grid[z][y][x]. Inner dictionaries are created on demand and are dropped only
    /// by RemoveAll, even after they become empty.
    /// </summary>
    private Dictionary<int, Dictionary<int, Dictionary<int, BlockMeshScript>>> grid = new Dictionary<int, Dictionary<int, Dictionary<int, BlockMeshScript>>>();
    private Dictionary<int, Dictionary<int, ShadowInfo>> shadowGrid = new Dictionary<int, Dictionary<int, ShadowInfo>>();
    private List<BlockMeshScript> blocks = new List<BlockMeshScript>();
    private List<Transform> shadows = new List<Transform>();
    private GameObject shadowPrefab;

    public BlockBuilder (GameObject shadowPrefab) {
        this.shadowPrefab = shadowPrefab;
    }

    /// <summary>
    /// Destroys every tracked cube and shadow object and empties all four collections, so the
    /// builder can start again from nothing.
    /// </summary>
    public void RemoveAll () {
        foreach (BlockMeshScript cube in blocks) {
            Object.Destroy (cube.gameObject);
        }
        blocks.Clear ();

        foreach (Transform shadow in shadows) {
            Object.Destroy (shadow.gameObject);
        }
        shadows.Clear ();

        grid.Clear ();
        shadowGrid.Clear ();
    }

    public GameObject CreateCube (Vector3 position, bool isTwoSided, bool isTransparent) {
        // Adding 0.1 before flooring absorbs float error just under a whole cell: a quotient of
        // 2.95 becomes 3.05 and floors to 3, and -1.0 becomes -0.9 and floors to -1. DestroyCube
        // uses the same formula, so it must be given a position that snaps to the cell used here.
        int x = Mathf.FloorToInt (0.1f + position.x / WorldScript.UNITSIZE);
        int y = Mathf.FloorToInt (0.1f + position.y / WorldScript.UNITSIZE);
        int z = Mathf.FloorToInt (0.1f + position.z / WorldScript.UNITSIZE);

        GameObject cube = new GameObject ();
        // Unity runs the new component's Awake inside AddComponent, so its MeshFilter exists
        // before SetNeighbours rebuilds the mesh.
        BlockMeshScript blockMeshScript = cube.AddComponent<BlockMeshScript>();
        blockMeshScript.SetTwoSided (isTwoSided);
        blockMeshScript.SetTransparent (isTransparent);

        // An occupied cell makes this return null and the new object is destroyed, before any
        // neighbour is told of it.
        if (!SetGrid (x, y, z, blockMeshScript)) {
            Object.Destroy (cube);
            return null;
        }

        // The mask reads only the six cells around, so the cube never counts itself as a neighbour.
        blockMeshScript.SetNeighbours (AddToNeighbours (x, y, z, isTransparent));

        blocks.Add (blockMeshScript);

        return cube;
    }

    /// <summary>
    /// The missing z and y levels are created before the occupancy check, so a rejected call can
    /// still leave empty dictionaries behind. It returns false only when the x slot is already
    /// taken.
    /// </summary>
    private bool SetGrid (int x, int y, int z, BlockMeshScript blockMeshScript) {
        if (!grid.ContainsKey (z)) {
            grid.Add (z, new Dictionary<int, Dictionary<int, BlockMeshScript>>());
        }
        if (!grid[z].ContainsKey (y)) {
            grid[z].Add (y, new Dictionary<int, BlockMeshScript>());
        }
        
        if (grid[z][y].ContainsKey (x)) {
            return false;
        }

        grid[z][y].Add (x, blockMeshScript);

        return true;
    }

    /// <summary>
    /// The first request for a column instantiates the prefab and returns it, leaving placement to
    /// the caller; later requests only raise count and return null. If the prefab's count starts at
    /// 0, three AddShadow calls leave count at 2, and the third RemoveShadow destroys the object.
    /// </summary>
    public GameObject AddShadow (int x, int z) {
        if (!shadowGrid.ContainsKey (z)) {
            shadowGrid.Add (z, new Dictionary<int, ShadowInfo>());
        }

        if (!shadowGrid[z].ContainsKey (x)) {
            GameObject shadow = Object.Instantiate (shadowPrefab);
            ShadowInfo shadowInfo = shadow.GetComponent<ShadowInfo>();

            shadowGrid[z].Add (x, shadowInfo);
            shadows.Add (shadow.transform);

            return shadow;
        } else {
            GameObject shadow = shadowGrid[z][x].gameObject;
            ShadowInfo shadowInfo = shadow.GetComponent<ShadowInfo>();
            shadowInfo.count++;
        }

        return null;
    }

    /// <summary>
    /// Unknown columns are ignored. A known column loses one from its count, or, once the count is
    /// already zero, its object is destroyed and dropped from both the grid and the list.
    /// </summary>
    public void RemoveShadow (int x, int z) {
        if (!shadowGrid.ContainsKey (z)) {
            return;
        }

        if (shadowGrid[z].ContainsKey (x)) {
            GameObject shadow = shadowGrid[z][x].gameObject;
            ShadowInfo shadowInfo = shadow.GetComponent<ShadowInfo>();

            if (shadowInfo.count > 0) {
                shadowInfo.count--;
            } else {
                Object.Destroy (shadow);
                shadowGrid[z].Remove (x);
                shadows.Remove (shadow.transform);
            }
        }
    }

    /// <summary>
    /// Bits of the returned mask are 1 for above (y+1), 2 below, 4 at x-1, 8 at x+1, 16 at z-1 and
    /// 32 at z+1. Each call also hands the adjacent cube the opposite bit; for example, the cube
    /// above receives 2 because the new cube is below it. Matching cubes above and at x+1 give a
    /// mask of 1 | 8 = 9.
    /// </summary>
    private int AddToNeighbours (int x, int y, int z, bool isTransparent) {
        int neighbours = 0;

        neighbours |= AddToNeighbour (x, y + 1, z, 2, isTransparent);
        neighbours |= AddToNeighbour (x, y - 1, z, 1, isTransparent) << 1;
        neighbours |= AddToNeighbour (x - 1, y, z, 8, isTransparent) << 2;
        neighbours |= AddToNeighbour (x + 1, y, z, 4, isTransparent) << 3;
        neighbours |= AddToNeighbour (x, y, z - 1, 32, isTransparent) << 4;
        neighbours |= AddToNeighbour (x, y, z + 1, 16, isTransparent) << 5;

        return neighbours;
    }

    /// <summary>
    /// Returns 1 only when the cell holds a cube of the same transparency. An empty cell or a
    /// mismatch gives 0, so a face between a transparent and an opaque cube stays drawn on both
    /// sides. An occupied neighbour is always called, and AddNeighbour applies the same
    /// transparency test on its side.
    /// </summary>
    private int AddToNeighbour (int x, int y, int z, int neighbour, bool isTransparent) {
        if (!grid.ContainsKey (z)) {
            return 0;
        }
        if (!grid[z].ContainsKey (y)) {
            return 0;
        }
        if (!grid[z][y].ContainsKey (x)) {
            return 0;
        }

        BlockMeshScript blockMeshScript = grid[z][y][x].GetComponent<BlockMeshScript>();
        if (blockMeshScript != null) {
            blockMeshScript.AddNeighbour (neighbour, isTransparent);

            // XOR is true when exactly one of the two cubes is transparent.
            if (blockMeshScript.IsTransparent() ^ isTransparent) {
                return 0;
            }
        }

        return 1;
    }

    /// <summary>
    /// Clears the same opposite bits that AddToNeighbours set, so the surrounding cubes rebuild
    /// with the shared face drawn again. Clearing a bit that a mismatched neighbour never set
    /// changes nothing.
    /// </summary>
    private void RemoveFromNeighbours (int x, int y, int z) {
        RemoveFromNeighbour (x, y + 1, z, 2);
        RemoveFromNeighbour (x, y - 1, z, 1);
        RemoveFromNeighbour (x - 1, y, z, 8);
        RemoveFromNeighbour (x + 1, y, z, 4);
        RemoveFromNeighbour (x, y, z - 1, 32);
        RemoveFromNeighbour (x, y, z + 1, 16);
    }

    private void RemoveFromNeighbour (int x, int y, int z, int neighbour) {
        if (!grid.ContainsKey (z)) {
            return;
        }
        if (!grid[z].ContainsKey (y)) {
            return;
        }
        if (!grid[z][y].ContainsKey (x)) {
            return;
        }

        BlockMeshScript blockMeshScript = grid[z][y][x].GetComponent<BlockMeshScript>();
        if (blockMeshScript != null) {
            blockMeshScript.RemoveNeighbour (neighbour);
        }
    }

    /// <summary>
    /// Returns the live list, not a copy, so changing it also changes what RemoveAll destroys.
    /// </summary>
    public List<BlockMeshScript> GetCubes () {
        return blocks;
    }

    /// <summary>
    /// The cube leaves the list and its neighbours are updated before the grid lookup. The
    /// GameObject is destroyed only when the snapped cell exists in the grid.
    /// </summary>
    public void DestroyCube (BlockMeshScript cube, Vector3 position) {
        blocks.Remove (cube);

        int x = Mathf.FloorToInt (0.1f + position.x / WorldScript.UNITSIZE);
        int y = Mathf.FloorToInt (0.1f + position.y / WorldScript.UNITSIZE);
        int z = Mathf.FloorToInt (0.1f + position.z / WorldScript.UNITSIZE);

        RemoveFromNeighbours (x, y, z);

        if (!grid.ContainsKey (z)) {
            return;
        }
        if (!grid[z].ContainsKey (y)) {
            return;
        }
        if (!grid[z][y].ContainsKey (x)) {
            return;
        }

        grid[z][y].Remove (x);
        Object.Destroy (cube.gameObject);
    }
}
