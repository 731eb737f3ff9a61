// Stand-in for the Unity engine: Transform hierarchy (local/world pose) and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Position, rotation and scale of a GameObject, relative to its parent.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform mParent;
        internal List<Transform> mChildren = new List<Transform>();
        private Vector3 mLocalPosition = Vector3.zero;
        private Quaternion mLocalRotation = Quaternion.identity;
        private Vector3 mLocalScale = Vector3.one;
        private Vector3 mEulerHint;
        private Quaternion mEulerHintRotation;
        private bool mHasEulerHint;

        internal Transform() { }

        public Transform parent
        {
            get { return mParent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform rT = this;
                while (rT.mParent != null) rT = rT.mParent;
                return rT;
            }
        }

        public int childCount { get { return mChildren.Count; } }

        public Transform GetChild(int nIndex)
        {
            if (nIndex < 0 || nIndex >= mChildren.Count) throw new UnityException("Transform child out of bounds");
            return mChildren[nIndex];
        }

        public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }

        /// <summary>Direct-child path such as "a/b/c"; null when a step is missing.</summary>
        public Transform Find(string sPath)
        {
            if (sPath == null) return null;
            Transform rCurrent = this;
            foreach (string sPart in sPath.Split('/'))
            {
                if (sPart.Length == 0) continue;
                Transform rNext = null;
                foreach (Transform rChild in rCurrent.mChildren)
                {
                    if (rChild.mGameObject.name == sPart) { rNext = rChild; break; }
                }
                if (rNext == null) return null;
                rCurrent = rNext;
            }
            return rCurrent;
        }

        public bool IsChildOf(Transform rOther)
        {
            for (Transform rT = this; rT != null; rT = rT.mParent)
            {
                if (ReferenceEquals(rT, rOther)) return true;
            }
            return false;
        }

        public void SetParent(Transform rParent) { SetParent(rParent, true); }

        public void SetParent(Transform rParent, bool bWorldPositionStays)
        {
            if ((object)rParent != null && rParent.mDestroyed) rParent = null;
            if (ReferenceEquals(rParent, mParent)) return;
            if (rParent != null && rParent.IsChildOf(this))
            {
                Debug.LogError("SetParent: a transform cannot become a child of its own descendant.");
                return;
            }
            Vector3 rPos = position;
            Quaternion rRot = rotation;
            Vector3 rScale = lossyScale;
            if (mParent != null) mParent.mChildren.Remove(this);
            mParent = rParent;
            if (rParent != null) rParent.mChildren.Add(this);
            if (bWorldPositionStays)
            {
                position = rPos;
                rotation = rRot;
                Vector3 rParentScale = rParent == null ? Vector3.one : rParent.lossyScale;
                localScale = new Vector3(Div(rScale.x, rParentScale.x), Div(rScale.y, rParentScale.y), Div(rScale.z, rParentScale.z));
            }
            if (mGameObject != null && mGameObject.activeInHierarchy) Engine.AwakeTree(mGameObject);
        }

        private static float Div(float fA, float fB) { return fB == 0f ? 0f : fA / fB; }

        public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }

        public Quaternion localRotation
        {
            get { return mLocalRotation; }
            set { mLocalRotation = value.normalized; mHasEulerHint = false; }
        }

        public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }

        public Vector3 localEulerAngles
        {
            get
            {
                if (mHasEulerHint && mEulerHintRotation.Equals(mLocalRotation)) return mEulerHint;
                return mLocalRotation.eulerAngles;
            }
            set
            {
                mLocalRotation = Quaternion.Euler(value);
                mEulerHint = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
                mEulerHintRotation = mLocalRotation;
                mHasEulerHint = true;
            }
        }

        private static float Wrap(float fDeg)
        {
            float fR = fDeg % 360f;
            if (fR < 0f) fR += 360f;
            return fR >= 360f ? 0f : fR;
        }

        public Vector3 position
        {
            get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
            set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
            set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return mParent == null ? localEulerAngles : rotation.eulerAngles; }
            set
            {
                if (mParent == null) localEulerAngles = value;
                else rotation = Quaternion.Euler(value);
            }
        }

        public Vector3 lossyScale
        {
            // Multiplies scales component by component and ignores rotation between levels, unlike
            // Unity's lossyScale.
            get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 TransformPoint(Vector3 rPoint)
        {
            Vector3 rLocal = mLocalRotation * Vector3.Scale(mLocalScale, rPoint) + mLocalPosition;
            return mParent == null ? rLocal : mParent.TransformPoint(rLocal);
        }

        public Vector3 InverseTransformPoint(Vector3 rPoint)
        {
            Vector3 rInParent = mParent == null ? rPoint : mParent.InverseTransformPoint(rPoint);
            Vector3 rV = Quaternion.Inverse(mLocalRotation) * (rInParent - mLocalPosition);
            return new Vector3(Div(rV.x, mLocalScale.x), Div(rV.y, mLocalScale.y), Div(rV.z, mLocalScale.z));
        }

        public Vector3 TransformDirection(Vector3 rDirection) { return rotation * rDirection; }
        public Vector3 InverseTransformDirection(Vector3 rDirection) { return Quaternion.Inverse(rotation) * rDirection; }

        internal virtual void CopyPose(Transform rSource)
        {
            mLocalPosition = rSource.mLocalPosition;
            mLocalRotation = rSource.mLocalRotation;
            mLocalScale = rSource.mLocalScale;
            mEulerHint = rSource.mEulerHint;
            mEulerHintRotation = rSource.mEulerHintRotation;
            mHasEulerHint = rSource.mHasEulerHint;
        }

        /// <summary>Swaps this transform for rNew (Transform to RectTransform), keeping pose, parent and children.</summary>
        internal void ReplaceWith(Transform rNew)
        {
            GameObject rGo = mGameObject;
            rNew.mGameObject = rGo;
            rNew.CopyPose(this);
            rNew.mParent = mParent;
            rNew.mChildren = mChildren;
            foreach (Transform rChild in mChildren) rChild.mParent = rNew;
            if (mParent != null) mParent.mChildren[mParent.mChildren.IndexOf(this)] = rNew;
            rGo.mComponents[rGo.mComponents.IndexOf(this)] = rNew;
            rGo.mTransform = rNew;
            mChildren = new List<Transform>();
            mParent = null;
            mDestroyed = true;
        }
    }

    /// <summary>UI transform: anchoredPosition is the local xy, sizeDelta the rect size.</summary>
    public class RectTransform : Transform
    {
        private Vector2 mSizeDelta = new Vector2(100f, 100f);

        public Vector2 sizeDelta { get { return mSizeDelta; } set { mSizeDelta = value; } }

        public Vector2 anchoredPosition
        {
            // Plain local x and y, with anchors and pivot ignored, unlike Unity, where
            // anchoredPosition is measured from the anchors.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        internal override void CopyPose(Transform rSource)
        {
            base.CopyPose(rSource);
            if (rSource is RectTransform rRect) mSizeDelta = rRect.mSizeDelta;
        }
    }

    /// <summary>Engine error raised for misuse (e.g. child index out of range).</summary>
    public class UnityException : Exception
    {
        public UnityException(string sMessage) : base(sMessage) { }
    }
}
