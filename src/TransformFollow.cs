using UnityEngine;

namespace Game
{
    /// <summary>
    /// Keeps an object on its target after every frame's movement: position plus PositionOffset,
    /// rotation, and scale as the target's lossy scale times ScaleOffset, each when switched on.
    /// </summary>
    public class TransformFollow : MonoBehaviour
    {
        public Transform Target;
        public bool IsFollowPos;
        public Vector3 PositionOffset;
        public bool IsFollowRotate;
        public bool IsFollowScale;
        public float ScaleOffset = 1.0f;

        private void LateUpdate()
        {
            if (Target == null)
            {
                return;
            }
            if (IsFollowPos)
            {
                transform.position = Target.position + PositionOffset;
            }
            if (IsFollowRotate)
            {
                transform.rotation = Target.rotation;
            }
            if (IsFollowScale)
            {
                transform.localScale = Target.lossyScale * ScaleOffset;
            }
        }
    }
}
