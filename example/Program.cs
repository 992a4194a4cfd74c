// The start: does the host's part (BepInEx, the game, Jotunn's hooks on it) in the game's order,
// prints every item QuanoDex registered, then equips the items named on the command line.
using System;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using Jewelcrafting;
using Jotunn.Managers;
using UnityEngine;

// 1. The loader starts Jewelcrafting, then QuanoDex.
Chainloader.Start(typeof(JewelcraftingPlugin), typeof(QuanoDex.QuanoDex));

// 2. Main menu: the game's ObjectDB holds its vanilla status effects; Jotunn raises its event.
ObjectDB.instance = new ObjectDB();
foreach (string power in new[] { "GP_Eikthyr", "GP_TheElder", "GP_Bonemass", "GP_Moder", "GP_Yagluth" })
{
    var statusEffect = ScriptableObject.CreateInstance<StatusEffect>();
    statusEffect.name = power;
    ObjectDB.instance.m_StatusEffects.Add(statusEffect);
}
PrefabManager.InvokeOnVanillaPrefabsAvailable();

// 3. Frames pass.
for (int frame = 0; frame < 3; frame++)
{
    MonoBehaviour.PassFrame();
}

// 4. The world loads: Jotunn registers into the game's ObjectDB.
ItemManager.Instance.RegisterObjects(ObjectDB.instance);

// 5. Every registered item.
Console.WriteLine($"{ObjectDB.instance.m_items.Count} items registered:");
foreach (GameObject prefab in ObjectDB.instance.m_items)
{
    ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
    Recipe recipe = ObjectDB.instance.m_recipes.Find(r => r.m_item.gameObject == prefab);
    string cost = recipe == null ? "no recipe" : string.Join(", ", recipe.m_resources.Select(
        r => $"{r.m_amount} {r.m_resItem.gameObject.name} (+{r.m_amountPerLevel} a level)")) + $" at {recipe.m_craftingStation}";
    StatusEffect effect = shared.m_equipStatusEffect;
    Console.WriteLine($"  {prefab.name} \"{shared.m_name}\": {cost}; effect {effect?.name} \"{effect?.m_tooltip}\"");
}

// 6. A player who has eaten one food equips the items named on the command line.
var player = new GameObject("Player").AddComponent<Player>();
player.m_foods.Add(new Player.Food { m_health = 30f, m_stamina = 20f, m_eitr = 40f });
player.GetTotalFoodValue(out float foodHp, out float foodStamina, out float foodEitr);
Console.WriteLine($"Base and food: hp {foodHp}, stamina {foodStamina}, eitr {foodEitr}");
foreach (string name in args)
{
    ItemDrop.ItemData item = ObjectDB.instance.GetItemPrefab(name)?.GetComponent<ItemDrop>().m_itemData;
    string slot = item == null ? null : Visual.IsNeckItem(item) ? "neck" : Visual.IsFingerItem(item) ? "finger" : null;
    if (slot == null)
    {
        Console.WriteLine($"{name}: {(item == null ? "no such item" : "fits no slot")}, skipped");
        continue;
    }
    player.GetSEMan().AddStatusEffect(item.m_shared.m_equipStatusEffect);
    Console.WriteLine($"{name}: equipped in the {slot} slot");
}

player.GetTotalFoodValue(out float hp, out float stamina, out float eitr);
Console.WriteLine($"Totals: hp {hp:0.##}, stamina {stamina:0.##}, eitr {eitr:0.##}");

SEMan seman = player.GetSEMan();
object damage = new HitData.DamageTypes();
FieldInfo[] damageTypes = typeof(HitData.DamageTypes).GetFields();
foreach (FieldInfo damageType in damageTypes)
{
    damageType.SetValue(damage, 10f);
}
var hit = new HitData { m_damage = (HitData.DamageTypes)damage };
seman.ModifyAttack(Skills.SkillType.Swords, ref hit);
Console.WriteLine("A hit of 10 of every damage type: " + string.Join(", ", damageTypes.Select(t => $"{t.Name[2..]} {t.GetValue(hit.m_damage):0.##}")));

float healthRegen = 1f, staminaRegen = 1f, eitrRegen = 1f, speed = 1f;
seman.ModifyHealthRegen(ref healthRegen);
seman.ModifyStaminaRegen(ref staminaRegen);
seman.ModifyEitrRegen(ref eitrRegen);
seman.ModifySpeed(1f, ref speed, new Vector3());
Console.WriteLine($"Regen x{healthRegen:0.##} health, x{staminaRegen:0.##} stamina, x{eitrRegen:0.##} eitr; move speed x{speed:0.##}");
Console.WriteLine("Skill level 20 becomes: " + string.Join(", ", new[] { Skills.SkillType.BloodMagic, Skills.SkillType.ElementalMagic, Skills.SkillType.Swords }.Select(skill =>
{
    float level = 20f;
    seman.ModifySkillLevel(skill, ref level);
    return $"{skill} {level}";
})));
