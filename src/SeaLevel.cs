/*
 * Raises or lowers this object when the UI reports a sea level change in meters, measured from the
 * height recorded at Start.
 */
using UnityEngine;
using VirtualGreenPlanner.UI;

namespace VirtualGreenPlanner
{
    public class SeaLevel : MonoBehaviour
    {
        Vector3 startPosition;
        Vector3 floodVector;


        void Start()
        {
            UIControllerUI.changeSeaLevelDelegate += ChangeSeaLevel;
            startPosition = transform.position;
        }

        private void ChangeSeaLevel(float meters)
        {
            // x and z are set to zero; for example a start y of 5 and 2 meters give (0, 7, 0).
            floodVector = new Vector3(0, startPosition.y + meters, 0);
            transform.position = floodVector;
        }

    }
}
