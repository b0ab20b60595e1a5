/*
 * Jobs 11–15: rows and lists, scroll views, tables, dialogs and windows, called as another
 * plug-in calls the library, with frames stepped where the behaviour is per-frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace NorroLor.Tests
{
    /// <summary>
    /// Each test works in its own TestGame world, opened with a using declaration, and builds its
    /// controls on panels from TestGame.Panel. Engine.Step advances frames, so the tests can
    /// observe objects that are destroyed on a later frame and movement that eases over several
    /// frames.
    /// </summary>
    public class ContainersTests
    {
        /// <summary>
        /// Builds a pointer event on the current event system and puts a nonzero wheel value into
        /// the vertical scroll delta. Wheel sends it through the scroll handler, and a negative
        /// notch moves further down the list.
        /// </summary>
        private static PointerEventData Pointer(float wheel = 0f) =>
            new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0, wheel) };
        private static void Click(Component target) =>
            ExecuteEvents.Execute(target.gameObject, Pointer(), ExecuteEvents.pointerClickHandler);
        private static void Wheel(ScrollView scroll, float notch) =>
            ExecuteEvents.Execute(scroll.gameObject, Pointer(notch), ExecuteEvents.scrollHandler);
        // Pixels the content has moved up (or left); the top-left rect (y down) a control was laid out with.
        private static float Offset(ScrollView scroll) =>
            scroll.horizontal ? -scroll.content.anchoredPosition.x : scroll.content.anchoredPosition.y;
        private static Rect Box(Component control)
        {
            var rect = (RectTransform)control.transform;
            return new Rect(rect.anchoredPosition.x, -rect.anchoredPosition.y, rect.sizeDelta.x, rect.sizeDelta.y);
        }
        /// <summary>
        /// Builds a world-space rect from the bottom-left and top-right corners, so the sizes and
        /// centres include every parent's scale and position.
        /// </summary>
        private static Rect World(Transform transform)
        {
            var corners = new Vector3[4];
            ((RectTransform)transform).GetWorldCorners(corners);
            return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
        }
        /// <summary>
        /// Includes inactive objects, so the tests can still find hidden rows and messages.
        /// </summary>
        private static T[] All<T>(Transform root) => root.GetComponentsInChildren<T>(true);
        /// <summary>
        /// Creates the given number of plain 10 × 10 panels under the parent, for use as row
        /// content.
        /// </summary>
        private static GameObject[] Cards(Transform parent, int count) =>
            Enumerable.Range(0, count).Select(_ => NativeUI.CreatePanel(parent, new Rect(0, 0, 10, 10))).ToArray();

        /// <summary>
        /// The tests expect ReconcileRows to return true when rows are created or removed, and
        /// false when every entry reuses an existing row. Reused rows keep their identity and take
        /// the new values.
        /// </summary>
        [Fact]
        public void RowsReconcileStrikeLayOutValuesAndSelect()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();
            var rows = new Dictionary<string, UI.ItemRow>();
            // New rows are placed 36 px apart by entry index. The update delegate sets the amount
            // and the done flag, and gives finished entries the disabled text colour.
            bool Reconcile(params (string Key, string Amount, bool Done)[] entries) => UI.ReconcileRows(rows, entries, e => e.Key,
                (e, i) => UI.CreateItemRowHandle(panel, "Coins", e.Key, e.Amount, new Rect(0, i * 36, 332, 32)),
                (row, e, i) => row.Set(e.Amount, e.Done, e.Done ? UI.NativeDisabledText : Color.white), row => row.Root);

            Assert.True(Reconcile(("Wood", "3/5", false), ("Stone", "5/5", true)));
            UI.ItemRow wood = rows["Wood"], stone = rows["Stone"];
            var strike = stone.Name.GetComponentInChildren<UI.NativeStrikethrough>();
            Assert.True(strike.enabled && strike.color == UI.NativeDisabledText);
            Assert.Null(wood.Name.GetComponentInChildren<UI.NativeStrikethrough>());

            // Swapping the done flags reuses both rows. Wood gains an enabled strike-through,
            // while Stone's existing strike-through is only disabled and its name turns white
            // again.
            Assert.False(Reconcile(("Wood", "5/5", true), ("Stone", "4/5", false)));
            Assert.Same(wood, rows["Wood"]);
            Assert.Equal("5/5", wood.Quantity.text);
            Assert.True(wood.Name.GetComponentInChildren<UI.NativeStrikethrough>().enabled);
            Assert.False(strike.enabled);
            Assert.Equal(Color.white, stone.Name.color);

            // Dropping Stone counts as a change. Its row is deactivated at once, but it only
            // compares equal to null after the next frame, once destruction has run.
            Assert.True(Reconcile(("Wood", "5/5", true)) && !stone.Root.activeSelf);
            Engine.Step();
            Assert.True(stone.Root == null);

            // "10 → 12" in a 306 px row: right edge 286, less 26 for the info button.
            UI.ValueRow value = UI.CreateValueRowHandle(panel, "Capacity", "10 → 12", new Rect(0, 80, 306, 32), tooltip: "Grows");
            // The "10 → 12" text is split into current value, arrow and next value.
            Assert.Equal(("10", "→", "12"), (value.Current.text, value.Arrow.text, value.Next.text));
            Assert.Equal(new Rect(268, 7, 18, 18), Box(value.Info));
            // The label ends at 162, 6 px before the current value at 168. The pieces then run
            // left to right towards the info button at 268.
            Assert.Equal((168f, 210f, 240f), (Box(value.Current).x, Box(value.Arrow).x, Box(value.Next).x));
            Assert.Equal(162f, Box(value.Label).xMax);
            // Pointer enter on the info button shows its tooltip, which carries the text passed as
            // tooltip.
            ExecuteEvents.Execute(value.Info.gameObject, Pointer(), ExecuteEvents.pointerEnterHandler);
            Assert.True(value.Hint.Tip.activeSelf);
            Assert.Equal("Grows", value.Hint.Label.text);

            UI.Checkmark check = UI.CreateCheckmark(panel, false, "Build a bench", new Rect(0, 120, 300, 32));
            check.Set(true);
            Assert.True(check.Strike.enabled && check.Label.color == UI.NativeDisabledText && check.Marker.color == UI.NativeHeadingColor);

            // The selection toggle starts off, so after one frame its check graphic has alpha 0. A
            // click turns it on, and the alpha reads 1 without another frame step.
            Toggle toggle = UI.AddRowSelection(wood.Root.transform, new Rect(300, 5, 21, 21), false, true);
            Engine.Step();
            Assert.Equal(0f, toggle.graphic.canvasRenderer.GetAlpha());
            Click(toggle);
            Assert.Equal((true, 1f), (toggle.isOn, toggle.graphic.canvasRenderer.GetAlpha()));
        }

        /// <summary>
        /// Covers the optional parts of ReconcileRows. The dictionary's comparer decides which keys
        /// match, and the last delegate decides whether an existing row may be reused for an entry.
        /// </summary>
        [Fact]
        public void RowRulesRejectedReuseComparerDuplicatesAndMissingParts()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();
            var rows = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
            var slots = new Dictionary<GameObject, int>();
            bool Reconcile(params (string Key, string Kind)[] entries) => UI.ReconcileRows(rows, entries, e => e.Key,
                (e, i) => { GameObject row = Cards(panel, 1)[0]; row.name = e.Kind; return row; },
                (row, e, i) => slots[row] = i, row => row, (row, e) => row.name == e.Kind);

            Assert.True(Reconcile(("Wood", "item"), ("Stone", "item")));
            GameObject wood = rows["Wood"], stone = rows["Stone"];
            // With the case-insensitive comparer, WOOD matches the existing Wood row, so nothing
            // is created and Wood stays active.
            Assert.False(Reconcile(("WOOD", "item"), ("Stone", "item")));
            Assert.True(wood.activeSelf);
            // Stone's kind changes from item to value, so the reuse check fails. A new row is
            // built, the old one is deactivated, and the call reports a change.
            Assert.True(Reconcile(("Wood", "item"), ("Stone", "value")));
            Assert.Equal("value", rows["Stone"].name);
            Assert.False(stone.activeSelf);
            // A repeated key reuses its row; the last occurrence decides the index.
            Assert.False(Reconcile(("Wood", "item"), ("Stone", "value"), ("wood", "item")));
            Assert.Equal(2, slots[wood]);
            Engine.Step();
            Assert.True(stone == null);

            // A null first argument gives a row without a quantity text. Set still applies the
            // strike-through to the name.
            UI.ItemRow plain = UI.CreateItemRowHandle(panel, null, "Plain", "", new Rect(0, 0, 300, 32));
            plain.Set("4", true, UI.NativeDisabledText);
            Assert.Null(plain.Quantity);
            Assert.True(plain.Name.GetComponentInChildren<UI.NativeStrikethrough>().enabled);

            // Without an arrow only the new value shows; without a tooltip the info space is given back.
            var rect = new Rect(0, 0, 306, 32);
            UI.ValueRow value = UI.CreateValueRowHandle(panel, "Weight", "10 → 12", rect, tooltip: "Total");
            Button info = value.Info;
            value.Set("7", rect);
            Assert.False(info.gameObject.activeSelf || value.Current.gameObject.activeSelf || value.Arrow.gameObject.activeSelf);
            // Without the info button, the next value sits at 274. Restoring a tooltip moves it to
            // 248, which is 26 px to the left.
            Assert.Equal(274f, Box(value.Next).x);
            value.Set("7", rect, tooltip: "Carried");
            // The earlier info button object is shown again rather than rebuilt, and its hint
            // takes the new text.
            Assert.True(info == value.Info && info.gameObject.activeSelf);
            Assert.Equal("Carried", value.Hint.Label.text);
            Assert.Equal(248f, Box(value.Next).x);
            UI.ValueRow tight = UI.CreateValueRowHandle(panel, "A label much too long for this row", "7", new Rect(0, 0, 200, 32));
            // A label too long for a 200 px row is expected at font size 14, while the value stays
            // at 16.
            Assert.Equal((14, 16), (tight.Label.fontSize, tight.Next.fontSize));
        }

        /// <summary>
        /// Positions are saved in the dictionary under the view's id as vertical normalized values,
        /// where 1 is the top.
        /// </summary>
        [Fact]
        public void ScrollViewSavesPositionEasesWheelAndLaysOutRows()
        {
            using var game = TestGame.World();
            var positions = new Dictionary<string, float> { ["list"] = 0.25f };
            ScrollView scroll = UI.CreateScrollView(TestGame.Panel(), new Rect(10, 10, 200, 100), 400f,
                positions: positions, id: "list");
            // Content 400 px high in a 100 px view leaves 300 px of travel. A saved 0.25 gives (1
            // − 0.25) × 300 = 225 px scrolled.
            Assert.Equal(225f, Offset(scroll), 2);
            scroll.verticalNormalizedPosition = 1f;
            Engine.Step();
            Assert.Equal(1f, positions["list"], 3);

            Wheel(scroll, -1f);
            Engine.Step();
            // One frame after a notch the content has moved only part of the way, because the
            // movement eases over frames.
            Assert.InRange(Offset(scroll), 5f, 20f);
            Engine.Step(30);
            // After 30 frames the content settles at 36 px, which is one notch, and the saved
            // value becomes 1 − 36 / 300.
            Assert.Equal(36f, Offset(scroll), 2);
            Assert.Equal(1f - 36f / 300f, positions["list"], 3);

            GameObject[] cards = Cards(scroll.content, 4);
            // LayoutRows places only the cards the filter accepts, deactivates the rest, and
            // returns how many it placed. Rows start at the template's y of 2 and step down by 40.
            Assert.Equal(3, scroll.LayoutRows(cards, card => card, card => card != cards[1], new Rect(4, 2, 180, 36), 40f));
            Assert.False(cards[1].activeSelf);
            Assert.Equal(new[] { 2f, 42f, 82f }, new[] { cards[0], cards[2], cards[3] }.Select(card => Box(card.transform).y));
            Assert.Equal(124f, scroll.content.rect.height);

            UI.ResizeScroll(scroll, new Rect(10, 10, 240, 150), 120f);
            // The 120 px content is shorter than the new 150 px view, so it is expected to take
            // the view's height. The 9 px scrollbar sits on the right edge at 240 − 9 = 231.
            Assert.Equal(150f, scroll.content.rect.height);
            Assert.Equal(new Rect(231, 0, 9, 150), Box(scroll.verticalScrollbar));

            var values = new List<float>();
            Scrollbar bar = UI.CreateScrollbar(TestGame.Panel(), values.Add, new Rect(0, 0, 9, 100), 0.5f, 0.25f);
            // Creating the scrollbar with value 0.5 and size 0.25 reports nothing. Setting 2 is
            // clamped to 1 and reported once. The handle's lower anchor is 1 × (1 − 0.25) = 0.75.
            Assert.Empty(values);
            bar.value = 2f;
            Assert.Equal(new[] { 1f }, values);
            Assert.Equal(0.75f, bar.handleRect.anchorMin.y, 3);
        }

        /// <summary>
        /// Notches within one burst grow in size, and the total move settles on the row grid. A
        /// change of position made from outside cancels the eased move.
        /// </summary>
        [Fact]
        public void WheelBurstsSnapToRowsGoSidewaysAndYieldToOutsideMoves()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();
            ScrollView steps = UI.CreateScrollView(panel, new Rect(0, 0, 200, 100), 1000f);
            Wheel(steps, -1f);
            Wheel(steps, -1f);
            Engine.Step(30);
            Assert.Equal(108f, Offset(steps), 2); // 36 + 36 × 1.85 = 102.6, settled on the 36 px grid

            ScrollView rows = UI.CreateScrollView(panel, new Rect(0, 0, 200, 100), 0f, snapToChildRows: true);
            rows.LayoutRows(Cards(rows.content, 10), card => card, card => true, new Rect(0, 50, 180, 40), 50f);
            Wheel(rows, -1f);
            Engine.Step(30);
            // With snapToChildRows set, one notch is expected to settle at 46 rather than the 36
            // of a plain notch. The rows here are laid out 50 px apart, starting at y 50.
            Assert.Equal(46f, Offset(rows), 2);

            Wheel(rows, -1f);
            Engine.Step();
            // A position set from outside during the ease wins: 30 frames later the view is still
            // at the top.
            rows.verticalNormalizedPosition = 1f;
            Engine.Step(30);
            Assert.Equal(0f, Offset(rows), 2);

            ScrollView sideways = UI.CreateHorizontalScrollView(panel, new Rect(0, 0, 200, 100), 400f);
            Wheel(sideways, -1f);
            Engine.Step(30);
            // A horizontal view turns the wheel into sideways motion and moves the content left by
            // one 36 px notch.
            Assert.Equal(36f, Offset(sideways), 2);
        }

        /// <summary>
        /// Builds a two-column table whose first column can fit its text to the column width. The
        /// content delegate wraps the table body in a scroll view.
        /// </summary>
        private static UI.Table<string> Scores(bool fitNames) => new UI.Table<string>(TestGame.Panel(),
            new Rect(0, 0, 400, 300), new[] { 60f },
            new[] { new UI.Table<string>.Column(new Rect(60, 0, 60, 33), fit: fitNames), new UI.Table<string>.Column(new Rect(210, 0, 100, 33)) },
            (root, rect, height) => UI.CreateScrollView(root, rect, height, false).content, "No scores yet");
        /// <summary>
        /// Grid lines are the active images that are exactly 1 px high and wider than 1 px.
        /// </summary>
        private static Image[] GridLines(Transform content) => All<Image>(content)
            .Where(line => line.gameObject.activeSelf && line.rectTransform.sizeDelta.y == 1f && line.rectTransform.sizeDelta.x > 1f).ToArray();

        /// <summary>
        /// SetRows fills the cells from the two delegates. SetOrder places the rows by key and
        /// labels each with the rank text. The header button flips the order.
        /// </summary>
        [Fact]
        public void TableRanksRowsWithSortHeadersGridAndEmptyMessage()
        {
            using var game = TestGame.World();
            var scores = new List<(string Name, int Score)> { ("Ana", 3), ("Bo", 9), ("Cy", 5) };
            bool ascending = false;
            UI.Table<string> table = Scores(false);
            void Order() => table.SetOrder((ascending ? scores.OrderBy(s => s.Score) : scores.OrderByDescending(s => s.Score))
                .Select(s => s.Name).ToList(), (index, count) => $"{index + 1}/{count}");
            table.AddHeader(new Rect(210, 0, 100, 39), "Score", () => { ascending = !ascending; Order(); }, () => true, () => ascending, true);
            Transform content = table.Root.GetComponentInChildren<ScrollView>().content;
            Text empty = All<Text>(content).Single(text => text.text == "No scores yet");
            Transform Row(string name) => All<Text>(content).First(text => text.text == name).transform.parent;
            // Each entry is a row's y followed by the text of its second child, which holds the
            // rank text from the order callback.
            string[] Ranked(params string[] names) => names.Select(name => Box(Row(name)).y + " " + Row(name).GetChild(1).GetComponent<Text>().text).ToArray();

            table.SetRows(scores, s => s.Name, (s, column) => column == 0 ? s.Name : s.Score.ToString());
            Order();
            // Descending by score gives Bo 9, Cy 5, Ana 3, on rows 35 px apart starting at y 2.
            Assert.Equal(new[] { "2 1/3", "37 2/3", "72 3/3" }, Ranked("Bo", "Cy", "Ana"));
            Assert.False(empty.gameObject.activeSelf);
            var triangle = table.Root.GetComponentInChildren<NativeSortTriangle>();
            Assert.True(!triangle.Ascending && triangle.color == UI.NativeHeadingColor);

            // Clicking the header switches to ascending order. The same three slots are refilled
            // in the new order, and the sort triangle flips.
            Click(table.Root.GetComponentInChildren<Button>());
            Assert.True(triangle.Ascending);
            Assert.Equal(new[] { "2 1/3", "37 2/3", "72 3/3" }, Ranked("Ana", "Cy", "Bo"));

            // One line in each 2 px gap (35–37, 70–72, …) down the 253 px body, drawn beneath the rows.
            Image[] lines = GridLines(content);
            Assert.Equal(Enumerable.Range(0, 7).Select(gap => 36f + 35f * gap), lines.Select(line => Box(line).y));
            // Every grid line has a lower sibling index than the rows, so the lines are drawn
            // first.
            Assert.True(lines.Max(line => line.transform.GetSiblingIndex()) < Row("Bo").GetSiblingIndex());

            scores.Clear();
            table.SetRows(scores, s => s.Name, (s, column) => "");
            Order();
            // With no rows the empty message shows. After a frame it is the only text left in the
            // content.
            Assert.True(empty.gameObject.activeSelf);
            Engine.Step();
            Assert.Equal(new[] { empty }, All<Text>(content));
        }

        /// <summary>
        /// The grid grows past the body when the rows need more room and shrinks back afterwards.
        /// Fitted text is fitted again when the same key gets a shorter value, and ordering an
        /// unknown key throws.
        /// </summary>
        [Fact]
        public void TableGridFollowsRowCountFitCellsRefitUnknownKeyThrows()
        {
            using var game = TestGame.World();
            UI.Table<string> table = Scores(true);
            Transform content = table.Root.GetComponentInChildren<ScrollView>().content;
            void Show(params string[] names)
            {
                // Keys are first letters, so aBartholomew and aB share the row keyed a.
                table.SetRows(names, name => name.Substring(0, 1), (name, column) => column == 0 ? name : "1");
                table.SetOrder(names.Select(name => name.Substring(0, 1)).ToList(), (index, count) => "");
            }

            Show("abcdefghijkl".Select(letter => letter.ToString()).ToArray());
            // Twelve rows give twelve grid lines and content 424 px high. Two rows go back to the
            // seven lines of the 253 px body.
            Assert.Equal((12, 424f), (GridLines(content).Length, Box(content).height));
            Show("a", "b");
            Assert.Equal((7, 253f), (GridLines(content).Length, Box(content).height));

            // A name too wide for the fitted column ends with an ellipsis. The shorter aB, on the
            // same row, then shows in full.
            Show("aBartholomew");
            Assert.Contains(All<Text>(content), text => text.text.EndsWith("…"));
            Show("aB");
            Assert.Contains(All<Text>(content), text => text.text == "aB" && text.gameObject.activeInHierarchy);

            // An order that names a key SetRows never received throws rather than being skipped.
            Assert.Throws<KeyNotFoundException>(() => table.SetOrder(new[] { "z" }, (index, count) => ""));
        }

        [Fact]
        public void DialogsShadePlaceActionsAndListEntriesByKey()
        {
            using var game = TestGame.World();
            UI.Dialog dialog = UI.CreateDialog(TestGame.Panel(800f, 600f), "Trade", new Rect(200, 100, 400, 300),
                new Rect(-100, -50, 1000, 700), leftAlignedTitle: true);
            Assert.Equal((UI.NativeModalShade, true), (dialog.Root.GetComponent<Image>().color, dialog.Root.GetComponent<Image>().raycastTarget));
            // The content rect is measured inside the shade, which starts at (-100, -50): 200 +
            // 100 = 300 and 100 + 50 = 150.
            Assert.Equal(new Rect(300, 150, 400, 300), Box(dialog.Content));
            Assert.Equal((TextAnchor.MiddleLeft, 120f), (dialog.Title.alignment, Box(dialog.Title).width));
            Assert.DoesNotContain(All<RectTransform>(dialog.Content), rect => rect.sizeDelta.y == 1.5f);

            int cancelled = 0, executed = 0;
            Button confirm = UI.CreateDialogActions(dialog.Content, () => cancelled++, () => executed++, "Buy", 400f, 300f);
            Button cancel = All<Button>(dialog.Content).Single(button => button != confirm);
            // Both buttons are 170 × 40, with 20 px margins and a 20 px gap (20 + 170 + 20 = 210,
            // and 210 + 170 + 20 = 400). Their tops sit 67 px above the 300 px bottom, at 233.
            Assert.Equal((new Rect(20, 233, 170, 40), new Rect(210, 233, 170, 40)), (Box(cancel), Box(confirm)));
            Click(cancel);
            Click(confirm);
            Assert.Equal((1, 1), (cancelled, executed));

            UI.Notification note = UI.CreateNotification(TestGame.Panel(800f, 600f), "Saved", "All rows stored");
            Rect shown = World(note.Root.transform), screen = World(note.Root.transform.parent);
            // The notification is 560 × 90 in world units and centred at 86% of the screen's
            // height, measured from its bottom.
            Assert.Equal((560f, 90f), (shown.width, shown.height));
            Assert.Equal(screen.yMin + 0.86f * screen.height, shown.center.y, 2);

            // A window dialog sits centred in the window's parent, its shade covering that parent.
            Transform parent = TestGame.Panel(800f, 800f);
            Transform root = NativeUI.CreatePanel(parent, new Rect(100, 50, 600, 500), false).transform;
            UI.ConfirmationEntry Entry(string key, string value, bool metadata = false) => new UI.ConfirmationEntry(key, key, value, metadata: metadata);
            var list = new UI.ListDialog(root, "Confirm", new[] { Entry("Wood", "3"), Entry("Cost", "10 → 12", true) }, null, true, () => cancelled++, () => executed++, true, warning: "Prices may change");
            Assert.Equal(68.5f + 76f + 36f + 81f, Box(list.Content).height);
            // The shade, which is the content's parent, covers the whole window parent, and the
            // content is centred on it.
            Assert.Equal((World(parent), World(parent).center), (World(list.Content.parent), World(list.Content).center));
            Assert.Contains(All<Text>(list.Content), text => text.text == "Prices may change" && text.gameObject.activeSelf);

            GameObject wood = list.Rows.GetChild(0).gameObject;
            // A new first entry pushes Wood down but keeps its row, matched by key. Wood moves to
            // y 38, its value becomes 4, and the content grows by 36 px for the third entry.
            list.Set(new[] { Entry("Stone", "5"), Entry("Wood", "4"), Entry("Cost", "10 → 14", true) }, true);
            Assert.Equal(68.5f + 112f + 36f + 81f, Box(list.Content).height);
            Assert.Equal(38f, Box(wood.transform).y);
            Assert.Contains(All<Text>(wood.transform), text => text.text == "4");
            Assert.Contains(All<Text>(list.Rows), text => text.text == "14");
            Button back = All<Button>(list.Content).Single(button => button != list.Confirm);
            // The back button's top is 67 px above the content's bottom (297.5 − 67), the same
            // margin as the actions at 233 in the 300 px dialog.
            Assert.Equal(297.5f - 67f, Box(back).y);
            Click(back);
            Click(list.Confirm);
            Assert.Equal((2, 2), (cancelled, executed));
        }

        [Fact]
        public void ListDialogGrowsToItsMaximumAndOffersOneOkayWithoutCancel()
        {
            using var game = TestGame.World();
            Transform parent = TestGame.Panel(800f, 1000f);
            Transform root = NativeUI.CreatePanel(parent, new Rect(100, 0, 600, 1000), false).transform;
            List<UI.ConfirmationEntry> Entries(int count) =>
                Enumerable.Range(0, count).Select(i => new UI.ConfirmationEntry("k" + i, "Item " + i, i.ToString())).ToList();
            int executed = 0;
            var list = new UI.ListDialog(root, "Receipt", Entries(1), null, false, null, () => executed++, true);
            Assert.Equal(68.5f + 68f + 81f, Box(list.Content).height);
            list.Set(Entries(5), true);
            Assert.Equal(68.5f + 184f + 81f, Box(list.Content).height);
            // The rows area stops growing at 450 px, while the rows inside keep their full 724 px
            // height.
            list.Set(Entries(20), false);
            Assert.Equal((68.5f + 450f + 81f, 724f), (Box(list.Content).height, Box(list.Rows).height));
            // Without a cancel action, the only button reads Okay. Its top is 67 px above the
            // bottom: 68.5 + 450 + 81 − 67 = 532.5.
            Assert.Equal("Okay", list.Confirm.GetComponentInChildren<Text>().text);
            Assert.Equal(new Rect(75, 532.5f, 240, 40), Box(list.Confirm));
            // After a Set whose last argument is false, the button does nothing; after a Set with
            // true, it runs the action.
            Click(list.Confirm);
            Assert.Equal(0, executed);

            list.Set(Entries(2), true);
            Click(list.Confirm);
            Assert.Equal(1, executed);
            Engine.Step();
            // Rows beyond the two kept entries are destroyed by the next frame, and the shorter
            // dialog is centred on the parent again.
            Assert.Equal(2, list.Rows.childCount);
            Assert.Equal(World(parent).center.y, World(list.Content).center.y, 2);
            // A longer label rebuilds the row, so its name is fitted to the column again.
            list.Set(new[] { new UI.ConfirmationEntry("k0", "An item whose name is far too long", "0") }, true);
            Assert.Contains(All<Text>(list.Rows), text => text.text.EndsWith("…"));
            Assert.DoesNotContain(All<Text>(list.Rows), text => text.text == "An item whose name is far too long");
        }

        /// <summary>
        /// The log traces as follows. The first refresh builds; the same key and index refreshes;
        /// the call with false adds nothing; a new key, a new index or an invalidation each clears
        /// and then builds.
        /// </summary>
        [Fact]
        public void WindowRebuildsOnlyWhenNeededLayersFitsAndResets()
        {
            using var game = TestGame.World();
            var log = new List<string>();
            var window = new NativeUI.Window(340f, 200f, 40f);
            var size = new Vector2(380, 260);
            window.RegisterPage(0, page => log.Add("build"), () => log.Add("refresh"), () => log.Add("clear"), () => size);
            Assert.True(window.Show(true, "W", size));
            window.SetSize(window.PageSize(0), false);
            window.RefreshPage(0, "a", 0, true);
            window.RefreshPage(0, "a", 0, true);
            window.RefreshPage(0, "a", 0, false);
            window.RefreshPage(0, "b", 0, true);
            window.RefreshPage(0, "b", 1, true);
            window.InvalidatePage();
            window.RefreshPage(0, "b", 1, true);
            Assert.Equal(new[] { "build", "refresh", "clear", "build", "clear", "build", "clear", "build" }, log);

            window.MountOverlay();
            window.InvalidatePage();
            window.RefreshPage(0, "b", 1, true);
            window.SetSize(new Vector2(800, 1200), true);
            Engine.Step();
            // The overlay is the last child, above the page, which in turn is above Woodpanel.
            Assert.Equal(new[] { "Woodpanel", "Page", "Overlay" }, window.Root.transform.Cast<Transform>().Select(child => child.name));
            window.Fit(1f, new Vector2(40, 40));
            Assert.Equal(1080f / 1240f, window.Root.transform.localScale.y, 4);

            Assert.True(window.Show(false, "W", size));
            // Show reports whether visibility changed, so hiding twice returns true and then
            // false.
            Assert.False(window.Show(false, "W", size) || window.Visible);
            log.Clear();
            window.Show(true, "W", size);
            window.RefreshPage(0, "b", 1, true);
            // After hiding and showing again, the same key and index no longer refresh; the page
            // is cleared and rebuilt.
            Assert.Equal(new[] { "clear", "build" }, log);

            GameObject root = window.Root;
            window.Reset();
            // Reset clears the page and hides the window, and its root is destroyed by the next
            // frame.
            Assert.Equal(("clear", false), (log.Last(), window.Visible));
            Engine.Step();
            Assert.True(root == null);
        }

        /// <summary>
        /// Tick is expected to return true on the first call, false after 29 frames, and true again
        /// after 31 frames in total. Each true return comes with one tick callback.
        /// </summary>
        [Fact]
        public void WindowTicksAtItsIntervalReportsAvailabilityOnce()
        {
            using var game = TestGame.World();
            int ticks = 0, available = 0, cleared = 0;
            var window = new NativeUI.Window(300f, 200f, 30f);
            window.RegisterPage(1, page => { }, null, () => cleared++, () => Vector2.zero, () => ticks++, null, () => available);
            window.Show(true, "Ticking", new Vector2(300, 260));
            window.RefreshPage(1, "x", 0, true);

            Assert.True(window.Tick(0.5f));
            Engine.Step(29);
            Assert.False(window.Tick(0.5f));
            Engine.Step(2);
            Assert.True(window.Tick(0.5f) && ticks == 2);

            // ObserveAvailability returns true only on the call where the count changes, here from
            // 0 to 2.
            Assert.False(window.ObserveAvailability());
            available = 2;
            Assert.True(window.ObserveAvailability());
            Assert.False(window.ObserveAvailability());

            GameObject page = window.Page;
            // An unregistered page id throws before anything is cleared, leaving the current page
            // in place.
            Assert.Throws<KeyNotFoundException>(() => window.RefreshPage(7, "x", 0, true));
            Assert.True(page == window.Page && cleared == 0);

            window.Reset();
            // Reset clears once. Afterwards Tick still returns true but no longer calls the tick
            // delegate, and availability reports no change.
            Assert.Equal(1, cleared);
            Assert.True(window.Tick(0.5f) && ticks == 2 && !window.ObserveAvailability());
        }
    }
}
