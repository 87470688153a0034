/*
 * Turns a thing into items from a hand-set weighted list as soon as it spawns, then removes it.
 * For each of a random number of drops, it picks a list entry by weight, looks up that entry's
 * amount range, places that many single units near the parent's cell, and finally destroys the
 * parent.
 */
using System;
using System.Collections.Generic;
using Verse;
using RimWorld;

namespace RimWorld
{
    public class CompRSR_SpawnRandomItemsAndDisappear_Manual : ThingComp
    {
        /// <summary>
        /// Index of the most recently matched entry; it is reused across drops and keeps its
        /// previous value if no entry matches.
        /// </summary>
        private int listIndex = 0;

        /// <summary>
        /// Props.
        /// </summary>
        public CompProperties_RSR_SpawnRandomItemsAndDisappear_Manual Props
        {
            get
            {
                return (CompProperties_RSR_SpawnRandomItemsAndDisappear_Manual)this.props;
            }
        }

        /// <summary>
        /// PostSpawnSetup.
        /// </summary>
        /// <param name="respawningAfterLoad"> respawningAfterLoad. </param>
        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            System.Random random = new System.Random();
            // Random.Next excludes its upper bound, so min 3 and max 6 give 3 to 5 drops, while
            // equal bounds such as the defaults of 5 give exactly 5.
            int amountOfDrops = random.Next(this.Props.amountOfDropsMin, this.Props.amountOfDropsMax);

            for (int i = 0; i < amountOfDrops; i++)
            {
                // An entry weighted 10 beside one weighted 30 is picked a quarter of the time.
                var thingDef = this.Props.ItemSpawnList.RandomElementByWeight(x => x.itemSpawnWeight).itemToSpawn;

                // Takes the first entry holding the picked def, so a def listed twice always uses
                // its first entry's amount range.
                for (int j = 0; j < this.Props.ItemSpawnList.Count; j++)
                {
                    if (this.Props.ItemSpawnList[j].itemToSpawn == thingDef)
                    {
                        listIndex = j;
                        break;
                    }
                }

                // The amount also excludes the upper bound: min 2 and max 5 place 2 to 4 units.
                int amount = random.Next(this.Props.ItemSpawnList[listIndex].itemAmountMin, this.Props.ItemSpawnList[listIndex].itemAmountMax);

                for (int j = 0; j < amount; j++)
                {
                    GenPlace.TryPlaceThing(ThingMaker.MakeThing(thingDef, null), this.parent.Position, this.parent.Map, ThingPlaceMode.Near);
                }
            }

            // Destroying only after every drop is placed keeps the parent's position and map valid
            // for the placement calls.
            this.parent.Destroy();
        }
    }

    /// <summary>
    /// Used by CompRSR_SpawnRandomItemsAndDisappear_Manual.
    /// </summary>
    public class CompProperties_RSR_SpawnRandomItemsAndDisappear_Manual : CompProperties
    {
        public List<RSR_ItemSpawnList> ItemSpawnList;

        public float extraDropChance = 0;

        public int MaximumExtraDrops = 5;

        /// <summary>
        /// amountOfDropsMin and amountOfDropsMax for standard drops.
        /// </summary>
        public int amountOfDropsMin = 5; public int amountOfDropsMax = 5;

        public CompProperties_RSR_SpawnRandomItemsAndDisappear_Manual()
        {
            this.compClass = typeof(CompRSR_SpawnRandomItemsAndDisappear_Manual);
        }
    }

    public class RSR_ItemSpawnList
    {
        public ThingDef itemToSpawn;

        public int itemAmountMin = 5;

        public int itemAmountMax = 5;

        /// <summary>
        /// Relative weight used by the random pick; an entry's chance is its weight divided by the
        /// sum of all weights.
        /// </summary>
        public int itemSpawnWeight = 10;

    }

    
}
