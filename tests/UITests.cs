/*
 * Tests for the UI against the Engine: each test starts from static state reset in the
 * constructor, builds its objects or the startup scene, drives them through SendMessage events and
 * Engine.RunFrames or RunUntil, and checks the result. Each test ends by checking that
 * Engine.LastException stayed null, so an exception thrown inside a frame fails the test even when
 * the other asserts pass. The atlas and font tests write bundle files with Write first, and then
 * let the managers load them asynchronously until their callbacks run. The grid tests share the
 * DragGrid fixture and read the pooled items through the RefreshIconCallback record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JallaTor;
using JallaTor.Common;
using JallaTor.UI;
using Player;
using UnityEngine;
using UnityFramework.Resource;
using Xunit;

// The UI: MsgBox, StartUpFrame and DevFrame on the Player's startup scene; AtlasMgr and FontMgr over
// JSON bundles in a temp res folder; NGUIDragIcon/NGUIDragItem, UIGridSort and SpriteNationalManager.
public class UITests : IDisposable
{
    /// <summary>
    /// Root folder taken from UFTest after its reset; Write puts every bundle and resource under
    /// it, and UFTest.Cleanup in Dispose removes it.
    /// </summary>
    readonly string m_dir;

    public UITests()
    {
        // Reset comes first so that UFTest.Root on the next line is read from the reset state.
        UFTest.Reset();
        m_dir = UFTest.Root;
        UnityEngine.Application.platform = RuntimePlatform.LinuxPlayer;
        // Chinese is the starting language; the SetLang and SpriteNationalManager tests change it
        // to English and rely on that being a change.
        Localization.language = "Chinese";
        // Resources loads from res/Resources under the temp root, which is where Write puts paths
        // that start with "res/".
        Resources.RootPath = Path.Combine(m_dir, "res/Resources");
        // Clearing the private singletons makes AtlasMgr.Instance and FontMgr.Instance build new
        // managers, so no atlas, frame status or font survives from an earlier test.
        TestHarness.SetField(typeof(AtlasMgr), "s_instance", null);
        TestHarness.SetField(typeof(FontMgr), "s_instance", null);
    }

    public void Dispose()
    {
        UFTest.Cleanup();
    }

    /// <summary>
    /// Creates a new GameObject and parents it under parent; the fixtures build their hierarchies
    /// with it.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    // The Player's startup scene; the App is switched off so its startup flow stays out of these tests.
    static void BuildScene()
    {
        StartUpScene.Build().enabled = false;
    }

    /// <summary>
    /// The caption is the first UILabel found under the button, which is how the MsgBox tests read
    /// a button's text.
    /// </summary>
    static string Caption(UIEventListener button)
    {
        return button.GetComponentInChildren<UILabel>().text;
    }

    // Writes a file under the package folder (or another path under m_dir); JSON may use ' for ".
    void Write(string path, string text)
    {
        // For example "ngui/AtlasRoot.bundle" becomes m_dir/res/webplayer/ngui/AtlasRoot.bundle,
        // while "res/Resources/CommonUI/Loading4.png" stays as
        // m_dir/res/Resources/CommonUI/Loading4.png.
        path = Path.Combine(m_dir, path.StartsWith("res/") ? path : "res/webplayer/" + path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Every single quote becomes a double quote, so the text written can never contain a
        // literal apostrophe.
        File.WriteAllText(path, text.Replace('\'', '"'));
    }

    [Fact]
    public void MsgBox_ShowsButtonsAndText_OkRunsCallbackAndHidesAfterCloseTween()
    {
        BuildScene();
        MsgBox box = MsgBox.s_instance;
        Assert.False(box.gameObject.activeSelf);

        int ok = 0;
        // The C# literal holds a backslash followed by n, not a newline; the assert two lines down
        // shows the box turns it into a real line break.
        Assert.Same(box, MsgBox.ActiveOK("line1\\nline2", () => ok++));
        Assert.True(box.Actived && box.gameObject.activeSelf);
        Assert.Equal("line1\nline2", box.LabDescLabel.text);
        Assert.Equal(MsgBox.DefaultTitle, box.LabTitleLabel.text);
        Assert.True(box.BtnOkListener.gameObject.activeSelf);
        Assert.False(box.BtnYesListener.gameObject.activeSelf || box.BtnNoListener.gameObject.activeSelf);
        Assert.Equal(MsgBox.DefaultOK, Caption(box.BtnOkListener));
        // The buttons' parent is the panel that the open tween scales; it starts at zero scale and
        // reaches 1 (to 3 decimals) within 10 frames.
        Transform frame = box.BtnOkListener.transform.parent;
        Assert.Equal(Vector3.zero, frame.localScale);
        Engine.RunFrames(10);
        Assert.Equal(1f, frame.localScale.x, 3);

        // OK closes: the callback runs at once, the box hides when the shrink tween completes.
        box.BtnOkListener.SendMessage("OnClick");
        Assert.Equal(1, ok);
        Assert.False(box.Actived);
        // Actived goes false at once, but the GameObject stays active until the close tween
        // finishes.
        Assert.True(box.gameObject.activeSelf);
        Engine.RunFrames(10);
        Assert.False(box.gameObject.activeSelf);
        Assert.Equal(Vector3.zero, frame.localScale);
        // The tween's completion script is removed once it has run, so a later open does not find
        // an old one on the panel.
        Assert.Null(frame.GetComponent<itweenCompleteScript>());

        int yes = 0, no = 0;
        MsgBox.ActiveYesNo("sure?", () => yes++, () => no++);
        Assert.False(box.BtnOkListener.gameObject.activeSelf);
        Assert.True(box.BtnYesListener.gameObject.activeSelf && box.BtnNoListener.gameObject.activeSelf);
        // With no yesText given, the Yes button shows the same DefaultOK caption as the OK button.
        Assert.Equal(MsgBox.DefaultOK, Caption(box.BtnYesListener));
        Assert.Equal("sure?", box.LabDescLabel.text);
        // No runs only the No callback; after the close tween the box is hidden and yes is still
        // 0.
        box.BtnNoListener.SendMessage("OnClick");
        Engine.RunFrames(10);
        Assert.Equal(0, yes);
        Assert.Equal(1, no);
        Assert.False(box.gameObject.activeSelf);

        // With deActiveOnOK false, OK runs the callback and the box stays open; the caption is yesText.
        MsgBox.ActiveFrame("again", MsgBox.MsgType.MSG_OK, () => ok++, null, "Retry", false);
        Assert.Equal("Retry", Caption(box.BtnOkListener));
        box.BtnOkListener.SendMessage("OnClick");
        Engine.RunFrames(10);
        // ok was 1 from the first box, so 2 means this OK click ran the callback exactly once.
        Assert.Equal(2, ok);
        Assert.True(box.Actived && box.gameObject.activeSelf);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void StartUpFrame_ScalesRoot_ShowsTextBarAndBackground_TenDevClicksOpenDevFrame()
    {
        // An empty png under Resources is enough for the start screen to find a texture named
        // Loading4 for its background.
        Write("res/Resources/CommonUI/Loading4.png", "");
        // The scene is built at 1024x768 so the root scaling is computed for a 4:3 screen; the
        // finally block puts back the 1136x640 default even if the build throws.
        Screen.width = 1024;
        Screen.height = 768;
        try { BuildScene(); }
        finally { Screen.width = 1136; Screen.height = 640; }
        StartUpFrame frame = StartUpFrame.s_instance;
        UIRoot root = frame.transform.parent.GetComponent<UIRoot>();
        Assert.Equal(UIRoot.Scaling.FixedSize, root.scalingStyle);
        // The width is held at 1136, so the height is 1136 * 768 / 1024 = 852.
        Assert.Equal(852, root.manualHeight);

        frame.SetText("Loading config");
        Assert.Equal("Loading config", frame.LabelInfo.text);
        frame.SetLoadingPercent(0.5f);
        frame.SetCSConfLoadingPercent(0.5f);
        frame.SetUIFrameLoadingPercent(0.25f);
        // The bar shows 0.7 from the three values 0.5, 0.5 and 0.25, so it does not take any one
        // setter's value alone.
        Assert.Equal(0.7f, frame.LoadingBar.value, 4);
        frame.SetLoadingBarActive(false);
        Assert.False(frame.LoadingBar.gameObject.activeSelf || frame.LabelInfo.enabled);
        frame.SetLoadingBarActive(true);
        Assert.True(frame.LoadingBar.gameObject.activeSelf && frame.LabelInfo.enabled);

        frame.Show();
        UITexture bg = frame.ScreenBG.GetComponent<UITexture>();
        Assert.Equal("Loading4", bg.mainTexture.name);
        // The background takes the restored screen width of 1136, not the 1024 the scene was built
        // with.
        Assert.Equal(1136, bg.width);
        frame.Hide();
        // One frame after Hide, the whole UIRoot is inactive and the background's UITexture has
        // been removed.
        Engine.Frame();
        Assert.False(root.gameObject.activeSelf);
        Assert.Null(frame.ScreenBG.GetComponent<UITexture>());
        // A box still opens with the start screen hidden.
        int ok = 0;
        // The box is shown and its OK callback runs even though the start screen's root is
        // inactive.
        MsgBox.ActiveOK("hidden", () => ok++);
        Assert.Equal("hidden", MsgBox.s_instance.LabDescLabel.text);
        MsgBox.s_instance.BtnOkListener.SendMessage("OnClick");
        Assert.Equal(1, ok);
        Engine.RunFrames(10);
        frame.Show();

        // A box is left open so the test can check that opening the dev frame closes it.
        MsgBox.ActiveOK("busy", null);
        for (int i = 0; i < 9; i++)
            frame.BtnDev.SendMessage("OnClick");
        // Nine clicks are not enough; the dev frame opens only on the tenth.
        Assert.False(frame.DevFrame.activeSelf);
        frame.BtnDev.SendMessage("OnClick");
        Assert.True(frame.DevFrame.activeSelf);
        Engine.RunFrames(10);
        // After the dev frame opens and the close tween runs, the open box is hidden.
        Assert.False(MsgBox.s_instance.gameObject.activeSelf);
        frame.DevFrame.GetComponent<DevFrame>().btnClose.SendMessage("OnClick");
        Assert.False(frame.DevFrame.activeSelf);
        Assert.Null(Engine.LastException);
    }

    // AtlasMgr initialised from a root of CommonAtlas and BagAtlas, with their textures in the package.
    AtlasMgr InitAtlasRoot()
    {
        UFTest.InitRes();
        // The root asset lists its atlases by @ references to GameObjects in the same bundle,
        // while each atlas's colour texture and _Alpha texture come from separate tex_ bundles.
        Write("ngui/AtlasRoot.bundle", "{'mainAsset':'Root','assets':[{'name':'Root','type':'AtlasRoot','fields':{'AtlasList':['@CommonAtlas','@BagAtlas']}},"
            + "{'name':'CommonAtlas','type':'GameObject','components':[{'type':'UIAtlas'}]},{'name':'BagAtlas','type':'GameObject','components':[{'type':'UIAtlas'}]}]}");
        foreach (string tex in new[] { "CommonAtlas", "CommonAtlas_Alpha", "BagAtlas", "BagAtlas_Alpha" })
            Write("ngui/tex_" + tex + ".bundle", "{'assets':[{'name':'" + tex + "','type':'Texture2D'}]}");
        AtlasMgr mgr = AtlasMgr.Instance;
        bool ready = false;
        mgr.Init(() => ready = true);
        // RunUntil steps frames until the callback has set ready, up to 1000 frames, and the
        // assert fails if it never does.
        Assert.True(Engine.RunUntil(() => ready, 1000));
        return mgr;
    }

    /// <summary>
    /// The FrameAtlasInfo component lists, by name, the atlases that the frame needs loaded.
    /// </summary>
    static GameObject Frame(string name, params string[] atlases)
    {
        GameObject frame = new GameObject(name);
        frame.AddComponent<FrameAtlasInfo>().AtlasList = new List<string>(atlases);
        return frame;
    }

    [Fact]
    public void AtlasMgr_LoadsRoot_FrameAtlasTexturesOnMaterial_UnloadClearsAllButCommon()
    {
        AtlasMgr mgr = InitAtlasRoot();
        UIAtlas bag = mgr.GetAtlas("BagAtlas");
        Assert.Equal("BagAtlas", bag.name);
        // A name that is not listed in the root gives null rather than throwing.
        Assert.Null(mgr.GetAtlas("ShopAtlas"));

        // Localization1 is listed beside the root atlases; the later cases show that it is not
        // looked up in the root.
        GameObject frame = Frame("BagFrame", "BagAtlas", "CommonAtlas", "Localization1");
        int loaded = 0;
        mgr.LoadRequiredAtlas(frame, () => loaded++);
        Assert.True(Engine.RunUntil(() => loaded > 0, 1000));
        // Three more frames run after the callback so that a second, late callback would show up
        // in loaded.
        Engine.RunFrames(3);
        Assert.Equal(1, loaded);
        Texture color = bag.spriteMaterial.GetTexture("_MainTex");
        Assert.Equal("BagAtlas", color.name);
        Assert.Equal("BagAtlas_Alpha", bag.spriteMaterial.GetTexture("_AlphaTex").name);
        Assert.Equal("CommonAtlas", mgr.GetAtlas("CommonAtlas").spriteMaterial.mainTexture.name);
        // The manager records the frame by its GameObject name, BagFrame, as loaded.
        Assert.True(mgr.CheckFrameReqStatus("BagFrame"));

        // A loaded frame calls back at once and takes no more references.
        Assert.Equal(1, UFResource.GetResourceRefCount(color));
        mgr.LoadRequiredAtlas(frame, () => loaded++);
        Assert.Equal(2, loaded);
        Assert.Equal(1, UFResource.GetResourceRefCount(color));

        // Unloading clears both texture slots of the frame's own atlas and drops the reference
        // count to 0, while CommonAtlas keeps its texture.
        mgr.UnloadRequiredAtlas(frame);
        Assert.False(mgr.CheckFrameReqStatus("BagFrame"));
        Assert.Null(bag.spriteMaterial.GetTexture("_MainTex"));
        Assert.Null(bag.spriteMaterial.GetTexture("_AlphaTex"));
        Assert.Equal(0, UFResource.GetResourceRefCount(color));
        Assert.NotNull(mgr.GetAtlas("CommonAtlas").spriteMaterial.mainTexture);

        // A frame that needs no atlas calls back at once, as does one whose atlases are only the
        // localization atlas or missing from the root; one without FrameAtlasInfo never does.
        mgr.LoadRequiredAtlas(Frame("Plain"), () => loaded++);
        mgr.LoadRequiredAtlas(Frame("Titles", "Localization1", "ShopAtlas"), () => loaded++);
        mgr.LoadRequiredAtlas(new GameObject("Unexported"), () => loaded++);
        Engine.RunFrames(3);
        Assert.Equal(4, loaded);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void AtlasMgr_FramesSharingAnAtlas_ReleaseItsTexturesOnTheLastUnload()
    {
        AtlasMgr mgr = InitAtlasRoot();
        UIAtlas bag = mgr.GetAtlas("BagAtlas");
        GameObject bagFrame = Frame("BagFrame", "BagAtlas");
        GameObject shopFrame = Frame("ShopFrame", "BagAtlas", "CommonAtlas");

        bool bagLoaded = false, shopLoaded = false;
        mgr.LoadRequiredAtlas(bagFrame, () => bagLoaded = true);
        Assert.True(Engine.RunUntil(() => bagLoaded, 1000));
        mgr.LoadRequiredAtlas(shopFrame, () => shopLoaded = true);
        Assert.True(Engine.RunUntil(() => shopLoaded, 1000));
        Texture color = bag.spriteMaterial.GetTexture("_MainTex");
        // ShopFrame still needs BagAtlas, so the same texture object stays on the material after
        // BagFrame unloads.
        mgr.UnloadRequiredAtlas(bagFrame);
        Assert.Same(color, bag.spriteMaterial.GetTexture("_MainTex"));
        // Unloading the last frame that needs the atlas clears the texture and its reference
        // count.
        mgr.UnloadRequiredAtlas(shopFrame);
        Assert.Null(bag.spriteMaterial.GetTexture("_MainTex"));
        Assert.Equal(0, UFResource.GetResourceRefCount(color));
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void AtlasMgr_SetLang_LoadsLanguageAtlasOnceAndForgetsLoadedFrames()
    {
        UFTest.InitRes();
        // The root lists no atlases, so the only atlas this test loads is the localization one.
        Write("ngui/AtlasRoot.bundle", "{'assets':[{'name':'Root','type':'AtlasRoot','fields':{'AtlasList':[]}}]}");
        // The bundle name carries the language as a suffix, Localization1_English, while the atlas
        // inside it is named Localization1.
        Write("ngui/Localization1_English.bundle", "{'assets':[{'name':'Localization1','type':'GameObject','components':[{'type':'UIAtlas'}]}]}");
        AtlasMgr mgr = AtlasMgr.Instance;
        bool ready = false;
        mgr.Init(() => ready = true);
        Assert.True(Engine.RunUntil(() => ready, 1000));
        // A frame with no atlases is marked loaded at once; SetLang must then clear that mark.
        mgr.LoadRequiredAtlas(Frame("Plain"), () => { });
        Assert.True(mgr.CheckFrameReqStatus("Plain"));

        int done = 0;
        mgr.SetLang("English", () => done++);
        Assert.Equal("English", Localization.language);
        Assert.False(mgr.CheckFrameReqStatus("Plain"));
        Assert.True(Engine.RunUntil(() => done > 0, 1000));
        UIAtlas loc = mgr.GetLocalizationAtlas();
        Assert.Equal("Localization1", loc.name);
        // The name Localization1_Title resolves to the same localization atlas object.
        Assert.Same(loc, mgr.GetAtlas("Localization1_Title"));

        // The language already set calls back at once.
        mgr.SetLang("English", () => done++);
        Assert.Equal(2, done);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void FontMgr_Init_LoadsCommonAndBundledFonts_ThenGetFont()
    {
        UFTest.InitRes();
        // CommonFont is found under Resources/CommonUI/Font, although it is not in the bundle list
        // passed to Init.
        Write("res/Resources/CommonUI/Font/CommonFont.ttf", "");
        Write("font/Title.bundle", "{'assets':[{'name':'Title','type':'Font'}]}");
        Write("font/Num.bundle", "{'assets':[{'name':'Num','type':'GameObject','components':[{'type':'UIFont'}]}]}");
        FontMgr mgr = FontMgr.Instance;
        int done = 0;
        // The names are bundle files under the package's font folder; Title holds a Font and Num a
        // GameObject with a UIFont.
        mgr.Init(new List<string> { "Title.bundle", "Num.bundle" }, () => done++);
        Assert.True(Engine.RunUntil(() => done > 0, 1000));
        Engine.RunFrames(3);
        Assert.Equal(1, done);
        Assert.Equal("CommonFont", ((Font)mgr.GetFont("CommonFont")).name);
        Assert.Equal("Title", ((Font)mgr.GetFont("Title")).name);
        // A bundle whose asset is a GameObject gives back its UIFont component, not a Font.
        Assert.IsType<UIFont>(mgr.GetFont("Num"));
        Assert.Null(mgr.GetFont("Missing"));

        // No scrolling material was made for the font, so the label keeps its own; off clears it.
        UILabel label = new GameObject("Label").AddComponent<UILabel>();
        label.ambigiousFont = mgr.GetFont("Title");
        // A material is set beforehand so the test can see whether SetFontScrolling replaces it,
        // keeps it or clears it.
        label.material = new Material(null);
        mgr.SetFontScrolling(label, true);
        Assert.NotNull(label.material);
        mgr.SetFontScrolling(label, false);
        Assert.Null(label.material);
        Assert.Null(Engine.LastException);
    }

    // A vertical grid of 2 per line and 3 visible lines of 100x100 cells under a UIRoot, with its camera
    // (horizontal: 3 per column and 2 visible columns); ItemIcon holds the item template.
    static NGUIDragIcon DragGrid(Dictionary<int, GameObject> shown, NGUIDragIcon.Movement dir = NGUIDragIcon.Movement.Vertical)
    {
        GameObject view = new GameObject("View");
        view.AddComponent<UIRoot>();
        NGUIDragIcon drag = Child(view, "Drag").AddComponent<NGUIDragIcon>();
        // MaxLine is the number of visible lines and MaxRow the number of cells per line, so the
        // pool is (3 + 1) * 2 = 8 items: one spare line beyond the visible ones.
        drag.MaxLine = 3;
        drag.MaxRow = 2;
        drag.CellWidth = drag.CellHeight = 100;
        drag.MoveDir = dir;
        // With the animation off, Refresh places items at once, so positions can be checked
        // without running frames.
        drag.UsingAnim = false;
        drag.UICam = Child(view, "Camera").AddComponent<UICamera>();
        drag.TargetObj = Child(view, "Grid");
        drag.ScrollBar = Child(view, "ScrollBar").AddComponent<UIScrollBar>();
        GameObject template = new GameObject("Icon");
        Child(template, "Label").AddComponent<UILabel>();
        template.SetActive(false);
        drag.ItemIcon = template;
        // The callback labels each pooled object with its data index and records which object
        // shows that index, which is how the tests see what was recycled.
        drag.RefreshIconCallback = (go, i) =>
        {
            go.GetComponentInChildren<UILabel>().text = i.ToString();
            shown[i] = go;
        };
        // Init builds the pool of item objects from the inactive template.
        drag.Init(template);
        return drag;
    }

    [Fact]
    public void NGUIDragIcon_RefreshFillsTheVisibleLinesPlusOne()
    {
        var shown = new Dictionary<int, GameObject>();
        NGUIDragIcon drag = DragGrid(shown);
        List<GameObject> items = drag.GetObjList();
        Assert.Equal(8, items.Count);
        // Pool items are named by slot with four zero-padded digits.
        Assert.Equal(new[] { "0000", "0007" }, new[] { items[0].name, items[7].name });
        Assert.All(items, go => Assert.Same(drag.transform, go.GetComponent<NGUIDragItem>().m_DragEffect));

        // 20 items at 2 per line make 10 lines, of which the pool fills the first 4.
        drag.Refresh(20);
        Assert.Equal(Enumerable.Range(0, 8), shown.Keys.OrderBy(i => i));
        Assert.Same(items[3], shown[3]);
        Assert.Equal(new Vector3(100, -100, 0), items[3].transform.localPosition);
        Assert.Equal("3", items[3].GetComponentInChildren<UILabel>().text);
        // 3 visible lines out of 10 give a bar size of 0.3.
        Assert.Equal(0.3f, drag.ScrollBar.barSize, 4);
        Assert.Equal(0f, drag.ScrollBar.value);

        shown.Clear();
        drag.Refresh(5);
        Assert.Equal(Enumerable.Range(0, 5), shown.Keys.OrderBy(i => i));
        // With 5 items, slots 5 to 7 are deactivated rather than left showing old data.
        Assert.True(items.Take(5).All(go => go.activeSelf) && items.Skip(5).All(go => !go.activeSelf));
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void NGUIDragIcon_DragThroughItemsScrollsAndRecycles_ReleaseSpringsBackToTheBounds()
    {
        var shown = new Dictionary<int, GameObject>();
        NGUIDragIcon drag = DragGrid(shown);
        List<GameObject> items = drag.GetObjList();
        drag.Refresh(20);
        shown.Clear();
        Transform cam = drag.UICam.transform;
        GameObject item = items[0];

        // Dragged up: each line that leaves the top moves below the last and shows the next data.
        item.SendMessage("OnPress", true);
        item.SendMessage("OnDrag", new Vector2(0, 100));
        item.SendMessage("OnDrag", new Vector2(0, 100));
        // Each drag of 100 moves the camera down one line of 100, so two drags reach -200.
        Assert.Equal(-200f, cam.localPosition.y);
        Assert.Equal(new[] { 8, 9 }, shown.Keys.OrderBy(i => i));
        Assert.Same(items[0], shown[8]);
        Assert.Equal(-400f, items[0].transform.localPosition.y);
        // The scroll range is (10 - 3) lines * 100 = 700, so -200 gives 200 / 700 = 2/7.
        Assert.Equal(2f / 7, drag.ScrollBar.value, 4);

        // Past the end (line 10 of 10 at the bottom), release springs back to the last screen.
        for (int i = 0; i < 6; i++)
            item.SendMessage("OnDrag", new Vector2(0, 100));
        // Eight drags of 100 take the camera to -800, 100 past the last screen at -700.
        Assert.Equal(-800f, cam.localPosition.y);
        // Every line from 4 to 9 has been filled on the way, which covers items 8 to 19.
        Assert.Equal(Enumerable.Range(8, 12), shown.Keys.OrderBy(i => i));
        item.SendMessage("OnPress", false);
        Engine.RunFrames(60);
        // After release the camera springs back to -700, the end bound, which is scroll value 1.
        Assert.InRange(cam.localPosition.y, -700.1f, -699.9f);
        Assert.Equal(1f, drag.ScrollBar.value, 3);

        // Dragged back down past the start, lines return to the top with their data, and the
        // release springs the view back to the start (to within 0.1).
        shown.Clear();
        item.SendMessage("OnPress", true);
        for (int i = 0; i < 8; i++)
            item.SendMessage("OnDrag", new Vector2(0, -100));
        float pulled = cam.localPosition.y;
        // Eight drags of -100 from -700 end at +100, one line above the start.
        Assert.InRange(pulled, 99.9f, 100.1f);
        Engine.RunFrames(5);
        // While the item is still pressed, running frames does not move the camera; the spring
        // back starts only on release.
        Assert.Equal(pulled, cam.localPosition.y);
        Assert.Equal(Enumerable.Range(0, 12), shown.Keys.OrderBy(i => i));
        Assert.Equal(0f, items[0].transform.localPosition.y);
        item.SendMessage("OnPress", false);
        Engine.RunFrames(60);
        Assert.InRange(cam.localPosition.y, -0.1f, 0.1f);
        Assert.Equal(0f, drag.ScrollBar.value, 3);
        Assert.Null(Engine.LastException);
    }

    // A press, two drags by the step and a release on the item.
    static void DragTwice(GameObject item, Vector2 step)
    {
        item.SendMessage("OnPress", true);
        item.SendMessage("OnDrag", step);
        item.SendMessage("OnDrag", step);
        item.SendMessage("OnPress", false);
    }

    [Fact]
    public void NGUIDragIcon_RefreshSpecificLaysOutTheLinesItShows_AndScrollsOnFromThem()
    {
        var shown = new Dictionary<int, GameObject>();
        NGUIDragIcon drag = DragGrid(shown);
        List<GameObject> items = drag.GetObjList();
        Transform cam = drag.UICam.transform;

        // Item 11 is on line 6 of 10, with no Refresh before: the line goes to the top, and the
        // pool holds lines 6 to 9 from slot 0.
        drag.RefreshSpecific(20, 11);
        Assert.Equal(-500f, cam.localPosition.y);
        Assert.Equal(Enumerable.Range(10, 8), shown.Keys.OrderBy(i => i));
        Assert.Same(items[0], shown[10]);
        Assert.Equal(-500f, items[0].transform.localPosition.y);

        // Scrolled on, the head line (slots 0 and 1) moves below the tail with the next data.
        shown.Clear();
        GameObject item = items[0];
        DragTwice(item, new Vector2(0, 100));
        Assert.Equal(new[] { 18, 19 }, shown.Keys.OrderBy(i => i));
        Assert.Same(items[0], shown[18]);
        Assert.Equal(-900f, items[0].transform.localPosition.y);

        // Item 3 is on line 2, in the first screen: the view and the pool go back to the start.
        shown.Clear();
        drag.RefreshSpecific(20, 3);
        Assert.Equal(0f, cam.localPosition.y);
        Assert.Equal(Enumerable.Range(0, 8), shown.Keys.OrderBy(i => i));
        Assert.Same(items[0], shown[0]);
        Assert.Equal(0f, items[0].transform.localPosition.y);

        // Item 2 is on line 1: each item of it shows in its own column.
        shown.Clear();
        drag.RefreshSpecific(20, 2);
        Assert.Equal(Enumerable.Range(0, 8), shown.Keys.OrderBy(i => i));
        // Slot 1 shows index 1, so each line is filled column by column from slot 0.
        Assert.Same(items[1], shown[1]);

        // Item 19 of 19 is on the last line: the view goes to the end, the pool holds the last
        // four lines, and the slot past the last item is hidden.
        shown.Clear();
        drag.RefreshSpecific(19, 19);
        // The camera stops at the end bound of -700 instead of putting the target line at the top.
        Assert.Equal(-700f, cam.localPosition.y);
        Assert.Equal(Enumerable.Range(12, 7), shown.Keys.OrderBy(i => i));
        Assert.Equal(-600f, items[0].transform.localPosition.y);
        Assert.False(items[7].activeSelf);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void NGUIDragIcon_HorizontalInitAgainKeepsTheAnchorOffsetOfTheEndBound()
    {
        NGUIDragIcon drag = DragGrid(new Dictionary<int, GameObject>(), NGUIDragIcon.Movement.Horizontal);
        Child(drag.gameObject, "Anchor").AddComponent<UIAnchor>().transform.localPosition = new Vector3(-518, 0, 0);
        // Init runs twice so that a second Init adding the anchor offset again would move the end
        // bound.
        drag.Init(drag.ItemIcon);
        drag.Init(drag.ItemIcon);
        // 12 items at 3 per column make 4 columns.
        drag.Refresh(12);
        Transform cam = drag.UICam.transform;

        // 4 columns, 2 visible: the end bound is 2 columns on, plus the anchor's 100 once.
        GameObject item = drag.GetObjList()[0];
        DragTwice(item, new Vector2(-100, 0));
        Engine.RunFrames(60);
        // Two columns of 100 plus the 100 offset give 300; an offset added twice would give 400.
        Assert.InRange(cam.localPosition.x, 299.9f, 300.1f);
        Assert.Equal(1f, drag.ScrollBar.value, 3);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void NGUIDragIcon_PopItemShowsOnlyWhatTheLastLayoutQueued()
    {
        var shown = new Dictionary<int, GameObject>();
        NGUIDragIcon drag = DragGrid(shown);
        List<GameObject> items = drag.GetObjList();
        // With PopItem on, Refresh only queues the items, and they appear over later frames
        // instead of at once.
        drag.PopItem = true;

        // Refreshed again with fewer items before the queue drains: only those pop in.
        drag.Refresh(20);
        // Right after Refresh nothing is active yet, because every item is still in the queue.
        Assert.True(items.All(go => !go.activeSelf));
        drag.Refresh(3);
        Engine.RunFrames(60);
        Assert.Equal(new[] { 0, 1, 2 }, shown.Keys.OrderBy(i => i));
        Assert.True(items.Take(3).All(go => go.activeSelf) && items.Skip(3).All(go => !go.activeSelf));

        // A new count before the queue drains.
        shown.Clear();
        drag.Refresh(20);
        drag.RefreshIconList(3);
        Engine.RunFrames(60);
        Assert.Equal(new[] { 0, 1, 2 }, shown.Keys.OrderBy(i => i));
        Assert.True(items.Skip(3).All(go => !go.activeSelf));

        // A jump to item 11 before the queue drains: its lines stay as laid out.
        drag.Refresh(20);
        drag.RefreshSpecific(20, 11);
        Engine.RunFrames(60);
        // Slot 0 keeps the data that RefreshSpecific laid out (index 10) after the queue drains,
        // rather than the queued index 0.
        Assert.Equal("10", items[0].GetComponentInChildren<UILabel>().text);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void UIGridSort_RepositionsActiveChildrenByNameOrInChildOrder()
    {
        GameObject gridObj = new GameObject("Grid");
        // A child named _UIDrawCall is left where it is by the grid, and d is deactivated below,
        // so only a, b and c are placed.
        foreach (string name in new[] { "c", "a", "_UIDrawCall [1]", "b", "d" })
            Child(gridObj, name).transform.localPosition = new Vector3(7, 7, 5);
        Transform grid = gridObj.transform;
        grid.Find("d").gameObject.SetActive(false);
        UIGridSort sort = gridObj.AddComponent<UIGridSort>();
        // With sorted on, children are placed by name: a, b and c fill 2 per line, 10 across and
        // 20 down.
        sort.sorted = true;
        sort.maxPerLine = 2;
        sort.cellWidth = 10;
        sort.cellHeight = 20;
        Engine.Frame();
        // The children's z of 5 is kept; only x and y are set.
        Assert.Equal(new Vector3(0, 0, 5), grid.Find("a").localPosition);
        Assert.Equal(new Vector3(10, 0, 5), grid.Find("b").localPosition);
        Assert.Equal(new Vector3(0, -20, 5), grid.Find("c").localPosition);
        Assert.Equal(new Vector3(7, 7, 5), grid.Find("d").localPosition);
        Assert.Equal(new Vector3(7, 7, 5), grid.Find("_UIDrawCall [1]").localPosition);

        sort.sorted = false;
        sort.arrangement = UIGridSort.Arrangement.Vertical;
        // repositionNow lays the grid out at once, since no frame runs before the asserts.
        sort.repositionNow = true;
        // Unsorted children go in child order c, a, b; vertical places 2 per column down before
        // moving right.
        Assert.Equal(new Vector3(0, 0, 5), grid.Find("c").localPosition);
        Assert.Equal(new Vector3(0, -20, 5), grid.Find("a").localPosition);
        Assert.Equal(new Vector3(10, 0, 5), grid.Find("b").localPosition);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void SpriteNationalManager_AppliesTheEntryOfTheCurrentLanguage()
    {
        Localization.language = "English";
        UISprite sprite = new GameObject("Flag").AddComponent<UISprite>();
        sprite.transform.localPosition = new Vector3(1, 2, 0);
        SpriteNationalManager national = sprite.gameObject.AddComponent<SpriteNationalManager>();
        // The version entry " English " has spaces around it and still matches the language
        // English.
        TestHarness.SetField(national, "Version", new[] { "Chinese", " English " });
        // Each Vector4 is applied as x and y for the local position and z and w for the width and
        // height; the English entry gives (5, 6) and 30x40.
        TestHarness.SetField(national, "TransInfo", new[] { new Vector4(0, 0, 100, 100), new Vector4(5, 6, 30, 40) });
        UISprite other = new GameObject("Other").AddComponent<UISprite>();
        other.transform.localPosition = new Vector3(1, 2, 0);
        // This sprite's manager has no entries, so nothing is applied to it.
        other.gameObject.AddComponent<SpriteNationalManager>();
        Engine.Frame();
        Assert.Equal(new Vector3(5, 6, 0), sprite.transform.localPosition);
        Assert.Equal(new[] { 30, 40 }, new[] { sprite.width, sprite.height });
        Assert.Equal(new Vector3(1, 2, 0), other.transform.localPosition);
        Assert.Equal(100, other.width);
        Assert.Null(Engine.LastException);
    }
}
