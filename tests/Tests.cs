/*
 * Exercises the mod's code against the stubs. DropTests builds a box whose comp turns a value
 * budget into drops of a raw resource, then checks what lands on the map on spawn and on tick.
 * SettingsTests starts the mod as the game would, draws and clicks its settings window, saves and
 * rereads the setting, and applies its setting-switched patch. Tests must run one at a time
 * because they share static state: XmlObjects.Defs, the running mods, the settings folder, and the
 * window's Drawn and ClickRow.
 */
using System.Xml;
using RandomisedStoneRefinery;
using RimWorld;
using RSR;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DropTests
{
    // Loads Ore (deep commonality 1) and Wood (none), then makes a thing with the comp, by default two drops of
    // 300, which Ore worth 2 fills with 300 / 2 = 150 units, less the 2 the loop skips, plus one.
    static ThingWithComps MakeBox(Func<ThingDef, CompProperties> comp = null, float oreValue = 2, bool oreRaw = true)
    {
        ThingCategoryDef raw = new ThingCategoryDef { defName = "ResourcesRaw" };
        // With oreRaw false, Ore gets an unnamed category instead of ResourcesRaw, so it does not
        // count as a raw resource.
        ThingDef ore = new ThingDef { defName = "Ore", deepCommonality = 1, BaseMarketValue = oreValue, thingCategories = { oreRaw ? raw : new ThingCategoryDef() } };
        ThingDef wood = new ThingDef { defName = "Wood", BaseMarketValue = 1, thingCategories = { raw } };
        // DefDatabase reads this list, so clearing it drops the defs of any earlier test or
        // LoadDefs call.
        XmlObjects.Defs.Clear();
        XmlObjects.Defs.AddRange(new Def[] { raw, ore, wood });
        CompProperties props = comp?.Invoke(ore) ?? new CompProperties_RSR_SpawnRandomItemsAndDisappear { amountOfDropsMin = 2, amountOfDropsMax = 2, minValuePerDrop = 300, maxValuePerDrop = 300 };
        return (ThingWithComps)ThingMaker.MakeThing(new ThingDef { comps = { props } }, null);
    }

    // Places the thing on a map; the defs left there and how many things.
    static string Spawn(ThingWithComps box)
    {
        Map map = new Map();
        GenPlace.TryPlaceThing(box, new IntVec3(), map, ThingPlaceMode.Near);
        Assert.True(box.Destroyed);
        // Destroy removed the box from the map, so the count covers only the placed things, as in
        // "Ore 298".
        return string.Join(" ", map.things.Select(t => t.def.defName).Distinct()) + " " + map.things.Count;
    }

    /// <summary>
    /// A value of 2 gives 2 × 149 = 298. A value of 0.9 or a non-raw Ore falls back to one unit per
    /// drop, which makes 2 for the two drops.
    /// </summary>
    [Theory]
    [InlineData(2, true, "Ore 298")]
    [InlineData(0.9f, true, "Ore 2")]
    [InlineData(50, false, "Ore 2")]
    public void Spawn_PlacesBudgetOverValueOfRawResource_ElseOneUnit(float value, bool raw, string placed)
    {
        Assert.Equal(placed, Spawn(MakeBox(null, value, raw)));
    }

    [Fact]
    public void Spawn_WithNoMap_PlacesNothingAndDestroysThing()
    {
        ThingWithComps box = MakeBox();
        // The comp runs with Map still null; the stub's Destroy allows a null Map through its
        // null-conditional removal.
        box.comps[0].PostSpawnSetup(false);
        Assert.True(box.Destroyed);
    }

    [Fact]
    public void Tick_DropsPast1500Ticks_ThenCounterStartsAgain()
    {
        ThingWithComps box = MakeBox();
        Map map = new Map();
        // The counter starts at 0, and at 1 after its reset; each round puts the thing back on the map.
        for (int round = 1; round <= 2; round++)
        {
            // This restores what Destroy cleared in the round before: the map, the flag and the
            // list entry.
            box.Map = map;
            box.Destroyed = false;
            map.things.Add(box);
            for (int tick = round; tick <= 1500; tick++)
            {
                box.Tick();
            }
            // This is one tick short of the drop: only the box in round 1, and the box plus round
            // 1's 298 in round 2.
            Assert.Equal((round - 1) * 298 + 1, map.things.Count);
            box.Tick();
            Assert.True(box.Destroyed);
            // The box is gone and each round has added 298 Ore.
            Assert.Equal(round * 298, map.things.Count);
        }
    }

    /// <summary>
    /// Three drops of two units each give the expected 6.
    /// </summary>
    [Fact]
    public void Manual_PicksByWeight_AndTakesAmountFromFirstEntryOfDef()
    {
        // The weight-0 entry is never picked, yet its range (2 to 3, exclusive) sets the amount.
        Assert.Equal("Ore 6", Spawn(MakeBox(ore => new CompProperties_RSR_SpawnRandomItemsAndDisappear_Manual
        {
            amountOfDropsMin = 3, amountOfDropsMax = 3, ItemSpawnList = new List<RSR_ItemSpawnList>
            {
                new RSR_ItemSpawnList { itemToSpawn = ore, itemAmountMin = 2, itemAmountMax = 3, itemSpawnWeight = 0 },
                new RSR_ItemSpawnList { itemToSpawn = ore, itemAmountMin = 7, itemAmountMax = 9 },
            },
        })));
    }
}

public class SettingsTests
{
    // Starts the mod from the repo root, as the game does, with its settings in the folder.
    static RandomisedStoneRefinery_Settings Start(string settingsFolder)
    {
        LoadedModManager.SettingsFolder = settingsFolder;
        // The path climbs four folders from the test output to the repo root, whose Keyed files
        // give the label. Each call replaces the running mods, so GetSettings rereads the file on
        // a fresh mod.
        LoadedModManager.LoadMod(new ModContentPack { RootDir = AppContext.BaseDirectory + "../../../.." }, typeof(RandomisedStoneRefinery_Mod).Assembly);
        return LoadedModManager.GetMod<RandomisedStoneRefinery_Mod>().GetSettings<RandomisedStoneRefinery_Settings>();
    }

    [Fact]
    public void Window_ShowsTranslatedCheckbox_ClickFlipsSetting_AndNextStartReadsItBack()
    {
        // A new GUID folder holds no settings file yet, so the first read gives the default,
        // false.
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        RandomisedStoneRefinery_Settings settings = Start(folder);
        RandomisedStoneRefinery_Mod mod = LoadedModManager.GetMod<RandomisedStoneRefinery_Mod>();
        // Row 0 is the one checkbox. It flips while drawn, and ClickRow resets to -1.
        Listing_Standard.ClickRow = 0;
        mod.DoSettingsWindowContents(new Rect());
        Assert.Equal(new[] { "[x] Compatibility mode - Switches the mod's patches to their compatibility branch." }, Listing_Standard.Drawn);
        Assert.True(settings.CompatabilityMode);
        mod.WriteSettings();
        // WriteSettings creates the folder and writes exactly one file with the value under the
        // mod's key.
        Assert.Equal("True", XmlObjects.Load(Directory.GetFiles(folder).Single())["RSR2_CompatabilityMode"].InnerText);
        Assert.True(Start(folder).CompatabilityMode);
        // A folder without a file gives the default again.
        Assert.False(Start(folder + "new").CompatabilityMode);
    }

    /// <summary>
    /// Builds a PatchOperationAdd, under the given element name, that appends an empty
    /// &lt;added&gt; element to Defs/X.
    /// </summary>
    static string Branch(string name, string added) => $"<{name} Class='PatchOperationAdd'><xpath>Defs/X</xpath><value><{added} /></value></{name}>";

    [Theory]
    [InlineData(true, true, "<X><a /></X>")]
    [InlineData(false, true, "<X><b /></X>")]
    [InlineData(false, false, "<X />")]
    public void Patch_AppliesBranchOfSetting_OrNothingWhenItIsAbsent(bool compatibilityMode, bool withInactive, string patched)
    {
        // Start gives a fresh settings object, so the value set here is the one in force for this
        // patch.
        Start(Path.GetTempPath()).CompatabilityMode = compatibilityMode;
        XmlDocument patch = new XmlDocument();
        patch.LoadXml("<Operation Class='RandomisedStoneRefinery.PatchOperation_SettingBool_RSR_CompatibilityMode'>" + Branch("active", "a") + (withInactive ? Branch("inactive", "b") : "") + "</Operation>");
        XmlDocument defs = new XmlDocument();
        defs.LoadXml("<Defs><X /></Defs>");
        // Apply is expected to report true in every case, even when no branch exists for the
        // setting and the defs stay unchanged.
        Assert.True(((PatchOperation)XmlObjects.Make(patch.DocumentElement, typeof(PatchOperation))).Apply(defs));
        Assert.Equal("<Defs>" + patched + "</Defs>", defs.OuterXml);
    }
}
