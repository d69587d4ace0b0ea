// Does the hosts' part: loads the plug-in, starts a portal for each argument (true or false), toggles the menu,
// destroys the first portal and unloads, printing each portal's occlusion pass after each step.
using System;
using System.Linq;
using System.Reflection;
using FraudPortalFix;
using PluginConfig.API.Fields;
using ULTRAKILL.Portal;

const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

Plugin plugin = new();
Call(plugin, "Awake");
PortalRenderV2[] portals = args.Select(arg => new PortalRenderV2 { doOcclusionPass = bool.Parse(arg) }).ToArray();
foreach (PortalRenderV2 portal in portals)
    Call(portal, "Start");
Print("portals started");

BoolField toggle = (BoolField)typeof(Plugin).GetField("enabledField", Private).GetValue(plugin);
toggle.value = false;
Print("toggle off");

UnityEngine.Object.Destroy(portals[0]);
toggle.value = true;
Print("first portal destroyed, toggle on");

Call(plugin, "OnDestroy");
Print("unloaded");

// The engine calls these private methods; the example calls them the same way.
static void Call(object target, string method) => target.GetType().GetMethod(method, Private).Invoke(target, null);

void Print(string step) => Console.WriteLine($"After {step}: " + string.Join(" ", portals.Select(portal => portal.doOcclusionPass)));
