/*
 * Drives the loaded city through the host's typed commands and checks how the scene responds. The
 * time slider turns and lights the sun for a city's place and date, and the sea-level slider sets
 * the sea's height from where it started. The print key writes one JPEG per screenshot camera, a
 * left drag pans the camera, and a sign keeps facing away from the camera. Expected sun directions
 * come from SunPosition itself, so these tests check how the scene uses its result rather than the
 * astronomy. Tests that write files run inside a throwaway current directory.
 */
using System;
using System.IO;
using System.Linq;
using BitMiracle.LibJpeg;
using Host;
using UnityEngine;
using VirtualGreenPlanner;
using Xunit;

public class CityTests : HostTest
{
    private static Sun Sun => Find("Sun").GetComponent<Sun>();

    /// <summary>
    /// The light shines away from the sun: its forward is minus the direction towards the sun.
    /// </summary>
    private static void AssertSunAt(DateTime time, float latitude, float longitude)
    {
        SunPosition.CalculateSunPosition(time, latitude, longitude, out double azimuth, out double altitude);
        // Azimuth counts from +z towards +x and altitude from the horizontal, both in radians. For
        // example, azimuth 0 and altitude 0 give (0, 0, 1), so the light must face (0, 0, -1),
        // within 1e-3.
        Vector3 towardsSun = new Vector3((float)(Math.Sin(azimuth) * Math.Cos(altitude)), (float)Math.Sin(altitude), (float)(Math.Cos(azimuth) * Math.Cos(altitude)));
        Assert.True(Vector3.Distance(-towardsSun, Sun.transform.forward) < 1e-3f, "light forward " + Sun.transform.forward + ", sun towards " + towardsSun);
    }

    private static void AssertColor(float r, float g, float b, Color color)
    {
        // Compares to three decimal places; alpha is not checked.
        Assert.Equal(r, color.r, 3);
        Assert.Equal(g, color.g, 3);
        Assert.Equal(b, color.b, 3);
    }

    private static void AssertFacesAwayFromCamera(Transform sign, Transform camera)
    {
        // A quaternion and its negation are the same rotation, so only the size of the dot product
        // counts, not its sign.
        Assert.True(Math.Abs(Quaternion.Dot(Quaternion.LookRotation(sign.position - camera.position), sign.rotation)) > 0.99999f);
    }

    private static string[] Screenshots(string directory)
    {
        // Sorted by path so the numbered files come back in the same order on every run.
        return Directory.GetFiles(Path.Combine(directory, "Screenshots"), "*.jpg").OrderBy(f => f).ToArray();
    }

    private static void InTempDirectory(Action<string> test)
    {
        string previous = Directory.GetCurrentDirectory();
        string directory = Directory.CreateTempSubdirectory().FullName;
        try
        {
            Directory.SetCurrentDirectory(directory);
            test(directory);
        }
        finally
        {
            // The old directory is made current again before the temporary one is deleted with all
            // its files.
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(directory, true);
        }
    }

    [Fact]
    public void TheTimeSliderTurnsTheSunForThePlaceAndDateLightsItByDayAndSetsTheAmbientColour()
    {
        OpenCity();
        Light light = Sun.GetComponent<Light>();
        DateTime equinox = new DateTime(2024, 3, 20, 0, 0, 0, DateTimeKind.Utc);
        Sun.SetDate(equinox);

        // At midnight UTC on the equinox the sun is below Helsinki's horizon, so the light is off,
        // casts no shadows and the sky takes the night colour.
        Run("set TimeSlider 0");
        AssertSunAt(equinox, 60.17f, 24.94f);
        Assert.Equal(0, light.intensity);
        Assert.Equal(LightShadows.None, light.shadows);
        AssertColor(0.05f, 0.05f, 0.2f, RenderSettings.ambientSkyColor);

        Run("set TimeSlider 12");
        AssertSunAt(equinox.AddHours(12), 60.17f, 24.94f);
        // A negative y means the light points downwards, so the sun stands above the horizon.
        Assert.True(Sun.transform.forward.y < 0);
        Assert.Equal(1, light.intensity);
        Assert.Equal(LightShadows.Soft, light.shadows);
        AssertColor(0.8f, 0.85f, 0.9f, RenderSettings.ambientSkyColor);
    }

    [Fact]
    public void WithoutADateTheSliderUsesTodayAndTheCitysPlaceRoundsToTheHourAndCarries24Over()
    {
        OpenCity("Tallinn");

        // 15.6 rounds to hour 16. The ambient colour is two thirds of the way from the night
        // colour to the day colour; for example red is 0.05 + 2/3 × (0.8 − 0.05) = 0.55.
        Run("set TimeSlider 15.6");
        AssertSunAt(DateTime.Today.AddHours(16), 59.44f, 24.75f);
        AssertColor(0.55f, 0.5833f, 0.6667f, RenderSettings.ambientSkyColor);

        // Hour 24 becomes midnight of the next day and gives the night colour again.
        Run("set TimeSlider 24");
        AssertSunAt(DateTime.Today.AddDays(1), 59.44f, 24.75f);
        AssertColor(0.05f, 0.05f, 0.2f, RenderSettings.ambientSkyColor);
    }

    [Fact]
    public void TheSeaLevelSliderSetsTheSeaHeightInMetresFromTheStartNotAddingUp()
    {
        OpenCity();
        Transform sea = Find("Sea").transform;

        Run("set SeaLevelSlider 2");
        Assert.Equal(new Vector3(0, 2, 0), sea.position);

        // Setting 3 after 2 gives 3, not 5, because each value counts from the starting height.
        Run("set SeaLevelSlider 3");
        Assert.Equal(new Vector3(0, 3, 0), sea.position);
    }

    [Fact]
    public void TheSeaHeightCountsFromWhereItStartedAndXAndZGoToZero()
    {
        OpenCity();
        GameObject sea = UnityEngine.Object.Instantiate(Find("Sea"));
        sea.transform.position = new Vector3(100, 4, 50);
        // One frame lets the copy take height 4 as its start. The later move to y 9 leaves that
        // start unchanged, so level 3 gives 4 + 3 = 7.
        Run("frames 1");
        sea.transform.position = new Vector3(30, 9, 20);

        Run("set SeaLevelSlider 3");

        Assert.Equal(new Vector3(0, 7, 0), sea.transform.position);
    }

    [Fact]
    public void PrintWritesAJpegFromTheScreenshotCameraAndSwitchesTheCameraOffAgain()
    {
        InTempDirectory(directory =>
        {
            OpenCity();
            Assert.False(Directory.Exists("Screenshots"));

            Run("key print");

            byte[] jpeg = File.ReadAllBytes(Assert.Single(Screenshots(directory)));
            // Every JPEG begins with the start-of-image marker FF D8.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
            Assert.False(Find("Screenshot Camera").activeSelf);
        });
    }

    [Fact]
    public void EachScreenshotCameraGetsItsOwnNumberedFileOfWhatItRendered()
    {
        InTempDirectory(directory =>
        {
            OpenCity();
            Camera first = Find("Screenshot Camera").GetComponent<Camera>();
            Camera second = UnityEngine.Object.Instantiate(first.gameObject).GetComponent<Camera>();
            // Gives the copy a 1920 × 1080 target with a 24-bit depth buffer of its own.
            second.targetTexture = new RenderTexture(1920, 1080, 24);
            // With no layer to draw, each image is its camera's background.
            first.cullingMask = second.cullingMask = 0;
            first.backgroundColor = Color.red;
            second.backgroundColor = Color.blue;
            // Sets the Screenshot component's screenshotCameras field to both cameras; their order
            // here gives the numbers 0 and 1.
            Scenes.Set(Find("Screenshot").GetComponent<Screenshot>(), "screenshotCameras", new[] { first, second });

            Run("key print");

            string[] files = Screenshots(directory);
            Assert.Equal(new[] { "Screenshot0", "Screenshot1" }, files.Select(f => Path.GetFileName(f).Split(' ')[0]));
            foreach ((string file, Color color) in files.Zip(new[] { Color.red, Color.blue }))
            {
                using (JpegImage image = new JpegImage(new MemoryStream(File.ReadAllBytes(file))))
                {
                    // Reads the three RGB bytes of the middle pixel: row Height / 2, at byte
                    // offset Width / 2 × 3.
                    byte[] pixel = image.GetRow(image.Height / 2).ToBytes().Skip(image.Width / 2 * 3).Take(3).ToArray();
                    // Rounding each byte over 255 to 0 or 1 absorbs JPEG compression error, so red
                    // must come out as (1, 0, 0).
                    Assert.Equal(new[] { color.r, color.g, color.b }, pixel.Select(p => (float)Math.Round(p / 255f)));
                }
            }
            Assert.False(first.gameObject.activeSelf);
            Assert.False(second.gameObject.activeSelf);
        });
    }

    [Fact]
    public void ALeftDragPansTheCameraAtTheSpeedSetByOkButNotWhileTheSettingsMenuIsOpen()
    {
        OpenCity();
        Transform camera = Find("Main Camera").transform;
        string[] drag = { "mouse 500 500", "press 0", "mouse 400 500", "release 0" };

        Run("click SettingsButton", "set MousePanSpeedSlider 3");
        // While the settings menu is open, the drag leaves the camera where it is.
        Run(drag);
        Assert.Equal(new Vector3(500, 300, 500), camera.position);

        Run("click SettingsOkButton");
        Run(drag);
        // After OK the speed of 3 applies: a 100-pixel drag to the left moves the camera 300 to
        // the right, from x 500 to 800.
        Assert.Equal(new Vector3(800, 300, 500), camera.position);

        Run("click ResidentialAreaButton");
        Click(300, 300);
        Vector3 point = Find("PointPrefab(Clone)").transform.position;
        // The pan shifts the screen-to-world mapping by the same 300, so screen x 300 now lands at
        // world x 600.
        Assert.Equal((600, 300), (Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.z)));
    }

    [Fact]
    public void TheSignFacesAlongTheViewFromTheCameraAndFollowsWhenMoved()
    {
        OpenCity();
        Transform sign = Find("Sign").transform;
        Transform camera = Find("Main Camera").transform;
        AssertFacesAwayFromCamera(sign, camera);

        sign.position = new Vector3(100, 10, 900);
        camera.position = new Vector3(400, 200, 300);
        Run("frames 1");

        AssertFacesAwayFromCamera(sign, camera);
        // The sign's forward must match the unit vector from the camera to the sign.
        Assert.True(Vector3.Distance((sign.position - camera.position).normalized, sign.forward) < 1e-4f);
    }
}
