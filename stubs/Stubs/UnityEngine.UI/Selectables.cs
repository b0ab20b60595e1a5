/*
 * Stand-in for Unity UI's interactive controls (UnityEngine.UI: Selectable, Button, Toggle,
 * Slider, Scrollbar, ScrollRect, InputField, Navigation, SpriteState, ColorBlock). Each follows
 * its documented behaviour: transitions recolour or swap the target graphic's sprite by state,
 * values clamp and notify unless set without notify, a scroll rect's normalized positions move its
 * content and report in LateUpdate, and an input field takes focus on the frame after it is
 * activated and then types what Input.inputString holds.
 */
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f
        };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        private bool _interactable = true;
        private bool _pointerInside, _pointerDown, _selected;
        public Graphic targetGraphic { get; set; }
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        public bool interactable
        {
            get => _interactable;
            set
            {
                if (_interactable == value) return;
                _interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                ApplyState();
            }
        }

        public virtual bool IsInteractable()
        {
            if (!_interactable) return false;
            for (Transform node = transform; node != null; node = node.parent)
            {
                CanvasGroup group = node.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
                if (group != null && group.ignoreParentGroups) break;
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        protected override void OnEnable() => ApplyState();

        protected override void OnDisable()
        {
            _pointerInside = _pointerDown = false;
            ApplyState();
        }

        /// <summary>
        /// Disabled, pressed, selected, highlighted or normal, in that order of priority.
        /// </summary>
        private void ApplyState()
        {
            int state = !IsInteractable() ? 4 : _pointerDown ? 2 : _selected ? 3 : _pointerInside ? 1 : 0;
            // The Animation transition does nothing here, unlike Unity, which sets the state's
            // trigger on the Animator. Tints also change at once, since this ColorBlock has no
            // fade duration.
            if (transition == Transition.ColorTint && targetGraphic != null)
            {
                ColorBlock block = colors;
                Color[] tints = { block.normalColor, block.highlightedColor, block.pressedColor, block.selectedColor, block.disabledColor };
                targetGraphic.CrossFadeColor(tints[state] * block.colorMultiplier, 0f, true, true);
            }
            else if (transition == Transition.SpriteSwap && image != null)
            {
                SpriteState sprites = spriteState;
                Sprite[] swaps = { null, sprites.highlightedSprite, sprites.pressedSprite, sprites.selectedSprite, sprites.disabledSprite };
                image.overrideSprite = swaps[state];
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None) Select();
            _pointerDown = true;
            ApplyState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            _pointerDown = false;
            ApplyState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { _pointerInside = true; ApplyState(); }
        public virtual void OnPointerExit(PointerEventData eventData) { _pointerInside = false; ApplyState(); }
        public virtual void OnSelect(BaseEventData eventData) { _selected = true; ApplyState(); }
        public virtual void OnDeselect(BaseEventData eventData) { _selected = false; ApplyState(); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    /// <summary>
    /// There is no toggle group here, so turning one toggle on never turns others off, unlike
    /// Unity's Toggle with a ToggleGroup.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        public enum ToggleTransition { None, Fade }
        public class ToggleEvent : UnityEvent<bool> { }
        private bool _isOn;
        public ToggleTransition toggleTransition { get; set; } = ToggleTransition.Fade;
        public Graphic graphic { get; set; }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn { get => _isOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool notify)
        {
            if (_isOn == value) return;
            _isOn = value;
            ShowGraphic();
            if (notify) onValueChanged.Invoke(value);
        }

        private void ShowGraphic()
        {
            // The alpha changes at once, whatever toggleTransition holds, unlike Unity, which
            // fades it over a short time when the transition is Fade.
            if (graphic != null) graphic.canvasRenderer.SetAlpha(_isOn ? 1f : 0f);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ShowGraphic();
        }

        /// <summary>
        /// The graphic assigned after the toggle was enabled takes its state here.
        /// </summary>
        protected override void Start() => ShowGraphic();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class SliderEvent : UnityEvent<float> { }
        private float _minValue, _maxValue = 1f, _value;
        private RectTransform _handleRect;
        public Direction direction { get; set; }
        public bool wholeNumbers { get; set; }
        public RectTransform handleRect { get => _handleRect; set { _handleRect = value; UpdateVisuals(); } }
        public RectTransform fillRect { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get => _minValue; set { if (_minValue == value) return; _minValue = value; Set(_value, true); UpdateVisuals(); } }
        public float maxValue { get => _maxValue; set { if (_maxValue == value) return; _maxValue = value; Set(_value, true); UpdateVisuals(); } }
        public float value { get => wholeNumbers ? Mathf.Round(_value) : _value; set => Set(value, true); }
        public float normalizedValue { get => Mathf.Approximately(_minValue, _maxValue) ? 0f : Mathf.InverseLerp(_minValue, _maxValue, value); set => this.value = _minValue + (_maxValue - _minValue) * Mathf.Clamp01(value); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float clamped = Mathf.Clamp(input, _minValue, _maxValue);
            if (wholeNumbers) clamped = Mathf.Round(clamped);
            if (_value == clamped) return;
            _value = clamped;
            UpdateVisuals();
            if (notify) onValueChanged.Invoke(clamped);
        }

        /// <summary>
        /// The handle's anchors (and the fill's far anchor) sit at the normalized value along the
        /// slider's axis.
        /// </summary>
        private void UpdateVisuals()
        {
            int axis = direction == Direction.LeftToRight || direction == Direction.RightToLeft ? 0 : 1;
            float position = direction == Direction.RightToLeft || direction == Direction.TopToBottom ? 1f - normalizedValue : normalizedValue;
            if (handleRect != null)
            {
                handleRect.anchorMin = WithAxis(handleRect.anchorMin, axis, position);
                handleRect.anchorMax = WithAxis(handleRect.anchorMax, axis, position);
            }
            // For RightToLeft and TopToBottom, the fill's anchorMax goes to 1 minus the value.
            // Unity instead moves the fill's anchorMin there, so the fill grows from the far end.
            if (fillRect != null) fillRect.anchorMax = WithAxis(fillRect.anchorMax, axis, position);
        }

        internal static Vector2 WithAxis(Vector2 vector, int axis, float value)
        {
            if (axis == 0) vector.x = value; else vector.y = value;
            return vector;
        }

        /// <summary>
        /// A press always jumps the value to the pointer, unlike Unity, which keeps the value and
        /// drags by the press offset when the press lands on the handle.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            OnDrag(eventData);
        }

        /// <summary>
        /// Moves the value to the pointer's position, read in the handle's parent as the screen
        /// canvas's world space.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            if (!(handleRect?.parent is RectTransform area) || area.rect.width <= 0f) return;
            // Unity instead converts the screen point with RectTransformUtility and the event's
            // press camera, so it also works on camera-space canvases.
            Vector3 local = area.InverseTransformPoint(eventData.position);
            bool horizontal = direction == Direction.LeftToRight || direction == Direction.RightToLeft;
            float ratio = horizontal ? (local.x - area.rect.xMin) / area.rect.width : (local.y - area.rect.yMin) / area.rect.height;
            normalizedValue = direction == Direction.RightToLeft || direction == Direction.TopToBottom ? 1f - ratio : ratio;
        }
    }

    /// <summary>
    /// Dragging the bar or pressing beside its handle changes nothing here, unlike Unity's
    /// Scrollbar, which moves the value on drag and steps it toward a press.
    /// </summary>
    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class ScrollEvent : UnityEvent<float> { }
        private float _value, _size = 0.2f;
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float value { get => _value; set => Set(value, true); }
        public float size { get => _size; set { _size = Mathf.Clamp01(value); UpdateVisuals(); } }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float clamped = Mathf.Clamp01(input);
            if (_value == clamped) return;
            _value = clamped;
            UpdateVisuals();
            if (notify) onValueChanged.Invoke(clamped);
        }

        private void UpdateVisuals()
        {
            if (handleRect == null) return;
            int axis = direction == Direction.LeftToRight || direction == Direction.RightToLeft ? 0 : 1;
            float movement = _value * (1f - _size);
            bool reverse = direction == Direction.RightToLeft || direction == Direction.TopToBottom;
            float start = reverse ? 1f - movement - _size : movement;
            handleRect.anchorMin = Slider.WithAxis(handleRect.anchorMin, axis, start);
            handleRect.anchorMax = Slider.WithAxis(handleRect.anchorMax, axis, start + _size);
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        private Scrollbar _horizontalScrollbar, _verticalScrollbar;
        private Vector2 _previousPosition;
        private Rect _previousContent, _previousView;
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        /// <summary>
        /// Elastic behaves as Unrestricted here and inertia is never applied. Only Clamped limits
        /// the content, and no drag sets velocity, unlike Unity, which springs elastic content back
        /// and lets it coast after a drag.
        /// </summary>
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public bool inertia { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        /// <summary>
        /// Neither visibility setting is acted on here, unlike Unity, which hides a bar, and may
        /// widen the viewport, when the content fits.
        /// </summary>
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Scrollbar horizontalScrollbar
        {
            get => _horizontalScrollbar;
            set
            {
                _horizontalScrollbar?.onValueChanged.RemoveListener(SetHorizontalFromBar);
                _horizontalScrollbar = value;
                _horizontalScrollbar?.onValueChanged.AddListener(SetHorizontalFromBar);
            }
        }

        public Scrollbar verticalScrollbar
        {
            get => _verticalScrollbar;
            set
            {
                _verticalScrollbar?.onValueChanged.RemoveListener(SetVerticalFromBar);
                _verticalScrollbar = value;
                _verticalScrollbar?.onValueChanged.AddListener(SetVerticalFromBar);
            }
        }

        private void SetHorizontalFromBar(float value) => SetNormalizedPosition(value, 0);
        private void SetVerticalFromBar(float value) => SetNormalizedPosition(value, 1);

        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }
        public Vector2 normalizedPosition => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);

        private RectTransform View => viewport != null ? viewport : transform as RectTransform;

        /// <summary>
        /// The content's bounds in the view's local space.
        /// </summary>
        private Rect ContentBounds
        {
            get
            {
                var corners = new Vector3[4];
                content.GetWorldCorners(corners);
                Vector3 low = View.InverseTransformPoint(corners[0]), high = View.InverseTransformPoint(corners[2]);
                return Rect.MinMaxRect(low.x, low.y, high.x, high.y);
            }
        }

        private static float Axis(Vector2 vector, int axis) => axis == 0 ? vector.x : vector.y;

        private float GetNormalizedPosition(int axis)
        {
            if (content == null) return 0f;
            Rect bounds = ContentBounds, view = View.rect;
            float hidden = Axis(bounds.size, axis) - Axis(view.size, axis);
            if (hidden <= 0f) return Axis(view.min, axis) > Axis(bounds.min, axis) ? 1f : 0f;
            return (Axis(view.min, axis) - Axis(bounds.min, axis)) / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (content == null) return;
            Rect bounds = ContentBounds, view = View.rect;
            float hidden = Axis(bounds.size, axis) - Axis(view.size, axis);
            float targetMin = Axis(view.min, axis) - value * hidden;
            float move = targetMin - Axis(bounds.min, axis);
            if (Mathf.Abs(move) <= 0.01f) return;
            content.anchoredPosition = Slider.WithAxis(content.anchoredPosition, axis, Axis(content.anchoredPosition, axis) + move);
            // Both velocity axes are zeroed, unlike Unity, which zeroes only the axis being set.
            velocity = Vector2.zero;
        }

        /// <summary>
        /// How far the content must move to stay within the view: a smaller content is held at the
        /// top (or left).
        /// </summary>
        private Vector2 ClampOffset()
        {
            // Unity instead pads a smaller content's bounds to the view's size around its pivot,
            // so where such content rests follows the pivot.
            Rect bounds = ContentBounds, view = View.rect;
            Vector2 offset = Vector2.zero;
            if (horizontal)
            {
                if (bounds.xMin > view.xMin) offset.x = view.xMin - bounds.xMin;
                else if (bounds.xMax < view.xMax) offset.x = Mathf.Min(view.xMax - bounds.xMax, view.xMin - bounds.xMin);
            }
            if (vertical)
            {
                if (bounds.yMax < view.yMax) offset.y = view.yMax - bounds.yMax;
                else if (bounds.yMin > view.yMin) offset.y = Mathf.Max(view.yMin - bounds.yMin, view.yMax - bounds.yMax);
            }
            return offset;
        }

        public void StopMovement() => velocity = Vector2.zero;

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            // The raw pointer delta moves the content, unlike Unity, which follows the pointer's
            // position in the viewport relative to where the drag began.
            Move(new Vector2(horizontal ? eventData.delta.x : 0f, vertical ? eventData.delta.y : 0f));
        }

        public virtual void OnScroll(PointerEventData eventData)
        {
            if (!IsActive() || content == null) return;
            Vector2 delta = eventData.scrollDelta;
            delta.y *= -1f;
            if (vertical && !horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0f; }
            if (horizontal && !vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0f; }
            Move(delta * scrollSensitivity);
        }

        private void Move(Vector2 delta)
        {
            content.anchoredPosition += delta;
            if (movementType == MovementType.Clamped) content.anchoredPosition += ClampOffset();
        }

        /// <summary>
        /// Keeps a clamped content inside the view, then, when the content moved or either size
        /// changed since the last frame, updates the scrollbars and reports the new position.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (content == null) return;
            if (movementType == MovementType.Clamped)
            {
                Vector2 offset = ClampOffset();
                if (offset != Vector2.zero) content.anchoredPosition += offset;
            }
            Rect bounds = ContentBounds, view = View.rect;
            if (content.anchoredPosition == _previousPosition && bounds.size == _previousContent.size && view.size == _previousView.size) return;
            _previousPosition = content.anchoredPosition;
            _previousContent = bounds;
            _previousView = view;
            if (_horizontalScrollbar != null)
            {
                _horizontalScrollbar.size = bounds.width > 0f ? Mathf.Clamp01(view.width / bounds.width) : 1f;
                _horizontalScrollbar.SetValueWithoutNotify(horizontalNormalizedPosition);
            }
            if (_verticalScrollbar != null)
            {
                _verticalScrollbar.size = bounds.height > 0f ? Mathf.Clamp01(view.height / bounds.height) : 1f;
                _verticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition);
            }
            onValueChanged.Invoke(normalizedPosition);
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        private string _text = "";
        private bool _activateNext, _focused, _selectAll;
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public float caretBlinkRate { get; set; } = 0.85f;
        public bool customCaretColor { get; set; }
        public Color caretColor { get; set; } = Color.white;
        public int caretWidth { get; set; } = 1;
        public Color selectionColor { get; set; }
        public int caretPosition { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public bool isFocused => _focused;
        public string text { get => _text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string value) => SetText(value, false);

        private void SetText(string value, bool notify)
        {
            string accepted = "";
            foreach (char character in value ?? "")
                if (Accepts(accepted, character)) accepted += character;
            if (_text == accepted) return;
            _text = accepted;
            caretPosition = Math.Min(caretPosition, _text.Length);
            ForceLabelUpdate();
            if (notify) onValueChanged.Invoke(_text);
        }

        /// <summary>
        /// The character limit holds for every content type; an integer field takes digits and one
        /// leading minus sign.
        /// </summary>
        private bool Accepts(string current, char character)
        {
            if (characterLimit > 0 && current.Length >= characterLimit) return false;
            // Only IntegerNumber is checked here. Unity also limits DecimalNumber, Alphanumeric,
            // Name, EmailAddress and Pin fields to their own characters.
            if (contentType != ContentType.IntegerNumber) return !char.IsControl(character);
            return char.IsDigit(character) || (character == '-' && current.Length == 0);
        }

        public void ForceLabelUpdate()
        {
            // The label gets the raw text for every content type, unlike Unity, which shows a
            // Password or Pin field's characters as asterisks.
            if (textComponent != null) textComponent.text = _text;
            if (placeholder != null) placeholder.enabled = string.IsNullOrEmpty(_text);
        }

        public void MoveTextEnd(bool shift)
        {
            caretPosition = _text.Length;
            if (!shift) _selectAll = false;
        }

        /// <summary>
        /// Focus arrives in the next LateUpdate, which selects the field in the event system.
        /// </summary>
        public void ActivateInputField()
        {
            if (textComponent == null || textComponent.font == null || !IsActive() || !IsInteractable()) return;
            _activateNext = true;
        }

        public void DeactivateInputField()
        {
            _activateNext = false;
            if (!_focused) return;
            _focused = false;
            _selectAll = false;
            ForceLabelUpdate();
            onEndEdit.Invoke(_text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        /// <summary>
        /// Typing: the first character after focus replaces the whole text, a backspace removes
        /// the last character, and Return ends the edit.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (_activateNext && !_focused)
            {
                _activateNext = false;
                if (EventSystem.current == null || !IsInteractable()) return;
                if (EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
                _focused = true;
                _selectAll = true;
                caretPosition = _text.Length;
                ForceLabelUpdate();
                return;
            }
            _activateNext = false;
            if (!_focused || !IsInteractable() || string.IsNullOrEmpty(Input.inputString)) return;
            // Characters are added at, or backspaced from, the end whatever caretPosition holds,
            // unlike Unity, which edits at the caret and reads keyboard events. Escape does not
            // cancel the edit here as it does in Unity.
            foreach (char character in Input.inputString.ToArray())
            {
                if (character == '\n' || character == '\r') { DeactivateInputField(); return; }
                string current = _selectAll ? "" : _text;
                if (character == '\b') current = current.Length > 0 ? current.Substring(0, current.Length - 1) : current;
                else if (Accepts(current, character)) current += character;
                else continue;
                _selectAll = false;
                SetText(current, true);
            }
        }
    }
}
