// Stand-in for the game (not rebuilt): defs made from XML, things on a map, placement, weighted picks, patches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Verse
{
    public class Def
    {
        public string defName;
    }

    public class ThingCategoryDef : Def { }

    public class ThingDef : Def
    {
        public float deepCommonality, BaseMarketValue;

        public List<ThingCategoryDef> thingCategories = new List<ThingCategoryDef>();

        public List<CompProperties> comps = new List<CompProperties>();
    }

    public static class DefDatabase<T> where T : Def
    {
        public static List<T> AllDefsListForReading => XmlObjects.Defs.OfType<T>().ToList();

        /// <summary>
        /// A name that is not found gives null here without a message; RimWorld's GetNamed logs an
        /// error by default.
        /// </summary>
        public static T GetNamed(string defName) => AllDefsListForReading.FirstOrDefault(d => d.defName == defName);
    }

    public class CompProperties
    {
        public Type compClass;
    }

    public class ThingComp
    {
        public ThingWithComps parent;

        public CompProperties props;

        public virtual void PostSpawnSetup(bool respawningAfterLoad) { }

        public virtual void CompTick() { }
    }

    public class Thing
    {
        public ThingDef def;

        public IntVec3 Position;

        public Map Map;

        public bool Destroyed;

        public void Destroy()
        {
            this.Map?.things.Remove(this);
            this.Map = null;
            this.Destroyed = true;
        }
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();

        public void Tick() => this.comps.ForEach(c => c.CompTick());
    }

    public class Map
    {
        public List<Thing> things = new List<Thing>();
    }

    public struct IntVec3 { }

    public enum ThingPlaceMode { Near }

    public static class ThingMaker
    {
        /// <summary>
        /// The stuff argument is ignored and the result is always a ThingWithComps; RimWorld
        /// creates def.thingClass and assigns the stuff.
        /// </summary>
        public static Thing MakeThing(ThingDef def, ThingDef stuff)
        {
            ThingWithComps thing = new ThingWithComps { def = def };
            foreach (CompProperties props in def.comps)
            {
                ThingComp comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.parent = thing;
                comp.props = props;
                thing.comps.Add(comp);
            }
            return thing;
        }
    }

    public static class GenPlace
    {
        // Puts the thing on the map, then spawns it as the game does: its comps' PostSpawnSetup runs.
        public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode)
        {
            // Placement always succeeds at center, and mode is ignored; RimWorld's Near mode
            // searches nearby cells and can return false.
            thing.Position = center;
            thing.Map = map;
            map.things.Add(thing);
            (thing as ThingWithComps)?.comps.ForEach(c => c.PostSpawnSetup(false));
            return true;
        }
    }

    public static class GenCollection
    {
        private static readonly Random random = new Random();

        // Picks an element with the chance of its weight over the sum of weights; weight 0 is never picked.
        public static T RandomElementByWeight<T>(this IEnumerable<T> source, Func<T, float> weightSelector)
        {
            List<T> items = source.Where(x => weightSelector(x) > 0).ToList();
            double roll = random.NextDouble() * items.Sum(x => (double)weightSelector(x));
            foreach (T item in items)
            {
                if ((roll -= weightSelector(item)) < 0)
                {
                    return item;
                }
            }
            return items.LastOrDefault();
        }
    }

    public static class XmlObjects
    {
        public static readonly List<Def> Defs = new List<Def>();

        public static XmlElement Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc.DocumentElement;
        }

        // The top elements of each XML file in the folder, the files in name order.
        public static IEnumerable<XmlElement> ReadFolder(string folder) => Directory.GetFiles(folder, "*.xml").OrderBy(file => file, StringComparer.Ordinal)
            .SelectMany(file => Load(file).ChildNodes.OfType<XmlElement>());

        // Makes each def before filling any, so that a def-typed field can name any def by defName.
        public static void LoadDefs(XmlDocument doc)
        {
            List<XmlElement> elements = doc.DocumentElement.ChildNodes.OfType<XmlElement>().ToList();
            List<Def> defs = elements.Select(e => (Def)Activator.CreateInstance(TypeNamed(e.Name))).ToList();
            for (int i = 0; i < defs.Count; i++)
            {
                defs[i].defName = elements[i]["defName"].InnerText;
            }
            Defs.AddRange(defs);
            for (int i = 0; i < defs.Count; i++)
            {
                Fill(defs[i], elements[i]);
            }
        }

        // The element as the type, else as its Class, with each child element setting that field.
        public static object Make(XmlElement element, Type type)
        {
            if (type == typeof(XmlNode))
            {
                return element;
            }
            if (typeof(Def).IsAssignableFrom(type))
            {
                return Defs.First(d => type.IsInstanceOfType(d) && d.defName == element.InnerText);
            }
            if (type.IsPrimitive || type == typeof(string))
            {
                return Convert.ChangeType(element.InnerText, type, CultureInfo.InvariantCulture);
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (XmlElement li in element.ChildNodes.OfType<XmlElement>())
                {
                    list.Add(Make(li, type.GetGenericArguments()[0]));
                }
                return list;
            }
            string className = element.GetAttribute("Class");
            object obj = Activator.CreateInstance(className == "" ? type : TypeNamed(className), true);
            Fill(obj, element);
            return obj;
        }

        private static Type TypeNamed(string name) => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? typeof(Def).Assembly.GetTypes().First(t => t.Name == name);

        private static void Fill(object obj, XmlElement element)
        {
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                FieldInfo field = obj.GetType().GetField(child.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                field.SetValue(obj, Make(child, field.FieldType));
            }
        }
    }

    public abstract class PatchOperation
    {
        /// <summary>
        /// The worker's result is passed on as is; RimWorld's PatchOperation also applies its
        /// success setting, such as Invert or Always.
        /// </summary>
        public bool Apply(XmlDocument xml) => this.ApplyWorker(xml);

        protected abstract bool ApplyWorker(XmlDocument xml);
    }

    // Appends the children of value to each node that xpath selects; fails when none is.
    public class PatchOperationAdd : PatchOperation
    {
        protected string xpath;

        protected XmlNode value;

        /// <summary>
        /// This always appends; RimWorld's PatchOperationAdd also has an order field that can
        /// prepend instead.
        /// </summary>
        protected override bool ApplyWorker(XmlDocument xml)
        {
            List<XmlNode> nodes = xml.SelectNodes(this.xpath).Cast<XmlNode>().ToList();
            foreach (XmlNode node in nodes)
            {
                foreach (XmlNode child in this.value.ChildNodes)
                {
                    node.AppendChild(xml.ImportNode(child, true));
                }
            }
            return nodes.Count > 0;
        }
    }
}

namespace RimWorld
{
    using Verse;

    public static class ThingCategoryDefOf
    {
        public static ThingCategoryDef ResourcesRaw => DefDatabase<ThingCategoryDef>.GetNamed("ResourcesRaw");
    }
}
