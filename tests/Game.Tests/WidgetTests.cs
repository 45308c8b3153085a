/*
 * Checks the UI widget scripts by building small object trees in code, setting the widget fields
 * and stepping FrameLoop so the layout scripts run. Most expected values follow from the fields
 * set just before, such as size minus padding, edge plus offset, or line count times font size.
 * Objects that have to read other components when they start are built inactive and switched on
 * only after every field is set.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class WidgetTests
{
    /// <summary>
    /// Each test starts from a fresh frame loop, so objects from earlier tests do not keep running.
    /// </summary>
    public WidgetTests() { FrameLoop.Reset(); }

    /// <summary>
    /// Makes a child with local position and scale. NGUI widgets take their size from the scale, so
    /// the scale here is the widget's width and height.
    /// </summary>
    private static GameObject Child(GameObject parent, string name, Vector3 position, Vector3 scale)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = position;
        go.transform.localScale = scale;
        return go;
    }

    [Fact]
    public void ProgressBarShowsTheMeanProgressAndReachesOneWithFloatSteps()
    {
        var go = new GameObject("Bar");
        UISprite sprite = go.AddComponent<UISprite>();
        ProgressBarBehaviour bar = go.AddComponent<ProgressBarBehaviour>();
        var a = new InProgressObjects("a");
        var b = new InProgressObjects("b");
        a.AddAnonymous(100);
        b.AddAnonymous(100);
        var seen = new List<float>();
        bar.onProgressBarUpdated += (p, before) => seen.Add(p.Progress);
        bar.Init(new List<InProgressObjects> { a, b });

        a.RemoveAnonymous(50f);
        // Each object has 100 pending. Removing 50 from a gives 0.5, b stays at 0, and their mean
        // is 0.25.
        Assert.Equal(0.25f, sprite.fillAmount, 4);
        // Thirds of 50 and of 100 do not add up exactly in float, yet the bar must still reach
        // exactly 1.
        for (int i = 0; i < 3; i++) a.RemoveAnonymous(50f / 3f);
        for (int i = 0; i < 3; i++) b.RemoveAnonymous(100f / 3f);
        Assert.Equal(1f, bar.Progress);
        Assert.Equal(1f, sprite.fillAmount);
        Assert.Equal(1f, seen[seen.Count - 1]);
    }

    [Fact]
    public void InitAgainForgetsTheEarlierProgressObjects()
    {
        var go = new GameObject("Bar");
        go.AddComponent<UISprite>();
        ProgressBarBehaviour bar = go.AddComponent<ProgressBarBehaviour>();
        var old = new InProgressObjects("old");
        old.AddAnonymous(10);
        bar.Init(new List<InProgressObjects> { old });
        var fresh = new InProgressObjects("new");
        fresh.AddAnonymous(10);
        fresh.RemoveAnonymous(5);
        bar.Init(new List<InProgressObjects> { fresh });

        // After the second Init, progress on the first object must no longer reach the bar, which
        // keeps fresh's 0 from its own AddAnonymous(10) and RemoveAnonymous(5).
        old.RemoveAnonymous(10);
        Assert.Equal(0f, bar.Progress);
    }

    [Fact]
    public void ProgressCountsPendingWorkUntilAllIsDone()
    {
        var p = new InProgressObjects("p");
        var counts = new List<int>();
        p.onChange += (o, count) => counts.Add(count);
        Assert.Equal(0f, p.Progress);
        p.AddAnonymous(100);
        p.RemoveAnonymous(99.5f);
        p.RemoveAnonymous(0.4999f);
        // A remainder of 0.5 still counts as 1 pending, but 0.0001 counts as 0 and progress
        // becomes 1.
        Assert.Equal(new[] { 100, 1, 0 }, counts);
        Assert.Equal(1f, p.Progress);
    }

    [Fact]
    public void GridPositionedSortsUpSkipsInactiveAndWrapsLines()
    {
        var grid = new GameObject("Grid");
        foreach (string n in new[] { "A", "B", "C", "D" }) Child(grid, n, new Vector3(0, 0, 3), Vector3.one);
        grid.transform.Find("D").gameObject.SetActive(false);
        UIGridPositioned layout = grid.AddComponent<UIGridPositioned>();
        layout.cellWidth = 10; layout.cellHeight = 20; layout.maxPerLine = 2; layout.margin = 5;
        layout.sorted = UIGridPositioned.Sorted.Up;
        // Up sorts the names so that C, B, A take cells left to right, two per line. x is margin 5
        // plus column times 10, y is minus row times 20, and z stays 3. The inactive D is left
        // where it was.
        FrameLoop.Step();

        Assert.Equal(new Vector3(5, 0, 3), grid.transform.Find("C").localPosition);
        Assert.Equal(new Vector3(15, 0, 3), grid.transform.Find("B").localPosition);
        Assert.Equal(new Vector3(5, -20, 3), grid.transform.Find("A").localPosition);
        Assert.Equal(new Vector3(0, 0, 3), grid.transform.Find("D").localPosition);

        layout.inverseArrangement = true;
        layout.Reposition();
        // inverseArrangement mirrors x and puts A and B on the first line.
        Assert.Equal(new Vector3(-5, 0, 3), grid.transform.Find("A").localPosition);
        Assert.Equal(new Vector3(-15, 0, 3), grid.transform.Find("B").localPosition);
    }

    [Fact]
    public void AnchorPlacesItselfAtTheWidgetSideWithOffsetAndPadding()
    {
        var root = new GameObject("Root");
        UISprite container = Child(root, "Container", new Vector3(100, 50, 0), new Vector3(200, 100, 1)).AddComponent<UISprite>();
        UIAnchorRelativeOffsetInPixels anchor = Child(root, "Anchored", new Vector3(0, 0, -2), Vector3.one).AddComponent<UIAnchorRelativeOffsetInPixels>();
        anchor.widgetContainer = container;
        anchor.side = UIAnchorRelativeOffsetInPixels.Side.TopRight;
        anchor.relativeOffset = new Vector2(0.1f, 0f);
        anchor.padding = new RectOffset(5, 0, 0, 0);
        // With the container centered on (100, 50) and sized 200 by 100, its top right is (200,
        // 100). The 0.1 offset adds 0.1 × 200 = 20 and the left padding adds 5, giving x 225. The
        // anchor keeps its own z of -2.
        FrameLoop.Step();

        Assert.Equal(new Vector3(225, 100, -2), anchor.transform.localPosition);
    }

    [Fact]
    public void PanelClipStretchTakesTheContainerClipLessPaddingOnItsAxis()
    {
        UIPanel container = new GameObject("Clip").AddComponent<UIPanel>();
        container.clipping = UIDrawCall.Clipping.SoftClip;
        container.clipRange = new Vector4(0, 0, 400, 300);
        var go = new GameObject("Stretched");
        UIPanel panel = go.AddComponent<UIPanel>();
        panel.clipRange = new Vector4(1, 2, 3, 4);
        UIPanelClipStretch stretch = go.AddComponent<UIPanelClipStretch>();
        stretch.panelContainer = container;
        stretch.padding = new RectOffset(10, 10, 20, 20);
        stretch.style = UIPanelClipStretch.Style.Horizontal;
        // Horizontal takes x and width from the container (400 minus 10 and 10 is 380) and keeps
        // the panel's own y and height of 2 and 4.
        FrameLoop.Step();

        Assert.Equal(new Vector4(0, 2, 380, 4), panel.clipRange);
    }

    [Fact]
    public void InputStretchSizesBackgroundLabelAndColliderToTheScreen()
    {
        var go = new GameObject("Input");
        UILabel label = Child(go, "Label", Vector3.zero, new Vector3(20, 20, 1)).AddComponent<UILabel>();
        Child(go, "Background", Vector3.zero, new Vector3(50, 40, 1)).AddComponent<UISprite>();
        UIInputStretch stretch = go.AddComponent<UIInputStretch>();
        stretch.panelContainer = new GameObject("Screen").AddComponent<UIPanel>();
        stretch.relativeSize = new Vector2(0.5f, 1f);
        stretch.padding = new RectOffset(10, 10, 0, 0);
        stretch.labelPadding = 4;
        stretch.style = UIInputStretch.Style.Horizontal;
        // Half the screen width less 10 and 10 of padding sizes the background and collider. The
        // label's line width is 4 smaller again, and the background keeps its height of 40.
        FrameLoop.Step();

        Assert.Equal(new Vector3(Screen.width * 0.5f - 20, 40, 1), go.transform.Find("Background").localScale);
        Assert.Equal((int)(Screen.width * 0.5f - 24), label.lineWidth);
        Assert.Equal(Screen.width * 0.5f - 20, go.GetComponent<BoxCollider>().size.x);
    }

    [Fact]
    public void LabelStretchGrowsTheContainerToTheTextLines()
    {
        UISprite container = new GameObject("Box").AddComponent<UISprite>();
        container.pivot = UIWidget.Pivot.TopLeft;
        container.transform.localScale = new Vector3(300, 40, 1);
        var go = new GameObject("Text");
        go.transform.localScale = new Vector3(20, 20, 1);
        go.AddComponent<UILabel>().text = "one\ntwo\nthree";
        UILabelStretchAndGrow grow = go.AddComponent<UILabelStretchAndGrow>();
        grow.widgetContainer = container;
        grow.padding = new RectOffset(5, 5, 5, 5);
        // Three lines at font size 20 make 60, and padding 5 above and below gives 70. The line
        // width is 300 less 5 and 5.
        FrameLoop.Step();

        Assert.Equal(70f, container.transform.localScale.y);
        Assert.Equal(290, go.GetComponent<UILabel>().lineWidth);
    }

    [Fact]
    public void GameObjectStrechCoversTheAttachedTreeAndNotifiesOnlyOnChange()
    {
        var attached = new GameObject("Attached");
        attached.transform.localPosition = new Vector3(10, 20, 0);
        Child(attached, "Part", new Vector3(30, 0, 0), new Vector3(20, 10, 1));
        UIGameObjectStrech strech = new GameObject("Background").AddComponent<UIGameObjectStrech>();
        strech.attachedGameObject = attached;
        strech.border = new RectOffset();
        strech.repositionAuto = true;
        int calls = 0;
        strech.onReposition = () => calls++;
        FrameLoop.Step();
        // The second step finds nothing changed, so onReposition fires only once.
        FrameLoop.Step();

        // The background is placed and scaled to cover the attached root and its Part child
        // together.
        Assert.Equal(new Vector3(29.75f, 20, 0), strech.transform.position);
        Assert.Equal(new Vector3(40.5f, 10, 1), strech.transform.localScale);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void SpriteSequenceStepsItsFramesAndWrapsAround()
    {
        var go = new GameObject("Anim");
        UISprite sprite = go.AddComponent<UISprite>();
        sprite.atlas = go.AddComponent<UIAtlas>();
        sprite.atlas.spriteList.Add(new UIAtlas.Sprite { name = "b", outer = new Rect(0, 0, 32, 16) });
        UISpriteSequence sequence = go.AddComponent<UISpriteSequence>();
        sequence.frames = new List<UISpriteFrame> { new UISpriteFrame { spriteName = "a", seconds = 0.1f }, new UISpriteFrame { spriteName = "b", seconds = 0.2f } };
        // The first frame is shown after one step. The atlas holds no sprite "a", so no size is
        // taken from it.
        FrameLoop.Step();
        Assert.Equal("a", sprite.spriteName);

        Assert.True(FrameLoop.RunUntil(() => sprite.spriteName == "b", 0.2f));
        // Switching to "b" resizes the object to that sprite's 32 by 16 size in the atlas.
        Assert.Equal(new Vector3(32, 16, 1), go.transform.localScale);
        // After b's 0.2 s the sequence wraps back to the first frame.
        Assert.True(FrameLoop.RunUntil(() => sprite.spriteName == "a", 0.3f));
    }

    private static (UICheckbox, GameObject) ControlledCheckbox(UIChecboxControlledAction.Action action, bool inverse)
    {
        var go = new GameObject("Check");
        // Built inactive so the target, action, value and inverse are set before the controlled
        // action starts and reads the checkbox.
        go.SetActive(false);
        UICheckbox checkbox = go.AddComponent<UICheckbox>();
        UIChecboxControlledAction controlled = go.AddComponent<UIChecboxControlledAction>();
        controlled.target = Child(go, "Target", new Vector3(1, 1, 0), Vector3.one);
        controlled.action = action;
        controlled.value = new Vector3(2, 3, 1);
        controlled.inverse = inverse;
        go.SetActive(true);
        FrameLoop.Step();
        return (checkbox, controlled.target);
    }

    [Fact]
    public void CheckboxActionScalesTheTargetWhileChecked()
    {
        var (checkbox, target) = ControlledCheckbox(UIChecboxControlledAction.Action.Scale, false);
        // A new checkbox starts checked, so the target takes the value as its scale.
        Assert.Equal(new Vector3(2, 3, 1), target.transform.localScale);

        checkbox.SendMessage("OnClick");
        Assert.False(checkbox.isChecked);
        // Unchecking puts the target back to the scale it had before, (1, 1, 1).
        Assert.Equal(Vector3.one, target.transform.localScale);
    }

    [Fact]
    public void InverseActionHidesTheTargetWhileCheckedAndStopsAfterDestroy()
    {
        var (checkbox, target) = ControlledCheckbox(UIChecboxControlledAction.Action.Activate, true);
        // inverse reverses the action, so the target is inactive while the box is checked.
        Assert.False(target.activeSelf);

        checkbox.isChecked = false;
        Assert.True(target.activeSelf);

        Object.DestroyImmediate(checkbox.GetComponent<UIChecboxControlledAction>());
        checkbox.isChecked = true;
        // Once the controlled action is destroyed, checking the box no longer changes the target.
        Assert.True(target.activeSelf);
    }

    [Fact]
    public void SelteZoTableRaisesOnUpdatedWhenAChildIsShownOrHidden()
    {
        var bar = new GameObject("TopBar");
        Child(bar, "SelteZo", Vector3.zero, Vector3.one);
        SelteZoBehaviour selteZo = bar.AddComponent<SelteZoBehaviour>();
        SelteZoTableBehaviour table = Child(bar, "Table", Vector3.zero, Vector3.one).AddComponent<SelteZoTableBehaviour>();
        SelteZoChildBehaviour child = Child(table.gameObject, "Shop", Vector3.zero, Vector3.one).AddComponent<SelteZoChildBehaviour>();
        var updates = new List<SelteZoTableBehaviour>();
        table.OnUpdated += t => updates.Add(t);
        FrameLoop.Step();

        child.SetActive(false);
        child.SetActive(false);
        child.SetActive(true);
        // The second SetActive(false) changes nothing and raises no event, so only the hide and
        // the show are reported.
        Assert.Equal(new[] { table, table }, updates);
        Assert.Same(table, child.SelteZoTable);
        Assert.Same(selteZo, SelteZoBehaviour.Instance);
    }

    [Fact]
    public void UserRowStretchesItsOutlineToTheClippingBackground()
    {
        // Nothing links this background to the row except its object name "ClippingBG".
        new GameObject("ClippingBG").AddComponent<UISprite>().transform.localScale = new Vector3(300, 200, 1);
        var row = new GameObject("User");
        row.SetActive(false);
        UserBehaviour user = row.AddComponent<UserBehaviour>();
        user.outlineStretch = Child(row, "Outline", Vector3.zero, Vector3.one).AddComponent<UIStretchWithPadding>();
        user.outlineStretch.padding = new RectOffset(10, 10, 10, 10);
        row.SetActive(true);
        FrameLoop.Step();

        // 300 by 200 less 10 on each side gives 280 by 180.
        Assert.Equal(new Vector3(280, 180, 1), user.outlineStretch.transform.localScale);
    }

    [Fact]
    public void ScoreItemIsFilledWithTheNameAndPoints()
    {
        var row = new GameObject("ScoreItem");
        row.SetActive(false);
        UILabel name = Child(row, "Name", Vector3.zero, Vector3.one).AddComponent<UILabel>();
        UILabel points = Child(row, "Points", Vector3.zero, Vector3.one).AddComponent<UILabel>();
        ScoreItemBehaviour item = row.AddComponent<ScoreItemBehaviour>();
        row.SetActive(true);

        item.Init("Ana", 1200);
        // Name and points are written into the "Name" and "Points" child labels, with the points
        // as a plain number.
        Assert.Equal(("Ana", "1200"), (name.text, points.text));
    }
}
