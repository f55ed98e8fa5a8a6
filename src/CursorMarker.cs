using UnityEngine;

namespace VirtualGreenPlanner
{
	/// <summary>
	/// Trigger callbacks fire only if this marker or the other object has a Rigidbody and at least
	/// one of the two colliders is a trigger.
	/// </summary>
	public class CursorMarker : MonoBehaviour
	{
		private bool m_Started;

		Collider[] hitColliders;

		void Start()
		{
			m_Started = true;
		}

		/// <summary>
		/// Turns one degree per frame while the key is held, so the turning speed depends on the
		/// frame rate.
		/// </summary>
		void Update()
		{
			//Rotate the marker around the up axis
			if (Input.GetKey("z"))
				transform.Rotate(-Vector3.up);

			else if (Input.GetKey("x"))
				transform.Rotate(Vector3.up);

		}

		void OnTriggerEnter(Collider other)
		{
			//When the cursor marker is placed near an existing building, we do not instantiate a new building so that the user does not accidentally place a building on top of another building. This is a way to enforce a minimum distance in order for buildings to not clip. 
			if (other.CompareTag("Building"))
			{
				CreateAreaTriangulation.buildingPlacementBlocked = true;
			}
		}

		void OnTriggerExit(Collider other)
		{
			if (other.CompareTag("Building"))
			{
				CreateAreaTriangulation.buildingPlacementBlocked = false;
			}
		}
	}
}
