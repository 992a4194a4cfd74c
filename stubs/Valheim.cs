// Stand-in for the game Valheim, which loads the plug-in and can't run here: its item and status
// effect database, items, recipes, and a player whose status effects apply as the game applies them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>A hash that stays the same from run to run (FNV-1a).</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = (int)2166136261;
            foreach (char c in str)
            {
                hash = (hash ^ c) * 16777619;
            }
            return hash;
        }
    }
}

public class ObjectDB
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    public List<Recipe> m_recipes = new List<Recipe>();

    /// <summary>
    /// The stub scans m_items by name on every call, so an item is found as soon as it is in the
    /// list; the game instead looks the name's stable hash up in a table that ObjectDB fills from
    /// m_items, and misses items added after that table was built.
    /// </summary>
    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);

    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(se => se.name.GetStableHashCode() == nameHash);
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public Sprite m_icon;
    public string m_tooltip = "";

    public virtual void ModifyHealthRegen(ref float regenMultiplier)
    {
    }

    public virtual void ModifyStaminaRegen(ref float staminaRegen)
    {
    }

    public virtual void ModifyEitrRegen(ref float eitrRegen)
    {
    }

    public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
    }

    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
    }

    public virtual void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    private void Awake()
    {
        m_itemData.m_dropPrefab = gameObject;
    }

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons;
            public StatusEffect m_equipStatusEffect;
        }
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    // The game names a crafting station piece here; the stand-in keeps its prefab name.
    public string m_craftingStation;
    public string m_repairStation;
    public Requirement[] m_resources;

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public int m_amountPerLevel;
    }
}

public class Skills
{
    /// <summary>
    /// Only the four skills this code uses: the game's enum has many more, so values after Swords
    /// don't match the game's numbers.
    /// </summary>
    public enum SkillType
    {
        None,
        Swords,
        ElementalMagic,
        BloodMagic
    }
}

public class HitData
{
    public DamageTypes m_damage;

    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
            m_chop *= multiplier;
            m_pickaxe *= multiplier;
            m_fire *= multiplier;
            m_frost *= multiplier;
            m_lightning *= multiplier;
            m_poison *= multiplier;
            m_spirit *= multiplier;
        }
    }
}

/// <summary>A character's status effects, applied one after another as the game does.</summary>
public class SEMan
{
    protected readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    private readonly Character m_character;

    public SEMan(Character character)
    {
        m_character = character;
    }

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    /// <summary>
    /// The stub adds the given object itself, even when it is already there; the game adds a clone
    /// set up for the character, and adds nothing when an effect of that name is already present.
    /// </summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect)
    {
        m_statusEffects.Add(statusEffect);
        return statusEffect;
    }

    public void ModifyHealthRegen(ref float regenMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyHealthRegen(ref regenMultiplier);
        }
    }

    public void ModifyStaminaRegen(ref float staminaMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyStaminaRegen(ref staminaMultiplier);
        }
    }

    public void ModifyEitrRegen(ref float eitrMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyEitrRegen(ref eitrMultiplier);
        }
    }

    public void ModifySpeed(float baseSpeed, ref float speed, Vector3 dir)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifySpeed(baseSpeed, ref speed, m_character, dir);
        }
    }

    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyAttack(skill, ref hitData);
        }
    }

    public void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifySkillLevel(skill, ref level);
        }
    }
}

public class Character : MonoBehaviour
{
    protected SEMan m_seman;

    protected virtual void Awake()
    {
        m_seman = new SEMan(this);
    }

    public SEMan GetSEMan() => m_seman;
}

public class Humanoid : Character
{
}

public class Player : Humanoid
{
    public float m_baseHP = 25f;
    public float m_baseStamina = 50f;
    public List<Food> m_foods = new List<Food>();

    public class Food
    {
        public float m_health;
        public float m_stamina;
        public float m_eitr;
    }

    /// <summary>Base health and stamina plus what the foods eaten give; QuanoDex patches it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
        foreach (Food food in m_foods)
        {
            hp += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
    }
}
