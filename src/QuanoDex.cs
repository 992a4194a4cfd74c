/*
 * Registers Valheim items through Jotunn: two items loaded from an embedded asset bundle, four
 * Jewelcrafting necklaces and twenty rings (four kinds times five tiers), each with an equip
 * status effect, most of them built from the nested classes. Awake loads the bundle, hooks
 * Jotunn's vanilla-prefab event and applies every Harmony patch in the assembly. The jewellery is
 * built later, by a coroutine that waits for ObjectDB and a status effect named GP_Moder. Two
 * postfixes on Jewelcrafting's slot checks let prefabs named with the JC_Necklace_Zaltevo or
 * JC_Ring_Zaltevo prefixes fit the neck or finger slots. Two postfixes on Player.GetTotalFoodValue
 * apply the max-health, stamina and eitr bonuses that the effect classes only store.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using Jewelcrafting;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace QuanoDex
{
    /// <summary>
    /// Jotunn is a hard dependency. Jewelcrafting and Professions are soft, so BepInEx loads them
    /// first when present but still loads this plugin without them. The jewellery code still calls
    /// Jewelcrafting.API directly and waits for GP_Moder before it runs.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [BepInDependency("org.bepinex.plugins.jewelcrafting", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("org.bepinex.plugins.professions", BepInDependency.DependencyFlags.SoftDependency)]
    internal class QuanoDex : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID also names the Harmony instance created in Awake.
        /// </summary>
        public const string PluginGUID = "elmevel.quanodex";
        public const string PluginName = "QuanoDex";
        public const string PluginVersion = "1.0.0";
        /// <summary>
        /// Set once by LoadAssets and read by AddZaltevoCoin, AddColliers and GetRingIcon. It must
        /// be loaded before any of those run.
        /// </summary>
        public static AssetBundle ZaltevoBundle;

        /// <summary>
        /// LoadAssets comes first because every later handler loads prefabs, sprites or status
        /// effects from ZaltevoBundle.
        /// </summary>
        private void Awake()
        {
            LoadAssets();
            // Handlers on this event run in subscription order. OnVanillaPrefabsReady therefore
            // adds the coins before OnVanillaItemsReady removes both handlers.
            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsReady;
            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaItemsReady;

            Harmony harmony = new Harmony(PluginGUID);
            // PatchAll scans this assembly for [HarmonyPatch] classes, which picks up the four
            // nested patch classes below.
            harmony.PatchAll();

            // Ajout des colliers une fois que les StatusEffect Professions sont bien initialisés
            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsAvailableForColliers;
        }

        /// <summary>
        /// The handler removes itself before it starts the coroutine, so a later raise of the event
        /// cannot start a second one and register the jewellery twice.
        /// </summary>
        private void OnVanillaPrefabsAvailableForColliers()
        {
            // On se désabonne pour clean
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsAvailableForColliers;
            StartCoroutine(AddColliersWhenReady());
        }

        /// <summary>
        /// Polls once per frame until ObjectDB exists and holds the status effect whose stable hash
        /// matches "GP_Moder". If that effect never appears, the loop keeps yielding and no
        /// necklaces or rings are created.
        /// </summary>
        private System.Collections.IEnumerator AddColliersWhenReady()
        {
            // On attend que le plugin Professions ait bien généré "GP_Moder"
            while (ObjectDB.instance == null || ObjectDB.instance.GetStatusEffect("GP_Moder".GetStableHashCode()) == null)
            {
                // Yielding null resumes the coroutine on the next frame.
                yield return null;
            }
            // Ajoute les colliers maintenant que tout est prêt
            AddColliers();
        }

        private void LoadAssets()
        {
            // The bundle is read from a resource embedded in this plugin's assembly.
            ZaltevoBundle = AssetUtils.LoadAssetBundleFromResources("customcoins");
        }

        private void OnVanillaPrefabsReady()
        {
            AddZaltevoCoin();
            // PAS de AddColliers() ici !
        }

        private void OnVanillaItemsReady()
        {
            // Removing a handler while the event is being raised does not cancel the call already
            // in progress. Both handlers finish this first raise, and neither runs on later ones.
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsReady;
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaItemsReady;
        }

        /// <summary>
        /// Registers the coin and the gold bar from bundle prefabs. All jewellery recipes below
        /// name ZaltevoCoin as their ingredient.
        /// </summary>
        private void AddZaltevoCoin()
        {
            // Zaltevo Coin
            GameObject zaltevoCoinPrefab = ZaltevoBundle.LoadAsset<GameObject>("assets/custombb/zaltevocoin.prefab");
            // The true argument is Jotunn's fixReference option, which resolves mock references
            // inside the bundle prefab. The jewellery items pass false.
            CustomItem zaltevoCoinItem = new CustomItem(zaltevoCoinPrefab, true);
            ItemManager.Instance.AddItem(zaltevoCoinItem);

            // Goldbar (ingot de cuivre custom)
            GameObject goldbarPrefab = ZaltevoBundle.LoadAsset<GameObject>("assets/custombb/goldbar.prefab");
            CustomItem goldbarItem = new CustomItem(goldbarPrefab, true);
            ItemManager.Instance.AddItem(goldbarItem);
        }

        /// <summary>
        /// Each necklace follows the same steps: clone a Jewelcrafting template, rename it, build
        /// its recipe config, attach an equip status effect to the shared item data, register it,
        /// and set its icon again once items are registered. AddRings runs at the end, so rings are
        /// created only after the four necklaces.
        /// </summary>
        private void AddColliers()
        {
            // 1. Collier Voilier
            GameObject zaltevoNecklacePrefab = Jewelcrafting.API.CreateNecklaceFromTemplate("Red", Color.red);
            // The rename below has to happen before the CustomItem is built, because the prefab
            // name becomes the item's registered name. Both the icon lookup and the neck-slot
            // patch search by that name.
            Jewelcrafting.API.MarkJewelry(zaltevoNecklacePrefab);
            // The name must start with "JC_Necklace_Zaltevo" so that Patch_IsNeckItem lets it
            // into the neck slot.
            zaltevoNecklacePrefab.name = "JC_Necklace_Zaltevo_Sailing";

            ItemConfig zaltevoNecklaceConfig = new ItemConfig();
            zaltevoNecklaceConfig.Name = "Collier du Capitaine";
            zaltevoNecklaceConfig.Description = "Ce collier vous permettra de toujours avoir le vent dans le dos.";
            Sprite zaltevoNecklaceIcon = ZaltevoBundle.LoadAsset<Sprite>("colliersailing_icon.png");
            zaltevoNecklaceConfig.Icon = zaltevoNecklaceIcon;
            // 40 coins to craft and 20 more per upgrade level.
            zaltevoNecklaceConfig.AddRequirement("ZaltevoCoin", 40, 20);
            zaltevoNecklaceConfig.CraftingStation = "piece_workbench";
            zaltevoNecklaceConfig.RepairStation = "piece_workbench";

            // m_shared is edited on the prefab before registration, so the equip effect is part of
            // the item that Jotunn adds.
            ItemDrop.ItemData.SharedData zaltevoNecklaceShared = zaltevoNecklacePrefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            // Unlike the other three necklaces, this effect is a bundle asset. It is wrapped and
            // registered with Jotunn, and then the registered instance is assigned as the equip
            // effect.
            var zaltevoNecklaceStatusEffect = ZaltevoBundle.LoadAsset<StatusEffect>("SE_SailingZaltevo");
            CustomStatusEffect customZaltevoStatusEffect = new CustomStatusEffect(zaltevoNecklaceStatusEffect, false);
            ItemManager.Instance.AddStatusEffect(customZaltevoStatusEffect);
            zaltevoNecklaceShared.m_equipStatusEffect = customZaltevoStatusEffect.StatusEffect;

            CustomItem zaltevoNecklaceItem = new CustomItem(zaltevoNecklacePrefab, false, zaltevoNecklaceConfig);
            ItemManager.Instance.AddItem(zaltevoNecklaceItem);

            // Runs after Jotunn has put the items into ObjectDB. It finds the prefab by the name
            // set above and sets the icon array again. A missing prefab is skipped through the
            // null-conditional lookup. This necklace gets its icon only here, because m_icons is
            // not set on the template earlier.
            ItemManager.OnItemsRegistered += () =>
            {
                var prefab = ObjectDB.instance.GetItemPrefab("JC_Necklace_Zaltevo_Sailing")?.GetComponent<ItemDrop>();
                if (prefab != null)
                {
                    prefab.m_itemData.m_shared.m_icons = new Sprite[] { zaltevoNecklaceIcon };
                }
            };

            // 2. Collier des steaks
            GameObject zaltevoNecklaceDPSPrefab = Jewelcrafting.API.CreateNecklaceFromTemplate("Red", Color.red);
            Jewelcrafting.API.MarkJewelry(zaltevoNecklaceDPSPrefab);
            zaltevoNecklaceDPSPrefab.name = "JC_Necklace_Zaltevo_DPS";

            ItemConfig zaltevoNecklaceDPSConfig = new ItemConfig();
            zaltevoNecklaceDPSConfig.Name = "Collier du Carnage";
            zaltevoNecklaceDPSConfig.Description = "Ce collier augmente considérablement vos dégâts et votre régénération d'endurance.";
            Sprite zaltevoNecklaceDPSIcon = ZaltevoBundle.LoadAsset<Sprite>("collierdps_icon.png");
            zaltevoNecklaceDPSConfig.Icon = zaltevoNecklaceDPSIcon;
            zaltevoNecklaceDPSConfig.AddRequirement("ZaltevoCoin", 40, 20);
            zaltevoNecklaceDPSConfig.CraftingStation = "piece_workbench";
            zaltevoNecklaceDPSConfig.RepairStation = "piece_workbench";

            ItemDrop.ItemData.SharedData zaltevoNecklaceDPSShared = zaltevoNecklaceDPSPrefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            // The icon is set on the template now and set again by the OnItemsRegistered handler
            // below.
            zaltevoNecklaceDPSShared.m_icons = new Sprite[] { zaltevoNecklaceDPSIcon };
            // Created in code rather than loaded from the bundle, and assigned straight to the
            // item without Jotunn's AddStatusEffect.
            var zaltevoNecklaceDPSStatusEffect = ScriptableObject.CreateInstance<SE_CollierZaltevoDPS>();
            zaltevoNecklaceDPSStatusEffect.name = "SE_CollierZaltevo_DPS";
            zaltevoNecklaceDPSStatusEffect.m_name = "Collier du Carnage";
            zaltevoNecklaceDPSStatusEffect.m_icon = zaltevoNecklaceDPSIcon;
            zaltevoNecklaceDPSStatusEffect.m_tooltip = "+15% de dégâts totaux et +10% de régénération d'endurance.";
            // 1.15 scales every hit, so a 40-damage swing becomes 46. 1.1 turns a stamina regen of
            // 10 into 11.
            zaltevoNecklaceDPSStatusEffect.SetDamageMultiplier(1.15f);
            zaltevoNecklaceDPSStatusEffect.SetStaminaRegenMultiplier(1.1f);
            zaltevoNecklaceDPSShared.m_equipStatusEffect = zaltevoNecklaceDPSStatusEffect;


            CustomItem zaltevoNecklaceDPSItem = new CustomItem(zaltevoNecklaceDPSPrefab, false, zaltevoNecklaceDPSConfig);
            ItemManager.Instance.AddItem(zaltevoNecklaceDPSItem);

            ItemManager.OnItemsRegistered += () =>
            {
                var prefab = ObjectDB.instance.GetItemPrefab("JC_Necklace_Zaltevo_DPS")?.GetComponent<ItemDrop>();
                if (prefab != null)
                {
                    prefab.m_itemData.m_shared.m_icons = new Sprite[] { zaltevoNecklaceDPSIcon };
                }
            };

            // 3. Collier à fort eitr et bonus de magie
            GameObject zaltevoNecklaceMagePrefab = Jewelcrafting.API.CreateNecklaceFromTemplate("Red", Color.red);
            Jewelcrafting.API.MarkJewelry(zaltevoNecklaceMagePrefab);
            zaltevoNecklaceMagePrefab.name = "JC_Necklace_Zaltevo_Mage";

            ItemConfig zaltevoNecklaceMageConfig = new ItemConfig();
            zaltevoNecklaceMageConfig.Name = "Collier du Mage";
            zaltevoNecklaceMageConfig.Description = "Ce collier augmente vos capacités magiques.";
            Sprite zaltevoNecklaceMageIcon = ZaltevoBundle.LoadAsset<Sprite>("colliermage_icon.png");
            zaltevoNecklaceMageConfig.Icon = zaltevoNecklaceMageIcon;
            zaltevoNecklaceMageConfig.AddRequirement("ZaltevoCoin", 40, 20);
            zaltevoNecklaceMageConfig.CraftingStation = "piece_workbench";
            zaltevoNecklaceMageConfig.RepairStation = "piece_workbench";

            ItemDrop.ItemData.SharedData zaltevoNecklaceMageShared = zaltevoNecklaceMagePrefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            zaltevoNecklaceMageShared.m_icons = new Sprite[] { zaltevoNecklaceMageIcon };
            // Same pattern as the DPS necklace. The values set below are only stored on the
            // effect: regen and skill are applied by its own overrides, and the flat eitr by the
            // necklace food patch.
            var zaltevoNecklaceMageStatusEffect = ScriptableObject.CreateInstance<SE_CollierZaltevoMage>();
            zaltevoNecklaceMageStatusEffect.name = "SE_CollierZaltevo_Mage";
            zaltevoNecklaceMageStatusEffect.m_name = "Collier du Mage";
            zaltevoNecklaceMageStatusEffect.m_icon = zaltevoNecklaceMageIcon;
            zaltevoNecklaceMageStatusEffect.m_tooltip = "+10% aux skills de magie, +30% de regen d'eitr, +50 d'eitr max.";
            // The +50 eitr is a flat amount that FoodTotalsFromZaltevoNecklacesPatch adds. The
            // skill value is added flat to the BloodMagic and ElementalMagic levels. 1.3
            // multiplies eitr regen.
            zaltevoNecklaceMageStatusEffect.SetEitr(50f);
            zaltevoNecklaceMageStatusEffect.SetSkill(10f);
            zaltevoNecklaceMageStatusEffect.SetRegenModifier(1.3f);
            zaltevoNecklaceMageShared.m_equipStatusEffect = zaltevoNecklaceMageStatusEffect;

            CustomItem zaltevoNecklaceMageItem = new CustomItem(zaltevoNecklaceMagePrefab, false, zaltevoNecklaceMageConfig);
            ItemManager.Instance.AddItem(zaltevoNecklaceMageItem);

            ItemManager.OnItemsRegistered += () =>
            {
                var prefab = ObjectDB.instance.GetItemPrefab("JC_Necklace_Zaltevo_Mage")?.GetComponent<ItemDrop>();
                if (prefab != null)
                {
                    prefab.m_itemData.m_shared.m_icons = new Sprite[] { zaltevoNecklaceMageIcon };
                }
            };

            // 4. Collier de défense et bonus de vie
            GameObject zaltevoNecklaceTankPrefab = Jewelcrafting.API.CreateNecklaceFromTemplate("Red", Color.red);
            Jewelcrafting.API.MarkJewelry(zaltevoNecklaceTankPrefab);
            zaltevoNecklaceTankPrefab.name = "JC_Necklace_Zaltevo_Tank";

            ItemConfig zaltevoNecklaceTankConfig = new ItemConfig();
            zaltevoNecklaceTankConfig.Name = "Collier du Gardien";
            zaltevoNecklaceTankConfig.Description = "Ce collier augmente vos capacités défensives.";
            Sprite zaltevoNecklaceTankIcon = ZaltevoBundle.LoadAsset<Sprite>("colliertank_icon.png");
            zaltevoNecklaceTankConfig.Icon = zaltevoNecklaceTankIcon;
            zaltevoNecklaceTankConfig.AddRequirement("ZaltevoCoin", 40, 20);
            zaltevoNecklaceTankConfig.CraftingStation = "piece_workbench";
            zaltevoNecklaceTankConfig.RepairStation = "piece_workbench";

            ItemDrop.ItemData.SharedData zaltevoNecklaceTankShared = zaltevoNecklaceTankPrefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            zaltevoNecklaceTankShared.m_icons = new Sprite[] { zaltevoNecklaceTankIcon };
            // The health fraction is only stored here; the necklace food patch applies it. The
            // regen multiplier goes through ModifyHealthRegen.
            var zaltevoNecklaceTankStatusEffect = ScriptableObject.CreateInstance<SE_CollierZaltevoTank>();
            zaltevoNecklaceTankStatusEffect.name = "SE_CollierZaltevo_Tank";
            zaltevoNecklaceTankStatusEffect.m_name = "Collier du Gardien";
            zaltevoNecklaceTankStatusEffect.m_icon = zaltevoNecklaceTankIcon;
            zaltevoNecklaceTankStatusEffect.m_tooltip = "+10% de vie totale finale et +15% de régénération de vie.";
            // 0.1 is a fraction that FoodTotalsFromZaltevoNecklacesPatch reads: max health ×1.1.
            zaltevoNecklaceTankStatusEffect.SetHealthPercentBonus(0.1f);
            // Multiplies the health regen multiplier passed to ModifyHealthRegen, so 1.0 becomes
            // 1.15.
            zaltevoNecklaceTankStatusEffect.SetHealthRegenMultiplier(1.15f);
            zaltevoNecklaceTankShared.m_equipStatusEffect = zaltevoNecklaceTankStatusEffect;

            CustomItem zaltevoNecklaceTankItem = new CustomItem(zaltevoNecklaceTankPrefab, false, zaltevoNecklaceTankConfig);
            ItemManager.Instance.AddItem(zaltevoNecklaceTankItem);

            ItemManager.OnItemsRegistered += () =>
            {
                var prefab = ObjectDB.instance.GetItemPrefab("JC_Necklace_Zaltevo_Tank")?.GetComponent<ItemDrop>();
                if (prefab != null)
                {
                    prefab.m_itemData.m_shared.m_icons = new Sprite[] { zaltevoNecklaceTankIcon };
                }
            };

            // 5. Ajout des anneaux
            AddRings();
        }
        
        /// <summary>
        /// The three tier tables are indexed by tier - 1, so each needs five entries, one for each
        /// tier from 1 to 5. Which table feeds which bonus is chosen per ring type in
        /// CreateRingStatusEffect.
        /// </summary>
        private readonly float[] _tierSmall = { 2f, 4f, 6f, 8f, 10f };   // flat
        private readonly float[] _tierMedium = { 1f, 2f, 3f, 4f, 5f };  // percent
        private readonly float[] _tierLarge = { 5f, 10f, 15f, 20f, 25f }; // percent/flat

        /// <summary>
        /// Four series of five tiers make twenty rings, registered in DPS, Tank, Archer, Mage
        /// order.
        /// </summary>
        private void AddRings()
        {
            AddRingSeries(ZaltevoRingType.DPS);
            AddRingSeries(ZaltevoRingType.Tank);
            AddRingSeries(ZaltevoRingType.Archer);
            AddRingSeries(ZaltevoRingType.Mage);
        }

        /// <summary>
        /// The loop bound matches the five-entry tier tables. A tier above 5 would index past them
        /// in CreateRingStatusEffect.
        /// </summary>
        private void AddRingSeries(ZaltevoRingType type)
        {
            // 5 paliers
            for (int tier = 1; tier <= 5; tier++)
            {
                AddSingleRing(type, tier);
            }
        }

        /// <summary>
        /// Builds one ring the same way AddColliers builds a necklace. Name, text, icon, cost and
        /// status effect all come from the helpers below, keyed by type and tier.
        /// </summary>
        private void AddSingleRing(ZaltevoRingType type, int tier)
        {
            // Création du prefab de base JC (sur le modèle des colliers)
            GameObject ringPrefab = Jewelcrafting.API.CreateRingFromTemplate("Red", Color.red);
            Jewelcrafting.API.MarkJewelry(ringPrefab);

            // The upper-case type goes into the prefab name, for example JC_Ring_Zaltevo_TANK_T2.
            // The "JC_Ring_Zaltevo" prefix is what Patch_IsFingerItem matches, so it must stay.
            string typeName = type.ToString().ToUpperInvariant();
            // Archer tier 3 gives JC_Ring_Zaltevo_ARCHER_T3. This name is also captured by the
            // OnItemsRegistered lookup below.
            string prefabName = $"JC_Ring_Zaltevo_{typeName}_T{tier}";
            ringPrefab.name = prefabName;

            string displayName = GetRingDisplayName(type, tier);
            string description = GetRingDescription(type, tier);
            Sprite icon = GetRingIcon(type, tier);

            ItemConfig ringConfig = new ItemConfig
            {
                Name = displayName,
                Description = description,
                Icon = icon,
                CraftingStation = "piece_workbench",
                RepairStation = "piece_workbench"
            };

            // Tier 3 costs 15 coins, with 15 * 5 = 75 as the second figure. GetRingCost never
            // returns less than 5, so Math.Max(1, …) always keeps the computed product.
            ringConfig.AddRequirement("ZaltevoCoin", GetRingCost(tier), Math.Max(1, GetRingCost(tier) * 5));

            var ringShared = ringPrefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            // Set now and set again after registration, as for the necklaces.
            ringShared.m_icons = new Sprite[] { icon };

            // Création du StatusEffect spécifique à ce type/tier
            StatusEffect seRing = CreateRingStatusEffect(type, tier, icon);
            // Every enum member has a case in CreateRingStatusEffect. A null result would happen
            // only for a value outside them, and would leave the ring with no equip effect.
            ringShared.m_equipStatusEffect = seRing;

            CustomItem ringItem = new CustomItem(ringPrefab, false, ringConfig);
            ItemManager.Instance.AddItem(ringItem);

            // Re-assign des icônes quand les items sont enregistrés, comme pour les colliers
            ItemManager.OnItemsRegistered += () =>
            {
                // prefabName is a local of this call, so each of the twenty handlers looks up its
                // own ring.
                var prefab = ObjectDB.instance.GetItemPrefab(prefabName)?.GetComponent<ItemDrop>();
                if (prefab != null)
                {
                    prefab.m_itemData.m_shared.m_icons = new Sprite[] { icon };
                }
            };
        }

        /// <summary>
        /// The default branch is reached only by a value outside the four enum members.
        /// </summary>
        private string GetRingDisplayName(ZaltevoRingType type, int tier)
        {
            switch (type)
            {
                case ZaltevoRingType.DPS:
                    return $"Anneau du Carnage T{tier}";
                case ZaltevoRingType.Tank:
                    return $"Anneau du Gardien T{tier}";
                case ZaltevoRingType.Archer:
                    return $"Anneau du Traqueur T{tier}";
                case ZaltevoRingType.Mage:
                    return $"Anneau de l'Arcaniste T{tier}";
                default:
                    return $"Anneau Zaltevo T{tier}";
            }
        }

        private string GetRingDescription(ZaltevoRingType type, int tier)
        {
            switch (type)
            {
                case ZaltevoRingType.DPS:
                    return "Cet anneau augmente vos capacités offensives en général.";
                case ZaltevoRingType.Tank:
                    return "Cet anneau augmente vos capacités défensives.";
                case ZaltevoRingType.Archer:
                    return "Cet anneau augmente vos capacités d'archer.";
                case ZaltevoRingType.Mage:
                    return "Cet anneau augmente vos capacités de mage.";
                default:
                    return "Anneau Zaltevo.";
            }
        }

        /// <summary>
        /// Cost is 5 × tier for tiers 1 to 5, so tier 4 costs 20. Any other tier falls back to 10.
        /// </summary>
        private int GetRingCost(int tier)
        {
            switch (tier)
            {
                case 1: return 5;
                case 2: return 10;
                case 3: return 15;
                case 4: return 20;
                case 5: return 25;
                default: return 10;
            }
        }

        private Sprite GetRingIcon(ZaltevoRingType type, int tier)
        {
            // Exemple: ring_dps_t1.png, ring_tank_t2.png, etc.
            string typeName = type.ToString().ToLowerInvariant();
            // The lower-case enum name is used here, while the prefab name uses upper case. Mage
            // tier 2 loads ring_mage_t2.png from the bundle.
            return ZaltevoBundle.LoadAsset<Sprite>($"ring_{typeName}_t{tier}.png");
        }

        /// <summary>
        /// Picks the effect class by type and fills it from the tier tables at index tier - 1. The
        /// same table values build both the tooltip and the setter arguments, so the displayed
        /// numbers and the applied ones stay equal.
        /// </summary>
        private StatusEffect CreateRingStatusEffect(ZaltevoRingType type, int tier, Sprite icon)
        {
            int idx = tier - 1;
            switch (type)
            {
                case ZaltevoRingType.DPS:
                {
                    var seDps = ScriptableObject.CreateInstance<SE_ZaltevoRingDPS>();
                    seDps.name = $"SE_ZaltevoRing_DPS_T{tier}";
                    seDps.m_name = $"Anneau du Carnage T{tier}";
                    seDps.m_icon = icon;
                    // Tier 2 reads "+4% regen stamina, +2% dégâts totaux."
                    seDps.m_tooltip = $"+{_tierSmall[idx]}% regen stamina, +{_tierMedium[idx]}% dégâts totaux.";

                    // Percent entries become multipliers: tier 2 gives 1 + 4/100 = 1.04 for
                    // stamina regen and 1 + 2/100 = 1.02 for damage.
                    seDps.SetStaminaRegenMultiplier(1f + _tierSmall[idx] / 100f);  
                    seDps.SetDamageMultiplier(1f + _tierMedium[idx] / 100f);       

                    return seDps;
                }
                case ZaltevoRingType.Tank:
                {
                    var seTank = ScriptableObject.CreateInstance<SE_ZaltevoRingTank>();
                    seTank.name = $"SE_ZaltevoRing_Tank_T{tier}";
                    seTank.m_name = $"Anneau du Gardien T{tier}";
                    seTank.m_icon = icon;
                    seTank.m_tooltip = $"+{_tierSmall[idx]}% vie totale, +{_tierLarge[idx]}% regen vie.";

                    // This is stored as a fraction, not a multiplier, and only
                    // FoodTotalsFromZaltevoRingsPatch reads it. For example, T5 gives 10 / 100 =
                    // 0.10, which is +10% max health.
                    seTank.SetHealthPercentBonus(_tierSmall[idx] / 100f);
                    // Tier 3 gives 1 + 15/100 = 1.15 on health regen.
                    seTank.SetHealthRegenMultiplier(1f + _tierLarge[idx] / 100f);

                    return seTank;
                }
                case ZaltevoRingType.Archer:
                {
                    var seArcher = ScriptableObject.CreateInstance<SE_ZaltevoRingArcher>();
                    seArcher.name = $"SE_ZaltevoRing_Archer_T{tier}";
                    seArcher.m_name = $"Anneau du Traqueur T{tier}";
                    seArcher.m_icon = icon;
                    seArcher.m_tooltip = $"+{_tierSmall[idx]}% stamina totale, +{_tierMedium[idx]}% vitesse de déplacement.";

                    // Stamina is stored as a fraction for the ring food patch: tier 3 gives 6/100
                    // = 0.06. Speed becomes a multiplier: 1 + 3/100 = 1.03.
                    seArcher.SetStaminaPercentBonus(_tierSmall[idx] / 100f);
                    seArcher.SetMoveSpeedMultiplier(1f + _tierMedium[idx] / 100f);

                    return seArcher;
                }
                case ZaltevoRingType.Mage:
                {
                    var seMage = ScriptableObject.CreateInstance<SE_ZaltevoRingMage>();
                    seMage.name = $"SE_ZaltevoRing_Mage_T{tier}";
                    seMage.m_name = $"Anneau de l'Arcaniste T{tier}";
                    seMage.m_icon = icon;
                    seMage.m_tooltip = $"+{_tierSmall[idx]}% eitr total, +{_tierLarge[idx]}% regen d'eitr.";

                    // Tier 4 stores 8/100 = 0.08 as the eitr fraction and 1 + 20/100 = 1.20 as the
                    // regen multiplier.
                    seMage.SetEitrPercentBonus(_tierSmall[idx] / 100f);
                    seMage.SetEitrRegenMultiplier(1f + _tierLarge[idx] / 100f);

                    return seMage;
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// The member names are used through ToString in prefab, sprite and effect names. Renaming
        /// a member changes which bundle icon is loaded and which slot-patch-matched name is
        /// produced.
        /// </summary>
        private enum ZaltevoRingType
        {
            DPS,
            Tank,
            Archer,
            Mage
        }
        
        // Anneau DPS
        public class SE_ZaltevoRingDPS : StatusEffect
        {
            /// <summary>
            /// Both default to 1, which leaves regen and damage unchanged until a setter is called.
            /// </summary>
            public float m_staminaRegenMultiplier = 1f;
            public float m_damageMultiplier = 1f;

            public void SetStaminaRegenMultiplier(float value) => m_staminaRegenMultiplier = value;
            public void SetDamageMultiplier(float value) => m_damageMultiplier = value;

            /// <summary>
            /// Valheim's SEMan passes the running value through each active effect in turn, so this
            /// multiplier compounds with other effects' multipliers.
            /// </summary>
            public override void ModifyStaminaRegen(ref float staminaRegen)
            {
                staminaRegen *= m_staminaRegenMultiplier;
            }

            /// <summary>
            /// HitData's damage Modify scales every damage type by the same factor, so mixed
            /// physical and elemental hits grow evenly.
            /// </summary>
            public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
            {
                // applique un multiplicateur sur tous les dégâts des attaques
                hitData.m_damage.Modify(m_damageMultiplier);
            }
        }

        // Anneau Tank
        public class SE_ZaltevoRingTank : StatusEffect
        {
            /// <summary>
            /// These fields hold fractions; 0 means no bonus. The max-health part takes effect only
            /// through FoodTotalsFromZaltevoRingsPatch.
            /// </summary>
            public float m_healthPercentBonus = 0f;
            public float m_healthRegenMultiplier = 1f;

            public void SetHealthPercentBonus(float value) => m_healthPercentBonus = value;
            public void SetHealthRegenMultiplier(float value) => m_healthRegenMultiplier = value;
            /// <summary>
            /// The argument is a multiplier, not an amount: tier 4 turns 1.0 into 1.2.
            /// </summary>
            public override void ModifyHealthRegen(ref float regenMultiplier)
            {
                regenMultiplier *= m_healthRegenMultiplier;
            }
        }

        // Anneau Archer
        public class SE_ZaltevoRingArcher : StatusEffect
        {
            /// <summary>
            /// The stamina fraction is applied only by FoodTotalsFromZaltevoRingsPatch. Speed is
            /// handled here through ModifySpeed.
            /// </summary>
            public float m_staminaPercentBonus = 0f;
            public float m_moveSpeedMultiplier = 1f;

            public void SetStaminaPercentBonus(float value) => m_staminaPercentBonus = value;
            public void SetMoveSpeedMultiplier(float value) => m_moveSpeedMultiplier = value;

            /// <summary>
            /// Only the final speed is scaled, so a speed of 5 with the tier 5 multiplier 1.05
            /// becomes 5.25.
            /// </summary>
            public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
            {
                speed *= m_moveSpeedMultiplier;
            }
        }

        // Anneau Mage
        public class SE_ZaltevoRingMage : StatusEffect
        {
            /// <summary>
            /// The eitr fraction is applied only by FoodTotalsFromZaltevoRingsPatch. Regen is
            /// handled here.
            /// </summary>
            public float m_eitrPercentBonus = 0f;
            public float m_eitrRegenMultiplier = 1f;

            public void SetEitrPercentBonus(float value) => m_eitrPercentBonus = value;
            public void SetEitrRegenMultiplier(float value) => m_eitrRegenMultiplier = value;

            /// <summary>
            /// With the tier 5 multiplier 1.25, a regen of 4 becomes 5.
            /// </summary>
            public override void ModifyEitrRegen(ref float regen)
            {
                regen *= m_eitrRegenMultiplier;
            }
        }
        
        // Gestion du collier DPS
        public class SE_CollierZaltevoDPS : StatusEffect
        {
            /// <summary>
            /// The defaults of 1.0 apply no bonus until the setters run.
            /// </summary>
            public float m_damageMultiplier = 1.0f;
            public float m_staminaRegenMultiplier = 1.0f;

            public void SetDamageMultiplier(float value)
            {
                m_damageMultiplier = value;
            }

            public void SetStaminaRegenMultiplier(float value)
            {
                m_staminaRegenMultiplier = value;
            }

            // Applique le bonus de dégâts sur toutes les attaques
            public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
            {
                hitData.m_damage.Modify(m_damageMultiplier);
            }
    
            // Modifie la régénération de l'endurance
            public override void ModifyStaminaRegen(ref float staminaRegen)
            {
                staminaRegen *= m_staminaRegenMultiplier;
            }
        }
        
        // Gestion du collier mage
        public class SE_CollierZaltevoMage : StatusEffect
        {
            /// <summary>
            /// m_eitr is a flat amount read only by the necklace food patch. m_skillup is a flat
            /// addition to skill levels. m_regenModifier multiplies eitr regen in ModifyEitrRegen
            /// below.
            /// </summary>
            public float m_eitr = 0f;
            public float m_skillup = 0f;
            public float m_regenModifier = 0f;

            public void SetEitr(float eitr)
            {
                m_eitr = eitr;
            }

            public void SetSkill(float skill)
            {
                m_skillup = skill;
            }

            public void SetRegenModifier(float regenModifier)
            {
                m_regenModifier = regenModifier;
            }

            // Modifie la regénération de l'eitr
            public override void ModifyEitrRegen(ref float regen)
            {
                // With the 1.3 set in AddColliers, a regen of 2 becomes 2.6.
                regen *= m_regenModifier;
            }

            // Modifie la valeur des skills des éléments
            public override void ModifySkillLevel(Skills.SkillType skill, ref float value)
            {
                // Only these two skills change, and the bonus is added, not multiplied: with
                // m_skillup 10, a level of 40 reads as 50.
                if (skill == Skills.SkillType.BloodMagic || skill == Skills.SkillType.ElementalMagic)
                    value += m_skillup;
            }
        }
        
        // Gestion du collier Tank
        public class SE_CollierZaltevoTank : StatusEffect
        {
            /// <summary>
            /// Only FoodTotalsFromZaltevoNecklacesPatch reads this fraction. This class itself
            /// changes health regen only.
            /// </summary>
            public float m_healthPercentBonus = 0f;
            public float m_healthRegenMultiplier = 1.0f;

            public void SetHealthPercentBonus(float value)
            {
                m_healthPercentBonus = value;
            }

            public void SetHealthRegenMultiplier(float value)
            {
                m_healthRegenMultiplier = value;
            }

            public override void ModifyHealthRegen(ref float regenMultiplier)
            {
                regenMultiplier *= m_healthRegenMultiplier;
            }
        }

        /// <summary>
        /// TargetMethod finds Jewelcrafting.Visual.IsNeckItem by reflection, through the assembly
        /// of the loaded Jewelcrafting plugin instance.
        /// </summary>
        [HarmonyPatch]
        public static class Patch_IsNeckItem
        {
            static MethodBase TargetMethod()
            {
                PluginInfo pluginInfo;
                // Returns null when no plugin with this GUID is loaded.
                if (!Chainloader.PluginInfos.TryGetValue("org.bepinex.plugins.jewelcrafting", out pluginInfo))
                {
                    return null;
                }

                // On récupère l'assembly du plugin Jewelcrafting
                var assembly = pluginInfo.Instance.GetType().Assembly;
                var visualType = assembly.GetType("Jewelcrafting.Visual");
                if (visualType == null)
                {
                    return null;
                }

                // AccessTools.Method looks the method up by name, including non-public members.
                return AccessTools.Method(visualType, "IsNeckItem");
            }

            /// <summary>
            /// The postfix can only turn the result to true for matching prefab names. It never
            /// sets false, so Jewelcrafting's own answer stands for every other item, and for a
            /// null item or drop prefab.
            /// </summary>
            static void Postfix(ItemDrop.ItemData item, ref bool __result)
            {
                // On autorise l’équipement dans l’emplacement cou
                if (item?.m_dropPrefab != null && item.m_dropPrefab.name.StartsWith("JC_Necklace_Zaltevo"))
                {
                    __result = true;
                }
            }
        }
        
        [HarmonyPatch]
        public static class Patch_IsFingerItem
        {
            /// <summary>
            /// Same lookup as Patch_IsNeckItem, for IsFingerItem.
            /// </summary>
            static MethodBase TargetMethod()
            {
                PluginInfo pluginInfo;
                if (!Chainloader.PluginInfos.TryGetValue("org.bepinex.plugins.jewelcrafting", out pluginInfo))
                {
                    return null;
                }

                var assembly = pluginInfo.Instance.GetType().Assembly;
                var visualType = assembly.GetType("Jewelcrafting.Visual");
                if (visualType == null)
                {
                    return null;
                }

                return AccessTools.Method(visualType, "IsFingerItem");
            }

            static void Postfix(ItemDrop.ItemData item, ref bool __result)
            {
                // On autorise à la fois le slot Finger[0] et Finger[1] pour que n'importe quel anneau QuanoDex passe
                string name = item?.m_dropPrefab?.name;
                // An ordinal prefix check matches every ring name built in AddSingleRing, whatever
                // its type or tier.
                if (!string.IsNullOrEmpty(name) && name.StartsWith("JC_Ring_Zaltevo", StringComparison.Ordinal))
                {
                    __result = true;
                }
            }
        }
        
        // Prise en compte des colliers Mage et Tank pour les bonus d'eitr et de vie
        [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
        public static class FoodTotalsFromZaltevoNecklacesPatch
        {
            [HarmonyPostfix]
            static void Postfix(Player __instance, ref float hp, ref float eitr)
            {
                if (__instance == null) return;

                // Reads the player's private m_seman field by name through Traverse, and returns
                // early if that yields null.
                var seman = Traverse.Create(__instance).Field("m_seman").GetValue<SEMan>();
                if (seman == null) return;

                // Reads SEMan's private list of active effects, which includes the equip effects
                // of worn items.
                var statuses = Traverse.Create(seman).Field("m_statusEffects").GetValue<List<StatusEffect>>();
                if (statuses == null) return;

                float zaltevoEitr = 0f;
                float zaltevoHealthPercent = 0f;

                // Bonuses from every matching effect are summed before any is applied. Two Tank
                // necklace effects at 0.1 would add up to 0.2.
                foreach (var se in statuses)
                {
                    if (se is SE_CollierZaltevoMage zaltevoMage && zaltevoMage.m_eitr != 0f)
                    {
                        zaltevoEitr += zaltevoMage.m_eitr;
                    }
                    if (se is SE_CollierZaltevoTank zaltevoTank && zaltevoTank.m_healthPercentBonus != 0f)
                    {
                        zaltevoHealthPercent += zaltevoTank.m_healthPercentBonus;
                    }
                }

                // Appliquer les bonus à la valeur FINALE
                if (zaltevoEitr != 0f)
                {
                    // The eitr bonus is flat: a food total of 120 becomes 170 with the Mage
                    // necklace's 50.
                    eitr += zaltevoEitr;
                }
                if (zaltevoHealthPercent != 0f)
                {
                    // Health is scaled: 100 with a 0.1 bonus becomes 110.
                    hp *= (1f + zaltevoHealthPercent);
                }
            }
        }

        // Prise en compte des anneaux pour les bonus de vie, d'endurance et d'eitr
        [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
        public static class FoodTotalsFromZaltevoRingsPatch
        {
            [HarmonyPostfix]
            static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
            {
                if (__instance == null) return;

                
                // Uses Player's public GetSEMan accessor rather than reading the field through
                // Traverse as the necklace patch does.
                var seman = __instance.GetSEMan();
                if (seman == null) return;
                
                float ringTankHealthPercent = 0f;
                float ringArcherStaminaPercent = 0f;
                float ringMageEitrPercent = 0f;
                // Fractions from several rings are added, not compounded. Tank rings at tier 1 and
                // tier 5 give 0.02 + 0.10 = 0.12, so 200 health becomes 224.
                foreach (var se in seman.GetStatusEffects())
                {
                    if (se is SE_ZaltevoRingTank tank && tank.m_healthPercentBonus != 0f)
                        ringTankHealthPercent += tank.m_healthPercentBonus;

                    if (se is SE_ZaltevoRingArcher archer && archer.m_staminaPercentBonus != 0f)
                        ringArcherStaminaPercent += archer.m_staminaPercentBonus;

                    if (se is SE_ZaltevoRingMage mage && mage.m_eitrPercentBonus != 0f)
                        ringMageEitrPercent += mage.m_eitrPercentBonus;
                }

                // Appliquer les bonus à la valeur FINALE
                if (ringTankHealthPercent != 0f)
                {
                    // Neither food patch sets a priority, so their order follows Harmony's own
                    // ordering. For health both patches multiply, so the result does not depend on
                    // order: 100 × 1.1 × 1.1 = 121.
                    hp += hp * ringTankHealthPercent;
                }

                // Appliquer les bonus à la valeur FINALE
                if (ringArcherStaminaPercent != 0f)
                {
                    // Tier 3 Archer ring: a stamina total of 150 becomes 150 + 150 × 0.06 = 159.
                    stamina += stamina * ringArcherStaminaPercent;
                }

                // Appliquer les bonus à la valeur FINALE
                if (ringMageEitrPercent != 0f)
                {
                    // Here the order of the two patches matters. With 100 eitr, the 50 flat
                    // necklace bonus and a 0.10 ring fraction, necklace first gives (100 + 50) ×
                    // 1.1 = 165, and ring first gives 100 × 1.1 + 50 = 160.
                    eitr += eitr * ringMageEitrPercent;
                }
            }
        }

    }
}
