using UnityEngine;

namespace Game
{
    /// <summary>
    /// Where the camera sits around its target: AngleY is the pitch down and AngleX the yaw, in
    /// degrees; Distance from the target, which is looked at OffsetY above its position.
    /// </summary>
    public class CameraSetting
    {
        public float AngleX;
        public float AngleY;
        public float Distance;
        public float OffsetY;
        public GameObject Target;
    }

    /// <summary>
    /// On the main camera: places the camera from CameraSettings around its target after every
    /// frame's movement.
    /// </summary>
    public class CameraController : MonoBehaviour
    {
        public CameraSetting CameraSettings;

        private void LateUpdate()
        {
            if (CameraSettings == null || CameraSettings.Target == null)
            {
                return;
            }
            Quaternion rRotation = Quaternion.Euler(CameraSettings.AngleY, CameraSettings.AngleX, 0);
            Vector3 rLookPos = CameraSettings.Target.transform.position + Vector3.up * CameraSettings.OffsetY;
            // Backing off along the rotation's forward keeps the look point straight ahead.
            transform.position = rLookPos - (rRotation * Vector3.forward) * CameraSettings.Distance;
            transform.rotation = rRotation;
        }
    }
}
