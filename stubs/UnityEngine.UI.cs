// Stand-in for Unity's UI (UnityEngine.UI) and TextMesh Pro (TMPro): the members the scripts call. As in Unity, a toggle,
// dropdown or slider set from a script calls its handler too; the player wires the handlers through Changed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite overrideSprite;
    }

    /// <summary>
    /// Setting text here calls no handler, unlike Unity's InputField, which raises onValueChanged.
    /// </summary>
    public class InputField : Text
    {
    }

    public class Selectable : Component
    {
        internal Action<object> Changed;
    }

    public class Button : Selectable
    {
        public Image image => GetComponent<Image>();
    }

    public class Toggle : Selectable
    {
        internal ToggleGroup Group;
        bool _isOn;

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (value == _isOn)
                {
                    return;
                }
                _isOn = value;
                foreach (var other in value && Group != null ? Group.Toggles.Where(t => t != this) : new Toggle[0])
                {
                    other.isOn = false;
                }
                Changed?.Invoke(value);
            }
        }
    }

    public class ToggleGroup : Component
    {
        internal readonly List<Toggle> Toggles = new List<Toggle>();

        public IEnumerable<Toggle> ActiveToggles() => Toggles.Where(t => t.isOn).ToList();
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
        }

        public List<OptionData> options = new List<OptionData>();
        int _value;

        public Text captionText => GetComponent<Text>();

        public int value
        {
            get => _value;
            set
            {
                value = Math.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (value == _value)
                {
                    return;
                }
                _value = value;
                RefreshShownValue();
                Changed?.Invoke(value);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue() => captionText.text = options.Count > _value ? options[_value].text : "";
    }

    public class Slider : Selectable
    {
        float _value;

        public float value
        {
            get => _value;
            set
            {
                // The value is not clamped, unlike Unity's Slider, which keeps it within its
                // minimum and maximum (0 to 1 by default).
                if (value != _value)
                {
                    _value = value;
                    Changed?.Invoke(value);
                }
            }
        }
    }
}

namespace TMPro
{
    /// <summary>
    /// In TMPro this class does not derive from UnityEngine.UI.Text; here it does, so its labels
    /// act as plain Text.
    /// </summary>
    public class TextMeshProUGUI : UnityEngine.UI.Text
    {
    }
}
