/*
 * Shows the compatibility checkbox in the mod's settings window and uses that toggle to pick which
 * of two nested patches runs against the game's XML data. The mod constructor loads the settings
 * object. The checkbox writes into that object by reference, and the patch operation reads the
 * stored value back through the loaded mod instance.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace RandomisedStoneRefinery
{
    public class RandomisedStoneRefinery_Mod : Mod
    {
        RandomisedStoneRefinery_Settings settings;

        public RandomisedStoneRefinery_Mod(ModContentPack content) : base(content)
        {
            settings = GetSettings<RandomisedStoneRefinery_Settings>();
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            var listingStandard = new Listing_Standard();
            listingStandard.Begin(inRect);
            // Passing the field by ref means ticking the box changes the setting at once, with no
            // separate save step here.
            listingStandard.CheckboxLabeled("RSR2_CompatabilityMode_Label".Translate(), ref settings.CompatabilityMode, "RSR2_CompatabilityMode_Tip".Translate());
            listingStandard.End();

            base.DoSettingsWindowContents(inRect);
        }

        public override string SettingsCategory()
        {
            return "Randomised Stone Refinery V2";
        }
    }

    public class PatchOperation_SettingBool_RSR_CompatibilityMode : PatchOperation
    {
        private PatchOperation active;

        private PatchOperation inactive;

        /// <summary>
        /// When the branch for the current setting is empty, returns true, so the patch counts as
        /// successful and leaves the XML unchanged.
        /// </summary>
        protected override bool ApplyWorker(System.Xml.XmlDocument xml)
        {
            if (LoadedModManager.GetMod<RandomisedStoneRefinery_Mod>().GetSettings<RandomisedStoneRefinery_Settings>().CompatabilityMode == true)
            {
                if (this.active != null)
                {
                    return this.active.Apply(xml);
                }
            }
            else if (this.inactive != null)
            {
                return this.inactive.Apply(xml);
            }
            return true;
        }
    }
}
