/*
 * Stands in for the game's start of a mod: it reads the xml files under Defs/ into DefDatabase and
 * runs the mod's [StaticConstructorOnStartup] classes. A def is of its element's type or Class;
 * the fields that the stand-in has are filled (strings, numbers, types, defs by name, lists).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Verse
{
    public static class ModHost
    {
        // References to defs by name, set once every file is read.
        private static readonly List<Action> defReferences = new List<Action>();

        // The host hands in the mod's built assembly, which the game loads from Assemblies/.
        public static void Start(string modFolder, Assembly modAssembly)
        {
            Log.Message("Loading " + XDocument.Load(Path.Combine(modFolder, "About", "About.xml")).Root.Element("name").Value);
            // The stub's DefOf classes run before any XML is read, so their fields keep the stub's
            // own defs even if the XML later adds a def of the same name. The game instead fills
            // DefOf fields from the database after loading.
            foreach (Type defOf in typeof(Def).Assembly.GetTypes().Where(t => t.Name.EndsWith("DefOf")))
            {
                RuntimeHelpers.RunClassConstructor(defOf.TypeHandle);
            }
            foreach (string file in Directory.GetFiles(Path.Combine(modFolder, "Defs"), "*.xml", SearchOption.AllDirectories))
            {
                // Only the Class attribute is read, so the game's ParentName and Abstract have no
                // effect here.
                foreach (XElement element in XDocument.Load(file).Root.Elements())
                {
                    Type defType = TypeNamed(element.Name.LocalName);
                    if (defType != null)
                    {
                        Read(element, defType, def => Database(defType).GetMethod("Add").Invoke(null, new[] { def }));
                    }
                }
            }
            defReferences.ForEach(set => set());
            defReferences.Clear();
            foreach (Type type in modAssembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
        }

        private static Type Database(Type defType) => typeof(DefDatabase<>).MakeGenericType(defType);

        private static Type TypeNamed(string name) => AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => new[] { "", "Verse.", "RimWorld.", "Verse.AI.Group." }.Select(space => a.GetType(space + name)))
            .FirstOrDefault(t => t != null);

        private static void Read(XElement element, Type type, Action<object> set)
        {
            if (typeof(Def).IsAssignableFrom(type) && !element.HasElements)
            {
                defReferences.Add(() => set(Database(type).GetMethod("GetNamedSilentFail").Invoke(null, new object[] { element.Value })));
            }
            else if (type == typeof(Type))
            {
                set(TypeNamed(element.Value));
            }
            else if (type == typeof(string) || type.IsPrimitive)
            {
                set(Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture));
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (XElement li in element.Elements("li"))
                {
                    Read(li, type.GetGenericArguments()[0], item => list.Add(item));
                }
                set(list);
            }
            else if (TypeNamed((string)element.Attribute("Class") ?? type.FullName) is Type objectType)
            {
                object obj = Activator.CreateInstance(objectType, true);
                foreach (XElement child in element.Elements())
                {
                    FieldInfo field = objectType.GetField(child.Name.LocalName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (field != null)
                    {
                        Read(child, field.FieldType, value => field.SetValue(obj, value));
                    }
                }
                set(obj);
            }
        }
    }
}
