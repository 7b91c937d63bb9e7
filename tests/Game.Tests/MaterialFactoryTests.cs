using System;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

public class MaterialFactoryTests : GameTest
{
    [Fact]
    public void GetMakesOneMaterialPerShaderAndDisposeDestroysThem()
    {
        // Only registered shaders can be found, so "Missing" throws.
        Host.AddShader("Hidden/Post FX/Bloom");
        var factory = new MaterialFactory();
        var bloom = factory.Get("Hidden/Post FX/Bloom");

        // The name comes from the shader path: "Hidden/Post FX/Bloom" gives "PostFX - Bloom".
        Assert.Equal("PostFX - Bloom", bloom.name);
        Assert.Same(bloom, factory.Get("Hidden/Post FX/Bloom"));
        Assert.Throws<ArgumentException>(() => factory.Get("Hidden/Post FX/Missing"));

        factory.Dispose();
        // Uses Unity's == so that a destroyed material counts as null.
        Assert.True(bloom == null);
    }
}
