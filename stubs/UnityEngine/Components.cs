// Stand-in for the Unity engine: Camera, renderers, materials, particles, animator and assets.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>Pinhole camera; Camera.main is the enabled one tagged "MainCamera".</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public static Camera main
        {
            get
            {
                foreach (GameObject rGo in Engine.SceneObjects())
                {
                    if (rGo.tag != "MainCamera" || !rGo.activeInHierarchy) continue;
                    foreach (Camera rCam in rGo.GetComponents<Camera>())
                    {
                        if (rCam.enabled) return rCam;
                    }
                }
                return null;
            }
        }

        /// <summary>Screen pixels (origin bottom-left); z is the depth along the camera's forward.</summary>
        public Vector3 WorldToScreenPoint(Vector3 rWorld)
        {
            // Always a perspective projection onto the whole screen, unlike Unity, which also
            // handles orthographic cameras and maps into the camera's viewport rect.
            Vector3 rLocal = Quaternion.Inverse(transform.rotation) * (rWorld - transform.position);
            float fFocal = Screen.height * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float fDepth = Math.Abs(rLocal.z) < 1e-6f ? 1e-6f : rLocal.z;
            return new Vector3(Screen.width * 0.5f + rLocal.x * fFocal / fDepth,
                Screen.height * 0.5f + rLocal.y * fFocal / fDepth, rLocal.z);
        }
    }

    /// <summary>Maps screen points into UI rects.</summary>
    public static class RectTransformUtility
    {
        /// <summary>Screen point minus the screen centre minus the rect's world xy.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rRect, Vector2 rScreenPoint, Camera rCamera,
            out Vector2 rLocalPoint)
        {
            // The camera argument and the rect's rotation and scale are ignored, and true is
            // always returned, unlike Unity, which projects the point through the camera onto the
            // rect's plane and returns false on a miss.
            Vector3 rPos = rRect == null ? Vector3.zero : rRect.position;
            rLocalPoint = new Vector2(rScreenPoint.x - Screen.width * 0.5f - rPos.x, rScreenPoint.y - Screen.height * 0.5f - rPos.y);
            return true;
        }
    }

    /// <summary>Material with a name and a colour.</summary>
    public class Material : Object
    {
        public Color color { get; set; } = Color.white;

        public Material() { }
        public Material(string sName) { name = sName; }
        public Material(Material rSource)
        {
            name = rSource.name;
            color = rSource.color;
        }
    }

    /// <summary>Draws with a material; reading material makes a private copy once, as Unity does
    /// (a renderer without any material gets a default one).</summary>
    public class Renderer : Component
    {
        private Material mMaterial;
        private bool mOwnsMaterial;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return mMaterial; }
            set { mMaterial = value; mOwnsMaterial = false; }
        }

        public Material material
        {
            get
            {
                if (!mOwnsMaterial || mMaterial == null)
                {
                    Material rSource = mMaterial ?? new Material("Default-Material");
                    mMaterial = new Material(rSource) { name = rSource.name + " (Instance)" };
                    mOwnsMaterial = true;
                }
                return mMaterial;
            }
            set { mMaterial = value; mOwnsMaterial = true; }
        }

        internal override void OnCloned(Component rSource) { mOwnsMaterial = false; }
    }

    /// <summary>Renderer of a static mesh.</summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Renderer of a skinned mesh.</summary>
    public class SkinnedMeshRenderer : Renderer
    {
    }

    /// <summary>Particle effect: only its play state and clock.</summary>
    public class ParticleSystem : Component
    {
        private bool mPlaying;

        public float time { get; set; }
        public bool isPlaying { get { return mPlaying; } }
        public bool isPaused { get; private set; }

        public void Play() { Play(true); }
        /// <summary>
        /// bWithChildren is ignored here, as it is in Pause and Stop, so child particle systems are
        /// not played, paused or stopped with this one, unlike Unity.
        /// </summary>
        public void Play(bool bWithChildren)
        {
            mPlaying = true;
            isPaused = false;
            Engine.AddParticle(this);
        }

        public void Pause() { Pause(true); }
        public void Pause(bool bWithChildren)
        {
            if (!mPlaying) return;
            mPlaying = false;
            isPaused = true;
        }

        public void Stop() { Stop(true); }
        public void Stop(bool bWithChildren)
        {
            mPlaying = false;
            isPaused = false;
            time = 0f;
            Engine.RemoveParticle(this);
        }

        internal override void OnCloned(Component rSource) { if (mPlaying) Engine.AddParticle(this); }
    }

    /// <summary>Animation state machine stand-in: parameters keep their values.</summary>
    public class Animator : Behaviour
    {
        private Dictionary<string, bool> mBools = new Dictionary<string, bool>();

        /// <summary>
        /// Any name is stored, unlike Unity, which warns and sets nothing when the controller has
        /// no such parameter.
        /// </summary>
        public void SetBool(string sName, bool bValue) { mBools[sName] = bValue; }
        public bool GetBool(string sName) { return mBools.TryGetValue(sName, out bool bValue) && bValue; }

        internal override void OnCloned(Component rSource) { mBools = new Dictionary<string, bool>(mBools); }
    }

    /// <summary>Raw asset: bytes and their UTF-8 text.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] mBytes;

        public TextAsset() : this(new byte[0]) { }
        public TextAsset(byte[] rBytes) { mBytes = rBytes ?? new byte[0]; }
        public TextAsset(string sText) : this(Encoding.UTF8.GetBytes(sText ?? "")) { }

        public byte[] bytes { get { return mBytes; } }
        public string text
        {
            get
            {
                bool bBom = mBytes.Length >= 3 && mBytes[0] == 0xEF && mBytes[1] == 0xBB && mBytes[2] == 0xBF;
                return bBom ? Encoding.UTF8.GetString(mBytes, 3, mBytes.Length - 3) : Encoding.UTF8.GetString(mBytes);
            }
        }
        public override string ToString() { return text; }
    }

    /// <summary>A font asset (name only).</summary>
    public class Font : Object
    {
        public Font() { }
        public Font(string sName) { name = sName; }
    }

    /// <summary>A curve key with Hermite tangents.</summary>
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float fTime, float fValue) : this(fTime, fValue, 0f, 0f) { }

        public Keyframe(float fTime, float fValue, float fInTangent, float fOutTangent)
        {
            time = fTime;
            value = fValue;
            inTangent = fInTangent;
            outTangent = fOutTangent;
        }
    }

    /// <summary>Cubic Hermite curve through its keys, clamped outside them.</summary>
    public class AnimationCurve
    {
        private Keyframe[] mKeys = new Keyframe[0];

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] rKeys) { keys = rKeys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])mKeys.Clone(); }
            set
            {
                mKeys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(mKeys, (rA, rB) => rA.time.CompareTo(rB.time));
            }
        }

        public float Evaluate(float fTime)
        {
            int nCount = mKeys.Length;
            if (nCount == 0) return 0f;
            if (fTime <= mKeys[0].time) return mKeys[0].value;
            if (fTime >= mKeys[nCount - 1].time) return mKeys[nCount - 1].value;
            int nIndex = 0;
            while (fTime >= mKeys[nIndex + 1].time) nIndex++;
            Keyframe rK0 = mKeys[nIndex], rK1 = mKeys[nIndex + 1];
            float fSpan = rK1.time - rK0.time;
            if (fTime == rK0.time || fSpan <= 0f) return rK0.value;
            if (float.IsInfinity(rK0.outTangent) || float.IsInfinity(rK1.inTangent)) return rK0.value;
            float fS = (fTime - rK0.time) / fSpan, fS2 = fS * fS, fS3 = fS2 * fS;
            return (2f * fS3 - 3f * fS2 + 1f) * rK0.value + (fS3 - 2f * fS2 + fS) * fSpan * rK0.outTangent
                + (-2f * fS3 + 3f * fS2) * rK1.value + (fS3 - fS2) * fSpan * rK1.inTangent;
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>UI label.</summary>
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
    }

    /// <summary>UI picture, named by its sprite.</summary>
    public class Image : MonoBehaviour
    {
        /// <summary>
        /// A sprite name string, where Unity's Image holds a Sprite object in its sprite property.
        /// </summary>
        public string spriteName { get; set; }
    }

    /// <summary>UI on/off switch.</summary>
    public class Toggle : MonoBehaviour
    {
        /// <summary>
        /// A plain property: setting it calls no listeners, unlike Unity's Toggle, whose isOn
        /// setter invokes onValueChanged.
        /// </summary>
        public bool isOn { get; set; }
    }
}
