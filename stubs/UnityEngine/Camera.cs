// Stand-in for the Unity engine: Camera. A top-down orthographic view: it looks down -y, screen x runs
// along world x and screen y along world z, centred on the camera's position.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// Half the view height in world units.
		public float orthographicSize = 10f;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.all)
				{
					if (go.isPrefab || go.tag != "MainCamera" || !go.activeInHierarchy)
						continue;
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled)
						return c;
				}
				return null;
			}
		}

		float PixelsPerUnit { get { return Screen.height / (2f * orthographicSize); } }

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float k = PixelsPerUnit;
			return new Vector3(Screen.width * 0.5f + (p.x - c.x) * k, Screen.height * 0.5f + (p.z - c.z) * k, c.y - p.y);
		}

		// The point's z is the distance below the camera.
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			Vector3 c = transform.position;
			float k = PixelsPerUnit;
			return new Vector3(c.x + (s.x - Screen.width * 0.5f) / k, c.y - s.z, c.z + (s.y - Screen.height * 0.5f) / k);
		}
	}
}
