/*
 * Opening a city from the start screen must replace the start scene with the city and the UI
 * scene, and bring exactly one terrain.
 */
using UnityEngine.SceneManagement;
using Xunit;

public class StartScreenTests : HostTest
{
    [Fact]
    public void ACityButtonLoadsThatCityAndTheToolPanelAndUnloadsTheStartScreen()
    {
        Assert.True(SceneManager.GetSceneByName("Start").isLoaded);

        OpenCity("Tallinn");

        Assert.False(SceneManager.GetSceneByName("Start").isLoaded);
        Assert.True(SceneManager.GetSceneByName("UI").isLoaded);
        Assert.Equal("Tallinn", SceneManager.GetActiveScene().name);
        // New objects join the active scene, so this checks where spawned objects end up.
        Assert.Equal("Tallinn", new UnityEngine.GameObject().scene.name);
        Assert.Single(Objects("Terrain"));
    }
}
