/*
 * Drives a seagull through whole meals with simulated frames and checks the result. A caught item
 * turns to poop once its digestion is due, and settings can rule items out. A bird that loses its
 * meal or dies makes no poop. Tools and guns are swapped for a fish, and the drop point, feeding
 * cooldown and sound are checked.
 */
using System;
using SeagullDigestion;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SeagullTests : HostTest
    {
        [Fact]
        public void A_stolen_fish_stays_itself_until_due_then_becomes_poop_the_bird_lets_go()
        {
            // Digestion takes 2 to 4 seconds, so at 2 seconds the cod is still itself, and at 4.5
            // it must be poop worth 5 to 9.
            Load("[Timing]\nMinSeconds = 2\nMaxSeconds = 4\n[Worth]\nMinWorth = 5\nMaxWorth = 9\n");
            Item cod = Spawn("Cod");

            Run(2f);
            Assert.False(PoopMarker.IsPoop(cod));
            Assert.Same(cod, Host.Seagull.CaughtItem);

            Run(2.5f);
            Assert.True(PoopMarker.IsPoop(cod));
            Assert.InRange(cod.TotalWorth, 5, 9);
            Assert.Equal("Seagull Poop", cod.GetName());
            Assert.Null(Host.Seagull.CaughtItem);
        }

        /// <summary>
        /// NeverDigest matches prefab names case-insensitively and display names, and it accepts id
        /// lists with spaces and an empty trailing entry.
        /// </summary>
        [Theory]
        [InlineData("[General]\nEnabled = false", "Cod")]
        [InlineData("[General]\nOnlyFish = true", "Bread")]
        [InlineData("[General]\nNeverDigest = Bread, COD", "Cod")] // prefab name, "(Clone)" dropped
        [InlineData("[General]\nNeverDigest = atlantic_cod", "Cod")] // display name
        [InlineData("[General]\nNeverDigest = 7, 3 ,", "Cod")] // id
        public void Items_the_settings_rule_out_are_never_digested(string config, string name)
        {
            Load(Quick + config);
            Item item = Spawn(name);
            Run(2f);
            Assert.Same(item, Host.Seagull.CaughtItem);
            Assert.False(PoopMarker.IsPoop(item));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void A_bird_that_drops_its_food_or_dies_forgets_the_meal(bool dies)
        {
            Load(Quick);
            Item cod = Spawn("Cod");
            // Half a second in, the meal is under way; then the bird dies, or the cod is taken
            // from it and from the bird food list.
            Run(0.5f);
            if (dies) Host.Seagull.IsDead = true;
            else
            {
                Host.Seagull.RemoveFood();
                ItemManager._itemsForBirds.Remove(cod);
            }
            Run(2f);
            Assert.False(PoopMarker.IsPoop(cod));
        }

        [Fact]
        public void A_stolen_tool_or_gun_is_swapped_for_the_chassis_fish_unless_precious_or_off()
        {
            Load(Quick + "[Drop]\nDropNearPlayer = false\n");
            Item rod = Spawn("Fishing Rod");
            Item poop = Digest();
            // A destroyed Unity object compares equal to null, which shows the rod was removed and
            // replaced.
            Assert.True(rod == null);
            Assert.Equal(3, poop.ID); // the lowest-ID ordinary fish, past a boss and a quest fish
            Assert.Equal(Host.Seagull.transform.position, poop.transform.position);

            // The chassis name is matched case-insensitively; clearing it afterwards restores the
            // default choice of fish.
            Plugin.CfgChassisItem.Value = "blue MACKEREL";
            Spawn("Flare Gun");
            Assert.Equal(4, Digest().ID);
            Plugin.CfgChassisItem.Value = "";

            Item quest = Spawn("Cutlass");
            // A quest item is never swapped, so Digest returns the same object.
            quest.IsQuestItem = true;
            Assert.Same(quest, Digest());

            // With swapping off, bread stays the same object.
            Plugin.CfgSwapToRealItem.Value = false;
            Item bread = Spawn("Bread");
            Assert.Same(bread, Digest());
        }

        /// <summary>
        /// The victim stands at the origin and a second player stands at x = 30. When the victim is
        /// dead, or TargetVictim is off, the drop goes to the player at 30, closest to a bird at
        /// 20. Too far away, or with DropNearPlayer off, the poop stays at the bird, on the ground.
        /// </summary>
        [Theory]
        [InlineData("", false, 20f, 0f, 6f, 3f)] // the victim
        [InlineData("", true, 20f, 30f, 6f, 3f)] // the victim is dead: the nearest alive player
        [InlineData("TargetVictim = false", false, 20f, 30f, 6f, 3f)]
        [InlineData("", false, 1000f, 1000f, 0f, 0f)] // too far from the bird: it stays there
        [InlineData("DropNearPlayer = false", false, 20f, 20f, 0f, 0f)]
        public void Poop_drops_above_a_player_within_the_radius(string config, bool victimDead, float birdX,
            float expectX, float expectY, float radius)
        {
            Load(Quick + "[Drop]\nDropRadius = 3\nDropHeight = 6\n" + config);
            Host.AddPlayer(new Vector3(30, 0, 0));
            Host.Seagull.transform.position = new Vector3(birdX, 0, 0);
            Spawn("Cod");
            if (victimDead) Host.Player.Vitals.TakeDamage(100, Vector3.zero, Vector3.zero, false);

            Vector3 at = Digest().transform.position;
            Assert.Equal(expectY, at.y, 3);
            // Only horizontal distance from the expected x is limited to the radius, with a small
            // tolerance.
            Assert.InRange(MathF.Sqrt((at.x - expectX) * (at.x - expectX) + at.z * at.z), 0f, radius + 1e-3f);
        }

        [Fact]
        public void A_fed_seagull_refuses_food_for_the_cooldown_and_never_takes_poop()
        {
            // The appended line repeats the key in the Timing section; the test expects 5 to take
            // effect over Quick's 0.
            Load(Quick + "CooldownAfterEating = 5\n");
            Spawn("Cod");
            Item poop = Digest();
            Assert.DoesNotContain(poop, ItemManager._itemsForBirds);

            Item mackerel = Spawn("Blue Mackerel");
            // Three seconds is still inside the five-second cooldown; another 2.5 is past it.
            Run(3f);
            Assert.Null(Host.Seagull.CaughtItem);
            Run(2.5f);
            Assert.Same(mackerel, Host.Seagull.CaughtItem);

            // Even a second bird told directly to attack the poop never catches it.
            Bird other = Host.AddSeagull(new Vector3(-20, 0, 0));
            other.SetAttackingFood(poop);
            Run(0.2f);
            Assert.Null(other.CaughtItem);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void The_seagull_clip_plays_where_the_poop_lands(bool sound)
        {
            Load(Quick + $"[Poop]\nPlaySound = {sound}\n");
            Spawn("Cod");
            Item poop = Digest();
            // Load clears the played-sound list, so any entry here came from this meal.
            if (!sound) Assert.Empty(AudioManager.Played);
            else
            {
                (string clip, Vector3 at) = Assert.Single(AudioManager.Played);
                Assert.StartsWith("Seagull_V", clip);
                Assert.Equal(poop.transform.position, at);
            }
        }
    }
}
