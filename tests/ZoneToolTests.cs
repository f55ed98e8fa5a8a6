/*
 * Draws zones and paths, places buildings and trees, selects and deletes them, and switches to
 * first-person walking, all through Run commands and clicks at world x, z. Each test then checks
 * the resulting GameObjects, meshes, line renderers and UI labels. DrapedArea serves the mesh
 * tests: it checks that a zone mesh hugs the terrain and returns the ground area the mesh covers.
 * Many steps run extra frames before asserting, so that frame-driven state such as the cursor
 * marker and the zoom popup can catch up.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using VirtualGreenPlanner;
using Xunit;

/// <summary>
/// Zones, paths, placement, selection, deletion and first-person mode with the default zone
/// tool, CreateAreaTriangulationCGAL.
/// </summary>
public class ZoneToolTests : HostTest
{
    /// <summary>
    /// An L of 7500 m², whose convex hull would be 8750 m².
    /// </summary>
    public static readonly (int x, int y)[] LShape = { (400, 400), (500, 400), (500, 450), (450, 450), (450, 500), (400, 500) };

    /// <summary>
    /// Asserts that every vertex of the object's mesh lies 1 m above the terrain under it and
    /// returns the ground area its triangles cover.
    /// </summary>
    public static float DrapedArea(GameObject meshObject)
    {
        Terrain terrain = Find("Terrain").GetComponent<Terrain>();
        Mesh mesh = meshObject.GetComponent<MeshFilter>().sharedMesh;
        // Vertices are moved to world space, so both the height check and the area are in world
        // metres.
        Vector3[] world = mesh.vertices.Select(v => meshObject.transform.TransformPoint(v)).ToArray();
        // Each vertex must sit within 0.05 m of the terrain height plus 1.
        Assert.All(world, v => Assert.Equal(terrain.SampleHeight(v) + 1, v.y, 0.05f));
        int[] t = mesh.triangles;
        return Enumerable.Range(0, t.Length / 3).Sum(i =>
        {
            Vector3 a = world[t[3 * i + 1]] - world[t[3 * i]], b = world[t[3 * i + 2]] - world[t[3 * i]];
            // Half the absolute x-z cross product of two edges gives the triangle's horizontal
            // area: edges (100, 0) and (0, 50) give 100 × 50 / 2 = 2500 m². Slope is ignored, so
            // this is the area projected onto the ground.
            return System.Math.Abs(a.x * b.z - a.z * b.x) / 2;
        });
    }

    private static string Text(string label)
    {
        return Element<Label>(label).text;
    }

    private static int Count(string name)
    {
        return Objects(name).Length;
    }

    [Fact]
    public void ClosedOutlinesBecomeDrapedMeshesNamedByZoneType()
    {
        OpenCity();
        DrawZone("ResidentialAreaButton", LShape);
        DrawZone("ServicesAreaButton", (600, 600), (700, 600), (700, 700), (600, 700));
        DrawZone("GreenAreaButton", (200, 600), (300, 600), (250, 700));

        // Expected areas: the L is a 100 × 100 square minus a 50 × 50 notch, giving 7500; the
        // square is 10000; the triangle is 100 × 100 / 2 = 5000.
        foreach ((string type, float area) in new[] { ("ResidentialArea", 7500f), ("ServicesArea", 10000f), ("GreenArea", 5000f) })
        {
            GameObject zone = Find(type);
            Assert.Equal("Area", zone.tag);
            // Zone objects are named after their type, and the mesh is their child named Area.
            GameObject mesh = zone.transform.Find("Area").gameObject;
            Assert.Equal("Area", mesh.tag);
            Assert.Equal(area, DrapedArea(mesh), 1);
            Assert.True(mesh.GetComponent<MeshCollider>().enabled);
        }
        // Finishing a zone hides the cursor marker.
        Assert.False(Find("CursorMarker").activeSelf);
    }

    [Fact]
    public void BackspaceRemovesTheLastPointAndWithOneLeftDropsOnlyTheAreaBeingDrawn()
    {
        OpenCity();
        DrawZone("GreenAreaButton", (100, 100), (200, 100), (200, 200));
        // Backspace before any point is set must not touch the finished green zone.
        Run("click ResidentialAreaButton", "key backspace");
        Run("click ResidentialAreaButton");
        Click(400, 400);
        Click(500, 400);
        Click(500, 450);
        Click(500, 400); // snaps onto the second marker
        Click(450, 450);

        // Five points were set, the snapped click included; two backspaces leave the first three,
        // the last being (500, 450), and three children on the area.
        Run("key backspace", "key backspace");
        GameObject area = Find("ResidentialArea");
        LineRenderer line = area.GetComponent<LineRenderer>();
        Assert.Equal(3, line.positionCount);
        Assert.Equal(450, line.GetPosition(2).z, 0.01f);
        Assert.Equal(3, area.transform.childCount);

        // Three more backspaces remove every point, so the area object is destroyed; Unity's
        // overloaded == reports destroyed objects as null.
        Run("key backspace", "key backspace", "key backspace");
        Assert.True(area == null);
        Assert.False(Find("CursorMarker").activeSelf);
        Click(400, 400);
        // Four clones are the green zone's three points plus the one the new click starts.
        Assert.Equal(4, Count("PointPrefab(Clone)"));
        Assert.Single(Objects("GreenArea"));
    }

    [Fact]
    public void EscapeOrDeleteCancelsOnlyWhatIsBeingDrawnAndTheNextStartDrawsAgain()
    {
        OpenCity();
        // Escape with only a hovered cursor and no point set must leave nothing behind.
        Run("click ResidentialAreaButton", "mouse 700 700", "frames 2", "key escape");
        DrawZone("GreenAreaButton", (100, 100), (200, 100), (200, 200));
        Run("click ResidentialAreaButton", "mouse 700 700", "frames 2", "key escape");
        Run("click PedestrianPathButton");
        Click(300, 300);
        Click(350, 300);
        Run("key escape", "frames 2");
        Assert.Empty(Objects("PathPrefab(Clone)"));
        // The finished green zone must survive every escape with its line intact.
        Assert.Equal(4, Find("GreenArea").GetComponent<LineRenderer>().positionCount);
        Assert.False(Find("CursorMarker").activeSelf);

        Run("click ResidentialAreaButton");
        Click(400, 400);
        Click(500, 400);
        // Escape during drawing removes the unfinished area entirely.
        Run("key escape", "frames 2");
        Assert.Empty(Objects("ResidentialArea"));

        Run("click ServicesAreaButton");
        Click(400, 400);
        Run("frames 2");
        Assert.Single(Find("ServicesArea").GetComponentsInChildren<Transform>(), t => t.CompareTag("Point"));

        // Delete cancels a one-point area the same way, and the next click starts a new drawing:
        // the green zone's three points plus one.
        Run("key delete", "frames 2");
        Assert.Empty(Objects("ServicesArea"));
        Click(600, 600);
        Assert.Equal(4, Count("PointPrefab(Clone)"));
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void PointsAreSetOnlyByAStillClickOffThePanel()
    {
        OpenCity();
        // While the pointer is over ToolPanel, a click sets no point and the marker stays hidden.
        Run("click ResidentialAreaButton", "hover ToolPanel");
        Click(400, 400);
        Assert.False(Find("CursorMarker").activeSelf);

        // A press at 400 and a release at 420 is a drag, so it sets no point either.
        Run("leave ToolPanel", "mouse 400 400", "press 0", "mouse 420 400", "release 0");
        Assert.Equal(0, Count("PointPrefab(Clone)"));

        Click(400, 400);
        Assert.Equal(1, Count("PointPrefab(Clone)"));
    }

    [Fact]
    public void PedestrianPathPointsMakeAnOpenLineAndClosingItEndsItWithoutAMesh()
    {
        OpenCity();
        Run("click Tree01Button", "frames 2", "click PedestrianPathButton");
        Click(300, 300);
        Click(350, 300);
        Click(350, 350);
        // Clicking back on the first point ends the path; it stays an open line of four positions,
        // with no Area mesh or zone object.
        Click(300, 300);
        Run("frames 5");

        GameObject path = Find("PathPrefab(Clone)");
        Assert.Equal("Path", path.tag);
        LineRenderer line = path.GetComponent<LineRenderer>();
        Assert.False(line.loop);
        Assert.Equal(4, line.positionCount);
        Vector3 corner = line.GetPosition(2);
        Assert.Equal(350, corner.x, 0.01f);
        Assert.Equal(350, corner.z, 0.01f);
        // Path positions lie on the terrain itself, unlike zone meshes, which DrapedArea expects 1
        // m above it.
        Assert.Equal(Find("Terrain").GetComponent<Terrain>().SampleHeight(corner), corner.y, 0.05f);
        Assert.Equal(4, path.GetComponentsInChildren<Transform>().Count(t => t.CompareTag("Point")));
        Assert.Empty(Objects("Area"));
        Assert.Empty(Objects("ResidentialArea"));

        // After the path ends, a further click adds nothing to it.
        Assert.False(Find("CursorMarker").activeSelf);
        Click(200, 200);
        Assert.Equal(4, line.positionCount);
    }

    [Fact]
    public void ZoomCloserPopupShowsWhileTheRayFindsNothing()
    {
        OpenCity();
        VisualElement popup = Element<VisualElement>("ZoomCloserPopup");
        // At (-50, -50) the ray hits nothing, so the popup shows and a click there sets no point.
        Run("click ResidentialAreaButton", "mouse -50 -50", "frames 2");
        Assert.True(popup.visible);
        Click(-50, -50);
        Assert.Equal(0, Count("PointPrefab(Clone)"));

        // Moving back onto the terrain hides the popup and shows the marker again.
        Run("mouse 400 400", "frames 2");
        Assert.False(popup.visible);
        Assert.True(Find("CursorMarker").activeSelf);
    }

    [Fact]
    public void BuildingsGoOnlyIntoMatchingZonesAndTreesIntoAnyZone()
    {
        OpenCity();
        DrawZone("ResidentialAreaButton", LShape);
        DrawZone("ServicesAreaButton", (500, 500), (700, 500), (700, 700), (500, 700));
        DrawZone("GreenAreaButton", (200, 600), (300, 600), (250, 700));

        Run("click ResidentialBuilding01Button", "frames 2");
        // Each placement tool is tried in the L, the services square, the green triangle, and at
        // (300, 300), which lies outside every zone.
        Click(430, 420);
        Click(650, 650);
        Click(250, 630);
        Click(300, 300);
        Run("click ServiceBuilding01Button", "frames 2");
        Click(430, 480);
        Click(650, 650);
        Click(250, 630);
        Click(300, 300);
        Run("click Tree01Button", "frames 2");
        Click(480, 430);
        Click(600, 600); // the square's centre, on the edge that its two triangles share
        Click(250, 630);
        Click(300, 300);
        Run("frames 2");

        // Placed objects sit two levels below their zone, so parent.parent names it: each building
        // kind lands only in its matching zone, and a tree lands in each zone.
        Assert.Equal("ResidentialArea", Find("BuildingPrefab01(Clone)").transform.parent.parent.name);
        Assert.Equal("ServicesArea", Find("ServiceBuildingPrefab01(Clone)").transform.parent.parent.name);
        Assert.Equal(new[] { "GreenArea", "ResidentialArea", "ServicesArea" }, Objects("TreePrefab01(Clone)").Select(t => t.transform.parent.parent.name).OrderBy(n => n));
        Assert.Equal("Trees: 3", Text("TreesCounterLabel"));
        // 1600 m² is the floor-area total of the two buildings that were placed.
        Assert.Equal("Floor area: 1600 m²", Text("SqmCounterLabel"));
    }

    [Fact]
    public void SelectingAndDeletingAnObjectOrAnAreaLowersTheCounters()
    {
        OpenCity();
        DrawZone("ResidentialAreaButton", LShape);
        Run("click ResidentialBuilding01Button", "frames 2");
        Click(430, 420);
        Run("click ResidentialBuilding02Button", "frames 2");
        Click(475, 425);
        Run("click Tree01Button", "frames 2");
        Click(420, 480);
        Click(440, 480);
        Run("key escape");
        Assert.Equal("Trees: 2", Text("TreesCounterLabel"));
        // Deleting building 01 drops the total from 4480 to 2880, so building 01 counts 1600 m²
        // and building 02 2880 m².
        Assert.Equal("Floor area: 4480 m²", Text("SqmCounterLabel"));

        Click(430, 420);
        Assert.Equal("Selected: BuildingPrefab01(Clone)", Text("SelectedObjectLabel"));
        Run("key delete");
        Assert.Empty(Objects("BuildingPrefab01(Clone)"));
        Assert.Equal("Floor area: 2880 m²", Text("SqmCounterLabel"));

        Click(420, 480);
        Run("key delete");
        Assert.Equal("Trees: 1", Text("TreesCounterLabel"));

        // A click on empty ground inside the zone selects the area instead of an object and shows
        // its floor area.
        Click(410, 440);
        Assert.Equal("Selected: none", Text("SelectedObjectLabel"));
        Assert.Equal("Selected area floor area: 2880 m²", Text("SelectedAreaSqmLabel"));
        // Pressing and releasing button 1 at (300, 300) clears the area selection, so the
        // following delete removes nothing.
        Run("mouse 300 300", "press 1", "release 1");
        Assert.Equal("Selected area floor area: 0 m²", Text("SelectedAreaSqmLabel"));
        Run("key delete");
        Assert.Single(Objects("ResidentialArea"));

        // Deleting the selected area also removes everything placed in it, taking both counters to
        // zero.
        Click(410, 440);
        Run("key delete");
        Assert.Empty(Objects("ResidentialArea"));
        Assert.Equal("Trees: 0", Text("TreesCounterLabel"));
        Assert.Equal("Floor area: 0 m²", Text("SqmCounterLabel"));
    }

    [Fact]
    public void FirstPersonClickPlacesTheWalkerAndEscapeLeaves()
    {
        OpenCity();
        GameObject player = Find("FirstPersonPlayer"), camera = Find("Main Camera");
        CameraController controller = Find("Planner").GetComponent<CameraController>();

        Run("click FirstPersonButton");
        Assert.True(Find("PlayerPlacer").activeSelf);
        // The click drops the player at the clicked x, hides the placer, and disables the top-down
        // controller and main camera.
        Click(300, 300);
        Run("frames 2");
        Assert.True(player.activeSelf);
        Assert.Equal(300, player.transform.position.x, 0.01f);
        Assert.False(Find("PlayerPlacer").activeSelf);
        Assert.False(controller.enabled);
        Assert.False(camera.activeSelf);

        // Escape hides the player and restores the top-down controller and camera.
        Run("key escape", "frames 2");
        Assert.False(player.activeSelf);
        Assert.True(controller.enabled);
        Assert.True(camera.activeSelf);
    }
}
