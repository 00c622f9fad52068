/*
 * Checks that, when the Eating setting BlockOtherFoodEffects is on, swallowing seagull poop gets
 * no effect from the FishEffects plug-in, while a real fish still gets its "Well fed" effect. Each
 * check calls the plug-in's inspection prefix and then the server's finish-eating call, in that
 * order.
 */
using UnityEngine;
using Xunit;
using Effects = FishEffects.Plugin;

namespace Tests
{
    public class ForeignEffectsTests : HostTest
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Fish_Effects_grants_poop_no_effect_while_blocked(bool block)
        {
            Load(Quick + $"[Eating]\nBlockOtherFoodEffects = {block}\n");
            Spawn("Cod");
            var poop = (Creature)Digest();
            // The FishEffects state is static, so it is reset here; otherwise a grant left by an
            // earlier test could satisfy the assertions.
            Effects.Granted.Clear();
            Effects.EffectText = null;

            Effects.UpdateInspectedItemTextPatch.Prefix(poop);
            Server.Instance.RpcLogic___FinishEatingCreature___1039939981(poop, Host.Player);
            Assert.Equal(!block, Effects.Granted.ContainsKey(Host.Player));
            Assert.Equal(!block, Effects.EffectText != null);

            // The block covers only poop: a fresh mackerel gets its effect in both cases.
            var fish = (Creature)Host.Spawn("Blue Mackerel", Vector3.zero);
            Effects.UpdateInspectedItemTextPatch.Prefix(fish);
            Server.Instance.RpcLogic___FinishEatingCreature___1039939981(fish, Host.Player);
            Assert.Equal("Well fed: Blue Mackerel", Effects.Granted[Host.Player]);
            Assert.Equal("Well fed: Blue Mackerel", Effects.EffectText);
        }
    }
}
