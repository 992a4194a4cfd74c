/*
 * Checks, against the one world Game loads, which slot the patched Jewelcrafting checks give the
 * Zaltevo jewelry, and what the items' equip status effects do once a player wears them. Each test
 * builds a fresh player through Game.Wearing, stacks the worn items' effects in its SEMan, and
 * runs unit multipliers, a skill level of 20, a hit of 10 in each damage type or the food totals
 * through them. The food totals start from what Game.Wearing's single food gives: 55 hp, 70
 * stamina and 40 eitr.
 */
using System.Reflection;
using Jewelcrafting;
using UnityEngine;
using Xunit;

namespace QuanoDex.Tests
{
    public class EquipTests
    {
        [Fact]
        public void Slots_ZaltevoJewelryFitsItsSlotAndOtherItemsKeepJewelcraftingsAnswer()
        {
            ItemDrop.ItemData necklace = Game.Item("JC_Necklace_Zaltevo_Mage");
            ItemDrop.ItemData ring = Game.Item("JC_Ring_Zaltevo_ARCHER_T2");
            // The stub answers only from its own name sets; the test name expects the patched
            // methods to answer for Zaltevo names and to leave other items to that answer.
            Assert.True(Visual.IsNeckItem(necklace));
            Assert.False(Visual.IsFingerItem(necklace));
            Assert.True(Visual.IsFingerItem(ring));
            Assert.False(Visual.IsNeckItem(ring));

            ItemDrop.ItemData coin = Game.Item("ZaltevoCoin");
            // An ItemData made directly has no m_dropPrefab (only ItemDrop.Awake sets it), so the
            // stub's own check gives false before it looks at any name.
            var noDropPrefab = new ItemDrop.ItemData();
            Assert.False(Visual.IsNeckItem(coin) || Visual.IsFingerItem(coin));
            Assert.False(Visual.IsNeckItem(noDropPrefab) || Visual.IsFingerItem(noDropPrefab));
            // A necklace made through the API with a non-Zaltevo color still counts as a neck
            // item, because CreateFromTemplate adds its name to the necklace set.
            Assert.True(Visual.IsNeckItem(API.CreateNecklaceFromTemplate("Blue", Color.red).GetComponent<ItemDrop>().m_itemData));
        }

        [Fact]
        public void EquipEffects_TankNecklaceAndRingsScaleRegensSpeedAndDamage()
        {
            // SEMan runs every worn effect on the same ref value in wear order, so each expected
            // figure is the combined result of all four items, not of any one.
            SEMan seman = Game.Wearing("JC_Necklace_Zaltevo_Tank", "JC_Ring_Zaltevo_ARCHER_T5", "JC_Ring_Zaltevo_MAGE_T5", "JC_Ring_Zaltevo_DPS_T5").GetSEMan();
            float healthRegen = 1f, staminaRegen = 1f, eitrRegen = 1f, speed = 1f;
            seman.ModifyHealthRegen(ref healthRegen);
            seman.ModifyStaminaRegen(ref staminaRegen);
            seman.ModifyEitrRegen(ref eitrRegen);
            seman.ModifySpeed(1f, ref speed, new Vector3());
            // The float results widen to double and are compared after rounding to 4 decimal
            // places, so a float error such as 1.1500001 still passes.
            Assert.Equal(1.15, healthRegen, 4);
            Assert.Equal(1.1, staminaRegen, 4);
            Assert.Equal(1.25, eitrRegen, 4);
            Assert.Equal(1.05, speed, 4);
            AssertEveryDamageType(seman, 1.05f);
        }

        [Fact]
        public void DpsNecklace_ScalesEveryDamageTypeAndStaminaRegen()
        {
            SEMan seman = Game.Wearing("JC_Necklace_Zaltevo_DPS").GetSEMan();
            float staminaRegen = 1f;
            seman.ModifyStaminaRegen(ref staminaRegen);
            Assert.Equal(1.1, staminaRegen, 4);
            AssertEveryDamageType(seman, 1.15f);
        }

        [Fact]
        public void MageNecklace_RaisesOnlyTheMagicSkillsAndEitrRegen()
        {
            SEMan seman = Game.Wearing("JC_Necklace_Zaltevo_Mage").GetSEMan();
            // Starting all three at 20 lets one assert show the two magic skills moved to 30 while
            // Swords stays at 20.
            float blood = 20f, elemental = 20f, swords = 20f, eitrRegen = 1f;
            seman.ModifySkillLevel(Skills.SkillType.BloodMagic, ref blood);
            seman.ModifySkillLevel(Skills.SkillType.ElementalMagic, ref elemental);
            seman.ModifySkillLevel(Skills.SkillType.Swords, ref swords);
            seman.ModifyEitrRegen(ref eitrRegen);
            Assert.Equal((30f, 30f, 20f), (blood, elemental, swords));
            Assert.Equal(1.3, eitrRegen, 4);
        }

        [Fact]
        public void Totals_TankNecklaceAndMageRingRaiseMaxHealthAndEitr()
        {
            // 60.5 is 55 × 1.1 and 44 is 40 × 1.1; the hp rise comes from the necklace, since the
            // mage ring alone leaves hp at 55 below.
            AssertTotals(Game.Wearing("JC_Necklace_Zaltevo_Tank", "JC_Ring_Zaltevo_MAGE_T5"), 60.5, 70, 44);
        }

        [Fact]
        public void Totals_StayAsTheFoodsGiveWithoutAZaltevoEffect()
        {
            // No item, or the DPS necklace alone, leaves 25+30 hp, 50+20 stamina and 0+40 eitr:
            // the baseline the other totals tests scale.
            AssertTotals(Game.Wearing(), 55, 70, 40);
            AssertTotals(Game.Wearing("JC_Necklace_Zaltevo_DPS"), 55, 70, 40);
        }

        [Fact]
        public void Totals_EachNecklaceAndRingRaisesItsOwnMaximum()
        {
            // The mage necklace takes eitr from 40 to 90, while each T5 ring raises its one total
            // by a tenth: 55 to 60.5, 70 to 77, 40 to 44.
            AssertTotals(Game.Wearing("JC_Necklace_Zaltevo_Mage"), 55, 70, 90);
            AssertTotals(Game.Wearing("JC_Ring_Zaltevo_TANK_T5"), 60.5, 70, 40);
            AssertTotals(Game.Wearing("JC_Ring_Zaltevo_ARCHER_T5"), 55, 77, 40);
            AssertTotals(Game.Wearing("JC_Ring_Zaltevo_MAGE_T5"), 55, 70, 44);
        }

        private static void AssertTotals(Player player, double hp, double stamina, double eitr)
        {
            // GetTotalFoodValue carries the two postfixes RegistrationTests counts, so the patched
            // totals are what gets compared.
            player.GetTotalFoodValue(out float totalHp, out float totalStamina, out float totalEitr);
            Assert.Equal(hp, totalHp, 4);
            Assert.Equal(stamina, totalStamina, 4);
            Assert.Equal(eitr, totalEitr, 4);
        }

        private static void AssertEveryDamageType(SEMan seman, float multiplier)
        {
            // The struct is boxed first: FieldInfo.SetValue on an unboxed struct would write to a
            // copy and leave every field at 0.
            object damage = new HitData.DamageTypes();
            FieldInfo[] damageTypes = typeof(HitData.DamageTypes).GetFields();
            foreach (FieldInfo damageType in damageTypes)
            {
                damageType.SetValue(damage, 10f);
            }
            var hit = new HitData { m_damage = (HitData.DamageTypes)damage };
            seman.ModifyAttack(Skills.SkillType.Swords, ref hit);
            foreach (FieldInfo damageType in damageTypes)
            {
                // A damage type the effects leave alone stays at 10 and fails here whenever the
                // multiplier isn't 1.
                Assert.Equal(10f * multiplier, (float)damageType.GetValue(hit.m_damage), 4);
            }
        }
    }
}
