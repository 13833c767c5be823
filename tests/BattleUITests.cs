/*
 * Each test builds its objects in code, drives them with SendMessage calls and engine frames
 * (mostly in fixed 0.25 s steps), then checks fields, transforms, callbacks and logs. The
 * constructor resets UFTest, and Dispose undoes the static state the tests write: the engine, the
 * AtlasMgr singleton, the emotion code table, the animation audio hook, UICamera's last world
 * position and the mouse position, so one test's values are cleared before the next. Objects whose
 * fields must be set before OnEnable are built inactive and switched on afterwards. Many tests end
 * by asserting Engine.LastException is null, so an exception thrown inside a frame fails the test
 * even when every other check passes.
 */
using System;
using System.Collections.Generic;
using Battle;
using UnityEngine;
using Xunit;

// The battle UI widgets (emotion label, hyperlinks, intro animations, battle hint), the battle map (map grid, life bar,
// text fade, map colour) and the input scripts (drag spring-back, figure parts, mouse listeners), driven through
// messages and frames as Unity and NGUI would.
public class BattleUITests : IDisposable
{
    /// <summary>
    /// Four frames of this step make one second, which is how the timed expectations below are
    /// worked out.
    /// </summary>
    const float Dt = 0.25f;

    public BattleUITests()
    {
        UFTest.Reset();
    }

    public void Dispose()
    {
        Engine.Reset();
        UFTest.Cleanup();
        // Clearing the singleton by reflection makes the next EmotionAtlas call initialise a fresh
        // AtlasMgr instead of reusing this test's atlases.
        TestHarness.SetField(typeof(AtlasMgr), "s_instance", null);
        // Tests add their own emotion codes to this shared table, so it is emptied to keep codes
        // from leaking into other tests.
        UIEmotionLabel.s_code2resDic.Clear();
        UIAnimationBase.AudioFunc = null;
        UICamera.lastWorldPosition = Vector3.zero;
        Input.mousePosition = Vector3.zero;
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // Positions are compared by distance with a small tolerance, because they come out of
        // float arithmetic and may not match exactly.
        Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + " but was " + actual);
    }

    // An inactive object, so fields can be set before OnEnable as a scene would have them.
    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // AtlasMgr initialised from an atlas root that lists EmotionAtlas holding the given frame (a UISpriteData).
    static UIAtlas EmotionAtlas(string frame)
    {
        UFTest.InitRes();
        // The root asset lists the atlas by name, and the bundle's second entry is that atlas
        // object, a UIAtlas whose spriteList holds only the given frame.
        UFTest.Bundle("ngui/AtlasRoot.bundle", UFTest.Asset("Root", "AtlasRoot", "{\"AtlasList\":[\"@EmotionAtlas\"]}"),
            "{\"name\":\"EmotionAtlas\",\"type\":\"GameObject\",\"components\":[{\"type\":\"UIAtlas\",\"fields\":{\"spriteList\":[" + frame + "]}}]}");
        bool ready = false;
        // Init finishes asynchronously, so the callback sets a flag and RunUntil pumps frames,
        // with a limit of 1000, until the flag is set.
        AtlasMgr.Instance.Init(() => ready = true);
        Assert.True(Engine.RunUntil(() => ready, 1000));
        return AtlasMgr.Instance.GetAtlas("EmotionAtlas");
    }

    static UIEmotionLabel EmotionLabel(string text)
    {
        var label = new GameObject("label").AddComponent<UIEmotionLabel>();
        // This is the layer that the created sprite child must copy, as the first emotion test
        // checks.
        label.gameObject.layer = 5;
        label.fontSize = 16;
        label.text = text;
        return label;
    }

    // ---- battle UI widgets ----

    [Fact]
    public void EmotionLabel_MarkerBecomesBlankAndAtlasSprite()
    {
        var atlas = EmotionAtlas("{\"name\":\"smile01\",\"width\":32,\"height\":16}");
        // Code 1 maps to the prefix smile; with the 01 suffix this gives the atlas frame smile01
        // that the sprite gets.
        UIEmotionLabel.s_code2resDic["1"] = "smile";
        var label = EmotionLabel("ab#1#cd");

        label.ShowEmotionLabel();

        // 32 wide takes 7 spaces; the sprite sits where the marker began (2 chars of 16), half a line down.
        Assert.Equal("ab       cd", label.text);
        // The single child is the sprite made for the marker; the plain text makes no children.
        Assert.Equal(1, label.transform.childCount);
        var go = label.transform.GetChild(0).gameObject;
        var sprite = go.GetComponent<UISprite>();
        Assert.Same(atlas, sprite.atlas);
        Assert.Equal("smile01", sprite.spriteName);
        Assert.Equal(32, sprite.width);
        Assert.Equal(16, sprite.height);
        Assert.Equal(UIWidget.Pivot.BottomLeft, sprite.pivot);
        // The animation cycles frames by prefix, so it gets smile rather than the frame name
        // smile01.
        Assert.Equal("smile", go.GetComponent<UISpriteAnimation>().namePrefix);
        Assert.Equal(5, go.layer);
        Near(new Vector3(32, -16, 0), go.transform.localPosition);

        // Showing again replaces the old sprites.
        label.text = "#1#";
        label.ShowEmotionLabel();
        // The old sprite is destroyed, which takes effect only after a frame, so the checks follow
        // Engine.Frame; Assert.False(go) relies on a destroyed object comparing as false.
        Engine.Frame();
        Assert.False(go);
        Assert.Equal(1, label.transform.childCount);
        Assert.Equal("       ", label.text);
        // With no text before the marker, the sprite moves to x 0 at the same line depth.
        Near(new Vector3(0, -16, 0), label.transform.GetChild(0).localPosition);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void EmotionLabel_UnknownCodesLoneHashMissingFrameAndTallSprite()
    {
        // This atlas has big01 but no smile01, so code 1 finds no first frame, while code 2 does.
        EmotionAtlas("{\"name\":\"big01\",\"width\":32,\"height\":40}");
        UIEmotionLabel.s_code2resDic["1"] = "smile";
        UIEmotionLabel.s_code2resDic["2"] = "big";

        // "#9#" and "#a#" are no codes and stay; "#1#" has no first frame, so it goes with no padding; a lone # stays.
        var label = EmotionLabel("#9#a#1#b#");
        label.ShowEmotionLabel();
        Assert.Equal("#9#ab#", label.text);
        Assert.Equal(1, label.transform.childCount);
        // The one child sits at x 64, four 16-wide characters ("#9#a") in, where #1# began, even
        // though that marker got no padding.
        Near(new Vector3(64, -16, 0), label.transform.GetChild(0).localPosition);

        // A 40 tall sprite on 16 high lines pushes its line down two breaks and sits on it.
        var tall = EmotionLabel("ab#2#cd");
        tall.ShowEmotionLabel();
        // Two breaks are added above the line, so the sprite's y of -48 is three 16-high lines
        // down, on the line that now holds "ab", and x 32 is two characters in.
        Assert.Equal("\n\nab       cd", tall.text);
        Near(new Vector3(32, -48, 0), tall.transform.GetChild(0).localPosition);

        // Shown again, the same text is laid out the same way.
        tall.text = "ab#2#cd";
        tall.ShowEmotionLabel();
        // The frame lets the replaced sprite be destroyed, so GetChild(0) below is the new one.
        Engine.Frame();
        Assert.Equal("\n\nab       cd", tall.text);
        Near(new Vector3(32, -48, 0), tall.transform.GetChild(0).localPosition);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void HyperLinkClick_CallsOnClickWithUrlUnderTouch()
    {
        var go = new GameObject("link");
        var label = go.AddComponent<UILabel>();
        label.fontSize = 16;
        label.text = "see [url=http://a]here[/url] now";
        var click = go.AddComponent<HyperLinkClick>();
        var urls = new List<string>();

        // No handler yet: the click is only logged.
        UICamera.lastWorldPosition = new Vector3(72, -8, 0);
        go.SendMessage("OnClick");
        // The handler is set only after the first click, so that click must add nothing to the
        // list.
        click.onClick = urls.Add;
        go.SendMessage("OnClick");
        // Plain text before and after the link.
        UICamera.lastWorldPosition = new Vector3(8, -8, 0);
        go.SendMessage("OnClick");
        UICamera.lastWorldPosition = new Vector3(136, -8, 0);
        go.SendMessage("OnClick");

        // Only the second click, with a handler and over the link, reports the URL.
        Assert.Equal(new[] { "http://a" }, urls);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void UIAnimations_HoldDuringDelayThenRunToEnd()
    {
        var sounds = new List<int>();
        UIAnimationBase.AudioFunc = sounds.Add;
        var go = Inactive("intro");
        var widget = go.AddComponent<UIWidget>();
        var alpha = go.AddComponent<UIAnimationAlpha>();
        // Each of the three animations waits 0.5 s, which is two frames of Dt.
        alpha.Delay = 0.5f;
        alpha.StartAlpha = 0.2f;
        alpha.AudioId = 7;
        var scaleGo = Inactive("scale");
        var scale = scaleGo.AddComponent<UIAnimationScale>();
        scale.Delay = 0.5f;
        scale.From = Vector3.one;
        scale.To = new Vector3(2, 2, 2);
        var typeGo = Inactive("type");
        var label = typeGo.AddComponent<UILabel>();
        label.text = "hello";
        typeGo.AddComponent<UIAnimationTypeWrite>().Delay = 0.5f;
        go.SetActive(true);
        scaleGo.SetActive(true);
        typeGo.SetActive(true);

        // At 0.25 s all three are still in their delay: the alpha holds StartAlpha, both scales
        // are zero, no typewriter exists and no sound has played.
        Engine.Frame(Dt);
        Assert.Equal(0.2f, widget.alpha, 4);
        Near(Vector3.zero, scaleGo.transform.localScale);
        Near(Vector3.zero, typeGo.transform.localScale);
        Assert.Null(typeGo.GetComponent<TypewriterEffect>());
        Assert.Empty(sounds);

        // At 0.5 s the delay ends: the alpha restarts from 0, both scales jump to 1 and one
        // typewriter effect is added.
        Engine.Frame(Dt);
        Assert.Equal(0f, widget.alpha, 4);
        Near(Vector3.one, scaleGo.transform.localScale);
        Near(Vector3.one, typeGo.transform.localScale);
        Assert.Single(typeGo.GetComponents<TypewriterEffect>());

        // Half a second into the run the alpha is 0.5 and the scale 1.5, halfway from 1 to 2,
        // which gives a one-second run.
        Engine.RunFrames(2, Dt);
        Assert.Equal(0.5f, widget.alpha, 4);
        Near(new Vector3(1.5f, 1.5f, 1.5f), scaleGo.transform.localScale);
        Assert.Equal("hello", label.text);

        // At 1.25 s into the run every animation has ended: the targets are reached, the
        // typewriter is removed and sound 7 has played once.
        Engine.RunFrames(3, Dt);
        Assert.Equal(1f, widget.alpha, 4);
        Near(new Vector3(2, 2, 2), scaleGo.transform.localScale);
        Assert.Null(typeGo.GetComponent<TypewriterEffect>());
        Assert.Equal(new[] { 7 }, sounds);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void UIAnimations_LoopPingPongPlayCountAndRestartOnEnable()
    {
        UIAnimationScale Make(UIAnimationBase.Style style)
        {
            var go = Inactive(style.ToString());
            var a = go.AddComponent<UIAnimationScale>();
            a.PlayStyle = style;
            a.PlayCount = 2;
            // From is left at its default, which ends up as zero, as the ping-pong result below
            // shows.
            a.To = new Vector3(4, 4, 4);
            go.SetActive(true);
            return a;
        }
        var loop = Make(UIAnimationBase.Style.Loop);
        var ping = Make(UIAnimationBase.Style.PingPong);

        Engine.RunFrames(5, Dt);
        // After 1.25 s with one-second legs, the loop has restarted and is a quarter of the way to
        // 4 (scale 1), while the ping-pong is a quarter of the way back (scale 3).
        Near(new Vector3(1, 1, 1), loop.transform.localScale);
        Near(new Vector3(3, 3, 3), ping.transform.localScale);
        // Two cycles end the animation: loop at To, ping-pong back at From, and they stay there.
        Engine.RunFrames(4, Dt);
        Near(new Vector3(4, 4, 4), loop.transform.localScale);
        Near(Vector3.zero, ping.transform.localScale);

        // Disabling cuts a typewriter run short and removes its effect; enabling starts over, with one effect again.
        var typeGo = Inactive("type");
        typeGo.AddComponent<UILabel>().text = "hi";
        typeGo.AddComponent<UIAnimationTypeWrite>().Delay = 0.5f;
        typeGo.SetActive(true);
        Engine.RunFrames(2, Dt);
        Assert.NotNull(typeGo.GetComponent<TypewriterEffect>());
        typeGo.SetActive(false);
        Engine.Frame(Dt);
        Assert.Null(typeGo.GetComponent<TypewriterEffect>());
        typeGo.SetActive(true);
        // Re-enabling resets the scale to zero at once, before any frame runs.
        Near(Vector3.zero, typeGo.transform.localScale);
        // The 0.5 s delay starts over, so no effect exists after one frame and exactly one exists
        // after two; Single also shows the old effect was not left behind.
        Engine.Frame(Dt);
        Assert.Null(typeGo.GetComponent<TypewriterEffect>());
        Engine.Frame(Dt);
        Assert.Single(typeGo.GetComponents<TypewriterEffect>());
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void BattleHint_CountsActiveTime()
    {
        var hint = new GameObject("hint").AddComponent<BattleHintScript>();
        Engine.RunFrames(4, Dt);
        // Four 0.25 s frames give one second.
        Assert.Equal(1f, hint.RunTime, 4);
        hint.gameObject.SetActive(false);
        // An inactive object gets no updates, so the count stays at one second.
        Engine.RunFrames(4, Dt);
        Assert.Equal(1f, hint.RunTime, 4);
    }

    // ---- battle map ----

    // 18 cells on a 6 x 3 grid; left slots s are cells s, right slots s are cells 17 - s.
    static MapScirpt Map(out List<MapGrid> grids)
    {
        var map = new GameObject("map").AddComponent<MapScirpt>();
        grids = new List<MapGrid>();
        for (int i = 0; i < 18; i++)
        {
            // Cell i sits in column i % 6 and row i / 6; for example, cell 13 is column 1, row 2.
            grids.Add(new MapGrid(i % 6, i / 6, new Vector2(i * 10, 0)) { idx = i });
            if (i < 9)
            {
                map.DragGroup0Idxs.Add(i);
                map.DragGroup1Idxs.Add(17 - i);
            }
        }
        map.MapGridList = grids;
        // Reset is called only after the grid list and both drag groups are filled.
        map.Reset();
        return map;
    }

    [Fact]
    public void MapScirpt_GridLookupsAndBackPoints()
    {
        List<MapGrid> g;
        var map = Map(out g);

        Assert.Same(g[4], map.GetLeftMapGrid(4));
        Assert.Same(g[17], map.GetRightMapGrid(0));
        // Column 1, row 2 is cell 1 + 2 * 6 = 13.
        Assert.Same(g[13], map.GetGrid(1, 2));
        // Row 5 has no cells, so this lookup gives null rather than throwing.
        Assert.Null(map.GetGrid(5, 5));

        // Left slots face right slots 5/7/8, right slots face left slots 0/1/2, by row.
        int[] toRight = { 5, 7, 5, 8, 7, 5, 8, 7, 8 };
        int[] toLeft = { 0, 1, 0, 2, 1, 0, 2, 1, 2 };
        for (int s = 0; s < 9; s++)
        {
            // The second argument is a cell index; for example, left cell 0 faces right slot 5,
            // which is cell 12, and right cell 17 (slot 0) faces left cell 0.
            Assert.Same(g[17 - toRight[s]], map.GetBackPointGrid(true, s));
            Assert.Same(g[toLeft[s]], map.GetBackPointGrid(false, 17 - s));
        }
    }

    [Fact]
    public void MapScirpt_NotOnSideOutOfBoundsAndLateCells()
    {
        List<MapGrid> g;
        var map = Map(out g);

        // Cell 14 is not a left cell and cell 4 is not a right cell, so each side lookup finds
        // nothing.
        Assert.Null(map.GetBackPointGrid(true, 14));
        Assert.Null(map.GetBackPointGrid(false, 4));
        // An x equal to the width count is past the lookup array, so it throws instead of
        // returning null.
        Assert.Throws<IndexOutOfRangeException>(() => map.GetGrid(MapDef.WidthCount, 0));
        // The lookup array is filled on first use only.
        g.Add(new MapGrid(7, 7, new Vector2()) { idx = 18 });
        Assert.Null(map.GetGrid(7, 7));
    }

    [Fact]
    public void MapGrid_ActorTagsNeighboursAndReachability()
    {
        List<MapGrid> g;
        var map = Map(out g);
        g[0].Neighbors.AddRange(new[] { 1, 6 });
        g[1].AddActorTag(3);
        // The repeated tag is stored once, so the list holds 3 and 4.
        g[1].AddActorTag(3);
        g[1].AddActorTag(4);
        g[6].AddActorTag(3);
        g[2].AddActorTag(3);
        Assert.Equal(new[] { 3, 4 }, g[1].ActorTagList);
        Assert.False(g[1].IsWeakReachable);

        // Tag 3 is removed only from cell 0's neighbours, cells 1 and 6; cell 2 is not a neighbour
        // and keeps it.
        map.RemoveNeighborsActorTag(0, 3);
        Assert.Equal(new[] { 4 }, g[1].ActorTagList);
        Assert.False(g[1].IsWeakReachable);
        Assert.False(g[6].ContainActorTag(3));
        // Cell 6 has no tags left and becomes weakly reachable, while cell 1 still has tag 4 and
        // does not.
        Assert.True(g[6].IsWeakReachable);
        Assert.True(g[2].ContainActorTag(3));
        // Removing a tag the cell does not have changes nothing.
        g[6].RemoveActorTag(99);
        Assert.True(g[6].IsWeakReachable);

        g[3].SetReachable(false, 5);
        Assert.False(g[3].IsReachable);
        Assert.Equal(5, g[3].TargetTag);
        g[3].SetReachable(true, 5);
        Assert.True(g[3].IsReachable);
        // The target tag is kept only while the cell is unreachable; making it reachable clears
        // the tag to 0.
        Assert.Equal(0, g[3].TargetTag);

        // Equality goes by idx alone, so a grid at other coordinates with idx 3 equals cell 3.
        Assert.True(new MapGrid(40, 40, new Vector2()) { idx = 3 }.Equals(g[3]));
        Assert.False(g[4].Equals(g[3]));
    }

    [Fact]
    public void LifeBar_ShowsThenHidesWhenTimerRunsOut()
    {
        var bar = Inactive("bar").AddComponent<LifeBar>();
        bar.Red = new GameObject("red").AddComponent<tk2dTiledSprite>();
        bar.Green = new GameObject("green").AddComponent<tk2dSlicedSprite>();
        // The colours start as transparent black, so the white seen after Show must come from Show
        // itself.
        bar.Red.color = bar.Green.color = new Color(0, 0, 0, 0);
        float percent = -1;
        bar.ScaleTo = p => percent = p;

        // Show hands the fraction to ScaleTo, turns both bars white and activates the inactive
        // object.
        bar.Show(0.4f, 1f);
        Assert.Equal(0.4f, percent);
        Assert.Equal(Color.white, bar.Red.color);
        Assert.Equal(Color.white, bar.Green.color);
        Assert.True(bar.gameObject.activeSelf);
        // After 0.75 s of a one-second show the bar is still up; the fourth frame reaches one
        // second and hides it.
        Engine.RunFrames(3, Dt);
        Assert.True(bar.gameObject.activeSelf);
        Engine.Frame(Dt);
        Assert.False(bar.gameObject.activeSelf);

        // No show time: it stays up.
        bar.Show(1f, 0f);
        Engine.RunFrames(20, Dt);
        Assert.True(bar.gameObject.activeSelf);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void TkTweenColor_FadesAfterDelayAndRestartsOnEnable()
    {
        var go = Inactive("dmg");
        var mesh = go.AddComponent<tk2dTextMesh>();
        mesh.color = new Color(1, 0, 0, 1);
        var tween = go.AddComponent<TkTweenColor>();
        tween.Delay = 1f;
        tween.TimeLen = 2f;
        tween.From = 1f;
        tween.To = 0f;

        // The second pass repaints the mesh red after disabling, so it checks that enabling again
        // repeats the same fade.
        for (int pass = 0; pass < 2; pass++)
        {
            go.SetActive(true);
            // Enabling turns the red mesh white at once.
            Assert.Equal(Color.white, mesh.color);
            Engine.Frame(0.5f);
            // At 0.5 s the one-second delay is still running, so the alpha stays at From.
            Assert.Equal(1f, mesh.color.a, 4);
            Engine.RunFrames(3, 0.5f);
            // At 2 s the fade is one second into its two seconds, so the alpha is halfway from 1
            // to 0.
            Assert.Equal(0.5f, mesh.color.a, 4);
            // It rests at To.
            Engine.RunFrames(4, 0.5f);
            Assert.Equal(0f, mesh.color.a, 4);
            Assert.Equal(1f, mesh.color.r);
            go.SetActive(false);
            mesh.color = new Color(1, 0, 0, 1);
        }
    }

    [Fact]
    public void MapResRoot_SetColorTintsEveryMaterial()
    {
        var root = new GameObject("res").AddComponent<MapResRoot>();
        root.mats = new[] { new Material((Shader)null), new Material((Shader)null) };
        var dusk = new Color(0.5f, 0.4f, 0.3f, 1f);
        root.SetColor(dusk);
        Assert.Equal(dusk, root.mats[0].color);
        Assert.Equal(dusk, root.mats[1].color);
    }

    // ---- input scripts ----

    [Fact]
    public void DragConstraint_CapsDragAndSpringsBack()
    {
        var go = new GameObject("piece");
        go.transform.localPosition = new Vector3(10, 0, 0);
        go.AddComponent<DragConstraint>();
        // The frame runs Start before any input arrives.
        Engine.Frame();

        Input.mousePosition = new Vector3(100, 100, 0);
        go.SendMessage("OnPress", true);
        Input.mousePosition = new Vector3(106, 108, 0);
        // The piece follows the mouse offset since the press, (6, 8), from its rest position (10,
        // 0).
        go.SendMessage("OnDrag", new Vector2(6, 8));
        Near(new Vector3(16, 8, 0), go.transform.localPosition);
        // 50 away is capped to the limit of 15 in the same direction.
        Input.mousePosition = new Vector3(130, 140, 0);
        go.SendMessage("OnDrag", new Vector2(24, 32));
        // The offset (30, 40) has length 50; scaled to 15 it becomes (9, 12), which is added to
        // the rest position.
        Near(new Vector3(19, 12, 0), go.transform.localPosition);

        go.SendMessage("OnPress", false);
        // Releasing starts an iTween back to rest, and RunUntil waits until the tween has removed
        // itself.
        Assert.True(Engine.RunUntil(() => go.GetComponent<iTween>() == null, 100));
        Near(new Vector3(10, 0, 0), go.transform.localPosition);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void DragConstraint_LimitScalesWithWorldAndPressStopsSpringBack()
    {
        var parent = new GameObject("board");
        parent.transform.localScale = new Vector3(2, 2, 2);
        var go = new GameObject("piece");
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<DragConstraint>();
        Engine.Frame();

        // Unity's own mouse messages; at world scale 2 the limit is 30.
        Input.mousePosition = Vector3.zero;
        go.SendMessage("OnMouseDown");
        Input.mousePosition = new Vector3(0, 40, 0);
        go.SendMessage("OnMouseDrag");
        // A 40-unit drag straight up is capped at 30.
        Near(new Vector3(0, 30, 0), go.transform.localPosition);

        go.SendMessage("OnMouseUp");
        Engine.RunFrames(5);
        Vector3 caught = go.transform.localPosition;
        // After five frames the spring-back is still moving, so the piece is somewhere between 30
        // and rest.
        Assert.NotEqual(30f, caught.y);
        Input.mousePosition = Vector3.zero;
        // A new press stops the tween, so ten more frames leave the piece where it was caught.
        go.SendMessage("OnMouseDown");
        Engine.RunFrames(10);
        Near(caught, go.transform.localPosition);
        Assert.Null(go.GetComponent<iTween>());
        // The next drag starts from the rest position, not from where the piece was caught.
        Input.mousePosition = new Vector3(0, 10, 0);
        go.SendMessage("OnMouseDrag");
        Near(new Vector3(0, 10, 0), go.transform.localPosition);
    }

    [Fact]
    public void FigureEvent_RaisesPartEventFromListenerPress()
    {
        var go = new GameObject("leg");
        var figure = go.AddComponent<FigureEvent>();
        // Adding FigureEvent brings an IEListener with it.
        Assert.NotNull(go.GetComponent<IEListener>());
        figure.Part = FigurePart.Leg;
        var log = new List<string>();
        figure.PartEvent = (part, state) => log.Add(part + ":" + state);
        // The frame runs Start, where the figure hooks itself into the listener.
        Engine.Frame();

        go.SendMessage("OnMouseDown");
        // The press is held back until the end of the frame, so it is logged before the release
        // that follows.
        Assert.Empty(log);
        Engine.Frame();
        go.SendMessage("OnMouseUp");
        Assert.Equal(new[] { "Leg:True", "Leg:False" }, log);
    }

    [Fact]
    public void FigureEvent_TakesOverPressHandlerAndReenablesCollider()
    {
        var go = new GameObject("head");
        var box = go.AddComponent<BoxCollider2D>();
        box.enabled = false;
        var listener = go.AddComponent<IEListener>();
        int earlier = 0;
        listener.onPress = (g, s) => earlier++;
        var figure = go.AddComponent<FigureEvent>();
        var log = new List<FigurePart>();
        figure.PartEvent = (part, state) => log.Add(part);
        // Before Start the earlier handler still gets the press, and the first enable leaves the collider alone.
        go.SendMessage("OnMouseUp");
        Assert.Equal(1, earlier);
        Assert.False(box.enabled);

        Engine.Frame();
        go.SendMessage("OnMouseUp");
        // After Start the figure's handler replaces the earlier one, which gets no more presses.
        Assert.Equal(1, earlier);
        Assert.Equal(FigurePart.Head, Assert.Single(log));

        go.SetActive(false);
        // The second enable is the one that switches the collider back on.
        go.SetActive(true);
        Assert.True(box.enabled);
    }

    [Fact]
    public void Listeners_ForwardMouseMessages()
    {
        var log = new List<string>();
        var ie = new GameObject("ie").AddComponent<IEListener>();
        ie.onHover = (g, s) => log.Add("hover:" + s);
        ie.onOver = g => log.Add("over");
        ie.onPress = (g, s) => log.Add("press:" + s);
        ie.onDrag = g => log.Add("drag");
        var scene = new GameObject("tile").AddComponent<ISceneListener>();
        scene.onHover = (g, s) => log.Add("hover:" + s);
        scene.onOver = g => log.Add("over");
        scene.onPress = (g, s) => log.Add("press:" + s);
        scene.onDrag = g => log.Add("drag");
        // These listeners have no handlers; sending every message to them must log nothing and
        // throw nothing.
        var bare = new[] { new GameObject("bare").AddComponent<IEListener>().gameObject, new GameObject("bare2").AddComponent<ISceneListener>().gameObject };

        foreach (var go in new[] { ie.gameObject, scene.gameObject, bare[0], bare[1] })
        {
            log.Clear();
            foreach (var msg in new[] { "OnMouseEnter", "OnMouseOver", "OnMouseDrag", "OnMouseExit", "OnMouseDown", "OnMouseUp" })
                go.SendMessage(msg);
            // The press waits for the end of the frame, so a quick click delivers the release first.
            Engine.Frame();
            if (go.name.StartsWith("bare"))
                Assert.Empty(log);
            else
                Assert.Equal(new[] { "hover:True", "over", "drag", "hover:False", "press:False", "press:True" }, log);
        }
        Assert.Null(Engine.LastException);
    }
}
