using System;
using VirtualGreenPlanner;
using Xunit;

public class SunTests
{
    [Fact]
    public void EquinoxNoonAtSixtyNorthStandsThirtyDegreesHighDueSouth()
    {
        // Local solar noon at longitude 0 on the March equinox is about 12:07 UTC.
        SunPosition.CalculateSunPosition(new DateTime(2024, 3, 20, 12, 7, 0, DateTimeKind.Utc), 60, 0, out double azimuth, out double altitude);

        Assert.InRange(altitude * 180 / Math.PI, 29.5, 30.5);
        Assert.InRange(azimuth * 180 / Math.PI, 179, 181);
    }
}
