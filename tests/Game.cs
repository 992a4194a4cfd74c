// One loaded game for every test (Harmony patches are global): the loader starts Jewelcrafting and
// QuanoDex, the main menu fires twice before the status effect GP_Moder exists, a first world
// loads, GP_Moder comes, a frame passes and a second world loads.
using BepInEx.Bootstrap;
using Jewelcrafting;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuanoDex.Tests
{
    internal static class Game
    {
        public static readonly ObjectDB WorldBeforeModer;
        public static readonly ObjectDB World;

        static Game()
        {
            Chainloader.Start(typeof(JewelcraftingPlugin), typeof(QuanoDex));
            ObjectDB.instance = new ObjectDB();
            PrefabManager.InvokeOnVanillaPrefabsAvailable();
            PrefabManager.InvokeOnVanillaPrefabsAvailable();
            MonoBehaviour.PassFrame();
            MonoBehaviour.PassFrame();
            WorldBeforeModer = LoadWorld();

            var moder = ScriptableObject.CreateInstance<StatusEffect>();
            moder.name = "GP_Moder";
            ObjectDB.instance.m_StatusEffects.Add(moder);
            MonoBehaviour.PassFrame();
            World = LoadWorld();
        }

        private static ObjectDB LoadWorld()
        {
            ObjectDB.instance = new ObjectDB();
            ItemManager.Instance.RegisterObjects(ObjectDB.instance);
            return ObjectDB.instance;
        }

        public static ItemDrop.ItemData Item(string prefabName) => World.GetItemPrefab(prefabName).GetComponent<ItemDrop>().m_itemData;

        /// <summary>A player with one food eaten (hp 25+30, stamina 50+20, eitr 40) wearing the items.</summary>
        public static Player Wearing(params string[] prefabNames)
        {
            var player = new GameObject("Player").AddComponent<Player>();
            player.m_foods.Add(new Player.Food { m_health = 30f, m_stamina = 20f, m_eitr = 40f });
            foreach (string prefabName in prefabNames)
            {
                player.GetSEMan().AddStatusEffect(Item(prefabName).m_shared.m_equipStatusEffect);
            }
            return player;
        }
    }
}
