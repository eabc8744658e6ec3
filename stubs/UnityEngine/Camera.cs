/* Stand-in for the Unity engine: Camera (the main camera and the perspective projection onto Screen). */
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in World.cameras)
                    if (!c.destroyed && c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        // Pixels from the bottom left of the camera's part of the screen; z is the depth along the view.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float w = rect.width * Screen.width, h = rect.height * Screen.height;
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = v.x / (v.z * tan * (w / h)), y = v.y / (v.z * tan);
            return new Vector3(rect.x * Screen.width + (x + 1f) * 0.5f * w, rect.y * Screen.height + (y + 1f) * 0.5f * h, v.z);
        }
    }
}
