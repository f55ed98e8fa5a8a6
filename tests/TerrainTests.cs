/*
 * Exercises the terrain brush and the alphamap projection on the host's city terrain by
 * snapshotting heightmaps and alphamaps before and after scripted world-coordinate clicks. The
 * static helpers resolve the terrain data and brush on every access, so they always see the
 * current city's objects. The brush tests enable the tool with the p key before clicking and
 * change brush fields directly between clicks. The projection tests draw zones or change the
 * projection camera's colour, let frames run, and then inspect every texel.
 */
using System.Linq;
using UnityEngine;
using VirtualGreenPlanner;
using Xunit;

public class TerrainTests : HostTest
{
    // Heightmap samples [z, x] of the host's sloping terrain (129 samples over 1000 m), at world
    // (750, 500) and (250, 500), where the flatten test puts a peak of 0.5 and a valley of 0.1.
    private const int Row = 64, PeakX = 96, ValleyX = 32;

    private static TerrainData Data => Find("Terrain").GetComponent<Terrain>().terrainData;

    private static TerrainPaint Brush => Find("TerrainPaint").GetComponent<TerrainPaint>();

    /// <summary>
    /// Samples are indexed [z, x]; with 129 samples over 1000 m, world metre m maps to sample m *
    /// 128 / 1000, so world 500 is sample 64 and world 250 is 32.
    /// </summary>
    private static float[,] Heights() => Data.GetHeights(0, 0, Data.heightmapResolution, Data.heightmapResolution);

    private static float[,,] Alphamaps() => Data.GetAlphamaps(0, 0, Data.alphamapWidth, Data.alphamapHeight);

    /// <summary>
    /// Cast flattens both arrays in row-major order, so Zip pairs samples at the same [z, x]; exact
    /// float inequality counts any edit, however small.
    /// </summary>
    private static int Changed(float[,] before, float[,] after) => before.Cast<float>().Zip(after.Cast<float>()).Count(p => p.First != p.Second);

    private void AssertOnlyLayer(int layer)
    {
        float[,,] a = Alphamaps();
        for (int z = 0; z < a.GetLength(0); z++)
        {
            for (int x = 0; x < a.GetLength(1); x++)
            {
                for (int l = 0; l < a.GetLength(2); l++)
                {
                    // Each texel must hold weight exactly 1 on the given layer and exactly 0 on
                    // every other layer, the state a full projection is expected to leave.
                    Assert.Equal(l == layer ? 1 : 0, a[z, x, l]);
                }
            }
        }
    }

    private void SetWeight(int z, int x, int layer)
    {
        // The 1x1 block starts zeroed, so the texel becomes purely the given layer.
        float[,,] texel = new float[1, 1, Data.alphamapLayers];
        texel[0, 0, layer] = 1;
        // SetAlphamaps takes x before z, the reverse of the [z, x] read order, which is why the
        // arguments appear swapped here.
        Data.SetAlphamaps(x, z, texel);
    }

    [Fact]
    public void PThenAClickRaisesOrLowersTheGroundUnderTheCursorAndPAgainStopsIt()
    {
        OpenCity();
        float[,] start = Heights();

        // Before p enables the tool, a click must leave every sample unchanged.
        Click(250, 500);
        Assert.Equal(0, Changed(start, Heights()));

        Run("key p");
        Click(250, 500);
        float[,] raised = Heights();
        Assert.True(raised[Row, ValleyX] > start[Row, ValleyX]);
        // Samples at index 120 on either axis lie well outside the default brush around [64, 32],
        // so they must not move.
        Assert.Equal(start[Row, 120], raised[Row, 120]);
        Assert.Equal(start[120, ValleyX], raised[120, ValleyX]);

        // Changing effectType on the live brush applies from the next click, without toggling the
        // tool again.
        Brush.effectType = TerrainPaint.EffectType.lower;
        Click(250, 500);
        Assert.True(Heights()[Row, ValleyX] < raised[Row, ValleyX]);

        Run("key p");
        // The snapshot is taken after the second p, so only the following click is measured.
        float[,] off = Heights();
        Click(250, 500);
        Assert.Equal(0, Changed(off, Heights()));
    }

    [Fact]
    public void FlattenMovesTowardsFlattenHeightWithoutPassingItAndSmoothEvensPeakAndValley()
    {
        OpenCity();
        // SetHeights also takes x before z; this plants the peak at [64, 96] before the tool is
        // enabled.
        Data.SetHeights(PeakX, Row, new[,] { { 0.5f } });
        Data.SetHeights(ValleyX, Row, new[,] { { 0.1f } });
        Run("key p");
        float[,] start = Heights();

        Brush.effectType = TerrainPaint.EffectType.flatten;
        // The peak must drop while the valley stays at 0.1 to five decimal places, so flattening
        // never pushes a sample past the target.
        Click(500, 500);
        float[,] flat = Heights();
        Assert.True(flat[Row, PeakX] < start[Row, PeakX]);
        Assert.Equal(0.1f, flat[Row, ValleyX], 5);

        // With flattenHeight raised to 300 the roles reverse: the valley rises and the peak stays
        // at 0.5.
        Brush.flattenHeight = 300;
        Click(500, 500);
        Assert.True(Heights()[Row, ValleyX] > flat[Row, ValleyX]);
        Assert.Equal(0.5f, Heights()[Row, PeakX], 5);

        Brush.effectType = TerrainPaint.EffectType.smooth;
        // Smoothing is measured against the heights just before its own click, not against the
        // flattened state.
        float[,] before = Heights();
        Click(500, 500);
        Assert.True(Heights()[Row, PeakX] < before[Row, PeakX]);
        Assert.True(Heights()[Row, ValleyX] > before[Row, ValleyX]);
    }

    [Fact]
    public void TheSettersChangeTheBrushSizeStrengthShapeAndPaintLayer()
    {
        OpenCity();
        Run("key p");
        TerrainPaint brush = Brush;

        // An argument of -90 yields a footprint of exactly 10 × 10 changed samples.
        brush.SetBrushSize(-90);
        float[,] before = Heights();
        Click(500, 500);
        Assert.Equal(10 * 10, Changed(before, Heights()));
        // Records the centre rise at the brush's starting strength; at strength 1 the rise below
        // must be exactly twice this.
        float atHalf = Heights()[Row, Row] - before[Row, Row];

        // An argument of 1000 reaches 50 × 50 changed samples, and -1000 later just one, the
        // limits these asserts expect.
        brush.SetBrushSize(1000);
        before = Heights();
        Click(500, 500);
        Assert.Equal(50 * 50, Changed(before, Heights()));

        brush.SetBrushSize(-1000);
        // The read-backs show strength held between 0.01 and 1, with 0.24 rounded to 0.25.
        brush.SetBrushStrength(5);
        Assert.Equal(1, brush.strength);
        before = Heights();
        Click(500, 500);
        Assert.Equal(1, Changed(before, Heights()));
        Assert.Equal(2 * atHalf, Heights()[Row, Row] - before[Row, Row], 5);
        brush.SetBrushStrength(-5);
        Assert.Equal(0.01f, brush.strength);
        brush.SetBrushStrength(0.24f);
        Assert.Equal(0.25f, brush.strength, 5);

        Texture2D half = new Texture2D(64, 64);
        // Pixel i lies in column i % 64, so the first 32 columns of each row are white; only that
        // half may edit the ground, giving exactly 50 changed samples.
        half.SetPixels(Enumerable.Range(0, 64 * 64).Select(i => i % 64 < 32 ? Color.white : Color.black).ToArray());
        brush.brushIMG = new[] { brush.brushIMG[0], half };
        brush.SetBrushSize(9);
        brush.SetBrush(1);
        before = Heights();
        Click(500, 500);
        Assert.Equal(50, Changed(before, Heights()));

        brush.SetBrush(0);
        // Painting layer 2 must make it dominate the centre texel while the weights there still
        // sum to 1, leave texel [10, 10] on layer 0, and change no heights.
        brush.SetPaint(2);
        brush.effectType = TerrainPaint.EffectType.paint;
        before = Heights();
        Click(500, 500);
        float[,,] a = Alphamaps();
        // Half the alphamap width is the texel under world 500, the click point.
        int texel = Data.alphamapWidth / 2;
        Assert.True(a[texel, texel, 2] > 0.5f);
        Assert.Equal(1, Enumerable.Range(0, Data.alphamapLayers).Sum(l => a[texel, texel, l]), 5);
        Assert.Equal(1, a[10, 10, 0]);
        Assert.Equal(0, Changed(before, Heights()));

        // An alphamap finer than the heightmap is painted under the cursor too.
        Data.alphamapResolution = 256;
        // At resolution 256 the texel under world (500, 500) is [128, 128], so the cursor must be
        // mapped through the alphamap's size rather than the heightmap's.
        Click(500, 500);
        Assert.True(Alphamaps()[128, 128, 2] > 0.5f);
    }

    [Fact]
    public void ABrushPartlyOffTheTerrainEditsOnlyTheOnTerrainPart()
    {
        OpenCity();
        Run("key p");
        Brush.SetBrushSize(-90);
        int last = Data.heightmapResolution - 1;
        float[,] before = Heights();

        // At (999, 999) most of the brush lies off the terrain, yet the corner sample [128, 128]
        // must still rise.
        Click(999, 999);
        Assert.True(Heights()[last, last] > before[last, last]);

        Brush.effectType = TerrainPaint.EffectType.paint;
        Brush.SetPaint(3);
        // Painting at both corners covers both ends of the alphamap index range; any exception
        // logged during these clicks fails the test even when the weights look right.
        Click(1, 1);
        Assert.True(Alphamaps()[0, 0, 3] > 0.5f);
        Click(999, 999);
        Assert.True(Alphamaps()[Data.alphamapWidth - 1, Data.alphamapWidth - 1, 3] > 0.5f);
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void ClosingAZoneProjectsTheAreasOntoTheAlphamapsReplacingEarlierWeights()
    {
        OpenCity();
        // These weights lie outside both zones and must be reset to layer 0 by the projection.
        SetWeight(10, 20, 3);
        SetWeight(100, 20, 1);

        DrawZone("ResidentialAreaButton", (300, 300), (500, 300), (500, 500));
        DrawZone("ServicesAreaButton", (600, 600), (800, 600), (800, 800), (600, 800));

        // Texel [z, x] under world (x, z).
        float[,,] a = Alphamaps();
        // Integer division maps world metres to the 128-texel alphamap: Weight(450, 350, 1) reads
        // a[44, 57, 1], since 350 × 128 / 1000 = 44 and 450 × 128 / 1000 = 57.
        float Weight(int x, int z, int layer) => a[z * 128 / 1000, x * 128 / 1000, layer];
        Assert.Equal(1, Weight(450, 350, 1));
        Assert.Equal(1, Weight(700, 700, 2));
        // (350, 450) lies beyond the triangle's hypotenuse from (500, 300), outside it, so it
        // stays on layer 0.
        Assert.Equal(1, Weight(350, 450, 0));
        Assert.Equal(1, a[10, 20, 0]);
        Assert.Equal(1, a[100, 20, 0]);
        // The grand total matches one unit of weight for each of the 128 × 128 texels.
        Assert.Equal(128 * 128, a.Cast<float>().Sum());
        // The projection camera must end up disabled.
        Assert.False(Find("Terrain Camera").GetComponent<Camera>().enabled);
    }

    [Fact]
    public void TheFirstProjectionAtCityStartRepaintsTheHostsTerrain()
    {
        Run("click HelsinkiButton");
        // Only the city button is clicked here, so frames are stepped until the terrain exists;
        // the weight planted then must be wiped by the first projection within five frames.
        while (Objects("Terrain").Length == 0)
        {
            Engine.Frame();
        }
        SetWeight(5, 5, 2);

        Run("frames 5");

        AssertOnlyLayer(0);
    }

    [Fact]
    public void TheRedOfTheRenderedImageSelectsTheLayerAndStartNowProjectsAgain()
    {
        OpenCity();
        DrawZone("ResidentialAreaButton", (300, 300), (500, 300), (500, 500));
        Camera camera = Find("Terrain Camera").GetComponent<Camera>();
        TerrainAlphaMapProjector projector = Find("Planner").GetComponent<TerrainAlphaMapProjector>();

        // A background red of 48/255 must select layer 2 and full red layer 0; setting startNow
        // before each run requests a fresh projection.
        camera.backgroundColor = new Color(48 / 255f, 0, 0);
        projector.startNow = true;
        Run("frames 3");
        AssertOnlyLayer(2);

        camera.backgroundColor = new Color(1, 0, 0);
        projector.startNow = true;
        Run("frames 3");
        AssertOnlyLayer(0);
    }
}
