/*
 * Owns the block world: one material per brush texture, cube and shadow creation through
 * BlockBuilder, a cached thumbnail, and the saved and changed flags. AddCube and RemoveCube map a
 * position to the same grid cell for the shadow. Both mark the world unsaved and changed, while
 * Clear marks it saved. Thumbnails come from GetSnapshot, which renders the main camera offscreen.
 * UpdateScreenshot defers that render to the end of the frame and then replaces the cached one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WorldScript : MonoBehaviour
{
	public const float UNITSIZE = 0.05f;
    private const string SHADOW_NAME_TAG = "shadow";
    private const float SHADOW_DECAL_HEIGHT = 0.0005f;

	public GameObject originalShadow;

	public Texture2D[] brushes;
	public Material defaultMaterial;
	public Material transparentMaterial;

	private Material[] materials;

    private Texture2D latestScreenshot;
    private bool isSaved;
    private bool isChanged;

	private BlockBuilder blockBuilder;

	void Awake()
	{
		// Must exist before Clear below, which empties it.
		blockBuilder = new BlockBuilder(originalShadow);

		CreateMaterials();

        latestScreenshot = null;
		Clear(true);
		// Clear sets isChanged, so it is reset here to start unchanged.
		isChanged = false;
	}

	private void CreateMaterials()
	{
		// Material i is a copy of the template for brush i, so material IDs are brush indices.
		materials = new Material[brushes.Length];
		for (int i=0;i<brushes.Length;i++)
		{
			Texture2D image = brushes [i];
			bool isMaterialTransparent = IsTransparent (i);

			Material mat;
			// IDs listed in IsTransparent get the transparent template.
			if (isMaterialTransparent) {
				mat = Material.Instantiate (transparentMaterial);
			} else {
				mat = Material.Instantiate (defaultMaterial);
			}
			mat.mainTexture = image;
			materials [i] = mat;
		}
	}

	public Texture2D[] GetBrushes()
	{
		return brushes;
	}

	public void AddCube (Vector3 position, int materialID, bool updateScreenshot=true)
	{
		bool isMaterialTwoSided = IsTwoSided (materialID);
		GameObject cube = blockBuilder.CreateCube (position, isMaterialTwoSided, IsTransparent(materialID));
		// When BlockBuilder gives no cube, the shadow and flags are left untouched.
		if (cube == null)
			return;

		// Out-of-range IDs are clamped by GetMaterial, but CubeInfo keeps the raw ID.
		cube.GetComponent<Renderer> ().material = GetMaterial(materialID);
		cube.transform.parent = transform;
		cube.transform.localScale = new Vector3(WorldScript.UNITSIZE, WorldScript.UNITSIZE, WorldScript.UNITSIZE);
		cube.transform.localPosition = position;
		CubeInfo cubeInfo = cube.AddComponent<CubeInfo> ();
		cubeInfo.materialID = materialID;

		Vector3 shadowPosition = GetShadowPosition (position);

		// The 0.1 offset absorbs float error: 0.15/0.05 may come out just under 3 and still floor
		// to 3. gridZ adds height to depth, matching the z shift in GetShadowPosition.
		int gridX = Mathf.FloorToInt(0.1f + position.x / UNITSIZE);
		int gridZ = Mathf.FloorToInt(0.1f + (position.z + position.y)/ UNITSIZE);

		GameObject shadow = blockBuilder.AddShadow (gridX, gridZ);
		if (shadow != null) {
			shadow.transform.parent = transform;
			shadow.transform.localScale = new Vector3 (WorldScript.UNITSIZE, WorldScript.UNITSIZE, WorldScript.UNITSIZE);
			shadow.transform.localPosition = shadowPosition;
		}

		if (updateScreenshot) {
			UpdateScreenshot ();
		}

		isSaved = false;
		isChanged = true;
	}

    private Vector3 GetShadowPosition (Vector3 position)
    {
		// The shadow lies flat just above the ground, shifted along z by the height above a
		// ground-level cube. At y 0.025 it is directly below, and at y 0.075 it is 0.05 further in
		// z.
		return new Vector3 (position.x, SHADOW_DECAL_HEIGHT, position.z + (position.y - WorldScript.UNITSIZE/2f));
    }

	public List<BlockMeshScript> GetCubes()
	{
		return blockBuilder.GetCubes ();
	}

	public void Clear(bool enableShadows)
	{
		isSaved = true;
		isChanged = true;
		blockBuilder.RemoveAll ();
	}

	private Material GetMaterial (int index)
	{
		// Clamps into range. With 12 materials, −3 maps to 0 and 20 maps to 11.
		if (index < 0) {
			index = 0;
		}
		if (index >= materials.Length) {
			index = materials.Length - 1;
		}
		return materials [index];
	}

    public void UpdateScreenshot()
    {
        StartCoroutine(InternalUpdateScreenshot());
    }

	IEnumerator InternalUpdateScreenshot()
	{
		// Waits so the capture sees the finished frame.
		yield return new WaitForEndOfFrame();
		SetLatestScreenshot (GetSnapshot (128, 128));
	}

    public Texture2D GetLatestScreenshot()
    {
        // Renders lazily on first request when none is cached.
        if (latestScreenshot == null)
        {
            latestScreenshot = GetSnapshot(128, 128);
        }

        return latestScreenshot;
    }

    /// <summary>
    /// The screenshot replaced is held nowhere else, so it is destroyed.
    /// </summary>
    public void SetLatestScreenshot (Texture2D screenshot)
    {
        if (latestScreenshot != null) {
            Destroy (latestScreenshot);
        }
        latestScreenshot = screenshot;
    }

	public void SetAsSaved()
	{
		this.isSaved = true;
	}

	public bool IsSaved()
	{
		return this.isSaved;
	}

	public bool IsChanged()
	{
		return this.isChanged;
	}

	public void RemoveCube(BlockMeshScript cube)
	{
		blockBuilder.DestroyCube (cube, cube.transform.localPosition);

		Vector3 position = cube.transform.localPosition;

		Vector3 shadowPosition = GetShadowPosition (position);

		// Same cell formula as AddCube, so the matching shadow is removed.
		int gridX = Mathf.FloorToInt(0.1f + position.x / UNITSIZE);
		int gridZ = Mathf.FloorToInt(0.1f + (position.z + position.y) / UNITSIZE);

		blockBuilder.RemoveShadow (gridX, gridZ);

		isSaved = false;
		isChanged = true;
	}

    public Texture2D GetSnapshot(int width = 1024, int height = 512)
    {
        Camera camera = Camera.main;
        // The camera's own target is restored right after the offscreen render, so the on-screen
        // view is unaffected.
        RenderTexture prevRenderTexture = camera.targetTexture;
        RenderTexture rt = new RenderTexture(width, height, 24);
        camera.targetTexture = rt;
        camera.Render();
        camera.targetTexture = prevRenderTexture;
        Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
        // ReadPixels copies from the active RenderTexture, which is reset to null afterwards. The
        // caller owns the returned texture.
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        screenShot.Apply();
        RenderTexture.active = null;
        Destroy(rt);
        return screenShot;
    }

	private bool IsTwoSided(int materialID)
	{
		return (materialID == 5) || (materialID == 10); //NOTE: Hardcoded. Yuck!
	}

	private bool IsTransparent(int materialID)
	{
		return (materialID == 3) || (materialID == 11); //NOTE: Hardcoded. Yuck!
	}
}
