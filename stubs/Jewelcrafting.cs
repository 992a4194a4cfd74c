// Stand-in for the Jewelcrafting plug-in, which isn't served here: a plug-in class that the loader
// starts, necklace and ring templates that it names itself, and its own answer to whether an item
// goes into the neck or a finger slot. Gems and sockets are not modelled.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using UnityEngine;

namespace Jewelcrafting
{
    [BepInPlugin("org.bepinex.plugins.jewelcrafting", "Jewelcrafting", "1.0.0")]
    public class JewelcraftingPlugin : BaseUnityPlugin
    {
    }

    public static class API
    {
        public static GameObject CreateNecklaceFromTemplate(string colorName, Color color) => Visual.CreateFromTemplate($"JC_Necklace_{colorName}", Visual.necklaceNames);

        public static GameObject CreateRingFromTemplate(string colorName, Color color) => Visual.CreateFromTemplate($"JC_Ring_{colorName}", Visual.ringNames);

        public static void MarkJewelry(GameObject prefab)
        {
        }
    }

    public class Visual
    {
        internal static readonly HashSet<string> necklaceNames = new HashSet<string>();
        internal static readonly HashSet<string> ringNames = new HashSet<string>();

        internal static GameObject CreateFromTemplate(string name, HashSet<string> names)
        {
            names.Add(name);
            var prefab = new GameObject(name);
            prefab.AddComponent<ItemDrop>();
            return prefab;
        }

        /// <summary>True only for a necklace that Jewelcrafting named itself.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNeckItem(ItemDrop.ItemData item) => item?.m_dropPrefab != null && necklaceNames.Contains(item.m_dropPrefab.name);

        /// <summary>True only for a ring that Jewelcrafting named itself.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsFingerItem(ItemDrop.ItemData item) => item?.m_dropPrefab != null && ringNames.Contains(item.m_dropPrefab.name);
    }
}
