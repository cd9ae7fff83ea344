// Stand-in for Unity's engine (UnityEngine.UI): Graphic, Image, Selectable, Button, Toggle, ToggleGroup, Slider, layouts.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        private float _fillAmount = 1f;

        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        /// <summary>Active, enabled and interactable: what Unity asks before acting on a click.</summary>
        protected bool usable => interactable && isActiveAndEnabled;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>A click (the host calls this, or PointerInput.Click on the object): onClick when usable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // Unity's Button acts only on left-button clicks. This stub ignores eventData, so any
            // click invokes onClick.
            if (usable)
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        internal static readonly List<Toggle> all = new List<Toggle>();
        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool _isOn;
        private ToggleGroup _group;

        public Toggle() => all.Add(this);

        public bool isOn { get => _isOn; set => Set(value, true); }

        /// <summary>Joining a group while on turns the group's other toggles off.</summary>
        public ToggleGroup group
        {
            get => _group;
            set
            {
                _group = value;
                if (value != null && _isOn && isActiveAndEnabled)
                {
                    value.NotifyToggleOn(this);
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>A click flips isOn when usable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // As with Button, Unity flips a toggle only on a left click, but this stub ignores
            // eventData.
            if (usable)
            {
                isOn = !isOn;
            }
        }

        private void Set(bool value, bool sendCallback)
        {
            if (_isOn == value)
            {
                return;
            }
            _isOn = value;
            if (_group != null && _group.isActiveAndEnabled && isActiveAndEnabled
                && (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff)))
            {
                _isOn = true;
                _group.NotifyToggleOn(this, sendCallback);
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(_isOn);
            }
        }
    }

    /// <summary>Its members are the active, enabled toggles whose group is this one.</summary>
    public class ToggleGroup : Behaviour
    {
        public bool allowSwitchOff;

        private List<Toggle> members
        {
            get
            {
                Toggle.all.RemoveAll(t => t == null);
                return Toggle.all.FindAll(t => t.group == this && t.gameObject != null && t.isActiveAndEnabled);
            }
        }

        public bool AnyTogglesOn() => members.Any(t => t.isOn);

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in members)
            {
                if (t == toggle)
                {
                    continue;
                }
                if (sendCallback)
                {
                    t.isOn = false;
                }
                else
                {
                    t.SetIsOnWithoutNotify(false);
                }
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue;
        public float maxValue = 1f;
        private float _value;

        /// <summary>Clamped to minValue..maxValue (0..1).</summary>
        public float value
        {
            get => _value;
            set
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (_value == value)
                {
                    return;
                }
                _value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>
    /// Unity's layout groups place their child RectTransforms. These are empty, so children keep
    /// the positions they are given.
    /// </summary>
    public abstract class LayoutGroup : Behaviour
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
    }
}
