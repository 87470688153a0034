/*
 * Turns a thing into random raw resources, chosen by how common each def is as a deep deposit and
 * sized by a random value budget. Each drop picks a def weighted by deepCommonality and rolls a
 * value between the configured bounds. It then places units of that def near the parent, and the
 * parent is destroyed afterwards. The tick handler runs the same drop routine once its counter
 * reaches 1500.
 */
using System;
using System.Linq;
using Verse;
using RimWorld;

namespace RSR
{
    public class CompRSR_SpawnRandomItemsAndDisappear : ThingComp
    {
        int timer = 0;
        /// <summary>
        /// Props.
        /// </summary>
        public CompProperties_RSR_SpawnRandomItemsAndDisappear Props
        {
            get
            {
                return (CompProperties_RSR_SpawnRandomItemsAndDisappear)this.props;
            }
        }

        /// <summary>
        /// PostSpawnSetup.
        /// </summary>
        /// <param name="respawningAfterLoad"> respawningAfterLoad. </param>
        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            System.Random random = new System.Random();
            int amountOfDrops = random.Next(this.Props.amountOfDropsMin, this.Props.amountOfDropsMax);
            // With no map, the drop loop is skipped entirely and nothing is placed.
            if (this.parent.Map != null)
            for (int i = 0; i < amountOfDrops; i++)
            {
                // Every loaded ThingDef competes, weighted by deepCommonality, so defs with no
                // deep-deposit commonality carry no weight.
                var thingDef = DefDatabase<ThingDef>.AllDefsListForReading.RandomElementByWeight(x => x.deepCommonality);


                // Value budget for this drop; Random.Next excludes the upper bound, so the
                // defaults give 200 to 499.
                int valueBudget = random.Next(this.Props.minValuePerDrop, this.Props.maxValuePerDrop);

                // Market value is truncated to an int, so values below 1 count as 0. Those defs,
                // and any def outside the raw resources category, get only the single unit placed
                // after this block.
                if ((int)thingDef.BaseMarketValue > 0 && thingDef.thingCategories.Contains(ThingCategoryDefOf.ResourcesRaw))
                {
                    // Starting at 2 sets the count: with a budget of 300 and a value of 2, 300 / 2
                    // = 150, so 148 units are placed here and 149 in all with the one below. With
                    // a value of 200, 300 / 200 = 1 and this loop places nothing.
                    for (int j = 2; j < valueBudget / (int)thingDef.BaseMarketValue; j++)
                    {
                        GenPlace.TryPlaceThing(ThingMaker.MakeThing(thingDef, null), this.parent.Position, this.parent.Map, ThingPlaceMode.Near);
                    }
                }

                // Always places one unit, so every drop yields at least one item whatever its
                // category or value.
                GenPlace.TryPlaceThing(ThingMaker.MakeThing(thingDef, null), this.parent.Position, this.parent.Map, ThingPlaceMode.Near);
            }
            base.PostSpawnSetup(respawningAfterLoad);

            this.parent.Destroy();
        }

        public override void CompTick()
        {
            // Each time the counter hits 1500 it rolls a fresh set of drops, destroys the parent
            // and resets to zero.
            if (timer == 1500)
            {
                System.Random random = new System.Random();
                int amountOfDrops = random.Next(this.Props.amountOfDropsMin, this.Props.amountOfDropsMax);

                for (int i = 0; i < amountOfDrops; i++)
                {
                    var thingDef = DefDatabase<ThingDef>.AllDefsListForReading.RandomElementByWeight(x => x.deepCommonality);


                    int valueBudget = random.Next(this.Props.minValuePerDrop, this.Props.maxValuePerDrop);

                    if ((int)thingDef.BaseMarketValue > 0 && thingDef.thingCategories.Contains(ThingCategoryDefOf.ResourcesRaw))
                    {
                        for (int j = 2; j < valueBudget / (int)thingDef.BaseMarketValue; j++)
                        {
                            GenPlace.TryPlaceThing(ThingMaker.MakeThing(thingDef, null), this.parent.Position, this.parent.Map, ThingPlaceMode.Near);
                        }
                    }

                    GenPlace.TryPlaceThing(ThingMaker.MakeThing(thingDef, null), this.parent.Position, this.parent.Map, ThingPlaceMode.Near);
                }

                this.parent.Destroy();
                timer = 0;
            }
            timer++;
            base.CompTick();
        }
    }

    /// <summary>
    /// Used by CompRSR_SpawnRandomItemsAndDisappear
    /// </summary>
    public class CompProperties_RSR_SpawnRandomItemsAndDisappear : CompProperties
    {
        /// <summary>
        /// amountOfDropsMin and amountOfDropsMax for standard drops.
        /// </summary>
        public int amountOfDropsMin = 5; public int amountOfDropsMax = 5;

        /// <summary>
        /// Upper bound of the value budget; it is exclusive, and it is divided by a def's market
        /// value to get the unit count.
        /// </summary>
        public int maxValuePerDrop = 500;

        public int minValuePerDrop = 200;

        public CompProperties_RSR_SpawnRandomItemsAndDisappear()
        {
            this.compClass = typeof(CompRSR_SpawnRandomItemsAndDisappear);
        }
    }
}
