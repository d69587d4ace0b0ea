/*
 * Turns off the occlusion pass of portal renderers while a config toggle is on, and puts back each
 * renderer's own value when the toggle is turned off or the plugin unloads. Awake builds a config
 * menu with one bool field, subscribes ApplyConfiguration to its change event and applies the
 * Harmony patches. The postfix on PortalRenderV2.Start hands each started renderer to
 * RegisterPortal through the static instance. The originalValues dictionary is the shared state:
 * RegisterPortal records values into it, ApplyConfiguration reapplies from it, and RestorePortals
 * writes them back and empties it.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using ULTRAKILL.Portal;
using PluginConfig.API;
using PluginConfig.API.Fields;

namespace FraudPortalFix
{
    [BepInPlugin("lorvodor.fraudportalfix", "Fraud Portal Fix", "0.2.2")]
    [BepInDependency("com.eternalUnion.pluginConfigurator", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        private const string PluginGuid = "lorvodor.fraudportalfix";

        private PluginConfigurator config;
        private BoolField enabledField;

        /// <summary>
        /// Holds each registered renderer's doOcclusionPass as first seen, so a value this plugin
        /// later forces to false is never stored as the original.
        /// </summary>
        private readonly Dictionary<PortalRenderV2, bool> originalValues = new();
        private Harmony harmony;

        /// <summary>
        /// Static so the static postfix can reach this plugin; while it is null, the postfix does
        /// nothing.
        /// </summary>
        private static Plugin instance;

        /// <summary>
        /// Kept in a field so OnDestroy can unsubscribe the same delegate.
        /// </summary>
        private BoolField.BoolValueChangeEventDelegate configChangedHandler;

        private void Awake()
        {
            instance = this;

            // Failures are logged, not thrown; if enabledField was never set, RegisterPortal and
            // ApplyConfiguration return early.
            try
            {
                // Create config menu
                config = PluginConfigurator.Create("Fraud Portal Fix", PluginGuid);

                // Set icon from local URI
                string iconPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "icon.png");
                if (System.IO.File.Exists(iconPath))
                {
                    config.SetIconWithURL(new System.Uri(iconPath).AbsoluteUri);
                    Logger.LogInfo("Loading icon: " + iconPath);
                }
                else
                {
                    Logger.LogWarning("Icon not found: " + iconPath);
                }

                // Create config field
                enabledField = new BoolField(
                    config.rootPanel,
                    "Enable Fraud Portal Fix",
                    "enabled",
                    true
                );

                configChangedHandler = delegate
                {
                    ApplyConfiguration();
                };

                enabledField.onValueChange += configChangedHandler;

                harmony = new Harmony(PluginGuid);
                harmony.PatchAll();

                Logger.LogInfo("Fraud Portal Fix v0.2.2 loaded!");
                Logger.LogInfo("Harmony patches registered.");
            }
            catch (System.Exception exception)
            {
                Logger.LogError("Fraud Portal Fix initialization failed: " + exception);
            }
        }

        private void ApplyConfiguration()
        {
            if (enabledField == null)
                return;

            // Destroyed entries are removed after the loop, because changing a dictionary while
            // enumerating it throws.
            List<PortalRenderV2> cleanup = new();

            foreach (KeyValuePair<PortalRenderV2, bool> pair in originalValues)
            {
                PortalRenderV2 renderer = pair.Key;
                // Unity's overloaded == treats destroyed objects as null.
                if (renderer == null)
                {
                    cleanup.Add(renderer);
                    continue;
                }

                // Example: a renderer recorded as true gets false while the toggle is on, and true
                // again once it is off.
                renderer.doOcclusionPass = enabledField.value
                    ? false
                    : pair.Value;
            }

            foreach (PortalRenderV2 renderer in cleanup)
                originalValues.Remove(renderer);

            Logger.LogInfo("Fraud Portal Fix enabled: " + enabledField.value);
        }

        private void RegisterPortal(PortalRenderV2 renderer)
        {
            if (renderer == null || enabledField == null)
                return;

            // Only the first registration of a renderer stores its value.
            if (!originalValues.ContainsKey(renderer))
            {
                originalValues.Add(renderer, renderer.doOcclusionPass);
            }

            // When the fix is off, the renderer's value is left untouched.
            if (enabledField.value)
            {
                renderer.doOcclusionPass = false;
            }

            Logger.LogDebug("Portal initialized. Occlusion pass: " + renderer.doOcclusionPass);
        }

        private void RestorePortals()
        {
            foreach (KeyValuePair<PortalRenderV2, bool> pair in originalValues)
            {
                PortalRenderV2 renderer = pair.Key;
                if (renderer == null)
                    continue;

                renderer.doOcclusionPass = pair.Value;
            }

            // Cleared so that any later registration records fresh originals.
            originalValues.Clear();
        }

        [HarmonyPatch(typeof(PortalRenderV2), "Start")]
        private static class PortalStartPatch
        {
            private static void Postfix(PortalRenderV2 __instance)
            {
                if (instance != null)
                {
                    instance.RegisterPortal(__instance);
                }
            }
        }

        private void OnDestroy()
        {
            // Remove event listener
            if (enabledField != null && configChangedHandler != null)
                enabledField.onValueChange -= configChangedHandler;

            // Writes back the recorded values so portals keep their own setting after unload.
            RestorePortals();

            if (harmony != null)
            {
                // Removes only the patches made under this plugin's id.
                harmony.UnpatchAll(PluginGuid);
            }

            instance = null;
            Logger.LogInfo("Fraud Portal Fix unloaded.");
        }
    }
}
