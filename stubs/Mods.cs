// Stand-in for the game (not rebuilt): mods, their settings, translation, the settings window and Rect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using UnityEngine;

namespace Verse
{
    public class ModContentPack
    {
        public string RootDir;
    }

    public abstract class Mod
    {
        private ModSettings modSettings;

        public Mod(ModContentPack content) { }

        private string SettingsFile => Path.Combine(LoadedModManager.SettingsFolder, "Mod_" + this.GetType().Name + ".xml");

        // The mod's one settings object, read from its file on the first call.
        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (this.modSettings == null)
            {
                this.modSettings = new T();
                Scribe_Values.node = File.Exists(this.SettingsFile) ? XmlObjects.Load(this.SettingsFile) : null;
                this.modSettings.ExposeData();
            }
            return (T)this.modSettings;
        }

        public virtual void DoSettingsWindowContents(Rect inRect) { }

        public virtual string SettingsCategory() => "";

        // The host's write when the settings window closes.
        public void WriteSettings()
        {
            XmlDocument doc = new XmlDocument();
            Scribe_Values.node = (XmlElement)doc.AppendChild(doc.CreateElement("SettingsBlock"));
            Scribe_Values.saving = true;
            this.modSettings.ExposeData();
            Scribe_Values.saving = false;
            Directory.CreateDirectory(LoadedModManager.SettingsFolder);
            doc.Save(this.SettingsFile);
        }
    }

    public class ModSettings
    {
        public virtual void ExposeData() { }
    }

    public static class Scribe_Values
    {
        internal static XmlElement node;

        internal static bool saving;

        // Writes the value under the key while saving; else reads it, or the default when absent.
        public static void Look<T>(ref T value, string label, T defaultValue = default(T), bool forceSave = false)
        {
            if (saving)
            {
                node.AppendChild(node.OwnerDocument.CreateElement(label)).InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
                return;
            }
            XmlElement saved = node?[label];
            value = saved == null ? defaultValue : (T)Convert.ChangeType(saved.InnerText, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public static class LoadedModManager
    {
        public static string SettingsFolder;

        private static List<Mod> runningMods = new List<Mod>();

        // Starts a mod folder as the game does: reads its English Keyed files, then creates each mod
        // class of its assembly, in place of those of the start before.
        public static List<Mod> LoadMod(ModContentPack content, Assembly assembly)
        {
            foreach (XmlElement entry in XmlObjects.ReadFolder(Path.Combine(content.RootDir, "Languages/English/Keyed")))
            {
                Translator.keyed[entry.Name] = entry.InnerText;
            }
            runningMods = assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Mod))).Select(t => (Mod)Activator.CreateInstance(t, content)).ToList();
            return runningMods;
        }

        public static T GetMod<T>() where T : Mod => runningMods.OfType<T>().FirstOrDefault();
    }

    public static class Translator
    {
        internal static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        // A missing key shows as the key.
        public static string Translate(this string key) => keyed.TryGetValue(key, out string text) ? text : key;
    }

    // Draws each row as text into Drawn; the row that the host set as ClickRow is clicked as it is drawn.
    public class Listing_Standard
    {
        public static readonly List<string> Drawn = new List<string>();

        public static int ClickRow = -1;

        public void Begin(Rect rect)
        {
            Drawn.Clear();
        }

        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null)
        {
            if (ClickRow == Drawn.Count)
            {
                checkOn = !checkOn;
                ClickRow = -1;
            }
            Drawn.Add((checkOn ? "[x] " : "[ ] ") + label + " - " + tooltip);
        }

        public void End() { }
    }
}

namespace UnityEngine
{
    public struct Rect { }
}

namespace Verse.Sound
{
    // Imported by the mod's files, which call nothing in it.
    internal static class SoundStandIn { }
}
