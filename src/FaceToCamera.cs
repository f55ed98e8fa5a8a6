using UnityEngine;

namespace VirtualGreenPlanner
{
	public class FaceToCamera : MonoBehaviour
	{

		[SerializeField]
		private Transform cameraTransform;

		// Start is called before the first frame update
		void Start()
		{

		}

        // Update is called once per frame
        void Update()
        {
            // Forward points from the camera toward this object, along the view direction.
            transform.rotation = Quaternion.LookRotation(transform.position - cameraTransform.position);
        }
    }
}
