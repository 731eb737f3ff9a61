// Stand-in for the Unity engine: colliders, raycasts and layers.
using System;

namespace UnityEngine
{
    /// <summary>Base collider; axis-aligned, scaled by lossyScale.</summary>
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public abstract Bounds bounds { get; }

        /// <summary>Entry distance along the normalized ray, or -1 (a ray starting inside misses).</summary>
        internal abstract float Intersect(Vector3 rOrigin, Vector3 rDir, out Vector3 rNormal);
    }

    /// <summary>Sphere collider; its world radius uses the largest scale axis.</summary>
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        private float WorldRadius
        {
            get
            {
                Vector3 rS = transform.lossyScale;
                return radius * Math.Max(Math.Abs(rS.x), Math.Max(Math.Abs(rS.y), Math.Abs(rS.z)));
            }
        }

        public override Bounds bounds
        {
            get { float fD = WorldRadius * 2f; return new Bounds(transform.TransformPoint(center), new Vector3(fD, fD, fD)); }
        }

        internal override float Intersect(Vector3 rOrigin, Vector3 rDir, out Vector3 rNormal)
        {
            rNormal = Vector3.zero;
            Vector3 rCenter = transform.TransformPoint(center);
            float fR = WorldRadius;
            Vector3 rOc = rOrigin - rCenter;
            float fC = rOc.sqrMagnitude - fR * fR;
            if (fC <= 0f) return -1f;
            float fB = Vector3.Dot(rOc, rDir);
            float fDisc = fB * fB - fC;
            if (fB > 0f || fDisc < 0f) return -1f;
            float fT = -fB - (float)Math.Sqrt(fDisc);
            rNormal = (rOrigin + rDir * fT - rCenter).normalized;
            return fT;
        }
    }

    /// <summary>Box collider, axis-aligned in world space.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 rS = Vector3.Scale(size, transform.lossyScale);
                return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(rS.x), Math.Abs(rS.y), Math.Abs(rS.z)));
            }
        }

        /// <summary>
        /// Rotation is ignored because the box is tested against its axis-aligned world bounds. A
        /// Unity BoxCollider turns with its transform.
        /// </summary>
        internal override float Intersect(Vector3 rOrigin, Vector3 rDir, out Vector3 rNormal)
        {
            rNormal = Vector3.zero;
            Bounds rB = bounds;
            Vector3 rMin = rB.min, rMax = rB.max;
            if (rB.Contains(rOrigin)) return -1f;
            float fEnter = float.NegativeInfinity, fExit = float.PositiveInfinity;
            int nAxisHit = -1;
            for (int nAxis = 0; nAxis < 3; nAxis++)
            {
                float fO = rOrigin[nAxis], fD = rDir[nAxis];
                if (Math.Abs(fD) < 1e-12f)
                {
                    if (fO < rMin[nAxis] || fO > rMax[nAxis]) return -1f;
                    continue;
                }
                float fT1 = (rMin[nAxis] - fO) / fD, fT2 = (rMax[nAxis] - fO) / fD;
                if (fT1 > fT2) { float fTmp = fT1; fT1 = fT2; fT2 = fTmp; }
                if (fT1 > fEnter) { fEnter = fT1; nAxisHit = nAxis; }
                if (fT2 < fExit) fExit = fT2;
                if (fEnter > fExit) return -1f;
            }
            if (fEnter < 0f || nAxisHit < 0) return -1f;
            rNormal[nAxisHit] = rDir[nAxisHit] > 0f ? -1f : 1f;
            return fEnter;
        }
    }

    /// <summary>Result of a raycast.</summary>
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    /// <summary>Raycasts against the scene's box and sphere colliders.</summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        public static bool Raycast(Vector3 rOrigin, Vector3 rDirection, out RaycastHit rHit,
            float fMaxDistance = float.PositiveInfinity, int nLayerMask = DefaultRaycastLayers)
        {
            rHit = default(RaycastHit);
            Vector3 rDir = rDirection.normalized;
            if (rDir.sqrMagnitude == 0f) return false;
            bool bFound = false;
            foreach (GameObject rGo in Engine.SceneObjects())
            {
                if ((nLayerMask & (1 << rGo.layer)) == 0 || !rGo.activeInHierarchy) continue;
                foreach (Collider rCollider in rGo.GetComponents<Collider>())
                {
                    if (!rCollider.enabled) continue;
                    float fT = rCollider.Intersect(rOrigin, rDir, out Vector3 rNormal);
                    if (fT < 0f || fT > fMaxDistance || (bFound && fT >= rHit.distance)) continue;
                    bFound = true;
                    rHit = new RaycastHit { point = rOrigin + rDir * fT, normal = rNormal, distance = fT, collider = rCollider };
                }
            }
            return bFound;
        }
    }

    /// <summary>Layer numbers by name: Default 0, UI 5, Road 8.</summary>
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask rMask) { return rMask.value; }
        public static implicit operator LayerMask(int nValue) { return new LayerMask { value = nValue }; }

        /// <summary>
        /// The names come from a fixed table of three. Unity reads the layer names set in the
        /// project, so here any other name gives -1.
        /// </summary>
        public static int NameToLayer(string sName)
        {
            switch (sName)
            {
                case "Default": return 0;
                case "UI": return 5;
                case "Road": return 8;
                default: return -1;
            }
        }
    }
}
