using CGALDotNet;
using UnityEngine;

namespace VirtualGreenPlanner
{
	public class CreateTransportNetwork : MonoBehaviour
	{
		// Start is called before the first frame update
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}
	}
}
