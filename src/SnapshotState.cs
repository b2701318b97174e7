/*
 * Takes a 1024×512 snapshot of the main camera's view, shows a short flash and keeps the newest
 * photo as a gallery thumbnail. The photo's path is stored under the PlayerPrefs key
 * "recentSnapshot". OnSnapshot calls TakeScreenshot, which leaves the final path in
 * photoFileToOpen. OnSnapshot then records that path and reloads the thumbnail. On Android the PNG
 * is moved into a DCIM folder.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;


public class SnapshotState : State {
	public GameObject cameraFlash;
	public Image gallery;
	public WorldScript world;

	private const float FLASHTIMEOUT = 0.2f;
	private float screenShotFlash;
	/// <summary>
	/// Empty means the last capture produced no file.
	/// </summary>
	private string photoFileToOpen;

	public SnapshotState ()
	{
	}

	protected override void Activate()
	{
		screenShotFlash = 0f;
		photoFileToOpen = string.Empty;
		RefreshRecent ();
	}

	protected override void Deactivate()
	{
	}

	private void RefreshRecent()
	{
		// PlayerPrefs returns an empty string when the key is absent, so a fresh install shows no
		// thumbnail.
		string photoFile = PlayerPrefs.GetString ("recentSnapshot");
		if (photoFile == string.Empty) {
			return;
		}

		if (!File.Exists (photoFile)) {
			return;
		}

		// The 2×2 size is only a start; LoadImage resizes the texture to the decoded image.
		var texture = new Texture2D(2, 2);
		texture.LoadImage(File.ReadAllBytes(photoFile));
		if (texture != null) {
			Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
			if (sprite != null && gallery != null) {
				gallery.sprite = sprite;
			}
		}
	}

	public void OnGalleryOpen()
	{
		string photoFile = PlayerPrefs.GetString ("recentSnapshot");
		if (photoFile == string.Empty) {
			return;
		}

		if (!File.Exists (photoFile)) {
			return;
		}

		Application.OpenURL (photoFile);
	}

	private void Update()
	{
		// Counts down the 0.2 s flash and hides it once it reaches zero.
		if (screenShotFlash > 0f) {
			screenShotFlash -= Time.deltaTime;
			if (screenShotFlash <= 0f) {
				cameraFlash.SetActive (false);
			}
		}
	}

	public void OnSnapshot()
	{
		TakeScreenshot ();
		cameraFlash.SetActive (true);
		screenShotFlash = FLASHTIMEOUT;
		// Stays empty when the capture threw before writing, in which case the stored recent path
		// is left as it was.
		if (photoFileToOpen != string.Empty) {
			PlayerPrefs.SetString ("recentSnapshot", photoFileToOpen);
			photoFileToOpen = string.Empty;
			RefreshRecent ();
		}
	}

	private string ScreenShotName() {
		// Names carry the time to the second, so two captures in the same second get the same
		// name.
		return string.Format("BlockBuilder_ScreenShot_{0}.png", 
			System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
	}

	private void TakeScreenshot()
	{
		try {
			string screenshotFilename = ScreenShotName ();
			string fullPath = Application.persistentDataPath + "/" + screenshotFilename;
			Texture2D screenShot = world.GetSnapshot(1024, 512);
			byte[] imageBytes = screenShot.EncodeToPNG();
			File.WriteAllBytes(fullPath, imageBytes);
			Debug.Log (string.Format ("Took screenshot to: {0}", fullPath));

			// Set before the Android steps, so if any of them throws the swallowed error leaves
			// this path to the file in persistentDataPath.
			photoFileToOpen = fullPath;

			AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject> ("currentActivity");
			AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
			AndroidJavaClass environmentClass = new AndroidJavaClass("android.os.Environment");
			AndroidJavaObject dir = environmentClass.CallStatic<AndroidJavaObject>("getExternalStorageDirectory");
			string absoluteDirPath = dir.Call<string>("getAbsolutePath") + "/DCIM/BlockBuilder";
			if (!Directory.Exists (absoluteDirPath)) {
				Directory.CreateDirectory (absoluteDirPath);
			}
			// File.Move throws if the target already exists, such as on a same-second name, and
			// the catch then keeps the persistentDataPath copy.
			File.Move (fullPath, absoluteDirPath + "/" + screenshotFilename);
			// Broadcasts MEDIA_MOUNTED with the folder's file URI through the current activity.
			AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent", new object[2] {"android.intent.action.MEDIA_MOUNTED", uriClass.CallStatic<AndroidJavaObject> ("parse",  "file://" + absoluteDirPath)});
			currentActivity.Call ("sendBroadcast", intentObject);
			photoFileToOpen = absoluteDirPath + "/" + screenshotFilename;
		} catch {
		}
	}
}
