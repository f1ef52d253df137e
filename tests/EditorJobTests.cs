/*
 * Drives the level editor end to end. Each test starts a fresh play with Play.Start, feeds it
 * typed command lines such as "press Mouse0" through Play.Run, and then checks the editor's
 * fields, which scene each piece lives in, the text in Play.Log and the GUI text that
 * PlayerLoop.Frame leaves in PlayerLoop.screen. In PlayerLoop.Run, a "press" spans two frames: key
 * down, then key up. An empty line still makes one frame, because an empty verb is neither "wait"
 * nor "screen". PlacesOnMouse0 is the shared check that a left click places a given piece where it
 * stands.
 */
using System.Linq;
using ixroto.levelCreator;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class EditorJobTests {
    [Fact]
    public void StartMakesScenesCatalogueAndSeedCandidates() {
        var lc = Play.Start();
        Assert.True(lc.scene2.IsValid() && lc.previewScene.IsValid());
        // The catalogue is expected to hold exactly ids 101, 201 and 202, compared in sorted
        // order, so the load order of prefabs does not matter.
        Assert.Equal(new[] { 101, 201, 202 }, PrefabCache.prefabs.Select(p => p.id).OrderBy(i => i));
        Assert.Contains("/walls/ ", PrefabCache.searches);
        Assert.Equal(Play.Seed, lc.selection);
        Assert.True(lc.lockSelection);
        Assert.Contains("floor generated 7 skip:0 id:101", Play.Log.ToString());
        // The seed's generated candidates belong to scene2 and not to the main scene, as long as
        // optimized mode is off.
        Assert.All(Play.Seed.nearbyGenerated, c => Assert.Equal(lc.scene2, c.gameObject.scene));
        // PlayerLoop.screen holds the GUI text of the last frame only, so these texts must be
        // drawn in the frame that Start's last frame produced.
        foreach (var text in new[] { "[Load]", "[Save]", "Search:", " page:0", "[/floors/]" }) Assert.Contains(text, PlayerLoop.screen);
    }

    [Fact]
    public void CreatePlacesTheBestScoredCandidate() {
        var lc = Play.Start();
        // Input.click lasts one frame, because Input.EndFrame clears it. The empty line after it
        // runs one more frame before lc.preview is read.
        Play.Run("click lock cursor", "");
        var preview = lc.preview;
        // The preview is expected to be the candidate with the lowest distance-from-mouse score.
        Assert.Same(lc.previewList.OrderBy(p => p.GetDistanceFromMouseScore()).First(), preview);
        PlacesOnMouse0(lc, preview);
        Assert.Equal(lc.mainScene, preview.gameObject.scene);
        Assert.Contains(preview.name + " generated 3", Play.Log.ToString());
    }

    [Fact]
    public void WheelPagesAndTabSwapsVariantKeepingLinks() {
        var lc = Play.Start();
        // Both keys in one line go down in the same frame, and both are released together in a
        // second frame.
        Play.Run("press Tab; press Mouse3", "click lock cursor", "");
        var second = lc.previewList[1];
        // Each scroll line carries its delta for one frame only. After two steps of -1, the screen
        // should show page 2 and the preview should come back to the second candidate.
        Play.Run("scroll -1", "scroll -1", "");
        Assert.Same(second, lc.preview);
        Assert.Contains(" page:2", PlayerLoop.screen);
        PlacesOnMouse0(lc, second);

        // The second half starts a new play, so lc is rebound to the new editor.
        lc = Play.Start();
        Play.Run("click lock cursor", "");
        var old = lc.preview;
        Assert.Equal("wall window", old.name);
        var generators = old.generatedBy.ToArray();
        Play.Run("press Tab");
        var swapped = lc.preview;
        Assert.Equal(201, swapped.id);
        // The replaced piece is expected to compare equal to null, as a destroyed
        // UnityEngine.Object does. Its successor keeps the preview state.
        Assert.True(old == null && swapped.IsPreview);
        // The links must carry over both ways: the same generators, and each generator listing the
        // new variant among its generated pieces.
        Assert.Equal(generators, swapped.generatedBy);
        Assert.All(generators, g => Assert.Contains(swapped, g.nearbyGenerated));
        Assert.Same(swapped, bs.occupied[swapped.slot]);
        Play.Run("");
        PlacesOnMouse0(lc, swapped);
    }

    /// <summary>
    /// Left click on the current aim: afterwards the piece must be the selection, be in the placed
    /// list, sit at the same position, and have logged its generation, with no exception name in
    /// the log.
    /// </summary>
    static void PlacesOnMouse0(LevelCreator lc, PrefabData piece) {
        var pos = piece.pos;
        Play.Run("press Mouse0");
        Assert.Same(piece, lc.selection);
        Assert.Contains(piece, lc.placed);
        Assert.True(pos == piece.pos);
        Assert.Contains(piece.name + " generated", Play.Log.ToString());
        Assert.DoesNotContain("Exception", Play.Log.ToString());
    }

    [Fact]
    public void ClickOnPlacedPieceSelectsAndLocksAndMouse1Unlocks() {
        var lc = Play.Start();
        Play.Run("click lock cursor", "", "press Mouse0", "press Mouse1");
        Assert.False(lc.lockSelection);
        // The camera is put 3 units up and pitched 90 degrees about x, so it looks straight down
        // onto the seed at the origin.
        Camera.main.transform.position = new Vector3(0, 3, 0.2f);
        Camera.main.transform.rotation = Quaternion.Euler(90, 0, 0);
        Play.Run("press Mouse0");
        Assert.Same(Play.Seed, lc.selection);
        Assert.True(lc.lockSelection);
        Assert.DoesNotContain("Exception", Play.Log.ToString());
    }

    [Fact]
    public void DeleteRemovesAimedPieceWithItsOrphanCandidates() {
        var lc = Play.Start();
        Play.Run("click lock cursor", "", "press Mouse0");
        var piece = lc.selection;
        // Orphans are candidates that only this piece generated. Shared ones also have other
        // generators, so deleting the piece should destroy the first group and only unlink the
        // second.
        var orphans = piece.nearbyGenerated.Where(c => c.generatedBy.Count == 1).ToArray();
        var shared = piece.nearbyGenerated.Where(c => c.generatedBy.Count > 1).ToArray();
        Assert.NotEmpty(orphans);
        // Alpha2 switches to the Delete tool, as the screen text then shows.
        Play.Run("press Alpha2", "press Mouse0");
        Assert.Contains("Tool:Delete", PlayerLoop.screen);
        Assert.DoesNotContain(piece, lc.placed);
        // The deleted piece is not destroyed. It becomes an invisible preview back in scene2.
        Assert.True(piece.IsPreview && !piece.visible);
        Assert.Equal(lc.scene2, piece.gameObject.scene);
        Assert.All(orphans, o => Assert.True(o == null));
        Assert.All(shared, s => Assert.DoesNotContain(piece, s.generatedBy));
    }

    [Fact]
    public void FreeToolHoldsCatalogueItemOnGridAndPlacesCopy() {
        var lc = Play.Start();
        Play.Run("press Alpha3", "click lock cursor", "press Mouse0", "press Escape");
        Assert.DoesNotContain("Exception", Play.Log.ToString());
        // This click is on the GUI item labelled "wall x2", which should put a copy of id 201 into
        // previewF inside previewScene.
        Play.Run("click wall x2");
        Assert.Equal(201, lc.previewF.id);
        Assert.Equal(lc.previewScene, lc.previewF.gameObject.scene);
        // A "wait 30" line alone runs exactly 30 frames, because "wait" does not set the frame
        // flag in PlayerLoop.Run.
        Play.Run("wait 30", "press Mouse0");
        // Single fails unless exactly one piece with id 201 sits in the main scene, so a second
        // copy would also fail here.
        var copy = Object.FindObjectsOfType<PrefabData>().Single(p => p.id == 201 && p.gameObject.scene == lc.mainScene);
        Assert.True(copy.visible && copy.onGrid);
        Assert.Same(copy, bs.occupied[copy.slot]);

        // One scroll step and a Tab are expected to move the held item from 201 to 202.
        Play.Run("scroll 1", "press Tab", "");
        Assert.Equal(202, lc.previewF.id);
        Assert.DoesNotContain("Exception", Play.Log.ToString());
    }

    [Fact]
    public void SearchFiltersSavesAndClears() {
        var lc = Play.Start();
        // Input.typed lasts one frame and is expected to become the search text, which hides
        // catalogue entries that do not match.
        Play.Run("press Alpha3", "type window");
        Assert.Equal("window", lc.search);
        Assert.Contains("[wall window x1]", PlayerLoop.screen);
        Assert.DoesNotContain("[floor x1]", PlayerLoop.screen);
        Play.Run("click +", "click clear");
        Assert.Equal("", lc.search);
        Assert.True(Screen.lockCursor);
        Assert.Contains("Tool:Create", PlayerLoop.screen);
        // After Escape, clicking the saved search button restores "window" and locks the cursor
        // again.
        Play.Run("press Escape", "click window");
        Assert.Equal("window", lc.search);
        Assert.True(Screen.lockCursor);
    }

    [Fact]
    public void CameraFliesAndFocusesSelection() {
        Play.Start();
        var cam = Camera.main.transform;
        // Mouse X of 2 with the right button held during one frame is expected to turn the camera
        // to a yaw of 10 degrees.
        Play.Run("hold Mouse1; move 2 0", "release Mouse1");
        Assert.Equal(10, cam.eulerAngles.y, 3);
        var start = cam.position;
        Play.Run("hold W", "release W");
        Assert.True(Vector3.Dot(cam.position - start, cam.forward) > 0);
        Play.Run("press F");
        // F is expected to place the camera 10 units behind the seed along its own forward, within
        // 0.001.
        Assert.True(Vector3.Distance(Play.Seed.pos - cam.forward * 10, cam.position) < 1e-3f);
    }

    [Fact]
    public void HelpTogglesPreviewDebugTextsInPlayer() {
        // The debug texts stay hidden in the player build until H toggles them on.
        Play.Start(player: true);
        Play.Run("click lock cursor", "");
        Assert.DoesNotContain("hitCount:", PlayerLoop.screen);
        Play.Run("press H");
        Assert.Contains("hitCount:", PlayerLoop.screen);
        Assert.Contains("score:", PlayerLoop.screen);
    }

    [Fact]
    public void OptimizedModeGivesEachPlacedPieceItsOwnScene() {
        var lc = Play.Start(optimized: true);
        var seed = Play.Seed;
        // In optimized mode, the seed gets a scene of its own, apart from scene2 and the main
        // scene, and its candidates join that scene.
        Assert.True(seed.scene.IsValid() && seed.scene != lc.scene2 && seed.scene != lc.mainScene);
        Assert.All(seed.nearbyGenerated, c => Assert.Equal(seed.scene, c.gameObject.scene));
        Play.Run("click lock cursor", "");
        Assert.True(Screen.lockCursor);
        Play.Run("press Mouse0");
        var placed = lc.selection;
        Assert.NotEqual(seed, placed);
        Assert.True(placed.scene.IsValid() && placed.scene != seed.scene);
        Assert.All(placed.nearbyGenerated, c => Assert.Equal(placed.scene, c.gameObject.scene));
    }

    [Fact]
    public void ContextMenuItemsRunOnAPiece() {
        Play.Start();
        // Each menu command finds the first object with that exact name, then the first method
        // whose ContextMenu item equals the text after the colon, with both sides trimmed.
        Play.Run("click lock cursor", "", "press Mouse0", "menu wall window(Clone): showSource", "menu seed: create handle", "menu seed: CreateCollider2");
        Assert.Contains("wall window by floor floor\nwall window by floor floor", Play.Log.ToString().Replace("\r", ""));
        Assert.Equal(2, Play.Seed.GetComponentsInChildren<MeshCollider>().Length);
        Play.Run("menu seed: generateNearvy");
        // Generating again around the seed is expected to skip all 7 spots it already filled.
        Assert.Contains("floor generated 0 skip:7", Play.Log.ToString());
    }

    [Fact]
    public void ScoreAddsPenaltiesForSearchAndBlocking() {
        var lc = Play.Start();
        Play.Run("click lock cursor", "");
        var candidate = lc.preview;
        var score = candidate.GetDistanceFromMouseScore();
        lc.search = "zzz";
        // A search that the candidate does not match adds exactly 10 to its score.
        Assert.Equal(score + 10, candidate.GetDistanceFromMouseScore(), 3);
        lc.search = "";
        candidate.ignore = 1;
        Assert.True(candidate.GetDistanceFromMouseScore() > score);
    }

    [Fact]
    public void OverlapIsBlockingUnlessRecordedAsNeighbour() {
        var lc = Play.Start();
        // This candidate is the floor piece on the seed's -z side.
        var candidate = Play.Seed.nearbyGenerated.First(c => c.id == 101 && c.pos.z < -0.5f);
        // A wall of id 201, turned 90 degrees, overlaps the candidate. A floor of id 101, one unit
        // further along -z, only touches it.
        var blocker = lc.Instantiate2(PrefabCache.prefabsDict[201], candidate.pos, Quaternion.Euler(0, 90, 0));
        var neighbour = lc.Instantiate2(PrefabCache.prefabsDict[101], candidate.pos + new Vector3(0, 0, -1), Quaternion.identity);
        blocker.IsPreview = neighbour.IsPreview = false;
        lc.blockinVersion++;
        // Only the wall counts as blocking. The floor overlap is instead recorded as a neighbour
        // link both ways.
        Assert.Equal(new[] { blocker }, candidate.blockingColliders);
        Assert.True(candidate.BlockingValue > 0.1f);
        Assert.Contains(neighbour, candidate.generatedBy);
        Assert.Contains(candidate, neighbour.nearbyGenerated);
    }

    [Fact]
    public void Instantiate2ReusesThePieceInAnOccupiedSlot() {
        var lc = Play.Start();
        var candidate = Play.Seed.nearbyGenerated.First();
        var count = bs.occupied.Count;
        // Instantiate2 at a candidate's exact position and rotation hands back that candidate, now
        // a visible main-scene piece, and adds no slot.
        Assert.Same(candidate, lc.Instantiate2(PrefabCache.prefabsDict[candidate.id], candidate.pos, candidate.rot));
        Assert.False(candidate.IsPreview);
        Assert.True(candidate.visible);
        Assert.Equal(lc.mainScene, candidate.gameObject.scene);
        Assert.Equal(count, bs.occupied.Count);
    }
}
