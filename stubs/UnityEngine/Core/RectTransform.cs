// Stand-in for UnityEngine's RectTransform (Unity engine, not rebuilt): anchors, pivot, sizeDelta and
// anchoredPosition define the rect inside the parent's rect (the Screen for a rect with no RectTransform parent);
// localPosition always follows from them, so a parent's resize moves anchored children. No layout engine.
using System;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchoredPosition;
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        protected RectTransform()
        {
        }

        public Vector2 anchoredPosition
        {
            get { return m_AnchoredPosition; }
            set { m_AnchoredPosition = value; }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { m_AnchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { m_AnchorMax = value; }
        }

        // Lower-left corner relative to the lower-left anchor.
        public Vector2 offsetMin
        {
            get
            {
                return new Vector2(m_AnchoredPosition.x - m_SizeDelta.x * m_Pivot.x, m_AnchoredPosition.y - m_SizeDelta.y * m_Pivot.y);
            }
            set
            {
                Vector2 current = offsetMin;
                float dx = value.x - current.x;
                float dy = value.y - current.y;
                m_SizeDelta = new Vector2(m_SizeDelta.x - dx, m_SizeDelta.y - dy);
                m_AnchoredPosition = new Vector2(m_AnchoredPosition.x + dx * (1f - m_Pivot.x), m_AnchoredPosition.y + dy * (1f - m_Pivot.y));
            }
        }

        // Upper-right corner relative to the upper-right anchor.
        public Vector2 offsetMax
        {
            get
            {
                return new Vector2(m_AnchoredPosition.x + m_SizeDelta.x * (1f - m_Pivot.x), m_AnchoredPosition.y + m_SizeDelta.y * (1f - m_Pivot.y));
            }
            set
            {
                Vector2 current = offsetMax;
                float dx = value.x - current.x;
                float dy = value.y - current.y;
                m_SizeDelta = new Vector2(m_SizeDelta.x + dx, m_SizeDelta.y + dy);
                m_AnchoredPosition = new Vector2(m_AnchoredPosition.x + dx * m_Pivot.x, m_AnchoredPosition.y + dy * m_Pivot.y);
            }
        }

        // The rect in local space: size = sizeDelta + anchor span * parent size, placed around the pivot.
        public Rect rect
        {
            get
            {
                Rect parentRect = ParentRect();
                float w = m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * parentRect.width;
                float h = m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * parentRect.height;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        // Corners in order bottom-left, top-left, top-right, bottom-right.
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        // The parent's rect in the parent's local space; the Screen (origin at the lower-left) when the parent
        // is not a RectTransform.
        internal Rect ParentRect()
        {
            RectTransform p = m_Parent as RectTransform;
            if ((object)p != null)
            {
                return p.rect;
            }
            return new Rect(0f, 0f, Screen.width, Screen.height);
        }

        // The anchor reference point in the parent's space: the anchors interpolated by the pivot.
        Vector2 AnchorReference()
        {
            Rect parentRect = ParentRect();
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(parentRect.x + parentRect.width * ax, parentRect.y + parentRect.height * ay);
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 reference = AnchorReference();
            return new Vector3(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, m_LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 reference = AnchorReference();
            m_AnchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
            m_LocalPosition = new Vector3(value.x, value.y, value.z);
        }
    }
}
