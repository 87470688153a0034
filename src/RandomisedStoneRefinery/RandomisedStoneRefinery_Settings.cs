/*
 * Holds the single compatibility toggle and saves or loads it with the mod's other settings.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace RandomisedStoneRefinery
{
    public class RandomisedStoneRefinery_Settings : ModSettings
    {
        public bool CompatabilityMode = false;

        public override void ExposeData()
        {
            // Stored under a fixed key; when the key is absent, the toggle loads as false.
            Scribe_Values.Look(ref CompatabilityMode, "RSR2_CompatabilityMode", false, false);
            base.ExposeData();
        }

    }
}
