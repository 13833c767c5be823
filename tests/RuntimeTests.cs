/*
 * Checks how the runtime layer ties objects it makes to the assets they come from. Instances and
 * materials built from loaded assets hold reference counts on those assets until they are
 * destroyed, pooled copies are reused, and atlased materials remap UVs into the packed rects. Each
 * test begins with UFTest.Reset and ends with UFTest.Cleanup, so the engine, the framework and the
 * pools start fresh. Assets are written as JSON bundles and loaded by running frames until the
 * callback fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityFramework.Resource;
using UnityFramework.Runtime;
using Xunit;
using Object = UnityEngine.Object;

public class RuntimeTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test.
    /// </summary>
    public RuntimeTests()
    {
        UFTest.Reset();
    }

    /// <summary>
    /// Runs after each test and deletes that test's temp bundle folder.
    /// </summary>
    public void Dispose()
    {
        UFTest.Cleanup();
    }

    static GameObject LoadHero()
    {
        // The child named Body lets the instantiate test confirm that the copy keeps the
        // hierarchy.
        string url = UFTest.Bundle("actor/hero.bundle", "{\"name\":\"Hero\",\"type\":\"GameObject\",\"children\":[{\"name\":\"Body\"}]}");
        return UFTest.Load<GameObject>(cb => UFResource.ReqGameObject(url, g => cb(g)));
    }

    static Shader LoadShader()
    {
        string url = UFTest.Bundle("shader/unlit.bundle", UFTest.Asset("Unlit/Texture", "Shader"));
        // The request yields a plain Object, so the cast throws if the bundle holds anything but a
        // Shader.
        return (Shader)UFTest.Load<Object>(cb => UFResource.ReqObject(url, o => cb(o)));
    }

    [Fact]
    public void Instantiate_HoldsAReferenceOnThePooledAssetUntilDestroy()
    {
        GameObject hero = LoadHero();
        GameObject copy = (GameObject)UFRuntime.Instantiate(hero);
        Assert.True(copy.activeInHierarchy);
        Assert.NotNull(copy.transform.Find("Body"));
        // One live copy means exactly one reference on the source asset.
        Assert.Equal(1, UFResource.GetResourceRefCount(hero));

        // The asset must survive the unused-resource pass because the live copy still references
        // it.
        UFResource.ClearUnusedResourceObject();
        Assert.Equal(1, UFResource.GetResourceRefCount(hero));

        UFRuntime.Destroy(copy);
        // A frame passes before the checks; after it the copy compares equal to null and its
        // reference is gone.
        Engine.Frame();
        Assert.True(copy == null);
        Assert.Equal(0, UFResource.GetResourceRefCount(hero));
    }

    [Fact]
    public void PooledInstantiate_ReusesDestroyedCopies_AndThePeriodicPassDestroysOldOnes()
    {
        GameObject hero = LoadHero();
        GameObject a = UFRuntime.Instantiate(hero, true);
        GameObject b = UFRuntime.Instantiate(hero, true);
        Assert.NotSame(a, b);
        // Destroying a pooled copy only deactivates it, and the next pooled Instantiate hands back
        // that same object, active and at the root.
        UFRuntime.Destroy(a);
        Assert.False(a.activeSelf);
        Assert.Same(a, UFRuntime.Instantiate(hero, true));
        Assert.True(a.activeSelf && a.transform.parent == null);

        GameObject used = UFRuntime.Instantiate(hero, true);
        // b is exempt from the periodic pool clear, a and b go back to the pool, and used stays
        // live.
        UFRuntime.DontDestroyWhenClearObjectPool(b);
        UFRuntime.Destroy(a);
        UFRuntime.Destroy(b);
        // Five frames at a step of 100 (500 in all) do not yet remove a; five more (1000 in all)
        // do, while b and used survive.
        Engine.RunFrames(5, 100f);
        Assert.True(a != null);
        Engine.RunFrames(5, 100f);
        Assert.True(a == null);
        Assert.True(b != null && used != null);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void SingleTextureMaterial_IsSharedByName_AndReleasedByDestroy()
    {
        Shader shader = LoadShader();
        string url = UFTest.Bundle("texture/grass.bundle", UFTest.Asset("Grass", "Texture2D"));
        Texture tex = UFTest.Load<Texture>(cb => UFResource.ReqTexture(url, t => cb(t)));

        // A second request for the same texture and shader returns the cached material and adds no
        // texture reference.
        Material m1 = UFRuntime.GetMaterial(tex, shader);
        Assert.Same(m1, UFRuntime.GetMaterial(tex, shader));
        Assert.Same(tex, m1.mainTexture);
        Assert.Same(shader, m1.shader);
        Assert.Equal(1, UFResource.GetResourceRefCount(tex));
        // A different name suffix makes a separate material with its own reference, so the count
        // goes from 1 to 2.
        Material other = UFRuntime.GetMaterial(tex, shader, "2");
        Assert.NotSame(m1, other);
        Assert.Equal(2, UFResource.GetResourceRefCount(tex));

        UFRuntime.Destroy(other);
        // m1 was fetched twice, so one Destroy leaves it alive after the frame while other goes;
        // the second Destroy frees it and the count drops to 0.
        UFRuntime.Destroy(m1);
        Engine.Frame();
        Assert.True(m1 != null && other == null);
        UFRuntime.Destroy(m1);
        Engine.Frame();
        Assert.True(m1 == null);
        Assert.Equal(0, UFResource.GetResourceRefCount(tex));
    }

    [Fact]
    public void CombinedTextureMaterial_PacksTheTextures_AndMapsUVsIntoTheirRects()
    {
        Shader shader = LoadShader();
        List<Texture2D> textures = new List<Texture2D> { new Texture2D(64, 64) { name = "rock" }, new Texture2D(32, 32) { name = "sand" } };
        // The test expects the first two UVs on rock's rect corners, (10.5, 0.5) at the centre of
        // sand's rect and (9.8, 0) at its lower-left corner.
        Vector2[] uv = { new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(10.5f, 0.5f), new Vector2(9.8f, 0f) };

        Material mat = UFRuntime.GetMaterial(textures, shader, ref uv);

        Texture2D reference = new Texture2D(1, 1);
        // Packs a reference atlas with the same settings (no padding, max size 4096, not left
        // readable), which supplies the rects and size to compare against.
        Rect[] rects = reference.PackTextures(textures.ToArray(), 0, 4096, true);
        Texture atlas = mat.mainTexture;
        // The name joins the texture names in list order.
        Assert.Equal("rocksand", mat.name);
        Assert.True(atlas.width == reference.width && atlas.height == reference.height);
        Assert.True(uv[0] == new Vector2(rects[0].xMin, rects[0].yMin));
        Assert.True(uv[1] == new Vector2(rects[0].xMax, rects[0].yMax));
        Assert.True(uv[2] == rects[1].center);
        Assert.True(uv[3] == new Vector2(rects[1].xMin, rects[1].yMin));

        // A repeat call returns the cached material and sets the ref argument to the very array
        // filled by the first call.
        Vector2[] again = new Vector2[0];
        Assert.Same(mat, UFRuntime.GetMaterial(textures, shader, ref again));
        Assert.Same(uv, again);
    }
}
