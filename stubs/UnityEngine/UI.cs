// Stand-in for the Unity UI module (UnityEngine.UI), its event system (UnityEngine.EventSystems) and UnityEngine.Events.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract partial class UnityEventBase
    {
        internal readonly List<Delegate> calls = new List<Delegate>();
        public void RemoveAllListeners() => calls.Clear();
        public int GetListenerCount() => calls.Count;
        // A new event of the same type with the same listeners (what Instantiate gives a clone).
        internal UnityEventBase Copy()
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.calls.AddRange(calls);
            return copy;
        }
    }

    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
    }

    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public partial interface IEventSystemHandler { }
    public partial interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public partial interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public partial interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public partial interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public partial interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public partial class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public partial class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }
        /// <summary>
        /// The eventSystem argument is ignored in this stub, unlike Unity, which keeps it in the
        /// event data.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
    }
}

namespace UnityEngine.UI
{
    public partial class Graphic : MonoBehaviour
    {
        private Color colorValue = Color.white;
        public virtual Color color { get => colorValue; set => colorValue = value; }
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
        // The geometry from the last canvas rebuild (Canvas.ForceUpdateCanvases or the end of a frame).
        public VertexHelper populatedMesh { get; private set; }

        internal void RebuildMesh()
        {
            var mesh = new VertexHelper();
            OnPopulateMesh(mesh);
            populatedMesh = mesh;
        }

        // A quad over the rect in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = rectTransform.rect;
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public partial class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        /// <summary>
        /// Image in this stub keeps Graphic's plain quad whatever its sprite, type, preserveAspect
        /// or pixelsPerUnitMultiplier, unlike Unity, whose Image builds its mesh from the sprite
        /// and these settings.
        /// </summary>
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }

    public partial struct UIVertex
    {
        public Vector3 position;
        public Color color;
        public Vector2 uv0;
    }

    // The vertices and triangles a Graphic builds in OnPopulateMesh.
    public partial class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();
        public int currentVertCount => vertices.Count;
        public int currentIndexCount => indices.Count;
        public void Clear() { vertices.Clear(); indices.Clear(); }
        public void AddVert(Vector3 position, Color color, Vector2 uv0) => vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = vertices[i];
        // One vertex per triangle corner, in triangle order.
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var index in indices) stream.Add(vertices[index]);
        }
    }

    public partial struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(.96f, .96f, .96f), pressedColor = new Color(.78f, .78f, .78f),
            selectedColor = new Color(.96f, .96f, .96f), disabledColor = new Color(.78f, .78f, .78f, .5f), colorMultiplier = 1f, fadeDuration = .1f
        };
    }

    public partial class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        /// <summary>
        /// Setting interactable here tints nothing, unlike Unity, where Selectable moves
        /// targetGraphic to the disabled or normal colour of colors.
        /// </summary>
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Transition transition { get; set; } = Transition.ColorTint;
        /// <summary>
        /// Only the interactable flag is read here, unlike Unity, which also gives false when an
        /// enclosing CanvasGroup disallows interaction.
        /// </summary>
        public bool IsInteractable() => interactable;
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        public partial class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public partial class Toggle : Selectable, IPointerClickHandler
    {
        public enum ToggleTransition { None, Fade }
        public partial class ToggleEvent : UnityEvent<bool> { }
        private bool isOnValue = true;
        public ToggleTransition toggleTransition { get; set; } = ToggleTransition.Fade;
        public Graphic graphic { get; set; }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn
        {
            get => isOnValue;
            // The setter leaves graphic as it is, unlike Unity, where Toggle shows or fades its
            // graphic with the new state.
            set { if (isOnValue == value) return; isOnValue = value; onValueChanged.Invoke(value); }
        }
        public void SetIsOnWithoutNotify(bool value) => isOnValue = value;
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable()) isOn = !isOn;
        }
    }

    public partial class Slider : Selectable
    {
        public partial class SliderEvent : UnityEvent<float> { }
        private float valueField, minValueField, maxValueField = 1f;
        private bool wholeNumbersField;
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>
        /// Set returns early when the clamped value is unchanged, so changing minValue, maxValue or
        /// wholeNumbers can leave fillRect and handleRect unmoved, unlike Unity, which refreshes
        /// the visuals anyway.
        /// </summary>
        public float minValue { get => minValueField; set { minValueField = value; Set(valueField, true); } }
        public float maxValue { get => maxValueField; set { maxValueField = value; Set(valueField, true); } }
        public bool wholeNumbers { get => wholeNumbersField; set { wholeNumbersField = value; Set(valueField, true); } }
        public float value { get => wholeNumbersField ? Mathf.Round(valueField) : valueField; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(minValueField, maxValueField) ? 0f : Mathf.InverseLerp(minValueField, maxValueField, value);
            set => this.value = minValueField + (maxValueField - minValueField) * value;
        }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            var next = Mathf.Clamp(input, Math.Min(minValueField, maxValueField), Math.Max(minValueField, maxValueField));
            if (wholeNumbersField) next = Mathf.Round(next);
            if (next == valueField) return;
            valueField = next;
            UpdateVisuals();
            if (notify) onValueChanged.Invoke(next);
        }

        // The fill spans up to the value and the handle sits at it, left to right.
        private void UpdateVisuals()
        {
            var n = normalizedValue;
            if (fillRect != null) fillRect.anchorMax = new Vector2(n, fillRect.anchorMax.y);
            if (handleRect != null)
            {
                handleRect.anchorMin = new Vector2(n, handleRect.anchorMin.y);
                handleRect.anchorMax = new Vector2(n, handleRect.anchorMax.y);
            }
        }
    }

    public partial class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;

        private float Hidden => Math.Max(0f, content.rect.height - (viewport != null ? viewport.rect.height : ((RectTransform)transform).rect.height));
        // 1 shows the top of the content, 0 its bottom.
        public float verticalNormalizedPosition
        {
            get => Hidden <= 0f ? 0f : 1f - content.anchoredPosition.y / Hidden;
            set => content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1f - Mathf.Clamp01(value)) * Hidden);
        }
    }

    public partial class LayoutGroup : MonoBehaviour
    {
        /// <summary>
        /// The layout groups in this stub only hold settings and move or size no children, unlike
        /// Unity's.
        /// </summary>
        public TextAnchor childAlignment { get; set; }
    }
    public partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
    }
    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public partial class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
    }

    public partial class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public partial class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }

    public partial class RectMask2D : MonoBehaviour { }

    public partial class Mask : MonoBehaviour
    {
        /// <summary>
        /// Mask in this stub clips no children, unlike Unity's.
        /// </summary>
        public bool showMaskGraphic { get; set; } = true;
    }

    public partial class Shadow : MonoBehaviour
    {
        /// <summary>
        /// Shadow and Outline in this stub add no vertices to any graphic, unlike Unity's, which
        /// add copies of the mesh offset by effectDistance.
        /// </summary>
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, .5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public partial class Outline : Shadow { }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
