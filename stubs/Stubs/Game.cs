/*
 * Stand-in for the game the plug-in runs in: its console (Terminal, Console and the console
 * command registry), the item database, the inventory screen's craft button with its tooltip
 * template, the game's tooltip, the HUD's build-category tabs, and the per-frame calls that the
 * plug-in's patches change (Player taking input, PlayerController look input, GameCamera updating
 * the camera and capturing the mouse, Menu reacting to Escape). GameWorld is the stand-in's own
 * start: it loads the game's fonts and sprites (blank placeholders, as the art is not here) and
 * loads or unloads a world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);
    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Raised for every line the console shows; the host prints them.
    /// </summary>
    public static event Action<string> LineAdded;

    public class ConsoleEventArgs
    {
        public ConsoleEventArgs(string line, Terminal context)
        {
            FullLine = line;
            Args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Context = context;
        }

        public string FullLine { get; }
        public string[] Args { get; }
        public Terminal Context { get; }
    }

    public class ConsoleCommand
    {
        public ConsoleCommand(string command, string description, ConsoleEvent action)
        {
            Command = command;
            Description = description;
            Action = action;
            commands[command] = this;
        }

        public string Command { get; }
        public string Description { get; }
        public ConsoleEvent Action { get; }
    }

    public void AddString(string text) => LineAdded?.Invoke(text);

    public void TryRunCommand(string text)
    {
        AddString(text);
        string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        if (commands.TryGetValue(words[0], out ConsoleCommand command)) command.Action(new ConsoleEventArgs(text, this));
        else AddString("Unknown command: " + words[0]);
    }
}

public class Console : Terminal
{
    public static Console instance { get; private set; }
    public bool m_visible;

    public static bool IsVisible() => instance != null && instance.m_visible;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F5)) m_visible = !m_visible;
    }
}

public class Menu : MonoBehaviour
{
    public static Menu instance { get; private set; }
    public bool m_visible;

    public static bool IsVisible() => instance != null && instance.m_visible;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !Console.IsVisible()) m_visible = !m_visible;
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer { get; private set; }

    /// <summary>
    /// Whether the player acted on input in the last frame.
    /// </summary>
    public bool m_takingInput;

    private void Awake() => m_localPlayer = this;
    private void OnDestroy() { if (m_localPlayer == this) m_localPlayer = null; }
    private void Update() => m_takingInput = TakeInput();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput() => !Console.IsVisible() && !Menu.IsVisible();
}

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Whether the camera followed the mouse in the last frame.
    /// </summary>
    public bool m_lookInput;

    private void Update() => m_lookInput = TakeInput(true);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput(bool look) => !Console.IsVisible() && !Menu.IsVisible();
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance { get; private set; }
    private float m_shakeIntensity;

    /// <summary>
    /// How many camera updates ran.
    /// </summary>
    public int m_updates;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    private void LateUpdate()
    {
        UpdateCamera(Time.unscaledDeltaTime);
        UpdateMouseCapture();
    }

    /// <summary>
    /// Moves the camera after the player and lets the shake die down.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCamera(float dt)
    {
        m_updates++;
        m_shakeIntensity = Mathf.Max(0f, m_shakeIntensity - dt);
    }

    /// <summary>
    /// Locks and hides the cursor during play; the console or the menu free it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        bool capture = !Console.IsVisible() && !Menu.IsVisible();
        Cursor.lockState = capture ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !capture;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public Sprite m_icon;
        public Sprite GetIcon() => m_icon;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; private set; }
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(item => item != null && item.name == name);
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance { get; private set; }
    public Button m_craftButton;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
}

public class Hud : MonoBehaviour
{
    public static Hud instance { get; private set; }
    public GameObject[] m_pieceCategoryTabs;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
}

public class TabHandler : MonoBehaviour
{
    public List<Tab> m_tabs = new List<Tab>();

    public class Tab
    {
        public Button m_button;
    }
}

/// <summary>
/// Hovering shows one popup at a time, made from the template prefab under the game's GUI, with
/// the topic and text in its "Topic" and "Text" children.
/// </summary>
public class UITooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private static UITooltip m_current;
    private static GameObject m_tooltip;
    public GameObject m_tooltipPrefab;
    public string m_topic = "";
    public string m_text = "";

    public void Set(string topic, string text, RectTransform anchor = null, Vector2 anchorOffset = default)
    {
        m_topic = topic ?? "";
        m_text = text ?? "";
        if (m_current == this && m_tooltip != null) Fill(m_tooltip);
    }

    public void OnPointerEnter(PointerEventData eventData) => OnHoverStart(gameObject);

    public void OnPointerExit(PointerEventData eventData)
    {
        if (m_current == this) HideTooltip();
    }

    private void OnDisable()
    {
        if (m_current == this) HideTooltip();
    }

    private void OnHoverStart(GameObject go)
    {
        HideTooltip();
        if (m_tooltipPrefab == null || GameWorld.Gui == null) return;
        m_current = this;
        m_tooltip = Instantiate(m_tooltipPrefab, GameWorld.Gui.transform, false);
        m_tooltip.SetActive(true);
        Fill(m_tooltip);
    }

    private void Fill(GameObject popup)
    {
        if (popup.transform.Find("Topic")?.GetComponent<Text>() is Text topic) topic.text = m_topic;
        if (popup.transform.Find("Text")?.GetComponent<Text>() is Text body) body.text = m_text;
    }

    public static void HideTooltip()
    {
        if (m_tooltip != null) Destroy(m_tooltip);
        m_tooltip = null;
        m_current = null;
    }

    /// <summary>
    /// The popup the game shows now, or null.
    /// </summary>
    public static GameObject Shown => m_tooltip;
}

/// <summary>
/// The stand-in's own start of the game: the assets, the event system, the GUI canvas and the
/// console at boot; the item database, inventory screen, HUD, player, camera and menu in a world.
/// </summary>
public static class GameWorld
{
    public const string CoinsItem = "Coins";
    private static readonly string[] SpriteNames =
    {
        "button", "button_small", "button_small_highlight", "button_small_pressed", "button_small_disabled",
        "text_field", "text_field_highlight", "text_field_disabled", "woodpanel_trophys", "panel_separator",
        "panel_border_128", "refresh_icon", "button_tab", "button_tab_selected", "button_tab_hover",
        "button_tab_disabled", "scrollbar", "scrollbar_handle"
    };
    private static GameObject _world;

    public static GameObject Gui { get; private set; }
    public static bool WorldLoaded => _world != null;

    /// <summary>
    /// Starts the game at its main menu: a fresh engine, the fonts, a blank 32 × 32 white sprite
    /// for each art name the code asks for (sliced art with an 8 px border), the event system,
    /// the GUI canvas and the console.
    /// </summary>
    public static void Boot(bool headless)
    {
        Engine.Reset();
        Terminal.commands.Clear();
        UITooltip.HideTooltip();
        Application.isBatchMode = headless;
        _world = null;
        foreach (string font in new[] { "AveriaSerifLibre-Regular", "AveriaSerifLibre-Bold", "Norsebold" }) new Font(font);
        foreach (string name in SpriteNames)
            BlankSprite(name, name.StartsWith("button") || name.StartsWith("text_field") || name.StartsWith("woodpanel") || name.StartsWith("panel_border") ? 8f : 0f);
        new GameObject("EventSystem", typeof(EventSystem));
        Gui = new GameObject("GUI", typeof(RectTransform), typeof(Canvas));
        var rect = (RectTransform)Gui.transform;
        rect.pivot = Vector2.zero;
        rect.sizeDelta = new Vector2(1920f, 1080f);
        new GameObject("Console").AddComponent<Console>();
    }

    private static Sprite BlankSprite(string name, float border)
    {
        var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false) { name = name };
        texture.SetPixels(Enumerable.Repeat(Color.white, 32 * 32).ToArray());
        texture.Apply();
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
        sprite.name = name;
        return sprite;
    }

    public static void LoadWorld()
    {
        if (_world != null) return;
        _world = new GameObject("World");
        var database = new GameObject("ObjectDB");
        database.transform.SetParent(_world.transform);
        var coins = new GameObject(CoinsItem);
        coins.transform.SetParent(_world.transform);
        coins.SetActive(false);
        coins.AddComponent<ItemDrop>().m_itemData.m_icon = BlankSprite("coins", 0f);
        database.AddComponent<ObjectDB>().m_items.Add(coins);

        var inventory = Panel("InventoryGui", Gui.transform, new Rect(0f, 0f, 600f, 400f));
        var container = Panel("Container", inventory.transform, new Rect(0f, 0f, 600f, 400f));
        container.SetActive(false);
        var craft = Panel("Craft", container.transform, new Rect(400f, 340f, 180f, 40f));
        var craftImage = craft.AddComponent<Image>();
        var craftButton = craft.AddComponent<Button>();
        craftButton.targetGraphic = craftImage;
        var template = Panel("Tooltip", _world.transform, new Rect(0f, 0f, 240f, 64f));
        template.SetActive(false);
        template.AddComponent<Image>().color = new Color(0.1f, 0.08f, 0.06f, 0.95f);
        TooltipText(template, "Topic", new Rect(8f, 4f, 224f, 24f), 18);
        TooltipText(template, "Text", new Rect(8f, 30f, 224f, 30f), 14);
        craft.AddComponent<UITooltip>().m_tooltipPrefab = template;
        inventory.AddComponent<InventoryGui>().m_craftButton = craftButton;

        var hud = Panel("Hud", Gui.transform, new Rect(0f, 0f, 1920f, 1080f));
        var tabs = new List<GameObject>();
        foreach (string category in new[] { "Misc", "Crafting", "Building", "Furniture" })
        {
            var tab = Panel(category, hud.transform, new Rect(600f + tabs.Count * 130f, 40f, 120f, 36f));
            tab.AddComponent<Image>();
            var selected = Panel("Selected", tab.transform, new Rect(0f, 0f, 120f, 36f));
            Panel("Underline", selected.transform, new Rect(6f, 32f, 108f, 3f)).AddComponent<Image>().color = new Color(1f, 0.63f, 0.24f, 1f);
            selected.SetActive(tabs.Count == 0);
            tabs.Add(tab);
        }
        hud.AddComponent<Hud>().m_pieceCategoryTabs = tabs.ToArray();

        new GameObject("Menu").AddComponent<Menu>().transform.SetParent(_world.transform);
        var player = new GameObject("Player");
        player.transform.SetParent(_world.transform);
        player.AddComponent<Player>();
        player.AddComponent<PlayerController>();
        var camera = new GameObject("Main Camera");
        camera.transform.SetParent(_world.transform);
        camera.AddComponent<GameCamera>();
    }

    private static GameObject Panel(string name, Transform parent, Rect rect)
    {
        var element = new GameObject(name, typeof(RectTransform));
        element.transform.SetParent(parent, false);
        var area = (RectTransform)element.transform;
        area.anchorMin = area.anchorMax = area.pivot = new Vector2(0f, 1f);
        area.anchoredPosition = new Vector2(rect.x, -rect.y);
        area.sizeDelta = rect.size;
        return element;
    }

    private static void TooltipText(GameObject popup, string name, Rect rect, int size)
    {
        var label = Panel(name, popup.transform, rect).AddComponent<Text>();
        label.font = Resources.FindObjectsOfTypeAll<Font>().FirstOrDefault();
        label.fontSize = size;
        label.horizontalOverflow = HorizontalWrapMode.Wrap;
    }

    /// <summary>
    /// Back to the main menu: the world's objects and the HUD and inventory screen are destroyed
    /// at once.
    /// </summary>
    public static void UnloadWorld()
    {
        if (_world == null) return;
        UITooltip.HideTooltip();
        UnityEngine.Object.DestroyImmediate(_world);
        if (Hud.instance != null) UnityEngine.Object.DestroyImmediate(Hud.instance.gameObject);
        if (InventoryGui.instance != null) UnityEngine.Object.DestroyImmediate(InventoryGui.instance.gameObject);
        _world = null;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
