// Stands in for the Unity engine: uGUI widgets (UnityEngine.UI) and their base UIBehaviour (UnityEngine.EventSystems). They keep state; nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public abstract class Graphic : UIBehaviour
    {
        internal Color m_Color = Color.white;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        internal string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Image : MaskableGraphic
    {
        internal Sprite m_Sprite;
        internal float m_FillAmount = 1f;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : MaskableGraphic
    {
        internal Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    public class Selectable : UIBehaviour
    {
        internal bool m_Interactable = true;
        internal Graphic m_TargetGraphic;
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Graphic targetGraphic
        {
            get { if (m_TargetGraphic == null && m_GO != null && m_GO.m_Auto) m_TargetGraphic = GetComponent<Image>(); return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }
        /// <summary>
        /// Only the flag counts in this stub; Unity also needs every enclosing CanvasGroup to allow
        /// interaction.
        /// </summary>
        public virtual bool IsInteractable() { return m_Interactable; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        internal ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
    }

    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        internal RectTransform m_Content;
        internal ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        public RectTransform content
        {
            get
            {
                // An unset content gets a new child object named Content on first read here;
                // Unity's ScrollRect returns null until content is assigned.
                if (m_Content == null && m_GO != null)
                {
                    var g = new GameObject("Content");
                    g.m_Rect = true; g.m_Auto = m_GO.m_Auto; g.m_Asset = m_GO.m_Asset;
                    Runtime.SetParent(g.m_Transform, transform, false, true);
                    m_Content = g.m_Transform;
                }
                return m_Content;
            }
            set { m_Content = value; }
        }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        internal float m_Spacing;
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        internal int m_ConstraintCount = 2;
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = value; } }
    }
}
