// Part of the plain stand-in for the Unity engine (not Unity's code).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Nothing is drawn: graphics keep what is set on them.
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        /// <summary>
        /// Imitates uGUI components as holders of settings. Values are kept and clamped where the
        /// setters say so, and changes raise the components' events. Nothing is drawn, laid out or
        /// driven by input.
        /// </summary>
        private Material _material;

        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform => transform as RectTransform;

        // The graphic's own material (a blank one until set).
        public virtual Material material
        {
            // Here each graphic creates its own blank Material on first read and keeps it. Unity
            // instead returns the shared default canvas material while none is set, and leaves the
            // field unset.
            get { return _material ?? (_material = new Material()); }
            set { _material = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    // No font here: a text has no size of its own (its preferred width and height are 0).
    public class Text : MaskableGraphic
    {
        private string _text = string.Empty;

        public string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        public int fontSize { get; set; } = 14;

        public int resizeTextMaxSize { get; set; } = 40;

        public float preferredWidth => 0f;

        public float preferredHeight => 0f;
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
            disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f)
        };
    }

    // Nothing is pressed or navigated; interactable and the selection are kept.
    public class Selectable : MonoBehaviour
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        [SerializeField]
        private Graphic m_TargetGraphic;

        public bool interactable { get; set; } = true;

        public Transition transition { get; set; } = Transition.ColorTint;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        // As in Unity, the target graphic is the object's own graphic unless another is set.
        public Image image
        {
            get
            {
                if (m_TargetGraphic == null)
                {
                    m_TargetGraphic = GetComponent<Image>();
                }
                return m_TargetGraphic as Image;
            }
            set { m_TargetGraphic = value; }
        }

        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system != null)
            {
                system.SetSelectedGameObject(gameObject);
            }
        }

        internal bool IsSelected
        {
            get
            {
                EventSystem system = EventSystem.current;
                return system != null && system.currentSelectedGameObject == gameObject;
            }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    // Setting isOn runs onValueChanged when it changes; in a group, a toggle turned on turns the others off.
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool _isOn;
        private ToggleGroup _group;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        // An enabled toggle is a member of its group.
        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                ToggleGroup old = _group;
                if (old != null)
                {
                    old.UnregisterToggle(this);
                }
                _group = value;
                if (value != null && isActiveAndEnabled)
                {
                    value.RegisterToggle(this);
                    if (value != old && _isOn)
                    {
                        value.NotifyToggleOn(this);
                    }
                }
            }
        }

        private void OnEnable()
        {
            if (_group != null)
            {
                _group.RegisterToggle(this);
                if (_isOn)
                {
                    _group.NotifyToggleOn(this);
                }
            }
        }

        private void OnDisable()
        {
            if (_group != null)
            {
                _group.UnregisterToggle(this);
            }
        }

        public bool isOn
        {
            get { return _isOn; }
            set { Set(value); }
        }

        private void Set(bool value)
        {
            if (_isOn == value)
            {
                return;
            }
            _isOn = value;
            if (_group != null && isActiveAndEnabled)
            {
                // A group that may not be all off keeps its last toggle on.
                if (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff))
                {
                    _isOn = true;
                    _group.NotifyToggleOn(this);
                }
            }
            onValueChanged.Invoke(_isOn);
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        [System.NonSerialized]
        private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
            {
                _toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            _toggles.Remove(toggle);
        }

        /// <summary>
        /// Unity checks that the toggle belongs to this group and throws an ArgumentException if it
        /// does not. This stub turns the other members off without that check.
        /// </summary>
        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle other in _toggles.ToArray())
            {
                if (other != toggle)
                {
                    other.isOn = false;
                }
            }
        }

        internal bool AnyTogglesOn()
        {
            return _toggles.Exists(t => t.isOn);
        }

        /// <summary>
        /// Returns a list taken at the time of the call. Unity returns a lazy query over the
        /// toggles, so its result reflects changes made after the call.
        /// </summary>
        public IEnumerable<Toggle> ActiveToggles()
        {
            return _toggles.FindAll(t => t.isOn);
        }
    }

    // The value stays within minValue..maxValue (whole numbers if asked); setting it runs onValueChanged when it changes.
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _minValue;
        private float _maxValue = 1f;
        private float _value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public bool wholeNumbers { get; set; }

        public float minValue
        {
            get { return _minValue; }
            set
            {
                _minValue = value;
                Set(_value);
            }
        }

        public float maxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                Set(_value);
            }
        }

        public float value
        {
            get { return _value; }
            set { Set(value); }
        }

        private void Set(float input)
        {
            float v = Mathf.Clamp(input, _minValue, _maxValue);
            if (wholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (_value == v)
            {
                return;
            }
            _value = v;
            onValueChanged.Invoke(v);
        }
    }

    // The value stays within 0..1; setting it runs onValueChanged when it changes.
    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float>
        {
        }

        private float _value;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float value
        {
            get { return _value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (_value != v)
                {
                    _value = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    // Nothing is laid out.
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    // Nothing scrolls: the positions are kept (0..1).
    public class ScrollRect : MonoBehaviour
    {
        private float _horizontalNormalizedPosition;
        private float _verticalNormalizedPosition;

        public RectTransform content { get; set; }

        public bool vertical { get; set; } = true;

        public bool inertia { get; set; } = true;

        public float horizontalNormalizedPosition
        {
            get { return _horizontalNormalizedPosition; }
            set { _horizontalNormalizedPosition = Mathf.Clamp01(value); }
        }

        public float verticalNormalizedPosition
        {
            get { return _verticalNormalizedPosition; }
            set { _verticalNormalizedPosition = Mathf.Clamp01(value); }
        }
    }

    // No keyboard here: nobody types. Setting text runs onValueChanged when it changes; the text is cut to
    // characterLimit (0: no limit). A field is focused while it is the selected object.
    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        private Text m_Placeholder;

        private string _text = string.Empty;
        private int _characterLimit;

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        // Runs when the user ends editing: nobody edits here.
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public Graphic placeholder => m_Placeholder;

        public bool isFocused => IsSelected && isActiveAndEnabled;

        public int characterLimit
        {
            get { return _characterLimit; }
            set
            {
                _characterLimit = Mathf.Max(0, value);
                text = _text;
            }
        }

        public string text
        {
            get { return _text; }
            set
            {
                string v = value ?? string.Empty;
                if (_characterLimit > 0 && v.Length > _characterLimit)
                {
                    v = v.Substring(0, _characterLimit);
                }
                if (_text == v)
                {
                    return;
                }
                _text = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    // The value indexes options; setting it runs onValueChanged when it changes.
    public class Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [System.Serializable]
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }

            public Sprite image { get; set; }
        }

        private readonly List<OptionData> _options = new List<OptionData>();
        private int _value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options => _options;

        public int value
        {
            get { return _value; }
            set
            {
                if (value == _value || _options.Count == 0)
                {
                    return;
                }
                _value = Mathf.Clamp(value, 0, _options.Count - 1);
                onValueChanged.Invoke(_value);
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            _options.AddRange(options);
        }

        // Unity leaves value as it is (it may then point past the options).
        public void ClearOptions()
        {
            _options.Clear();
        }
    }

    // Nothing is laid out: layout components keep their settings.
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        private int _constraintCount = 2;

        public Vector2 spacing { get; set; }

        public Axis startAxis { get; set; }

        public Constraint constraint { get; set; }

        public int constraintCount
        {
            get { return _constraintCount; }
            set { _constraintCount = Mathf.Max(1, value); }
        }
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredWidth { get; set; } = -1f;

        public float preferredHeight { get; set; } = -1f;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
    }

    public class Mask : MonoBehaviour
    {
    }

    // Nothing is drawn, so a pointer hits no graphic.
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
        }
    }

    // Only read by the game; the canvas is not scaled.
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

        public float matchWidthOrHeight { get; set; }
    }
}

// The Unity UI Extensions library: one file of the game names its namespace and uses none of its types.
namespace UnityEngine.UI.Extensions
{
    internal static class ExtensionsNamespace
    {
    }
}
