/*
 * Checks that loading applies the settings and patches and adds the digestion runner, and that
 * destroying the loader undoes the patches.
 */
using SeagullDigestion;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LoadTests : HostTest
    {
        [Fact]
        public void Loading_binds_the_settings_patches_and_runs_the_digester_until_destroyed()
        {
            Load("[Poop]\nName = Gull Gift\n");
            Item cod = Host.Spawn("Cod", Vector3.zero);
            // Writing the encoded mark into the bet multiplier is enough to make the cod count as
            // poop, so it takes the configured name.
            cod._bettingMultiplier.Value = PoopMarker.Encode(5);

            Assert.Equal("Gull Gift", cod.GetName());
            Assert.NotNull(Host.Loader.GetComponent<DigestionRunner>());

            // Once the loader is gone, the name patch no longer applies and the cod shows its own
            // display name again.
            Object.Destroy(Host.Loader);
            Assert.Equal("Atlantic Cod", cod.GetName());
        }
    }
}
