// Stand-in for the Unity engine: vectors, quaternions, Mathf, Color, Bounds and Random.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>Float helpers with Unity's names.</summary>
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Clamp(float fValue, float fMin, float fMax) { return fValue < fMin ? fMin : (fValue > fMax ? fMax : fValue); }
        public static int Clamp(int nValue, int nMin, int nMax) { return nValue < nMin ? nMin : (nValue > nMax ? nMax : nValue); }
        public static float Clamp01(float fValue) { return Clamp(fValue, 0f, 1f); }
        /// <summary>
        /// a + (b - a) * t with t clamped to 0..1, as the engine computes it: at t = 1 the result
        /// can round to a float next to b.
        /// </summary>
        public static float Lerp(float fA, float fB, float fT) { return fA + (fB - fA) * Clamp01(fT); }
        public static float InverseLerp(float fA, float fB, float fValue) { return fA != fB ? Clamp01((fValue - fA) / (fB - fA)) : 0f; }
        public static float Max(float fA, float fB) { return fA > fB ? fA : fB; }
        public static int Max(int nA, int nB) { return nA > nB ? nA : nB; }
        public static float Min(float fA, float fB) { return fA < fB ? fA : fB; }
        public static int Min(int nA, int nB) { return nA < nB ? nA : nB; }
        public static float Abs(float fValue) { return Math.Abs(fValue); }
        public static int Abs(int nValue) { return Math.Abs(nValue); }
        public static float Floor(float fValue) { return (float)Math.Floor(fValue); }
        public static int FloorToInt(float fValue) { return (int)Math.Floor(fValue); }
        public static float Sqrt(float fValue) { return (float)Math.Sqrt(fValue); }
        public static float Sin(float fValue) { return (float)Math.Sin(fValue); }
        public static float Cos(float fValue) { return (float)Math.Cos(fValue); }
        public static float Atan2(float fY, float fX) { return (float)Math.Atan2(fY, fX); }
        public static bool Approximately(float fA, float fB)
        {
            return Abs(fB - fA) < Max(1e-6f * Max(Abs(fA), Abs(fB)), float.Epsilon * 8f);
        }
    }

    /// <summary>2D vector.</summary>
    public struct Vector2 : IEquatable<Vector2>
    {
        public float x;
        public float y;

        public Vector2(float fX, float fY) { x = fX; y = fY; }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }
        public static Vector2 up { get { return new Vector2(0f, 1f); } }
        public static Vector2 down { get { return new Vector2(0f, -1f); } }
        public static Vector2 left { get { return new Vector2(-1f, 0f); } }
        public static Vector2 right { get { return new Vector2(1f, 0f); } }

        public float sqrMagnitude { get { return x * x + y * y; } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
        public Vector2 normalized { get { Vector2 rV = this; rV.Normalize(); return rV; } }
        public void Normalize()
        {
            float fMag = magnitude;
            this = fMag > 1e-5f ? this / fMag : zero;
        }


        public static Vector2 operator +(Vector2 rA, Vector2 rB) { return new Vector2(rA.x + rB.x, rA.y + rB.y); }
        public static Vector2 operator -(Vector2 rA, Vector2 rB) { return new Vector2(rA.x - rB.x, rA.y - rB.y); }
        public static Vector2 operator -(Vector2 rA) { return new Vector2(-rA.x, -rA.y); }
        public static Vector2 operator *(Vector2 rA, float fD) { return new Vector2(rA.x * fD, rA.y * fD); }
        public static Vector2 operator *(float fD, Vector2 rA) { return new Vector2(rA.x * fD, rA.y * fD); }
        public static Vector2 operator /(Vector2 rA, float fD) { return new Vector2(rA.x / fD, rA.y / fD); }
        public static bool operator ==(Vector2 rA, Vector2 rB) { return (rA - rB).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector2 rA, Vector2 rB) { return !(rA == rB); }
        public static implicit operator Vector3(Vector2 rV) { return new Vector3(rV.x, rV.y, 0f); }
        public static implicit operator Vector2(Vector3 rV) { return new Vector2(rV.x, rV.y); }

        public bool Equals(Vector2 rOther) { return x.Equals(rOther.x) && y.Equals(rOther.y); }
        public override bool Equals(object rOther) { return rOther is Vector2 rV && Equals(rV); }
        public override int GetHashCode() { return HashCode.Combine(x, y); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y); }
    }

    /// <summary>3D vector (left-handed, Y up, Z forward).</summary>
    public struct Vector3 : IEquatable<Vector3>
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float fX, float fY, float fZ) { x = fX; y = fY; z = fZ; }
        public Vector3(float fX, float fY) { x = fX; y = fY; z = 0f; }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
        public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }
        public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }

        public float this[int nIndex]
        {
            get { return nIndex == 0 ? x : (nIndex == 1 ? y : (nIndex == 2 ? z : throw new IndexOutOfRangeException())); }
            set { if (nIndex == 0) x = value; else if (nIndex == 1) y = value; else if (nIndex == 2) z = value; else throw new IndexOutOfRangeException(); }
        }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public Vector3 normalized { get { return Normalize(this); } }
        public void Normalize() { this = Normalize(this); }

        public static float Magnitude(Vector3 rV) { return rV.magnitude; }
        public static Vector3 Normalize(Vector3 rV)
        {
            float fMag = rV.magnitude;
            return fMag > 1e-5f ? rV / fMag : zero;
        }
        public static float Dot(Vector3 rA, Vector3 rB) { return rA.x * rB.x + rA.y * rB.y + rA.z * rB.z; }
        public static Vector3 Cross(Vector3 rA, Vector3 rB)
        {
            return new Vector3(rA.y * rB.z - rA.z * rB.y, rA.z * rB.x - rA.x * rB.z, rA.x * rB.y - rA.y * rB.x);
        }
        public static float Distance(Vector3 rA, Vector3 rB) { return (rA - rB).magnitude; }
        public static Vector3 Scale(Vector3 rA, Vector3 rB) { return new Vector3(rA.x * rB.x, rA.y * rB.y, rA.z * rB.z); }
        public static Vector3 Lerp(Vector3 rA, Vector3 rB, float fT) { fT = Mathf.Clamp01(fT); return rA + (rB - rA) * fT; }
        /// <summary>Unsigned angle in degrees, 0..180.</summary>
        public static float Angle(Vector3 rFrom, Vector3 rTo)
        {
            float fDen = (float)Math.Sqrt(rFrom.sqrMagnitude * rTo.sqrMagnitude);
            if (fDen < 1e-15f) return 0f;
            return (float)Math.Acos(Mathf.Clamp(Dot(rFrom, rTo) / fDen, -1f, 1f)) * Mathf.Rad2Deg;
        }

        public static Vector3 operator +(Vector3 rA, Vector3 rB) { return new Vector3(rA.x + rB.x, rA.y + rB.y, rA.z + rB.z); }
        public static Vector3 operator -(Vector3 rA, Vector3 rB) { return new Vector3(rA.x - rB.x, rA.y - rB.y, rA.z - rB.z); }
        public static Vector3 operator -(Vector3 rA) { return new Vector3(-rA.x, -rA.y, -rA.z); }
        public static Vector3 operator *(Vector3 rA, float fD) { return new Vector3(rA.x * fD, rA.y * fD, rA.z * fD); }
        public static Vector3 operator *(float fD, Vector3 rA) { return new Vector3(rA.x * fD, rA.y * fD, rA.z * fD); }
        public static Vector3 operator /(Vector3 rA, float fD) { return new Vector3(rA.x / fD, rA.y / fD, rA.z / fD); }
        public static bool operator ==(Vector3 rA, Vector3 rB) { return (rA - rB).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector3 rA, Vector3 rB) { return !(rA == rB); }

        public bool Equals(Vector3 rOther) { return x.Equals(rOther.x) && y.Equals(rOther.y) && z.Equals(rOther.z); }
        public override bool Equals(object rOther) { return rOther is Vector3 rV && Equals(rV); }
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }

    /// <summary>Rotation quaternion; Euler angles in degrees applied Z, then X, then Y (Unity's order).</summary>
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float fX, float fY, float fZ, float fW) { x = fX; y = fY; z = fZ; w = fW; }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion operator *(Quaternion rA, Quaternion rB)
        {
            return new Quaternion(
                rA.w * rB.x + rA.x * rB.w + rA.y * rB.z - rA.z * rB.y,
                rA.w * rB.y + rA.y * rB.w + rA.z * rB.x - rA.x * rB.z,
                rA.w * rB.z + rA.z * rB.w + rA.x * rB.y - rA.y * rB.x,
                rA.w * rB.w - rA.x * rB.x - rA.y * rB.y - rA.z * rB.z);
        }

        public static Vector3 operator *(Quaternion rQ, Vector3 rV)
        {
            // v' = v + 2w(u x v) + 2u x (u x v), u = (x, y, z)
            Vector3 rU = new Vector3(rQ.x, rQ.y, rQ.z);
            Vector3 rT = Vector3.Cross(rU, rV) * 2f;
            return rV + rT * rQ.w + Vector3.Cross(rU, rT);
        }

        public static bool operator ==(Quaternion rA, Quaternion rB) { return Dot(rA, rB) > 0.999999f; }
        public static bool operator !=(Quaternion rA, Quaternion rB) { return !(rA == rB); }

        public static float Dot(Quaternion rA, Quaternion rB) { return rA.x * rB.x + rA.y * rB.y + rA.z * rB.z + rA.w * rB.w; }

        public static Quaternion Inverse(Quaternion rQ)
        {
            float fN = Dot(rQ, rQ);
            if (fN <= 0f) return identity;
            return new Quaternion(-rQ.x / fN, -rQ.y / fN, -rQ.z / fN, rQ.w / fN);
        }

        public Quaternion normalized
        {
            get
            {
                float fN = (float)Math.Sqrt(Dot(this, this));
                return fN < 1e-9f ? identity : new Quaternion(x / fN, y / fN, z / fN, w / fN);
            }
        }

        /// <summary>Rotation of fAngle degrees around rAxis.</summary>
        public static Quaternion AngleAxis(float fAngle, Vector3 rAxis)
        {
            Vector3 rN = rAxis.normalized;
            if (rN.sqrMagnitude == 0f) return identity;
            double dHalf = fAngle * Mathf.Deg2Rad * 0.5;
            float fS = (float)Math.Sin(dHalf);
            return new Quaternion(rN.x * fS, rN.y * fS, rN.z * fS, (float)Math.Cos(dHalf));
        }

        public static Quaternion Euler(float fX, float fY, float fZ)
        {
            return AngleAxis(fY, Vector3.up) * AngleAxis(fX, Vector3.right) * AngleAxis(fZ, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 rEuler) { return Euler(rEuler.x, rEuler.y, rEuler.z); }

        /// <summary>Euler angles in degrees, each in 0..360.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                Quaternion rQ = normalized;
                double dX = rQ.x, dY = rQ.y, dZ = rQ.z, dW = rQ.w;
                double dM12 = 2 * (dY * dZ - dW * dX);
                double dPitch, dYaw, dRoll;
                if (Math.Abs(dM12) < 0.999999)
                {
                    dPitch = Math.Asin(-dM12);
                    dYaw = Math.Atan2(2 * (dX * dZ + dW * dY), 1 - 2 * (dX * dX + dY * dY));
                    dRoll = Math.Atan2(2 * (dX * dY + dW * dZ), 1 - 2 * (dX * dX + dZ * dZ));
                }
                else
                {
                    dPitch = dM12 < 0 ? Math.PI / 2 : -Math.PI / 2;
                    dYaw = Math.Atan2(-2 * (dX * dZ - dW * dY), 1 - 2 * (dY * dY + dZ * dZ));
                    dRoll = 0;
                }
                return new Vector3(Wrap360(dPitch), Wrap360(dYaw), Wrap360(dRoll));
            }
            set { this = Euler(value); }
        }

        private static float Wrap360(double dRad)
        {
            double dDeg = dRad * 180.0 / Math.PI;
            dDeg %= 360.0;
            if (dDeg < 0) dDeg += 360.0;
            float fDeg = (float)dDeg;
            return fDeg >= 360f ? 0f : fDeg;
        }

        /// <summary>Rotation whose forward (Z) is rForward and whose up leans toward rUp.</summary>
        public static Quaternion LookRotation(Vector3 rForward, Vector3 rUp)
        {
            Vector3 rZ = rForward.normalized;
            // A zero forward vector gives identity here without any message; Unity also returns
            // identity but logs that the look rotation viewing vector is zero.
            if (rZ.sqrMagnitude == 0f) return identity;
            Vector3 rX = Vector3.Cross(rUp, rZ);
            if (rX.sqrMagnitude < 1e-12f)
            {
                // forward parallel to up: pick the shortest arc from Z
                return FromToRotation(Vector3.forward, rZ);
            }
            rX.Normalize();
            Vector3 rY = Vector3.Cross(rZ, rX);
            return FromBasis(rX, rY, rZ);
        }

        public static Quaternion LookRotation(Vector3 rForward) { return LookRotation(rForward, Vector3.up); }

        public static Quaternion FromToRotation(Vector3 rFrom, Vector3 rTo)
        {
            Vector3 rA = rFrom.normalized, rB = rTo.normalized;
            float fDot = Vector3.Dot(rA, rB);
            if (fDot < -0.999999f)
            {
                Vector3 rAxis = Vector3.Cross(Vector3.right, rA);
                if (rAxis.sqrMagnitude < 1e-6f) rAxis = Vector3.Cross(Vector3.up, rA);
                return AngleAxis(180f, rAxis);
            }
            Vector3 rC = Vector3.Cross(rA, rB);
            return new Quaternion(rC.x, rC.y, rC.z, 1f + fDot).normalized;
        }

        public static float Angle(Quaternion rA, Quaternion rB)
        {
            float fDot = Math.Min(Math.Abs(Dot(rA.normalized, rB.normalized)), 1f);
            return fDot > 0.999999f ? 0f : (float)(Math.Acos(fDot) * 2.0 * 180.0 / Math.PI);
        }

        private static Quaternion FromBasis(Vector3 rX, Vector3 rY, Vector3 rZ)
        {
            // columns of the rotation matrix are rX, rY, rZ
            double dM00 = rX.x, dM11 = rY.y, dM22 = rZ.z;
            double dTrace = dM00 + dM11 + dM22;
            Quaternion rQ;
            if (dTrace > 0)
            {
                double dS = Math.Sqrt(dTrace + 1.0) * 2;
                rQ = new Quaternion((float)((rY.z - rZ.y) / dS), (float)((rZ.x - rX.z) / dS), (float)((rX.y - rY.x) / dS), (float)(0.25 * dS));
            }
            else if (dM00 > dM11 && dM00 > dM22)
            {
                double dS = Math.Sqrt(1.0 + dM00 - dM11 - dM22) * 2;
                rQ = new Quaternion((float)(0.25 * dS), (float)((rY.x + rX.y) / dS), (float)((rZ.x + rX.z) / dS), (float)((rY.z - rZ.y) / dS));
            }
            else if (dM11 > dM22)
            {
                double dS = Math.Sqrt(1.0 + dM11 - dM00 - dM22) * 2;
                rQ = new Quaternion((float)((rY.x + rX.y) / dS), (float)(0.25 * dS), (float)((rZ.y + rY.z) / dS), (float)((rZ.x - rX.z) / dS));
            }
            else
            {
                double dS = Math.Sqrt(1.0 + dM22 - dM00 - dM11) * 2;
                rQ = new Quaternion((float)((rZ.x + rX.z) / dS), (float)((rZ.y + rY.z) / dS), (float)(0.25 * dS), (float)((rX.y - rY.x) / dS));
            }
            return rQ.normalized;
        }

        public bool Equals(Quaternion rOther) { return x.Equals(rOther.x) && y.Equals(rOther.y) && z.Equals(rOther.z) && w.Equals(rOther.w); }
        public override bool Equals(object rOther) { return rOther is Quaternion rQ && Equals(rQ); }
        public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w); }
    }

    /// <summary>RGBA colour, components 0..1.</summary>
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float fR, float fG, float fB, float fA) { r = fR; g = fG; b = fB; a = fA; }
        public Color(float fR, float fG, float fB) : this(fR, fG, fB, 1f) { }

        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
        public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
        public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
        public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }
        public static Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
        public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }

        /// <summary>
        /// Colours are compared component by component for exact equality here; Unity's Color
        /// equality operator compares them as Vector4 values within a small tolerance, so nearly
        /// equal colours count as equal there but not in this stub.
        /// </summary>
        public static bool operator ==(Color rA, Color rB) { return rA.Equals(rB); }
        public static bool operator !=(Color rA, Color rB) { return !rA.Equals(rB); }
        public bool Equals(Color rOther) { return r.Equals(rOther.r) && g.Equals(rOther.g) && b.Equals(rOther.b) && a.Equals(rOther.a); }
        public override bool Equals(object rOther) { return rOther is Color rC && Equals(rC); }
        public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    /// <summary>Axis-aligned box.</summary>
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 rCenter, Vector3 rSize) { center = rCenter; extents = rSize * 0.5f; }

        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public bool Contains(Vector3 rPoint)
        {
            Vector3 rMin = min, rMax = max;
            return rPoint.x >= rMin.x && rPoint.x <= rMax.x && rPoint.y >= rMin.y && rPoint.y <= rMax.y && rPoint.z >= rMin.z && rPoint.z <= rMax.z;
        }
        public override string ToString() { return "Center: " + center + ", Extents: " + extents; }
    }

    /// <summary>Seedable random numbers with Unity's ranges.</summary>
    public static class Random
    {
        /// <summary>
        /// The generator starts from the fixed seed 12345, so without InitState every run yields
        /// the same sequence; Unity seeds Random from a varying value at startup.
        /// </summary>
        private static System.Random mRandom = new System.Random(12345);

        public static void InitState(int nSeed) { mRandom = new System.Random(nSeed); }

        /// <summary>0..1, both ends included.</summary>
        public static float value { get { return (float)(mRandom.NextInt64(0, (1L << 24) + 1) / (double)(1 << 24)); } }

        /// <summary>nMin..nMax-1; nMin when the range is empty.</summary>
        public static int Range(int nMin, int nMax)
        {
            if (nMin == nMax) return nMin;
            if (nMin < nMax) return mRandom.Next(nMin, nMax);
            return mRandom.Next(nMax + 1, nMin + 1);
        }

        /// <summary>fMin..fMax, both ends included.</summary>
        public static float Range(float fMin, float fMax) { return fMin + (fMax - fMin) * value; }
    }
}
