// The game's part, run in the mod folder: mod, settings window, patched DATA defs, then the arguments.
using System.Reflection;
using System.Xml;
using UnityEngine;
using Verse;

// args[0] is the mod folder. Settings are read from, and written to, its Config subfolder.
LoadedModManager.SettingsFolder = Path.Combine(args[0], "Config");
Assembly assembly = Assembly.LoadFrom(Path.GetFullPath("Assemblies/RandomisedStoneRefinery.dll"));
// The working directory is the mod folder, so "." finds its assembly and its Keyed files. [0]
// takes the first Mod subclass.
Mod mod = LoadedModManager.LoadMod(new ModContentPack { RootDir = "." }, assembly)[0];
Console.WriteLine(mod.SettingsCategory());
DrawWindow();

// All Defs files are merged under one <Defs> root, so each patch's XPath sees a single document.
XmlDocument defs = new XmlDocument();
defs.LoadXml("<Defs />");
foreach (XmlElement def in XmlObjects.ReadFolder(Path.Combine(args[0], "Defs")))
{
    defs.DocumentElement.AppendChild(defs.ImportNode(def, true));
}
foreach (XmlElement operation in XmlObjects.ReadFolder(Path.Combine(args[0], "Patches")))
{
    Console.WriteLine("Patch applied: " + ((PatchOperation)XmlObjects.Make(operation, typeof(PatchOperation))).Apply(defs));
}
defs.Save(Console.Out);
Console.WriteLine();
// Defs load only after every patch has run, so objects reflect the patched XML.
XmlObjects.LoadDefs(defs);

// Each later argument is either "click", or a command followed by a def name, which uses two
// arguments.
for (int i = 1; i < args.Length; i++)
{
    if (args[i] == "click")
    {
        // Row 0 flips during this redraw, and the flipped setting is saved.
        Listing_Standard.ClickRow = 0;
        DrawWindow();
        mod.WriteSettings();
        continue;
    }
    Map map = new Map();
    ThingWithComps thing = (ThingWithComps)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(args[i + 1]), null);
    int tick = 0;
    if (args[i] == "spawn")
    {
        GenPlace.TryPlaceThing(thing, new IntVec3(), map, ThingPlaceMode.Near);
    }
    else
    {
        thing.Map = map;
        map.things.Add(thing);
        // The loop runs until the comp destroys the thing, or stops at a cap of 5000 ticks.
        for (; !thing.Destroyed && tick < 5000; tick++)
        {
            thing.Tick();
        }
    }
    Console.WriteLine($"{args[i]} {args[++i]}: destroyed {thing.Destroyed} after {tick} ticks");
    foreach (var group in map.things.GroupBy(t => t.def.defName).OrderBy(g => g.Key))
    {
        Console.WriteLine($"{group.Key} {group.Count()}");
    }
}

void DrawWindow()
{
    mod.DoSettingsWindowContents(new Rect());
    Listing_Standard.Drawn.ForEach(Console.WriteLine);
}
