/*
 * Builds an outer fade group, an inner group under a plain object, a retarget and a TextMeshPro
 * bridge. It then checks that alpha multiplies down the hierarchy and reaches the retarget's
 * target and the text.
 */
using NestedFadeGroup;
using TMPro;
using UnityEngine;
using Xunit;
using FadeGroup = NestedFadeGroup.NestedFadeGroup;

public class NestedFadeGroupTests : GameTest
{
    [Fact]
    public void AlphaReachesNestedGroupsRetargetsAndText()
    {
        FadeGroup outer = null, inner = null, target = null;
        NestedFadeGroupRetarget retarget = null;
        NestedFadeGroupTextMeshPro bridge = null;
        Scene(() =>
        {
            outer = Make("Outer").AddComponent<FadeGroup>();
            inner = Make("Inner", Make("Plain", outer.gameObject)).AddComponent<FadeGroup>();
            retarget = Make("Retarget", inner.gameObject).AddComponent<NestedFadeGroupRetarget>();
            target = Make("Target").AddComponent<FadeGroup>();
            bridge = Make("Label", inner.gameObject, typeof(TextMeshPro), typeof(NestedFadeGroupTextMeshPro)).GetComponent<NestedFadeGroupTextMeshPro>();
        });
        retarget.Target = target;
        inner.AlphaSelf = 0.5f;
        outer.AlphaSelf = 0.5f;

        // 0.5 × 0.5 = 0.25. The Plain object between the two groups has no group of its own and
        // does not break the chain.
        Assert.Equal(0.25f, inner.AlphaTotal, 4);
        Assert.Equal(0.25f, target.AlphaSelf, 4);
        Assert.Equal(0.25f, bridge.GetComponent<TextMeshPro>().color.a, 4);

        bridge.GetComponent<TextMeshPro>().color = Color.white;
        Host.Frame();
        // A direct color change is overwritten back to 0.25 after one frame.
        Assert.Equal(0.25f, bridge.GetComponent<TextMeshPro>().color.a, 4);

        bridge.Color = new Color(1, 0, 0, 0.8f);
        Assert.Equal(0.8f, bridge.AlphaSelf, 4);
        // Setting 0.8 through the bridge stores it as AlphaSelf and displays 0.8 × 0.25 = 0.2.
        Assert.Equal(0.2f, bridge.Color.a, 4);
    }
}
