// Working replacement for Jotunn, the Valheim modding library, which isn't served here: it keeps
// the items and status effects that plug-ins add and registers them, with their recipes, into the
// game's ObjectDB. The two Invoke/Register methods stand for Jotunn's own hooks on the game: the
// host calls them when the main menu's prefabs and the world's ObjectDB are ready.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Sprite Icon { get; set; }
        public string CraftingStation { get; set; }
        public string RepairStation { get; set; }

        internal List<(string Item, int Amount, int AmountPerLevel)> Requirements { get; } = new List<(string, int, int)>();

        public void AddRequirement(string item, int amount, int amountPerLevel)
        {
            Requirements.Add((item, amount, amountPerLevel));
        }
    }
}

namespace Jotunn.Entities
{
    using Jotunn.Configs;

    public class CustomItem
    {
        public CustomItem(GameObject itemPrefab, bool fixReference, ItemConfig itemConfig = null)
        {
            ItemPrefab = itemPrefab;
            ItemConfig = itemConfig;
        }

        public GameObject ItemPrefab { get; }
        public ItemConfig ItemConfig { get; }
    }

    public class CustomStatusEffect
    {
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference)
        {
            StatusEffect = statusEffect;
        }

        public StatusEffect StatusEffect { get; }
    }
}

namespace Jotunn.Managers
{
    using Jotunn.Entities;

    public static class PrefabManager
    {
        /// <summary>Raised each time the game's vanilla prefabs are ready, in the main menu.</summary>
        public static event Action OnVanillaPrefabsAvailable;

        public static void InvokeOnVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        public static event Action OnItemsRegistered;

        private readonly List<CustomItem> items = new List<CustomItem>();
        private readonly List<CustomStatusEffect> statusEffects = new List<CustomStatusEffect>();

        public void AddItem(CustomItem customItem) => items.Add(customItem);

        public void AddStatusEffect(CustomStatusEffect customStatusEffect) => statusEffects.Add(customStatusEffect);

        /// <summary>
        /// Puts every added item and status effect into the ObjectDB, with each item's config and
        /// recipe, then raises OnItemsRegistered. Requirement items are looked up in that ObjectDB.
        /// </summary>
        public void RegisterObjects(ObjectDB objectDB)
        {
            foreach (CustomStatusEffect customStatusEffect in statusEffects)
            {
                objectDB.m_StatusEffects.Add(customStatusEffect.StatusEffect);
            }
            foreach (CustomItem customItem in items)
            {
                objectDB.m_items.Add(customItem.ItemPrefab);
            }
            foreach (CustomItem customItem in items)
            {
                if (customItem.ItemConfig != null)
                {
                    ApplyConfig(objectDB, customItem.ItemPrefab.GetComponent<ItemDrop>(), customItem.ItemConfig);
                }
            }
            OnItemsRegistered?.Invoke();
        }

        private static void ApplyConfig(ObjectDB objectDB, ItemDrop itemDrop, Configs.ItemConfig config)
        {
            ItemDrop.ItemData.SharedData shared = itemDrop.m_itemData.m_shared;
            shared.m_name = config.Name ?? shared.m_name;
            shared.m_description = config.Description ?? shared.m_description;
            if (config.Icon != null)
            {
                shared.m_icons = new[] { config.Icon };
            }

            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.m_item = itemDrop;
            recipe.m_craftingStation = config.CraftingStation;
            recipe.m_repairStation = config.RepairStation;
            recipe.m_resources = config.Requirements.ConvertAll(requirement => new Recipe.Requirement
            {
                m_resItem = objectDB.GetItemPrefab(requirement.Item)?.GetComponent<ItemDrop>(),
                m_amount = requirement.Amount,
                m_amountPerLevel = requirement.AmountPerLevel
            }).ToArray();
            objectDB.m_recipes.Add(recipe);
        }
    }
}

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        /// <summary>Loads the calling assembly's embedded resource whose name ends with bundleName.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AssetBundle LoadAssetBundleFromResources(string bundleName)
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            string resourceName = Array.Find(assembly.GetManifestResourceNames(), name => name.EndsWith(bundleName));
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                return AssetBundle.LoadFromStream(stream);
            }
        }
    }
}
