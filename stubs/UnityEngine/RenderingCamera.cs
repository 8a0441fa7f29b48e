// Stand-in for the Unity engine: Camera. Nothing is drawn; the projection settings are kept and the
// world/viewport/screen conversions use real pinhole and orthographic maths on the camera's transform.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public int cullingMask = -1;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;

		private float m_Aspect;
		private bool aspectSet;

		// The first enabled camera tagged MainCamera; without one, the first enabled camera.
		public static Camera main
		{
			get
			{
				Camera any = null;
				foreach (Camera camera in Object.FindObjectsOfType<Camera>())
				{
					if (!camera.enabled || !camera.gameObject.activeInHierarchy) continue;
					if (camera.gameObject.tag == "MainCamera") return camera;
					if (any == null) any = camera;
				}
				return any;
			}
		}

		// Width over height of the area drawn into, unless set.
		public float aspect
		{
			get
			{
				if (aspectSet) return m_Aspect;
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set
			{
				m_Aspect = value;
				aspectSet = true;
			}
		}

		public void ResetAspect() { aspectSet = false; }

		// The part of the screen (or target texture) this camera covers, in pixels.
		private Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}

		// Drawing is not done headless; rendering into a texture still brings it into being.
		public void Render()
		{
			if (targetTexture != null) targetTexture.Create();
		}

		// x, y in 0..1 across the view; z is the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = orthographic ? orthographicSize : local.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfWidth = halfHeight * aspect;
			return new Vector3(0.5f + 0.5f * local.x / halfWidth, 0.5f + 0.5f * local.y / halfHeight, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		// The ray from the near plane through the given pixel.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect r = pixelRect;
			float vx = r.width != 0f ? (position.x - r.x) / r.width : 0f;
			float vy = r.height != 0f ? (position.y - r.y) / r.height : 0f;
			Quaternion rotation = transform.rotation;
			if (orthographic)
			{
				Vector3 localOrigin = new Vector3((2f * vx - 1f) * orthographicSize * aspect, (2f * vy - 1f) * orthographicSize, nearClipPlane);
				return new Ray(transform.position + rotation * localOrigin, rotation * Vector3.forward);
			}
			float tanHalf = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 localDirection = new Vector3((2f * vx - 1f) * tanHalf * aspect, (2f * vy - 1f) * tanHalf, 1f);
			return new Ray(transform.position + rotation * (localDirection * nearClipPlane), rotation * localDirection);
		}
	}
}
