// Stand-in for the BepInEx plug-in loader, which can't run here: the plug-in attributes, and a
// chainloader that starts the plug-in classes it is given, as BepInEx does with those it finds.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }

        public string GUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        // Dependencies are not checked: the host starts the plug-ins in an order that meets them.
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
        }
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance { get; internal set; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        private static readonly GameObject ManagerObject = new GameObject("BepInEx_Manager");

        /// <summary>
        /// The loader's part: starts each plug-in class in the order given, as a component of the
        /// manager object so that its Awake runs, and enters it under its GUID.
        /// </summary>
        public static void Start(params Type[] pluginTypes)
        {
            foreach (Type pluginType in pluginTypes)
            {
                var info = new PluginInfo();
                PluginInfos[pluginType.GetCustomAttribute<BepInPlugin>().GUID] = info;
                info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(pluginType);
            }
        }
    }
}
