using UnityEngine;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// The orbit camera's controller; the first-person mode switches it off and on.
    /// </summary>
    public class CameraController : MonoBehaviour
    {
    }
}
