/*
 * Runs zone and path drawing through the host for three area tools, and each test class starts the
 * program with its own tool. The triangulation tool's zones become draped meshes that take only
 * matching buildings and trees, and a building touching another is blocked. The plain tool closes
 * an outline on a right click, and the Voronoi tool keeps the closed outline without a mesh. Two
 * shared procedures, one for ending drawings and one for dropping them, are run by both the
 * triangulation class and the Voronoi class.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using VirtualGreenPlanner;
using Xunit;

/// <summary>
/// Zones and placement with CreateAreaTriangulation, and the cursor marker that blocks its
/// placement next to a building.
/// </summary>
public class TriangulationToolTests : HostTest
{
    /// <summary>
    /// HostTest receives the tool's name and starts the program with that tool.
    /// </summary>
    public TriangulationToolTests() : base(nameof(CreateAreaTriangulation))
    {
    }

    [Fact]
    public void AClosedZoneIsADrapedMeshThatTakesOnlyMatchingObjects()
    {
        OpenCity();
        DrawZone("ResidentialAreaButton", ZoneToolTests.LShape);
        GameObject zone = Find("ResidentialArea");
        // The L-shaped outline from ZoneToolTests must cover 7500, within 1.
        Assert.Equal(7500, ZoneToolTests.DrapedArea(zone), 1);

        Run("click ServiceBuilding01Button", "frames 2");
        // A service building does not match the residential zone, so this click places nothing.
        Click(430, 420);
        Run("click ResidentialBuilding01Button", "frames 2");
        Click(430, 420);
        // A click at (300, 300), outside the zone, places nothing, both here and for the tree
        // below.
        Click(300, 300);
        Run("click Tree01Button", "frames 2");
        Click(480, 430);
        Click(300, 300);

        Assert.Empty(Objects("ServiceBuildingPrefab01(Clone)"));
        Assert.Same(zone.transform, Find("BuildingPrefab01(Clone)").transform.parent);
        Assert.Same(zone.transform, Find("Tree").transform.parent);
        Assert.Equal("Trees: 1", Element<Label>("TreesCounterLabel").text);
        Assert.Equal("Floor area: 1600 m²", Element<Label>("SqmCounterLabel").text);
    }

    [Fact]
    public void EnterEndsAnAreaOrAPathAndTheNextOneIsANewObject()
    {
        EnterEndsAnAreaOrAPath();
    }

    [Fact]
    public void EscapeAndBackspaceDropOnlyTheAreaOrPathBeingDrawn()
    {
        DropOnlyWhatIsBeingDrawn();
        // HostTest sends console output into log, so any exception written there fails the test.
        Assert.DoesNotContain("Exception", log.ToString());
    }

    /// <summary>
    /// Also run with CreateAreaTriangulationVoronoi, whose drawing code is the same.
    /// </summary>
    internal static void EnterEndsAnAreaOrAPath()
    {
        // A two-point residential area and a one-point green area are each ended by Return. The
        // counts show that the green button started a new object instead of adding to the
        // residential one.
        OpenCity();
        Run("click ResidentialAreaButton");
        Click(600, 600);
        Click(700, 600);
        Run("key return", "click GreenAreaButton");
        Click(200, 200);
        Run("key return");
        Assert.Single(Objects("ResidentialArea"));
        Assert.Single(Objects("GreenArea"));

        Run("click PedestrianPathButton");
        Click(300, 300);
        Click(350, 300);
        Run("key return");
        // Ending a path also hides the cursor marker.
        Assert.False(Find("CursorMarker").activeSelf);

        // Switching to the tree tool and back starts a fresh path, and the three clicks without
        // Return leave it open.
        Run("click Tree01Button", "frames 2", "click PedestrianPathButton");
        Click(300, 400);
        Click(350, 400);
        Click(400, 400);

        GameObject[] paths = Objects("PathPrefab(Clone)");
        Assert.Equal(2, paths.Length);
        // The first path has 2 points and the second has 3, each point with its own child. The
        // order is the one in which Objects finds them in the scene.
        Assert.Equal(new[] { 2, 3 }, System.Array.ConvertAll(paths, p => p.GetComponent<LineRenderer>().positionCount));
        Assert.Equal(new[] { 2, 3 }, System.Array.ConvertAll(paths, p => p.transform.childCount));
    }

    internal static void DropOnlyWhatIsBeingDrawn()
    {
        OpenCity();
        // Escape right after choosing the tool, before any click, must drop nothing and throw
        // nothing.
        Run("click ResidentialAreaButton", "mouse 700 700", "frames 2", "key escape");
        DrawZone("GreenAreaButton", (100, 100), (200, 100), (200, 200));
        // Backspace with no point placed must leave the finished green zone alone.
        Run("click ResidentialAreaButton", "key backspace");
        Run("click ResidentialAreaButton", "mouse 700 700", "frames 2", "key escape");
        Run("click PedestrianPathButton");
        Click(100, 100); // on the zone's first marker
        Click(300, 300);
        Click(350, 300);
        Click(300, 300); // snaps onto the path's second marker
        // The four points (100,100), (300,300), (350,300) and (300,300) lose the last one, leaving
        // three that end at x 350.
        Run("key backspace");
        LineRenderer path = Find("PathPrefab(Clone)").GetComponent<LineRenderer>();
        Assert.Equal(3, path.positionCount);
        Assert.Equal(350, path.GetPosition(2).x, 0.01f);

        Run("key escape", "frames 2");
        Assert.Empty(Objects("PathPrefab(Clone)"));
        // Escape dropped the whole path, while the green zone keeps its three corners plus the
        // closing point.
        Assert.Equal(4, Find("GreenArea").GetComponent<LineRenderer>().positionCount);
    }

    [Fact]
    public void TouchingABuildingBlocksPlacementAndLeavingItUnblocks()
    {
        OpenCity();
        DrawZone("ResidentialAreaButton", ZoneToolTests.LShape);
        Run("click ResidentialBuilding01Button", "frames 2");
        Click(430, 420);
        Run("frames 2");
        // (442, 420) is 12 pixels from the first building, so the marker touches it and the click
        // places nothing.
        Click(442, 420);
        Assert.True(CreateAreaTriangulation.buildingPlacementBlocked);
        Assert.Single(Objects("BuildingPrefab01(Clone)"));

        // Moving to (470, 420) and waiting two frames clears the flag, and a click there then
        // places a second building.
        Run("mouse 470 420", "frames 2");
        Assert.False(CreateAreaTriangulation.buildingPlacementBlocked);
        Run("press 0", "release 0");
        Assert.Equal(2, Objects("BuildingPrefab01(Clone)").Length);
    }
}

public class PlainAreaToolTests : HostTest
{
    public PlainAreaToolTests() : base(nameof(CreateArea))
    {
    }

    [Fact]
    public void ARightClickClosesTheOutlineIntoAMeshThatAClickSelects()
    {
        OpenCity();
        Run("click ResidentialAreaButton");
        Click(400, 400);
        Click(500, 400);
        // A right click with only two points does not close the outline, and both markers stay.
        Run("press 1", "release 1");
        Assert.Equal(2, Objects("PointPrefab(Clone)").Length);

        Click(500, 500);
        Click(400, 500);
        Run("press 1", "release 1", "frames 2");

        GameObject zone = Find("AreaPrefab(Clone)");
        LineRenderer line = zone.GetComponent<LineRenderer>();
        Assert.Empty(Objects("PointPrefab(Clone)"));
        Assert.False(line.enabled);
        // Four corners plus the first one again make 5 positions, and the 100 × 100 square gives
        // an area of 10000.
        Assert.Equal(5, line.positionCount);
        Assert.Equal(10000, ZoneToolTests.DrapedArea(zone), 1);
        Assert.Equal("Residential", zone.GetComponent<MeshRenderer>().sharedMaterial.name);

        Run("click ResidentialAreaButton");
        Click(600, 600);
        Click(700, 600);
        Click(700, 700);
        Run("press 1", "release 1", "frames 2");
        LineRenderer triangle = Objects("AreaPrefab(Clone)").Single(o => o != zone).GetComponent<LineRenderer>();

        // A click inside the square selects it and shows its outline again; the triangle keeps its
        // 3 corners plus the closing point.
        Click(450, 450);
        Assert.True(line.enabled);
        Assert.Equal(5, line.positionCount);
        Assert.Equal(4, triangle.positionCount);
        Click(300, 300);
        // A click outside both areas selects nothing and creates no third area.
        Assert.Equal(2, Objects("AreaPrefab(Clone)").Length);
    }
}

public class VoronoiToolTests : HostTest
{
    public VoronoiToolTests() : base(nameof(CreateAreaTriangulationVoronoi))
    {
    }

    [Fact]
    public void AClosedOutlineKeepsItsNamedAreaAndMarkersWithoutAMesh()
    {
        OpenCity();
        DrawZone("ServicesAreaButton", ZoneToolTests.LShape);

        GameObject zone = Find("ServicesArea");
        // The closed outline is tagged Area and loops. The first corner is repeated at position 6,
        // and the zone has seven children, one per position.
        Assert.Equal("Area", zone.tag);
        LineRenderer line = zone.GetComponent<LineRenderer>();
        Assert.True(line.loop);
        Assert.Equal(7, line.positionCount);
        Assert.Equal(line.GetPosition(0), line.GetPosition(6));
        Assert.Equal(7, zone.transform.childCount);
        Assert.Null(zone.GetComponent<MeshFilter>().sharedMesh);

        Click(300, 300);
        Run("click Tree01Button", "frames 2");
        Click(300, 300);
        // Neither the area tool nor the tree tool adds anything at (300, 300): the seven markers
        // stay and no tree appears.
        Assert.Equal(7, Objects("PointPrefab(Clone)").Length);
        Assert.Empty(Objects("Tree"));
    }

    [Fact]
    public void EnterEndsAnAreaOrAPathAndTheNextOneIsANewObject()
    {
        TriangulationToolTests.EnterEndsAnAreaOrAPath();
    }

    [Fact]
    public void EscapeAndBackspaceDropOnlyTheAreaOrPathBeingDrawn()
    {
        TriangulationToolTests.DropOnlyWhatIsBeingDrawn();
        Assert.DoesNotContain("Exception", log.ToString());
    }
}
