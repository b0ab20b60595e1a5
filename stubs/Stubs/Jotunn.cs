/*
 * Stand-in for the Jotunn modding library: its plug-in, which sets up the GUI manager when the
 * game has graphics, and GUIManager with the headless check, the screen-sized CustomGUIFront
 * canvas, the game's three fonts and orange, sprite lookup by name, and the factory methods that
 * build buttons, texts, input fields and wood panels in the game's look.
 */
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn
{
    [BepInPlugin("com.jotunn.jotunn", "Jotunn", "2.0.0")]
    public sealed class Main : BaseUnityPlugin
    {
        private void Awake()
        {
            if (!Managers.GUIManager.IsHeadless()) Managers.GUIManager.Instance.CreateCustomGUIFront();
        }
    }
}

namespace Jotunn.Managers
{
    public sealed class GUIManager
    {
        private static GUIManager _instance;
        public static GUIManager Instance => _instance ??= new GUIManager();
        public static GameObject CustomGUIFront { get; private set; }

        /// <summary>
        /// This stub counts batch mode as headless, while Jotunn checks for a null graphics device,
        /// so a headless run here is whatever the host boots as a dedicated server.
        /// </summary>
        public static bool IsHeadless() => Application.isBatchMode;

        public Font AveriaSerif => FindFont("AveriaSerifLibre-Regular");
        public Font AveriaSerifBold => FindFont("AveriaSerifLibre-Bold");
        public Font NorseBold => FindFont("Norsebold");
        public Color ValheimOrange { get; } = new Color(1f, 0.631f, 0.235f, 1f);

        private static Font FindFont(string name) => Resources.FindObjectsOfTypeAll<Font>().FirstOrDefault(font => font.name == name);

        /// <summary>
        /// The first loaded sprite of that name, or null.
        /// </summary>
        public Sprite GetSprite(string spriteName) => Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(sprite => sprite.name == spriteName);

        /// <summary>
        /// A screen-space canvas as large as the 1920 × 1080 screen, its origin at the bottom-left
        /// corner, so a screen point is a point of its world space.
        /// </summary>
        internal void CreateCustomGUIFront()
        {
            if (CustomGUIFront != null) return;
            CustomGUIFront = new GameObject("CustomGUIFront", typeof(RectTransform), typeof(Canvas));
            var canvas = CustomGUIFront.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.referencePixelsPerUnit = 100f;
            canvas.sortingOrder = 1;
            var rect = (RectTransform)CustomGUIFront.transform;
            rect.pivot = Vector2.zero;
            rect.sizeDelta = new Vector2(1920f, 1080f);
            rect.anchoredPosition = Vector2.zero;
        }

        private static GameObject Create(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
        {
            var element = new GameObject(name, typeof(RectTransform));
            element.layer = parent.gameObject.layer;
            element.transform.SetParent(parent, false);
            var rect = (RectTransform)element.transform;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
            return element;
        }

        /// <summary>
        /// A text in the bold serif font filling its parent less the inset on every side.
        /// </summary>
        private Text StretchedText(string name, Transform parent, Vector2 inset, string text, int fontSize, Color color)
        {
            var element = new GameObject(name, typeof(RectTransform));
            element.layer = parent.gameObject.layer;
            element.transform.SetParent(parent, false);
            var rect = (RectTransform)element.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = inset;
            rect.offsetMax = -inset;
            var label = element.AddComponent<Text>();
            label.text = text;
            label.font = AveriaSerifBold;
            label.fontSize = fontSize;
            label.color = color;
            return label;
        }

        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 0f, float height = 0f)
        {
            GameObject element = Create(text, parent, anchorMin, anchorMax, position, width, height);
            var image = element.AddComponent<Image>();
            image.sprite = GetSprite("button");
            image.type = Image.Type.Sliced;
            var button = element.AddComponent<Button>();
            button.targetGraphic = image;
            StretchedText("Text", element.transform, Vector2.zero, text, 16, Color.white).alignment = TextAnchor.MiddleCenter;
            return element;
        }

        /// <summary>
        /// The outline and the content size fitter are accepted; no mesh effect or layout exists
        /// here to carry them out.
        /// </summary>
        public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Font font, int fontSize, Color color, bool outline, Color outlineColor, float width, float height, bool addContentSizeFitter)
        {
            GameObject element = Create("Text", parent, anchorMin, anchorMax, position, width, height);
            var label = element.AddComponent<Text>();
            label.text = text;
            label.font = font;
            label.fontSize = fontSize;
            label.color = color;
            return element;
        }

        public GameObject CreateInputField(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, InputField.ContentType contentType = InputField.ContentType.Standard, string placeholderText = "text...", int fontSize = 16, float width = 0f, float height = 0f)
        {
            GameObject element = Create("InputField", parent, anchorMin, anchorMax, position, width, height);
            var image = element.AddComponent<Image>();
            image.sprite = GetSprite("text_field");
            image.type = Image.Type.Sliced;
            var field = element.AddComponent<InputField>();
            field.targetGraphic = image;
            field.contentType = contentType;
            var hint = StretchedText("Placeholder", element.transform, new Vector2(10f, 6f), placeholderText, fontSize, Color.grey);
            hint.fontStyle = FontStyle.Italic;
            var label = StretchedText("Text", element.transform, new Vector2(10f, 6f), "", fontSize, Color.white);
            label.supportRichText = false;
            field.textComponent = label;
            field.placeholder = hint;
            field.ForceLabelUpdate();
            return element;
        }

        /// <summary>
        /// The draggable argument is ignored in this stub, while Jotunn adds its window-drag
        /// controller to the panel when draggable is true, so a panel made here cannot be dragged.
        /// </summary>
        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 0f, float height = 0f, bool draggable = true)
        {
            GameObject element = Create("Woodpanel", parent, anchorMin, anchorMax, position, width, height);
            var image = element.AddComponent<Image>();
            image.sprite = GetSprite("woodpanel_trophys");
            image.type = Image.Type.Sliced;
            image.color = new Color(0.62f, 0.45f, 0.3f, 1f);
            return element;
        }

        public void ApplyScrollbarStyle(Scrollbar scrollbar)
        {
            if (scrollbar.GetComponent<Image>() is Image track)
            {
                track.sprite = GetSprite("scrollbar");
                track.color = new Color(0f, 0f, 0f, 0.56f);
            }
            if (scrollbar.targetGraphic is Image handle)
            {
                handle.sprite = GetSprite("scrollbar_handle");
                handle.type = Image.Type.Sliced;
                handle.color = new Color(0.82f, 0.64f, 0.33f, 1f);
            }
            ColorBlock colors = scrollbar.colors;
            colors.highlightedColor = new Color(1f, 0.9f, 0.75f, 1f);
            scrollbar.colors = colors;
        }
    }
}
