// Stand-in for Unity's UnityEngine.UI components: data holders on the UIBehaviour/Graphic/Selectable
// ladder whose events fire (Button.onClick on Invoke, Toggle and Slider onValueChanged when the value
// changes). Nothing is drawn or laid out.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Most members are plain stored values. A Toggle that turns on turns off the other on toggles
    /// of its group, taken from its group property or else from the nearest ToggleGroup among its
    /// transform parents.
    /// </summary>
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetAllDirty() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        /// <summary>
        /// Empty here; Unity's SetNativeSize resizes the RectTransform to the sprite's pixel size.
        /// </summary>
        public virtual void SetNativeSize() { }
    }

    public class RawImage : MaskableGraphic
    {
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public int resizeTextMinSize { get; set; }
        public int resizeTextMaxSize { get; set; }
        // No layout headless.
        public virtual float preferredWidth => 0f;
        public virtual float preferredHeight => 0f;
        public void FontTextureChanged() { }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        private bool on;
        public ToggleGroup group { get; set; }
        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            // Unity keeps the last on toggle of a group on when the group does not allow switching
            // off; this setter turns any toggle off.
            set
            {
                if (on == value)
                    return;
                on = value;
                if (value && (group ?? GroupAbove()) is ToggleGroup owning)
                    foreach (var other in owning.ActiveToggles().Where(t => t != this).ToArray())
                        other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }

        // A toggle with no group set belongs to the group above it, as ToggleGroup.ActiveToggles counts it.
        private ToggleGroup GroupAbove()
        {
            for (var parent = transform.parent; parent != null; parent = parent.parent)
                if (parent.gameObject.FindComponent(typeof(ToggleGroup)) is ToggleGroup found)
                    return found;
            return null;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        // The group's toggles are those under it that are set to it or, as a prefab would have set them, to no group.
        public IEnumerable<Toggle> ActiveToggles() =>
            GetComponentsInChildren<Toggle>(true).Where(t => t.isOn && (t.group == this || t.group == null));
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float current;
        public SliderEvent onValueChanged { get; } = new SliderEvent();

        // Range 0..1, the default of a slider.
        public virtual float value
        {
            get { return current; }
            set
            {
                value = Mathf.Clamp01(value);
                if (current == value)
                    return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }

        public ScrollEvent onValueChanged { get; } = new ScrollEvent();
    }

    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        private RectTransform contentRt, viewportRt;
        public ScrollRectEvent onValueChanged { get; } = new ScrollRectEvent();

        // Unset, they are the children a new scroll view has: Viewport and Viewport/Content.
        public RectTransform content
        {
            get { return contentRt ?? (contentRt = transform.Find("Viewport/Content") as RectTransform); }
            set { contentRt = value; }
        }

        public RectTransform viewport
        {
            get { return viewportRt ?? (viewportRt = transform.Find("Viewport") as RectTransform); }
            set { viewportRt = value; }
        }
    }

    public class Mask : UIBehaviour
    {
        public Graphic graphic => GetComponent<Graphic>();
        /// <summary>
        /// Returns the base material unchanged, where Unity's Mask returns a stencil material.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow
    {
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class LayoutElement : UIBehaviour
    {
        public virtual float minHeight { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
