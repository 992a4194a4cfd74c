/*
 * Checks, against the worlds Game loads, what QuanoDex puts in place: its plug-in instance, its
 * asset bundle, its Harmony patches, and the items, icons, status effects and recipes registered
 * into ObjectDB. WorldBeforeModer is the world loaded before a GP_Moder status effect exists and
 * World the one after; comparing the two shows the coin and gold bar come with the first main menu
 * while necklaces and rings wait for Moder. Each recipe must need only ZaltevoCoin and use the
 * workbench to craft and repair.
 */
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using Jewelcrafting;
using UnityEngine;
using Xunit;

namespace QuanoDex.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void Load_StartsLoadsTheBundleAndPatchesJewelcraftingAndThePlayer()
        {
            // Touching Game.World first runs Game's static constructor, so the plug-ins are loaded
            // before PluginInfos and the patches are read, even when this test runs first.
            Assert.NotNull(Game.World);
            Assert.IsType<QuanoDex>(Chainloader.PluginInfos[QuanoDex.PluginGUID].Instance);
            // The bundle is read by asset path; the loaded GameObject carries its own object name.
            Assert.Equal("Goldbar", QuanoDex.ZaltevoBundle.LoadAsset<GameObject>("assets/custombb/goldbar.prefab").name);
            Assert.Contains(QuanoDex.PluginGUID, Harmony.GetPatchInfo(typeof(Visual).GetMethod(nameof(Visual.IsNeckItem))).Owners);
            Assert.Contains(QuanoDex.PluginGUID, Harmony.GetPatchInfo(typeof(Visual).GetMethod(nameof(Visual.IsFingerItem))).Owners);
            // Only the count of postfixes is checked here, not which plug-in owns them.
            Assert.Equal(2, Harmony.GetPatchInfo(typeof(Player).GetMethod(nameof(Player.GetTotalFoodValue))).Postfixes.Count);
        }

        [Fact]
        public void CoinAndGoldbar_AreAddedOnTheFirstMenuOnly()
        {
            // Assert.Single on World shows the second main menu event didn't add the coin again.
            Assert.Equal(new[] { "ZaltevoCoin", "Goldbar" }, Game.WorldBeforeModer.m_items.Select(item => item.name));
            Assert.Single(Game.World.m_items, item => item.name == "ZaltevoCoin");
        }

        [Fact]
        public void Necklaces_WaitForModerThenRegisterWithRecipeIconAndEffect()
        {
            var necklaces = new[]
            {
                ("JC_Necklace_Zaltevo_Sailing", "Collier du Capitaine", "colliersailing_icon", "SE_SailingZaltevo"),
                ("JC_Necklace_Zaltevo_DPS", "Collier du Carnage", "collierdps_icon", "SE_CollierZaltevo_DPS"),
                ("JC_Necklace_Zaltevo_Mage", "Collier du Mage", "colliermage_icon", "SE_CollierZaltevo_Mage"),
                ("JC_Necklace_Zaltevo_Tank", "Collier du Gardien", "colliertank_icon", "SE_CollierZaltevo_Tank")
            };
            foreach ((string prefabName, string name, string icon, string effect) in necklaces)
            {
                // Null here means no necklace was registered before GP_Moder existed.
                Assert.Null(Game.WorldBeforeModer.GetItemPrefab(prefabName));
                ItemDrop.ItemData.SharedData shared = Game.Item(prefabName).m_shared;
                Assert.Equal(name, shared.m_name);
                Assert.NotEmpty(shared.m_description);
                Assert.Equal(icon, Assert.Single(shared.m_icons).name);
                Assert.Equal(effect, shared.m_equipStatusEffect.name);
                // Every necklace costs 40 coins, plus 20 a level.
                AssertRecipe(prefabName, 40, 20);
            }
            Assert.Contains(Game.Item("JC_Necklace_Zaltevo_Sailing").m_shared.m_equipStatusEffect, Game.World.m_StatusEffects);
        }

        [Fact]
        public void Rings_FourSeriesOfFiveTiersWithTierCostIconAndEffect()
        {
            Assert.DoesNotContain(Game.WorldBeforeModer.m_items, item => item.name.StartsWith("JC_Ring"));
            string[] names = { "Carnage", "Gardien", "Traqueur", "Arcaniste" };
            string[] types = { "DPS", "Tank", "Archer", "Mage" };
            for (int type = 0; type < types.Length; type++)
            {
                for (int tier = 1; tier <= 5; tier++)
                {
                    string prefabName = $"JC_Ring_Zaltevo_{types[type].ToUpperInvariant()}_T{tier}";
                    ItemDrop.ItemData.SharedData shared = Game.Item(prefabName).m_shared;
                    // EndsWith, so the name may carry a prefix before the series name and tier.
                    Assert.EndsWith($"{names[type]} T{tier}", shared.m_name);
                    Assert.Equal($"ring_{types[type].ToLowerInvariant()}_t{tier}", Assert.Single(shared.m_icons).name);
                    Assert.Equal($"SE_ZaltevoRing_{types[type]}_T{tier}", shared.m_equipStatusEffect.name);
                    // Cost grows with the tier: T1 needs 5 coins plus 25 a level, T5 needs 25 plus
                    // 125.
                    AssertRecipe(prefabName, 5 * tier, 25 * tier);
                }
            }
            // 26 is the coin, the gold bar, 4 necklaces and 4 × 5 rings.
            Assert.Equal(26, Game.World.m_items.Count);
        }

        private static void AssertRecipe(string prefabName, int amount, int amountPerLevel)
        {
            // Assert.Single also shows each item got exactly one recipe in this world.
            Recipe recipe = Assert.Single(Game.World.m_recipes, r => r.m_item.gameObject.name == prefabName);
            Recipe.Requirement requirement = Assert.Single(recipe.m_resources);
            Assert.Equal("ZaltevoCoin", requirement.m_resItem.gameObject.name);
            Assert.Equal((amount, amountPerLevel), (requirement.m_amount, requirement.m_amountPerLevel));
            Assert.Equal(("piece_workbench", "piece_workbench"), (recipe.m_craftingStation, recipe.m_repairStation));
        }
    }
}
