/*
 * Exercises scene components one frame at a time through the GameTest host. Each test builds
 * objects inside Scene, drives Host.Frame, Host.DeltaTime and Host.MousePosition, and then reads
 * transforms, animator states, sorting orders and alpha values. Trigger builds the tagged 2D
 * trigger boxes that the player, sector and interactable tests overlap. PrinterPanel and Proximity
 * build shared fixtures for two pairs of tests. Animator.PlayedState and Animator.Triggers record
 * what the components asked the animator to do, so the assertions check those requests rather than
 * rendered output.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using FadeGroup = NestedFadeGroup.NestedFadeGroup;

public class SceneBehaviourTests : GameTest
{
    /// <summary>
    /// Returns a trigger-only BoxCollider2D of the given size at a position, so overlap with
    /// another collider decides which scripts react, and the tag is what the tested scripts compare
    /// against.
    /// </summary>
    static GameObject Trigger(string name, string tag, Vector3 position, Vector2 size)
    {
        var go = Make(name, null, typeof(BoxCollider2D));
        go.tag = tag;
        go.transform.position = position;
        var box = go.GetComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = size;
        return go;
    }

    [Fact]
    public void PlayerMovesAnimatesAndTargetsTheNearestInteractable()
    {
        // The objects are created inside the Scene callback and captured here, so the assertions
        // can reach them after setup has run.
        GameObject player = null, far = null, near = null;
        var controls = Controls();
        // The map is enabled before PlayerInput gets the asset, so a performed Move reaches the
        // player from the first frame.
        controls.FindActionMap("adventurePlayer").Enable();
        Scene(() =>
        {
            player = Make("Player", null, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Animator), typeof(PlayerAnimation), typeof(PlayerControl), typeof(PlayerInput));
            player.tag = "Player";
            player.GetComponent<PlayerAnimation>().animationSet = "Hero";
            player.GetComponent<PlayerInput>().actions = controls;
            far = Trigger("Far", "Interactable", new Vector3(0.8f, 0), new Vector2(1, 1));
            near = Trigger("Near", "Interactable", new Vector3(-0.3f, 0), new Vector2(1, 1));
            far.AddComponent<Interactable>();
            near.AddComponent<Interactable>();
        });
        var input = player.GetComponent<PlayerInput>();
        var animator = player.GetComponent<Animator>();
        // Both interactables overlap the player at the origin, with Near 0.3 away and Far 0.8
        // away, so after one frame the closer one is the CursorTarget.
        Host.Frame();
        Assert.Equal(near, player.GetComponent<PlayerControl>().CursorTarget);

        input.Perform("Move", new Vector2(1, 1));
        // The walk animation trails the input: after five frames the state is still the default
        // south, and only the sixth frame switches to the north-east sector, the same delay
        // checked in the next test.
        Host.Frame(5);
        Assert.Equal("HeroWalkingS", animator.PlayedState);
        Host.Frame();
        Assert.Equal("HeroWalkingNE", animator.PlayedState);
        var moved = player.transform.position;
        Assert.True(moved.x > 0);
        // The expected slope, 0.4477591 / 0.89415425, is about 0.50, so a (1, 1) input moves at
        // roughly half the rise of a 45 degree line rather than equally in x and y.
        Assert.Equal(0.4477591f / 0.89415425f, moved.y / moved.x, 4);

        // A zero vector stops movement; the animation keeps the last facing and goes to its idle
        // variant at once, with no step delay.
        input.Perform("Move", new Vector2(0, 0));
        Host.Frame();
        Assert.Equal("HeroIdleNE", animator.PlayedState);

        // The stairs are placed exactly where the player stopped so they overlap at once, and the
        // next frame lets the trigger contact register before movement resumes.
        Trigger("Stairs", "EnvStairs", moved, new Vector2(1, 1));
        Host.Frame();
        input.Perform("Move", new Vector2(1, 1));
        Host.Frame(2);
        var step = player.transform.position - moved;
        // On stairs the same (1, 1) input gives a slope of 0.8103486 / 0.58594817, about 1.38,
        // much steeper than the 0.50 on flat ground; the step is measured from the stopping point
        // so earlier travel is excluded.
        Assert.Equal(0.8103486f / 0.58594817f, step.y / step.x, 4);
    }

    [Fact]
    public void PlayerAnimationPicksSectorsAndTurnsAfterFiveSteps()
    {
        var animation = Make("Player", null, typeof(Animator), typeof(PlayerAnimation)).GetComponent<PlayerAnimation>();
        var animator = animation.GetComponent<Animator>();
        // SetDirection is called directly, once per step, with no frames in between, so only the
        // number of calls matters here.
        void Walk(Vector3 direction, int steps) { for (var i = 0; i < steps; i++) animation.SetDirection(direction); }

        Walk(new Vector3(-1, 0.9f), 6);
        Assert.Equal("WalkingNW", animator.PlayedState);
        // Five calls in the opposite, south-east direction leave the NW state in place, and the
        // sixth call is what switches it.
        Walk(new Vector3(1, -1), 5);
        Assert.Equal("WalkingNW", animator.PlayedState);
        Walk(new Vector3(1, -1), 1);
        Assert.Equal("WalkingSE", animator.PlayedState);
        Walk(new Vector3(0, -1), 6);
        Assert.Equal("WalkingS", animator.PlayedState);

        // A zero direction plays Idle followed by LastDirection, so setting LastDirection first
        // chooses the idle facing without any walking.
        animation.LastDirection = "W";
        animation.SetDirection(Vector3.zero);
        Assert.Equal("IdleW", animator.PlayedState);
    }

    [Fact]
    public void SectorTriggerSwapsSectorsFadesAndShiftsSortingUntilThePlayerLeaves()
    {
        GameObject player = null, home = null, inside = null;
        SpriteRenderer wall = null, body = null;
        Scene(() =>
        {
            player = Make("Player", null, typeof(BoxCollider2D));
            player.tag = "Player";
            player.transform.position = new Vector3(5, 0);
            body = Make("Body", player, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            home = Make("Home");
            inside = Make("Inside");
            inside.SetActive(false);
            wall = Make("Wall", null, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            var sector = Trigger("Door", "Untagged", Vector3.zero, new Vector2(1, 1)).AddComponent<SectorTrigger>();
            sector.defaultSector = home;
            sector.targetSector = inside;
            sector.playerObject = player;
            sector.playerOrderInLayerModifier = 5;
            sector.elementsToHide = new List<SectorTrigger.ElementToHide> { new SectorTrigger.ElementToHide { sprite = wall, fadeTime = 0.1f, alphaTarget = 0.2f } };
        });

        // The player starts at (5, 0), outside the one-unit door trigger at the origin, so moving
        // it to zero is what produces the enter event.
        player.transform.position = Vector3.zero;
        Host.Frame(10);
        Assert.False(home.activeSelf);
        Assert.True(inside.activeSelf);
        // The player's child sprite is raised by playerOrderInLayerModifier, from 0 to 5, while
        // the player is inside.
        Assert.Equal(5, body.sortingOrder);
        // The wall fades toward alphaTarget 0.2 over fadeTime 0.1, and the range allows it to sit
        // just above the target after ten frames.
        Assert.InRange(wall.material.color.a, 0.2f, 0.35f);

        // Leaving the trigger reverses all three effects: the sectors swap back, sorting returns
        // to 0 and the wall fades back close to full alpha.
        player.transform.position = new Vector3(5, 0);
        Host.Frame(10);
        Assert.True(home.activeSelf);
        Assert.False(inside.activeSelf);
        Assert.Equal(0, body.sortingOrder);
        Assert.InRange(wall.material.color.a, 0.85f, 1f);
    }

    [Fact]
    public void SectorTriggerIgnoresOtherColliders()
    {
        GameObject crate = null, home = null;
        SpriteRenderer body = null;
        Scene(() =>
        {
            crate = Make("Crate", null, typeof(BoxCollider2D));
            crate.transform.position = new Vector3(5, 0);
            var player = Make("Player");
            body = Make("Body", player, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            home = Make("Home");
            var sector = Trigger("Door", "Untagged", Vector3.zero, new Vector2(1, 1)).AddComponent<SectorTrigger>();
            sector.defaultSector = home;
            sector.playerObject = player;
            sector.playerOrderInLayerModifier = 3;
        });

        // The crate is untagged and the object named Player has no collider, so the crate entering
        // the door must leave the default sector active and the sorting order unchanged.
        crate.transform.position = Vector3.zero;
        Host.Frame();
        Assert.True(home.activeSelf);
        Assert.Equal(0, body.sortingOrder);
    }

    [Fact]
    public void EnvironmentRootFadesItsGroupInOnEnable()
    {
        FadeGroup group = null;
        Scene(() =>
        {
            var root = Make("Environment");
            group = root.AddComponent<FadeGroup>();
            group.AlphaSelf = 0;
            root.AddComponent<EnvironmentRoot>().fadeTime = 0.5f;
        });

        // The group starts fully transparent; with fadeTime 0.5 the alpha is partway up after ten
        // frames and close to 1 after forty.
        Host.Frame(10);
        Assert.InRange(group.AlphaSelf, 0.3f, 0.7f);
        Host.Frame(30);
        Assert.InRange(group.AlphaSelf, 0.95f, 1f);
    }

    [Fact]
    public void AnimationBrainsBlinkTurnPagesAndRead()
    {
        AnimBrainMiniAzure azure = null;
        AnimBrainMiniHenna henna = null;
        Scene(() =>
        {
            azure = Make("Azure", null, typeof(Animator)).AddComponent<AnimBrainMiniAzure>();
            azure.blinkInterval = 0.45f;
            henna = Make("Henna", null, typeof(Animator)).AddComponent<AnimBrainMiniHenna>();
            henna.blinkInterval = 0.25f;
            henna.pageturnInterval = 0.95f;
        });
        // This is set after Scene so the setup frame is unaffected; every later frame adds 0.1
        // seconds, which makes 3 seconds over 30 frames.
        Host.DeltaTime = 0.1f;

        // The counts fit each timer firing on the first frame where its 0.1 steps reach the
        // interval and then counting again: 0.45 needs 5 frames, giving 6 blinks; 0.25 needs 3
        // frames, giving 10 blinks; 0.95 needs 10 frames, giving 3 page turns. They are not 3.0
        // divided by the interval.
        Host.Frame(30);
        Assert.Equal(6, azure.GetComponent<Animator>().Triggers.FindAll(t => t == "Blink").Count);
        var triggers = henna.GetComponent<Animator>().Triggers;
        Assert.Equal(10, triggers.FindAll(t => t == "Blink").Count);
        Assert.Equal(3, triggers.FindAll(t => t == "Page Turn").Count);

        // Setting StateReading raises the animator's Reading bool and clears StateIdle, and
        // setting StateIdle clears the bool again.
        henna.StateReading = true;
        Assert.True(henna.GetComponent<Animator>().GetBool("Reading"));
        Assert.False(henna.StateIdle);
        henna.StateIdle = true;
        Assert.False(henna.GetComponent<Animator>().GetBool("Reading"));
    }

    [Fact]
    public void SmartphoneSlidesOutAndBackAndIgnoresAToggleWhileMoving()
    {
        SmartphoneStateController phone = null;
        Image effect = null;
        Scene(() =>
        {
            var go = Make("Phone", null, typeof(RectTransform));
            ((RectTransform)go.transform).anchoredPosition = new Vector2(953, -247);
            effect = Make("Effect", null, typeof(Image)).GetComponent<Image>();
            phone = go.AddComponent<SmartphoneStateController>();
            phone.screenEffect = effect.gameObject;
        });
        var rect = (RectTransform)phone.transform;
        // One frame at the default delta lets the controller set up before the 0.25-second frames
        // begin.
        Host.Frame();
        Host.DeltaTime = 0.25f;

        // Two 0.25-second frames leave the phone strictly between 953 and 798, with the effect
        // partly faded.
        phone.ToggleState();
        Host.Frame(2);
        Assert.InRange(rect.anchoredPosition.x, 799, 952);
        Assert.InRange(effect.color.a, 0.01f, 0.99f);
        // This toggle arrives mid-slide and is ignored, so four more frames finish the original
        // slide to 798 with the effect fully clear.
        phone.ToggleState();
        Host.Frame(4);
        Assert.Equal(798, rect.anchoredPosition.x);
        Assert.Equal(0, effect.color.a);

        // A toggle made at rest is honoured and returns the phone to 953 with the effect opaque.
        phone.ToggleState();
        Host.Frame(6);
        Assert.Equal(953, rect.anchoredPosition.x);
        Assert.Equal(1, effect.color.a);
    }

    [Fact]
    public void PrinterPanelFadesInUnderThePointerAndOutWhenItLeaves()
    {
        // Layer 5 is Unity's built-in UI layer. The pointer is placed at the panel's position over
        // its 50-by-50 collider, so the panel fades fully in, and then fully out once the pointer
        // moves to the origin.
        var panel = PrinterPanel(5);
        Host.MousePosition = new Vector3(100, 100);
        Host.Frame(10);
        Assert.Equal(1, panel.alpha);

        Host.MousePosition = Vector3.zero;
        Host.Frame(10);
        Assert.Equal(0, panel.alpha);
    }

    [Fact]
    public void PrinterPanelStaysHiddenWhenItsLayerIsNotHit()
    {
        // This uses the same pointer and collider on layer 0, where a hit does not count for the
        // hider, so the alpha stays 0.
        var panel = PrinterPanel(0);
        Host.MousePosition = new Vector3(100, 100);
        Host.Frame(10);
        Assert.Equal(0, panel.alpha);
    }

    /// <summary>
    /// Builds a MainCamera-tagged camera at z -10 and a panel on the requested layer, with a 3D
    /// BoxCollider and a CanvasGroup starting at alpha 0.
    /// </summary>
    CanvasGroup PrinterPanel(int layer)
    {
        CanvasGroup panel = null;
        Scene(() =>
        {
            var camera = Make("UICamera", null, typeof(Camera));
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0, 0, -10);
            var go = Make("Panel", null, typeof(BoxCollider), typeof(CanvasGroup));
            go.layer = layer;
            go.transform.position = new Vector3(100, 100);
            go.GetComponent<BoxCollider>().size = new Vector3(50, 50, 1);
            panel = go.GetComponent<CanvasGroup>();
            panel.alpha = 0;
            go.AddComponent<PrinterControlPanelHider>().fadeTime = 0.1f;
        });
        return panel;
    }

    [Fact]
    public void ProximityAlphaIsLinearBetweenTheRangesWithYStretched()
    {
        var (sprite, b) = Proximity();
        // objectB sits straight above objectA at 5.5 / 1.9969538; with y stretched by 1.9969538
        // the effective distance is 5.5, which the test expects to land halfway, at alpha 0.5.
        b.transform.position = new Vector3(0, 5.5f / 1.9969538f);
        Host.Frame();
        Assert.Equal(0.5f, sprite.material.color.a, 3);
    }

    [Fact]
    public void ProximityAlphaIsOpaqueInsideMinRangeAndClearBeyondMaxRange()
    {
        var (sprite, b) = Proximity();
        // A point 0.5 away is inside the minimum range and fully opaque, and a point 20 away is
        // beyond the maximum and fully clear, so the alpha is clamped rather than extrapolated.
        b.transform.position = new Vector3(0.5f, 0);
        Host.Frame();
        Assert.Equal(1, sprite.material.color.a);
        b.transform.position = new Vector3(20, 0);
        Host.Frame();
        Assert.Equal(0, sprite.material.color.a);
    }

    static (SpriteRenderer, GameObject) Proximity()
    {
        SpriteRenderer sprite = null;
        GameObject b = null;
        Scene(() =>
        {
            b = Make("B");
            var go = Make("Sign", null, typeof(SpriteRenderer));
            var proximity = go.AddComponent<ProximityBasedAlpha>();
            // objectA is the sign itself, so the alpha that changes is on its own SpriteRenderer's
            // material.
            proximity.objectA = go;
            proximity.objectB = b;
            sprite = go.GetComponent<SpriteRenderer>();
        });
        return (sprite, b);
    }

    [Fact]
    public void SpriteMaskFollowsTheRenderersSprite()
    {
        GameObject go = null;
        Scene(() => go = Make("Masked", null, typeof(SpriteRenderer), typeof(SpriteMask), typeof(SpriteMaskAnimator)));
        // The sprite is assigned after setup, so the mask can only get it through
        // SpriteMaskAnimator's per-frame copy; Assert.Same requires the same instance, not an
        // equal one.
        var sprite = new Sprite();
        go.GetComponent<SpriteRenderer>().sprite = sprite;
        Host.Frame();
        Assert.Same(sprite, go.GetComponent<SpriteMask>().sprite);
    }
}
