/*
 * Checks how a digested item behaves as poop: its sale worth and name, money clamping, the cost of
 * swallowing it, weapon input and disarming, and how its model and colour are shown. Most tests
 * digest a cod through HostTest.Digest with instant timing, so the poop already exists before each
 * check. Settings are written as config text for each case.
 */
using HarmonyLib;
using SeagullDigestion;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PoopItemTests : HostTest
    {
        [Fact]
        public void Poop_sells_for_its_rolled_worth_under_its_name_and_bets_leave_it_alone()
        {
            // Equal MinWorth and MaxWorth pin the rolled worth to exactly -30.
            Load(Quick + "[Worth]\nMinWorth = -30\nMaxWorth = -30\n[Poop]\nName = Gull Gift\n");
            Spawn("Cod");
            Item poop = Digest();
            Assert.Equal(-30, poop.TotalWorth);
            Assert.Equal("Gull Gift", poop.GetName());

            // A bet multiplier leaves the poop's worth as it is, but the mackerel shows bets still
            // apply to ordinary items.
            poop.AddBetMultiplier(2f);
            Assert.Equal(-30, poop.TotalWorth);
            Item mackerel = Spawn("Blue Mackerel");
            mackerel.AddBetMultiplier(1f);
            Assert.Equal(50, mackerel.TotalWorth);
        }

        /// <summary>
        /// With clamping, 10 - 30 gives 0 rather than -20, and int.MaxValue - 5 plus 40 or 100
        /// stops at int.MaxValue rather than overflowing. 100 - 60 = 40 is already in range.
        /// Without clamping, selling takes the balance to -20.
        /// </summary>
        [Theory]
        [InlineData(true, 10, true, -30, 0)]
        [InlineData(true, int.MaxValue - 5, true, 40, int.MaxValue)]
        [InlineData(true, int.MaxValue - 5, false, 100, int.MaxValue)]
        [InlineData(true, 100, false, -60, 40)]
        [InlineData(false, 10, true, -30, -20)]
        public void The_balance_stays_within_range_when_clamped(bool clamp, int balance, bool sell, int amount, int expected)
        {
            Load(Quick + $"[Worth]\nClampBalance = {clamp}\nMinWorth = {amount}\nMaxWorth = {amount}\n");
            MoneyManager money = MoneyManager.Instance;
            Spawn("Cod");
            Item poop = Digest();
            // The balance is set only after digestion, so nothing that happens during the meal can
            // change it.
            money._money.Value = balance;
            if (sell) money.SellItem(poop);
            else money.AddMoney(amount);
            Assert.Equal(expected, money._money.Value);
        }

        /// <summary>
        /// HungerCost is 25. At fullness 80 this leaves 55 with no damage. At 10, fullness drops to
        /// 0 and the 15 it could not cover comes off health. DamageOnEmptyStomach = false drops
        /// that damage, and Poison = false drops the poisoning.
        /// </summary>
        [Theory]
        [InlineData("", 80, 55, 0, true)]
        [InlineData("", 10, 0, 15, true)]
        [InlineData("DamageOnEmptyStomach = false", 10, 0, 0, true)]
        [InlineData("Poison = false", 80, 55, 0, false)]
        public void Swallowing_poop_costs_fullness_then_health_and_poisons(string config, int fullness,
            int expectFullness, int expectDamage, bool expectPoisoned)
        {
            Load(Quick + "[Eating]\nHungerCost = 25\n" + config);
            Spawn("Cod");
            var poop = (Creature)Digest();
            PlayerVitals vitals = Host.Player.Vitals;
            vitals.Fullness = fullness;

            Server.Instance.RpcLogic___FinishEatingCreature___1039939981(poop, Host.Player);
            Assert.Equal(expectFullness, vitals.Fullness);
            Assert.Equal(100 - expectDamage, vitals.Health);
            Assert.Equal(expectPoisoned, vitals.Poisoned);
        }

        [Fact]
        public void Swallowing_other_food_is_untouched()
        {
            Load(Quick);
            var cod = (Creature)Spawn("Cod");
            PlayerVitals vitals = Host.Player.Vitals;

            // An ordinary cod takes the normal eating path, which here leaves fullness at 70 and
            // health and poison untouched.
            Server.Instance.RpcLogic___FinishEatingCreature___1039939981(cod, Host.Player);
            Assert.Equal(70, vitals.Fullness);
            Assert.Equal(100, vitals.Health);
            Assert.False(vitals.Poisoned);
        }

        /// <summary>
        /// Trace lists the inputs that reached the held weapon. A digested and disarmed item lets
        /// none through. An undigested flare gun gets all four. A digested cutlass with
        /// DisarmWeapons off still swings, aims and inspects.
        /// </summary>
        [Theory]
        [InlineData("Flare Gun", true, true, "")]
        [InlineData("Cutlass", true, true, "")]
        [InlineData("Flare Gun", false, true, "fire,aim,reload,inspect")]
        [InlineData("Cutlass", true, false, "swing,aim,inspect")]
        public void Digested_weapons_are_disarmed_and_held_poop_ignores_weapon_input(string name, bool digest,
            bool disarm, string expectTrace)
        {
            // SwapToRealItem is off so the digested item stays the same object and its weapon
            // fields can be inspected.
            Load(Quick + $"[Poop]\nSwapToRealItem = false\nDisarmWeapons = {disarm}\n");
            Item item = Spawn(name);
            if (digest) Digest();
            var holding = Host.Player.GetComponent<PlayerHolding>();
            holding.HeldItem = item;

            holding.PrimaryInput();
            holding.SecondaryInput();
            holding.ReloadInput();
            holding.InspectInput();
            Assert.Equal(expectTrace, string.Join(",", holding.Trace));
            // The weapon parts are private fields, read through Harmony's AccessTools; disarming
            // is seen as both set to null.
            bool stripped = AccessTools.Field(typeof(Item), "_weapon").GetValue(item) == null
                && AccessTools.Field(typeof(Item), "_melee").GetValue(item) == null;
            Assert.Equal(digest && disarm, stripped);
        }

        /// <summary>
        /// Coil height follows Scale and the item's size. Cod at 0.5 gives 0.15, the rod at 3 is
        /// held at 0.6, and bread at 0.1 is raised to 0.04. "00FF00" parses without a '#'. "brown"
        /// does not parse, giving red 0.29 and green 0.18.
        /// </summary>
        [Theory]
        [InlineData("Cod", 0.5f, "#FF0000", 0.15f, 1f, 0f)]
        [InlineData("Fishing Rod", 3f, "00FF00", 0.6f, 0f, 1f)] // held at the upper cap
        [InlineData("Bread", 0.1f, "brown", 0.04f, 0.29f, 0.18f)] // the lower cap; a bad colour
        public void Poop_shows_a_coil_sized_from_the_item_in_the_poop_colour(string name, float scale, string colour,
            float expectHeight, float expectRed, float expectGreen)
        {
            Load(Quick + $"[Poop]\nSwapToRealItem = false\nScale = {scale}\nColour = {colour}\nCookness = 0.5\n");
            Item item = Spawn(name);
            Digest();
            MeshRenderer[] renderers = item.GetComponentsInChildren<MeshRenderer>(true);
            // The item's own renderer comes first and is hidden; the added coil renderer comes
            // second.
            Assert.False(renderers[0].enabled);
            MeshRenderer coil = renderers[1];
            Assert.Equal("SeagullPoopModel", coil.name);

            Mesh mesh = coil.GetComponent<MeshFilter>().sharedMesh;
            // Get is keyed by height in coil units, so an equal height yields the same shared mesh
            // instance.
            Assert.Same(PoopMesh.Get(expectHeight / PoopMesh.UnitHeight), mesh);
            Assert.Same(mesh, item.Mesh);
            // A creature's drip mesh is switched to the coil as well.
            if (item is Creature creature) Assert.Same(mesh, creature.DripMesh);
            Color c = coil.sharedMaterial.GetColor(Shader.PropertyToID("_BaseColor"));
            Assert.Equal(expectRed, c.r, 2);
            Assert.Equal(expectGreen, c.g, 2);
            Assert.Equal(0.5f, coil.sharedMaterial.GetFloat(Shader.PropertyToID("_Cookness")));
        }

        [Fact]
        public void Without_ReplaceModel_the_original_model_is_recoloured()
        {
            // With ReplaceModel off, the item keeps one renderer, still shown, with the poop
            // colour set on its material.
            Load(Quick + "[Poop]\nReplaceModel = false\nColour = 0000FF\n");
            Item cod = Spawn("Cod");
            Digest();
            MeshRenderer model = Assert.Single(cod.GetComponentsInChildren<MeshRenderer>(true));
            Assert.True(model.enabled);
            Assert.Equal(new Color(0, 0, 1), model.sharedMaterial.GetColor(Shader.PropertyToID("_BaseColor")));
            // The mesh is still the one the cod's spawnable template carries.
            Mesh own = ((Creature)GameInfo.GetSpawnable("cod")).Mesh;
            Assert.Same(own, cod.Mesh);
        }

        [Fact]
        public void An_item_turns_to_poop_when_the_mark_reaches_it_as_on_a_client()
        {
            Load(Quick);
            Item cod = Spawn("Cod");
            // Setting the mark alone, with no seagull involved, must be enough, since a client
            // sees only the synced multiplier.
            cod._bettingMultiplier.Value = PoopMarker.Encode(3);
            MeshRenderer[] renderers = cod.GetComponentsInChildren<MeshRenderer>(true);
            Assert.False(renderers[0].enabled);
            Assert.Equal("SeagullPoopModel", renderers[1].name);
        }
    }
}
