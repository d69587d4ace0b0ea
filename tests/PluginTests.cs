/*
 * Drives the plug-in and portals as the engine would, calling the private Awake, Start and
 * OnDestroy through reflection, then checks each portal's doOcclusionPass after load, toggle,
 * unload and a repeated start. xUnit builds a new instance per test and calls Dispose afterwards,
 * so each test loads its own Plugin and unloads it at the end.
 */
using System;
using System.Reflection;
using FraudPortalFix;
using HarmonyLib;
using PluginConfig.API.Fields;
using ULTRAKILL.Portal;
using Xunit;

// One class, so the tests that share the plug-in's static instance and Harmony's patches never run in parallel.
public class PluginTests : IDisposable
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    /// <summary>
    /// Static, so it keeps counting across tests; the unload test compares a difference rather than
    /// an absolute count.
    /// </summary>
    private static int otherPostfixCalls;

    private readonly Plugin plugin = new();

    // The engine calls these private methods; the tests call them the same way.
    private static void Call(object target, string method) => target.GetType().GetMethod(method, Private).Invoke(target, null);

    private static PortalRenderV2 StartPortal(bool doOcclusionPass)
    {
        PortalRenderV2 portal = new() { doOcclusionPass = doOcclusionPass };
        Call(portal, "Start");
        return portal;
    }

    private BoolField Toggle() => (BoolField)typeof(Plugin).GetField("enabledField", Private).GetValue(plugin);

    /// <summary>
    /// The unload test has already called OnDestroy, so there the plug-in gets it a second time.
    /// </summary>
    public void Dispose() => Call(plugin, "OnDestroy");

    private static void OtherPostfix() => otherPostfixCalls++;

    [Fact]
    public void Load_turns_off_portals_that_start_after_it()
    {
        // Started before Awake, so it keeps its own value.
        PortalRenderV2 before = StartPortal(true);
        Call(plugin, "Awake");
        PortalRenderV2 after = StartPortal(true);

        Assert.True(before.doOcclusionPass);
        Assert.False(after.doOcclusionPass);
    }

    [Fact]
    public void Toggle_gives_portals_their_own_setting_back_and_turns_it_off_again()
    {
        Call(plugin, "Awake");
        PortalRenderV2 on = StartPortal(true), off = StartPortal(false), destroyed = StartPortal(true);
        UnityEngine.Object.Destroy(destroyed);

        Toggle().value = false;
        // Live portals get back their recorded values, but the destroyed one stays at the false
        // its patched Start gave it.
        Assert.Equal((true, false, false), (on.doOcclusionPass, off.doOcclusionPass, destroyed.doOcclusionPass));

        Toggle().value = true;
        // Even the portal that started as false ends false, and the one that started true is
        // turned off again.
        Assert.Equal((false, false), (on.doOcclusionPass, off.doOcclusionPass));
    }

    [Fact]
    public void Unload_restores_portals_and_removes_only_its_own_patches()
    {
        Harmony other = new("tests.other");
        // A second Harmony owner patches the same Start, so unloading must leave this postfix in
        // place.
        other.Patch(AccessTools.Method(typeof(PortalRenderV2), "Start"), postfix: new HarmonyMethod(typeof(PluginTests), nameof(OtherPostfix)));
        Call(plugin, "Awake");
        PortalRenderV2 on = StartPortal(true), off = StartPortal(false);

        Call(plugin, "OnDestroy");
        int callsBefore = otherPostfixCalls;
        PortalRenderV2 late = StartPortal(true);
        Toggle().value = true;
        // Removed here so later tests do not count this postfix.
        other.UnpatchAll("tests.other");

        // The late portal keeps true and the toggle after unload changes nothing, so the plug-in's
        // patch and listener no longer act.
        Assert.Equal((true, false, true), (on.doOcclusionPass, off.doOcclusionPass, late.doOcclusionPass));
        Assert.Equal(callsBefore + 1, otherPostfixCalls);
    }

    [Fact]
    public void Portal_started_twice_keeps_the_setting_recorded_first()
    {
        Call(plugin, "Awake");
        PortalRenderV2 portal = StartPortal(true);
        // The second Start sees the value already turned off, yet toggling off must restore the
        // true recorded at the first Start.
        Call(portal, "Start");

        Toggle().value = false;
        Assert.True(portal.doOcclusionPass);
    }
}
