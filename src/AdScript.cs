using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AdScript : MonoBehaviour {
    public Text text;

    /// <summary>
    /// Polls every half second until the ad library is initialized and an ad is ready, then waits
    /// for the video to finish before loading MainScene.
    /// </summary>
    private IEnumerator Start () {
        text.text = "LoaDIng aDS..";

        // wait until the advertisement library is initialized and an ad is ready..
        while (!Advertisement.isInitialized || !Advertisement.IsReady())
            yield return new WaitForSeconds(0.5f);

        // clear the text, show the advertisement video..
        text.text = string.Empty;
        Advertisement.Show();

        // wait until the ad video is finished..
        while (Advertisement.isShowing)
            yield return new WaitForSeconds(0.5f);

        // load the main scene..
        text.text = "LoAdINg MaIn APpliCATioN..";
        SceneManager.LoadScene ("MainScene");
    }

    /// <summary>
    /// A tap loads MainScene at any point, even while the coroutine is still waiting or the ad is
    /// showing.
    /// </summary>
    private void Update () {

        // loading the main scene can be skipped by tapping the screen..
        if (Input.GetMouseButtonDown (0))
            SceneManager.LoadScene ("MainScene");
    }
}
