using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job of shared/JOBS.md, through the scenes that the example builds.</summary>
public class JobTests
{
    [Fact]
    public void AdScreenWaitsForTheAdThenLoadsMainScene_OrATapLoadsItAtOnce()
    {
        using (var game = new Game(skipAd: false)) {
            Assert.Equal("LoaDIng aDS..", Game.Active("Text").GetComponent<Text>().text);
            game.Run("wait 1.5");
            Assert.Equal("", Game.Active("Text").GetComponent<Text>().text);
            string seen = "";
            for (int i = 0; i < 300 && Game.Active("Text") != null; i++) {
                seen = Game.Active("Text").GetComponent<Text>().text;
                game.Run("wait 0");
            }
            Assert.Equal("LoAdINg MaIn APpliCATioN..", seen);
            Assert.Equal(StateManager.FindTargetState, Game.Screen);
        }
        using (var game = new Game(skipAd: false)) {
            game.Run("tap 5 5");
            Assert.Null(Game.Active("Text"));
            Assert.Equal(StateManager.FindTargetState, Game.Screen);
        }
    }

    [Fact]
    public void AutofocusIsAskedForAndWhetherItTookIsLogged()
    {
        using (var game = new Game()) {
            Assert.Contains("True", game.Output.ToString().Split('\n').Select(l => l.Trim()));
        }
    }

    [Fact]
    public void ScreensFollowTheMenuTheHistoryAndTheKeys()
    {
        using (var game = new Game()) {
            Assert.Equal(StateManager.FindTargetState, Game.Screen);
            Assert.Null(Game.Active("Menu"));
            game.Run("key Alpha2", "press Menu");
            Assert.Equal(StateManager.MenuState, Game.Screen);
            foreach ((string button, string screen) in new[] { ("Build", StateManager.BuildState), ("Files", StateManager.StorageState), ("Snapshot", StateManager.SnapshotState) }) {
                game.Run("press " + button);
                Assert.Equal(screen, Game.Screen);
                game.Run("press Back");
                Assert.Equal(StateManager.MenuState, Game.Screen);
            }
            game.Run("press FindTarget");
            Assert.Equal(StateManager.FindTargetState, Game.Screen);
            Assert.Null(Game.Active("Back"));
            game.Run("press Forward");
            Assert.Equal(StateManager.MenuState, Game.Screen);
            game.Run("key Alpha1");
            Assert.Equal(StateManager.FindTargetState, Game.Screen);
            game.Run("key Escape");
            Assert.Equal(StateManager.MenuState, Game.Screen);
            game.Run("press Exit");
            Assert.True(Engine.QuitRequested);
        }
    }

    [Fact]
    public void CaptureIconFollowsFrameQualityAndCaptureBuildsTheTrackedTarget()
    {
        using (var game = new Game()) {
            game.Run("quality LOW");
            Assert.StartsWith("search", Game.Sprite("Capture"));
            game.Run("quality MEDIUM");
            Assert.StartsWith("ok", Game.Sprite("Capture"));
            game.Run("press Capture");
            Assert.Equal(StateManager.BuildState, Game.Screen);
            Assert.Equal("marker-tracked", Game.Sprite("MarkerIndicator"));
            game.Run("tap 640 360");
            Assert.Equal(12, Game.Triangles(0, 0));
        }
    }

    [Fact]
    public void MarkerIndicatorFollowsTheStatusAndBlinksWhileNotFound()
    {
        using (var game = Game.Building()) {
            foreach ((string status, string sprite) in new[] { ("DETECTED", "marker-detected"), ("EXTENDED_TRACKED", "marker-extended"), ("TRACKED", "marker-tracked") }) {
                game.Run("track " + status);
                Assert.Equal(sprite, Game.Sprite("MarkerIndicator"));
            }
            game.Run("track NOT_FOUND");
            bool[] shown = Enumerable.Range(0, 4).Select(i => { game.Run("wait 0.5"); return Game.Active("MarkerIndicator").GetComponent<Image>().enabled; }).ToArray();
            Assert.Contains(true, shown);
            Assert.Contains(false, shown);
            Assert.Equal("marker-not-found", Game.Active("MarkerIndicator").GetComponent<Image>().sprite.name);
            game.Run("key Alpha1");
            Assert.Null(Game.Active("MarkerIndicator"));
        }
    }

    [Fact]
    public void ModelIsShownOnlyWhileTheTargetIsFound()
    {
        using (var game = Game.Building()) {
            game.Run("tap 640 360", "track NOT_FOUND", "tap 684 360");
            Assert.Single(Game.World.GetCubes());
            Assert.False(Game.World.GetCubes()[0].GetComponent<Renderer>().enabled);
            game.Run("track EXTENDED_TRACKED", "tap 684 360");
            Assert.Equal(2, Game.World.GetCubes().Count);
            Assert.All(Game.World.GetCubes(), c => Assert.True(c.GetComponent<Renderer>().enabled));
        }
    }

    [Fact]
    public void BuildPlacesRemovesAndLeavesOutFacesBetweenNeighboursOfOneKind()
    {
        using (var game = Game.Building()) {
            Assert.NotNull(Game.Active("CrossHair"));
            Button[] brushes = Game.Objects<Button>("MaterialButton");
            Assert.Equal(12, brushes.Length);
            Assert.Equal(1.2f, brushes[1].transform.localScale.x);
            Assert.Equal(((RectTransform)brushes[1].transform).anchoredPosition.x, ((RectTransform)Game.Active("Selection").transform).anchoredPosition.x);
            game.Run("tap 640 360");
            Assert.Null(Game.Active("CrossHair"));
            Assert.Equal(12, Game.Triangles(0, 0));
            Texture2D thumbnail = Game.World.GetLatestScreenshot();
            game.Run("tap 684 360", "tap 640 360");
            Assert.Equal(10, Game.Triangles(1, 0));
            Assert.Equal(10, Game.Triangles(0, -1));
            Assert.Equal(8, Game.Triangles(0, 0));
            Assert.True(thumbnail == null, "each new thumbnail releases the one before");
            game.Run("press MaterialButton 3", "tap 596 360");
            Assert.Equal(12, Game.Triangles(-1, 0));
            Assert.Equal(8, Game.Triangles(0, 0));
            Assert.Equal("brush3", Game.World.GetCubes().Last().GetComponent<Renderer>().material.mainTexture.name);
            game.Run("hold 684 360 1.2");
            Assert.Equal(-1, Game.Triangles(1, 0));
            Assert.Equal(10, Game.Triangles(0, 0));
            Assert.Equal(3, Game.World.GetCubes().Count);
            game.Run("press MaterialButton 0", "tap 596 360");
            Assert.Equal(-1, Game.Triangles(-1, 0));
            Assert.Equal(2, Game.World.GetCubes().Count);
        }
    }

    [Fact]
    public void FilesAreSavedOverwrittenLoadedDeletedAndClearedAfterAsking()
    {
        using (var game = Game.Building()) {
            game.Run("tap 640 360", "tap 684 360", "press Menu", "press Files", "press Save");
            Assert.Single(game.Saves);
            Assert.False(Game.Active("Load").GetComponent<Image>().enabled);
            game.Run("press FileIcon", "press Save");
            Assert.Equal("Overwrite file?", Game.Caption);
            game.Run("press No");
            Assert.True(Game.Active("FileIcon").GetComponent<Toggle>().isOn);
            Assert.False(Game.Active("New").GetComponent<Image>().enabled);
            game.Run("press Save", "press Yes");
            Assert.Single(game.Saves);
            game.Run("press New");
            Assert.Equal("Clear scene?", Game.Caption);
            game.Run("press Yes");
            Assert.Empty(Game.World.GetCubes());
            game.Run("key Alpha2", "tap 640 326", "key Escape", "press FileIcon", "press Load");
            Assert.Equal("Discard changes?", Game.Caption);
            game.Run("press Yes");
            Assert.Equal(StateManager.BuildState, Game.Screen);
            Assert.Equal(new[] { (0, 0, 0), (1, 0, 0) }, Game.World.GetCubes().Select(c => Game.Cell(c.transform.localPosition)).ToArray());
            game.Run("key Escape", "press FileIcon", "press Delete");
            Assert.Equal("Delete file?", Game.Caption);
            game.Run("press Yes");
            Assert.Empty(game.Saves);
            Assert.Null(Game.Active("FileIcon"));
        }
        using (var game = Game.Building()) {
            // A save that the storage can't take (it is full) leaves the model unsaved.
            File.CreateSymbolicLink(Path.Combine(game.Folder, "persistent", "full.cub"), "/dev/full");
            game.Run("tap 640 360", "press Menu", "press Files", "press FileIcon", "press Save", "press Yes");
            Assert.False(Game.World.IsSaved());
        }
    }

    [Fact]
    public void SnapshotMovesThePhotoIntoTheGalleryAndShowsItAfterARestart()
    {
        string folder;
        using (var game = Game.Building()) {
            folder = game.Folder;
            game.Run("press Menu", "press Snapshot", "press Shoot");
            Assert.NotNull(Game.Active("CameraFlash"));
            game.Run("wait 0.3");
            Assert.Null(Game.Active("CameraFlash"));
            string photo = Directory.GetFiles(Path.Combine(folder, "external", "DCIM", "BlockBuilder")).Single();
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "persistent"), "*.png"));
            var texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(photo));
            Assert.Equal((1024, 512), (texture.width, texture.height));
            Assert.Equal((1024, 512), (Game.Active("Gallery").GetComponent<Image>().sprite.texture.width, Game.Active("Gallery").GetComponent<Image>().sprite.texture.height));
            Assert.Contains("android.intent.action.MEDIA_MOUNTED file://" + Path.GetDirectoryName(photo), game.Output.ToString());
            game.Run("press Gallery");
            Assert.Contains("OpenURL: " + photo, game.Output.ToString());
        }
        using (var game = new Game(folder: folder)) {
            game.Run("key Alpha2", "press Menu", "press Snapshot");
            Assert.Equal(1024, Game.Active("Gallery").GetComponent<Image>().sprite.texture.width);
        }
    }

    [Fact]
    public void QuitAsksFirstOnlyWhenTheModelIsUnsaved()
    {
        using (var game = new Game()) {
            game.Run("key Escape");
            Assert.True(Engine.QuitRequested);
        }
        using (var game = Game.Building()) {
            game.Run("tap 640 360", "press Menu", "press Exit");
            Assert.Equal("Discard changes?", Game.Caption);
            game.Run("press No");
            Assert.False(Engine.QuitRequested);
            Assert.Equal(StateManager.MenuState, Game.Screen);
            game.Run("press Exit", "press Yes");
            Assert.True(Engine.QuitRequested);
        }
    }
}
