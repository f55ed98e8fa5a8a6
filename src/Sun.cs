/*
 * Drives a directional light as the sun for a chosen date, time and location. Awake sets noon of
 * today and Start subscribes SetHour to the UI's time delegate; each hour change rebuilds time
 * through SetTime and OnValidate, then SetPosition feeds it to SunPosition, turns the light,
 * toggles intensity and shadows and re-renders the reflection probe. SetLocation, SetUpdateSteps
 * and SetTimeSpeed only store values, so the light moves only on the next SetHour.
 */
using System;
using UnityEngine;
using VirtualGreenPlanner.UI;

namespace VirtualGreenPlanner
{
    [RequireComponent(typeof(Light))]
    public class Sun : MonoBehaviour
    {
        [SerializeField] float timeSpeed = 1;
        [SerializeField] int frameSteps = 1;

        [SerializeField] float longitude;
        [SerializeField] float latitude;

        [SerializeField, Range(0, 24)] int hour;
        [SerializeField, Range(0, 60)] int minutes;

        DateTime time;

        Light light;
        int frameStep;

        [SerializeField] DateTime date;
        [SerializeField] float sunRotationX;

        Vector3 angles;

        [SerializeField] ReflectionProbe reflectionProbe;

        [SerializeField] Color ambientColor;
        [SerializeField] Gradient ambientColorGradient;

        public void SetTime(int hour, int minutes)
        {
            this.hour = hour;
            this.minutes = minutes;
            // Calling OnValidate rebuilds time; setting hour and minutes alone would leave the sun
            // position using the old time.
            OnValidate();
        }

        public void SetLocation(float longitude, float latitude)
        {
            this.longitude = longitude;
            this.latitude = latitude;
        }

        public void SetDate(DateTime dateTime)
        {
            hour = dateTime.Hour;
            minutes = dateTime.Minute;
            date = dateTime.Date;
            OnValidate();
        }

        public void SetUpdateSteps(int i)
        {
            frameSteps = i;
        }

        public void SetTimeSpeed(float speed)
        {
            timeSpeed = speed;
        }

        void Awake()
        {
            light = GetComponent<Light>();

            time = DateTime.Now;
            hour = 12;
            minutes = 0;

            // Starting from DateTime.Now.Date keeps a Local kind, so ToUniversalTime in
            // CalculateSunPosition shifts it by the machine's time zone.
            date = time.Date;
        }

        void Start()
        {
            UIControllerUI.changeTimeDelegate += SetHour;
        }

        /// <summary>
        /// Unity also calls this when a field changes in the Inspector, keeping time in step with
        /// edited hour and minutes.
        /// </summary>
        void OnValidate()
        {
            time = date + new TimeSpan(hour, minutes, 0);
        }

        void Update()
        {
        }

        void SetHour(int timeHour)
        {
            hour = timeHour;
            SetTime(hour, minutes);
            SetPosition();

            // The gradient is sampled across the day, for example hour 6 reads it at 0.25 and hour
            // 12 at 0.5.
            ambientColor = ambientColorGradient.Evaluate(timeHour / 24f);
            RenderSettings.ambientSkyColor = ambientColor;
        }

        void SetPosition()
        {
            SunPosition.CalculateSunPosition(time, latitude, longitude, out double azimuth, out double altitude);

            angles.x = (float)altitude * Mathf.Rad2Deg;
            // Azimuth is turned from radians to degrees and offset by half a turn, so an azimuth
            // of 180 degrees gives a yaw of 0 and 90 gives -90.
            angles.y = (float)azimuth * Mathf.Rad2Deg - 180;

            transform.localRotation = Quaternion.Euler(angles);

            // eulerAngles reports x from 0 to 360, so an altitude of 10 degrees reads back as 10
            // and one of -10 degrees as 350.
            sunRotationX = light.transform.rotation.eulerAngles.x;

            // Only pitches strictly between 0 and 300 count as daylight, so 350 turns the light
            // off and exactly 0 does too.
            if ((sunRotationX > 0) && (sunRotationX < 300))
            {
                light.intensity = 1;
                light.shadows = LightShadows.Soft;
            }
            else
            {
                light.intensity = 0;
                light.shadows = LightShadows.None;
            }

            // The probe is re-rendered after each move so reflections follow the new lighting.
            reflectionProbe.RenderProbe();
        }
    }

    /// <summary>
    /// Static helper turning a time plus latitude and longitude in degrees into solar azimuth and
    /// altitude in radians.
    /// </summary>
    public static class SunPosition
    {
        private const double Deg2Rad = Math.PI / 180;
        private const double Rad2Deg = 180 / Math.PI;

        /// <summary>
        /// Calculate the sun's position based on a given date and latitude, longitude
        /// on earth.
        /// </summary>
        /// <param name="dateTime">Date and time for solar position</param>
        /// <param name="latitude">Latitude in degrees</param>
        /// <param name="longitude">Longitude in degrees</param>
        /// <param name="outAzimuth">Sun's azimuth in radians</param>
        /// <param name="outAltitude">Sun's altitude in radians</param>
        public static void CalculateSunPosition(DateTime dateTime, double latitude, double longitude, out double outAzimuth, out double outAltitude)
        {
            // Convert to UTC
            dateTime = dateTime.ToUniversalTime();

            // Number of days from J2000.0.
            double julianDate = 367 * dateTime.Year -
                (int)((7.0 / 4.0) * (dateTime.Year + (int)((dateTime.Month + 9) / 12.0))) +
                (int)(275.0 * dateTime.Month / 9.0) +
                dateTime.Day - 730531.5;

            double julianCenturies = julianDate / 36525.0;

            // Sidereal Time
            double siderealTimeHours = 6.6974 + 2400.0513 * julianCenturies + 1.0027379092558308 * (dateTime.TimeOfDay.TotalHours);

            // Hours times 15 gives degrees, and adding the longitude moves the sidereal angle from
            // Greenwich to the given place, east counted positive.
            double siderealTimeUT = siderealTimeHours * 15 + longitude;

            // Refine to number of days (fractional) to specific time.
            julianDate = (julianDate + dateTime.TimeOfDay.TotalHours / 24.0) / 36525.0;

            // Solar Coordinates
            double meanLongitude = CorrectAngle(Deg2Rad * (280.466 + 36000.77 * julianDate));

            double meanAnomaly = CorrectAngle(Deg2Rad * (357.529 + 35999.05 * julianDate));

            double equationOfCenter = Deg2Rad * ((1.915 - 0.005 * julianDate) * Math.Sin(meanAnomaly) + 0.02 * Math.Sin(2 * meanAnomaly));

            double eclipticLongitude = CorrectAngle(meanLongitude + equationOfCenter);

            double obliquity = (23.439 - 0.013 * julianDate) * Deg2Rad;

            // Right Ascension
            double rightAscension = Math.Atan2(Math.Cos(obliquity) * Math.Sin(eclipticLongitude), Math.Cos(eclipticLongitude));

            // Declination is the sun's angle north or south of the celestial equator, kept between
            // -pi/2 and pi/2 by Asin.
            double declination = Math.Asin(Math.Sin(eclipticLongitude) * Math.Sin(obliquity));

            // Horizontal Coordinates
            double hourAngle = CorrectAngle((siderealTimeUT * Deg2Rad)) - rightAscension;

            // rightAscension lies in -pi..pi and the corrected sidereal angle in 0..2pi, so the
            // difference can exceed pi; one turn is removed, for example 3pi/2 becomes -pi/2.
            if (hourAngle > Math.PI)
            {
                hourAngle -= 2 * Math.PI;
            }

            // Spherical relation sin(alt) = sin(lat)sin(dec) + cos(lat)cos(dec)cos(H); Asin keeps
            // altitude within -pi/2 to pi/2.
            double altitude = Math.Asin(Math.Sin(latitude * Deg2Rad) * Math.Sin(declination) +
                Math.Cos(latitude * Deg2Rad) * Math.Cos(declination) * Math.Cos(hourAngle));

            // Nominator and denominator for calculating Azimuth
            // angle. Needed to test which quadrant the angle is in.
            double aziNom = -Math.Sin(hourAngle);
            double aziDenom =
                Math.Tan(declination) * Math.Cos(latitude * Deg2Rad) -
                Math.Sin(latitude * Deg2Rad) * Math.Cos(hourAngle);

            // Atan only returns -pi/2..pi/2, so the signs tested below pick the quadrant; nom -0.5
            // and denom 0.5 give -pi/4, and adding 2pi yields 7pi/4.
            double azimuth = Math.Atan(aziNom / aziDenom);

            if (aziDenom < 0) // In 2nd or 3rd quadrant
            {
                azimuth += Math.PI;
            }
            else if (aziNom < 0) // In 4th quadrant
            {
                azimuth += 2 * Math.PI;
            }

            outAltitude = altitude;
            outAzimuth = azimuth;
        }

        /// <summary>
        /// Keep angle between 0 and 2PI
        /// </summary>
        /// <param name="angleInRadians">Angle to correct</param>
        /// <returns></returns>
        private static double CorrectAngle(double angleInRadians)
        {
            // A negative angle is wrapped from the top, for example -pi/2 gives 2pi - pi/2 =
            // 3pi/2.
            if (angleInRadians < 0)
            {
                return 2 * Math.PI - (Math.Abs(angleInRadians) % (2 * Math.PI));
            }
            else if (angleInRadians > 2 * Math.PI)
            {
                // An angle above one turn keeps its remainder, for example 5pi/2 gives pi/2;
                // exactly 2pi is returned unchanged.
                return angleInRadians % (2 * Math.PI);
            }

            return angleInRadians;
        }
    }
}
