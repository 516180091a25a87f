// Stand-in for the Unity engine: UnityEngine.UI widgets and graphics. They hold their values and fire
// their events when set; nothing is drawn and no layout is computed.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public RectTransform rectTransform => this.transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
    }

    public class Image : MaskableGraphic
    {
        private Sprite overrideSpriteValue;
        private float fillAmountValue = 1f;

        public Sprite sprite { get; set; }

        // Reads the sprite that is shown: the override if there is one, else the sprite.
        public Sprite overrideSprite
        {
            get { return this.overrideSpriteValue != null ? this.overrideSpriteValue : this.sprite; }
            set { this.overrideSpriteValue = value; }
        }

        public float fillAmount
        {
            get { return this.fillAmountValue; }
            set { this.fillAmountValue = Math.Clamp(value, 0f, 1f); }
        }

        public float alphaHitTestMinimumThreshold { get; set; }

        // Only affects how Unity batches drawing; nothing is drawn here.
        public void DisableSpriteOptimizations()
        {
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public bool IsInteractable() { return this.interactable; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        private bool on;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get { return this.on; }
            set
            {
                if (this.on == value) return;
                this.on = value;
                this.onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get { return this.current; }
            set
            {
                if (this.current == value) return;
                this.current = value;
                this.onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }

            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        private int current;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        // Shows the chosen option's text.
        public Text captionText { get; set; }

        // Kept within the options; fires only on a change and never while there are no options.
        public int value
        {
            get { return this.current; }
            set
            {
                if (this.options.Count == 0) return;
                int index = Math.Clamp(value, 0, this.options.Count - 1);
                if (index == this.current) return;
                this.current = index;
                this.RefreshShownValue();
                this.onValueChanged.Invoke(index);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options) this.options.Add(new OptionData(option));
            this.RefreshShownValue();
        }

        public void ClearOptions()
        {
            this.options.Clear();
            this.current = 0;
            this.RefreshShownValue();
        }

        private void RefreshShownValue()
        {
            if (this.captionText != null) this.captionText.text = this.options.Count > 0 ? this.options[this.current].text : "";
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }

        private string current = "";

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public Graphic placeholder { get; set; }
        public Text textComponent { get; set; }

        // Shows the text in the text component; the placeholder shows only while the text is empty.
        public string text
        {
            get { return this.current; }
            set
            {
                this.current = value ?? "";
                if (this.textComponent != null) this.textComponent.text = this.current;
                if (this.placeholder != null) this.placeholder.enabled = this.current.Length == 0;
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public float verticalNormalizedPosition { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public class LayoutRebuilder
    {
        // No layout is computed in the stand-in, so there is nothing to rebuild.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        // Finds the UI graphics under the pointer, topmost first. Nothing is laid out in the stand-in:
        // the pointer is over the UI only when the start points at an object of this canvas
        // (Input.PointAt), and then over that object and the graphics of its parents.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            GameObject pointed = Input.pointedUI;
            if (pointed == null || !pointed.activeInHierarchy) return;
            var hits = new List<RaycastResult>();
            for (Transform t = pointed.transform; t != null; t = t.parent)
            {
                if (t == transform)
                {
                    resultAppendList.AddRange(hits);
                    return;
                }
                if (t == pointed.transform || t.GetComponent<Graphic>() != null) hits.Add(new RaycastResult { gameObject = t.gameObject });
            }
        }
    }
}
