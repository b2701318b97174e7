/*
 * Lists the .cub saves in persistentDataPath as a grid of toggle icons, each showing the thumbnail
 * stored at the head of its file. The toggle group's selection drives the buttons: Load and Delete
 * appear when a save is selected, and New appears when none is. Save, load, delete and clear go
 * through the confirmation dialog and then call back into the handlers here. Each save or delete
 * rescans the folder, which rebuilds the icons and clears the selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class StorageStateScript : State {
	public GameObject fileIcon;
	public ConfirmationDialog confirmationDialog;
	public ToggleGroup toggleGroup;
	public WorldScript worldScript;

	public RectTransform content;
	public Button loadButton;
	public Button deleteButton;
	public Button newButton;
	public Text loadingMessage;

	void Start () {
		ReadSaveFolder();
	}

	protected override void Activate ()
	{
		loadingMessage.enabled = false;
		Deselect ();
	}

	private void ReadSaveFolder()
	{
		RemoveIcons();

		int index = 0;
		List<string> files = GetAllSaveFiles();

		foreach (string file in files) {
			GameObject newFileIcon = GameObject.Instantiate<GameObject>(fileIcon);
			RectTransform rectTransform = newFileIcon.GetComponent<RectTransform>();
			rectTransform.SetParent(content, false);
			int x = index % 5;
			int y = index / 5;
			// Five columns, 149 wide and 100 tall. Index 7 gives column 2, row 1, so it sits at
			// (372.5, 150).
			rectTransform.localPosition = new Vector2(x * 149 + 74.5f, y * 100 + 50);

			//HACK
			newFileIcon.GetComponent<Toggle>().group = toggleGroup;
			Toggle toggle = newFileIcon.GetComponent<Toggle>();
			// Each listener ignores the toggle value and re-reads the whole group's selection.
			toggle.onValueChanged.AddListener((bool selected) => { OnFileIconClick(); });


			FileDescription desc = newFileIcon.GetComponent<FileDescription>();
			desc.filename = file;

			Texture2D texture = GetScreenshotFromFile(file);

			Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
			Image image = newFileIcon.GetComponentInChildren<Image>();
			image.sprite = sprite;

			index++;
		}

		// Height covers whole rows. With 7 files it is (6/5+1)·100 = 200, and with none it is
		// (−1/5+1)·100 = 100, since integer division truncates toward zero.
		content.sizeDelta = new Vector2 (0, ((index - 1) / 5 + 1) * 100);

		// Updates the buttons once, since the rebuilt icons start unselected.
		OnFileIconClick ();
	}

	private void OnFileIconClick()
	{
		UpdateLoadAndDeleteButtons ();
	}

	private void UpdateLoadAndDeleteButtons()
	{
		bool enabled = GetSelectedFile () != string.Empty;
		loadButton.enabled = enabled;
		deleteButton.enabled = enabled;
		newButton.enabled = !enabled;
		loadButton.GetComponent<Image> ().enabled = enabled;
		deleteButton.GetComponent<Image> ().enabled = enabled;
		newButton.GetComponent<Image> ().enabled = !enabled;
	}

	private void RemoveIcons()
	{
		// The old icons stay in the toggle group until they are destroyed at the end of the frame,
		// so they are turned off first; otherwise the rebuilt list still reads as selected.
		Deselect ();
		content.sizeDelta = new Vector2 (0, 0);
		// Children are gathered first because DetachChildren empties the list they are read from.
		List<GameObject> children = new List<GameObject>();
		for (int i=0;i<content.childCount;i++) {
			children.Add(content.GetChild(i).gameObject);
		}
		content.DetachChildren();
		foreach (GameObject child in children) {
			Destroy(child);
		}
	}

	private string GetSelectedFile()
	{
		// The first active toggle carrying a FileDescription wins; an empty string means no
		// selection.
		foreach (var item in toggleGroup.ActiveToggles()) {
			FileDescription desc = item.GetComponent<FileDescription>();
			if (desc != null) {
				return desc.filename;
			}
		}
		return string.Empty;
	}

	private List<string> GetAllSaveFiles()
	{
		List<string> saveFiles = new List<string> ();
		DirectoryInfo dir = new DirectoryInfo (Application.persistentDataPath);
		FileInfo[] info = dir.GetFiles ();
		foreach (FileInfo fileInfo in info) {
			string file = fileInfo.Name;
			// Only bare file names from the top folder are kept. The extension match ignores case,
			// and callers prepend persistentDataPath.
			if (file.ToLower().EndsWith(".cub")) {
				saveFiles.Add(file);
			}
		}
		return saveFiles;
	}

	public void Deselect()
	{
		toggleGroup.SetAllTogglesOff ();
	}

	public void OnSaveButton()
	{
		string file = GetSelectedFile ();
		Debug.Log ("saving " + file);
		// New names are timestamped to the second.
		if (file == string.Empty) { // if no file is selected then just create a new one
			file = string.Format("BlockBuilder_Save_{0}.cub", 
				System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
			// The world is marked saved only when the write succeeded.
			if (SaveToFile(file))
				SetAsSaved();
		} else {
			confirmationDialog.Confirm("Overwrite file?", OnSaveConfirm);
		}
	}

	private void OnSaveConfirm(bool shouldOverwrite)
	{
		if (shouldOverwrite) {
			// The selection is read again when the dialog answers.
			string file = GetSelectedFile ();
			if (SaveToFile (file))
				SetAsSaved ();
		}
	}

	private bool SaveToFile(string filename)
	{
		bool saved = SaveData (filename);
		// Rescans even after a failed write, which also drops the selection through RemoveIcons.
		ReadSaveFolder ();
		return saved;
	}

	private void SetAsSaved()
	{
		worldScript.SetAsSaved();
	}

	public void OnLoadButton()
	{
		// Unsaved work asks first, and a saved world loads at once through the same callback.
		if (!worldScript.IsSaved()) {
			confirmationDialog.Confirm("Discard changes?", OnShouldLoad);
		} else {
			OnShouldLoad(true);
		}
	}

	private void OnShouldLoad(bool shouldLoad)
	{
		if (!shouldLoad)
			return;

		loadingMessage.enabled = true;

		string file = GetSelectedFile ();

		// A file that fails to read leaves the model unsaved and this screen open.
		if (LoadFromFile (file)) {
			SetAsSaved();
			SetState (StateManager.BuildState);
		}

		loadingMessage.enabled = false;
	}

	private bool LoadFromFile(string filename)
	{
		bool loaded = LoadData (filename);
		Deselect ();
		return loaded;
	}

	public void OnDeleteButton()
	{
		if (GetSelectedFile () != string.Empty) {
			confirmationDialog.Confirm("Delete file?", OnDeleteConfirm);
		}
	}

	public void OnDeleteConfirm(bool shouldDelete)
	{
		if (shouldDelete) {
			File.Delete (Application.persistentDataPath + "/" + GetSelectedFile ());
			ReadSaveFolder();
		}
	}

	public void OnNewButton()
	{
		confirmationDialog.Confirm ("Clear scene?", OnClearSceneConfirm);
	}

	public void OnClearSceneConfirm(bool shouldClearScene)
	{
		if (shouldClearScene) {
			worldScript.Clear (true);
		}
	}

	/*
	 * Format: int texture length, PNG texture bytes, then for each cube
	 * double: x
	 * double: y
	 * double: z
	 * int: material
	 * Returns false when the file could not be written.
	 */
	private bool SaveData(string filename)
	{
        // Each cube record is 28 bytes: three 8-byte doubles and a 4-byte int.
        try
        {
            using BinaryWriter writer = new BinaryWriter(File.Open(Application.persistentDataPath + "/" + filename, FileMode.Create));
            Texture2D texture = worldScript.GetLatestScreenshot();
            byte[] textureData = texture.EncodeToPNG();
            writer.Write(textureData.Length);
            writer.Write(textureData);

            foreach (BlockMeshScript cube in worldScript.GetCubes())
            {
                Transform transform = cube.transform;
                writer.Write((double)transform.localPosition.x);
                writer.Write((double)transform.localPosition.y);
                writer.Write((double)transform.localPosition.z);
                // Assumes each cube returned by GetCubes has a CubeInfo, which WorldScript.AddCube
                // adds.
                writer.Write(transform.GetComponent<CubeInfo>().materialID);
            }

            writer.Close();
            Debug.Log("saved to: " + Application.persistentDataPath + "/" + filename);
            return true;
        }
        catch
        {
            return false;
        }
	}

    /// <summary>
    /// Reads only the leading thumbnail. Any read failure yields a blank 128×128 texture, so an
    /// icon is still built.
    /// </summary>
    private Texture2D GetScreenshotFromFile(string filename)
    {
        try
        {
            using BinaryReader reader = new BinaryReader(File.Open(Application.persistentDataPath + "/" + filename, FileMode.Open));
            int textureDataLength = reader.ReadInt32();
            byte[] textureData = reader.ReadBytes(textureDataLength);
            Texture2D texture = new Texture2D(128, 128);
            texture.LoadImage(textureData);

            reader.Close();
            return texture;
        }
        catch
        {
            return new Texture2D(128, 128);
        }
    }

	/// <summary>
	/// Returns false only when a file that exists fails to read.
	/// </summary>
	private bool LoadData(string filename)
	{
		filename = Application.persistentDataPath + "/" + filename;
		// A missing file clears nothing and counts as loaded, so the caller still switches to the
		// build state.
		if (!File.Exists (filename)) {
			return true;
		}
		// Cleared before reading, so a failure partway leaves only the cubes read so far.
		worldScript.Clear (true);
        try
        {
            using BinaryReader reader = new BinaryReader(File.Open(filename, FileMode.Open));
            int textureDataLength = reader.ReadInt32();
            byte[] textureData = reader.ReadBytes(textureDataLength);
            Texture2D texture = new Texture2D(128, 128);
            texture.LoadImage(textureData);
            // Installs the stored thumbnail right away, so GetLatestScreenshot has one before the
            // fresh capture below.
            worldScript.SetLatestScreenshot(texture);

            int cubeCount = 0;
            // Reads records until PeekChar finds the end of the stream.
            while (reader.PeekChar() >= 0)
            {
                float x = (float)reader.ReadDouble();
                float y = (float)reader.ReadDouble();
                float z = (float)reader.ReadDouble();
                int materialID = reader.ReadInt32();

                CreateCube(new Vector3(x, y, z), materialID);
                cubeCount++;
            }

            Debug.Log("Count:" + cubeCount);
            reader.Close();

            // A single capture after all cubes, since CreateCube skips the per-cube one.
            worldScript.UpdateScreenshot();
            return true;
        }
        catch
        {
            return false;
        }
	}

	public void CreateCube(Vector3 pos, int materialID)
	{
		worldScript.AddCube (pos, materialID, false);
	}
}
