/*
 * Stands in for the game: the defs that the mod reads, their database, and the game's own defs
 * that the mod names, with a human body that has each part the mod's mutations install on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
    }

    public class BodyPartDef : Def
    {
    }

    public class BodyDef : Def
    {
        public List<BodyPartRecord> AllParts = new List<BodyPartRecord>();

        public IEnumerable<BodyPartRecord> GetPartsWithDef(BodyPartDef def) => AllParts.Where(p => p.def == def);
    }

    public class BodyPartRecord
    {
        public BodyPartDef def;
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(Hediff);
        public BodyPartDef defaultInstallPart;
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(ThingWithComps);
        public List<CompProperties> comps = new List<CompProperties>();
    }

    public class CompProperties
    {
        public Type compClass;
    }

    public class DamageDef : Def
    {
    }

    public class LetterDef : Def
    {
    }

    public class MessageTypeDef : Def
    {
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> defs = new Dictionary<string, T>();

        public static void Add(T def) => defs[def.defName] = def;

        public static T GetNamedSilentFail(string defName)
        {
            defs.TryGetValue(defName, out T def);
            return def;
        }
    }

    // Makes the game's own defs, each added to DefDatabase once, so that the mod's XML can name it.
    internal static class BuiltIn
    {
        public static T Def<T>(string defName) where T : Def, new()
        {
            T def = DefDatabase<T>.GetNamedSilentFail(defName);
            if (def == null)
            {
                def = new T { defName = defName, label = defName };
                DefDatabase<T>.Add(def);
            }
            return def;
        }

        public static HediffDef Hediff(string defName, string part, Type hediffClass)
        {
            HediffDef def = Def<HediffDef>(defName);
            def.hediffClass = hediffClass;
            def.defaultInstallPart = part == null ? null : Def<BodyPartDef>(part);
            return def;
        }

        public static BodyDef Body(string defName, params string[] parts)
        {
            BodyDef body = Def<BodyDef>(defName);
            body.AllParts = parts.Select(p => new BodyPartRecord { def = Def<BodyPartDef>(p) }).ToList();
            return body;
        }
    }
}

namespace RimWorld
{
    public static class BodyDefOf
    {
        /// <summary>
        /// This human body is shortened to these parts. The game's body has many more, such as
        /// eyes, ears and hands, which this stub leaves out.
        /// </summary>
        public static BodyDef Human = BuiltIn.Body("Human", "Torso", "Neck", "Brain", "Tongue", "Heart", "Lung", "Lung",
            "Stomach", "Spine", "Shoulder", "Shoulder", "Leg", "Leg");
    }

    public static class HediffDefOf
    {
        public static HediffDef Tentacle = BuiltIn.Hediff("Tentacle", "Shoulder", typeof(Hediff_AddedPart));
        public static HediffDef FleshmassStomach = BuiltIn.Hediff("FleshmassStomach", "Stomach", typeof(Hediff_AddedPart));
        public static HediffDef BloodLoss = BuiltIn.Hediff("BloodLoss", null, typeof(Hediff));
        public static HediffDef MissingBodyPart = BuiltIn.Hediff("MissingBodyPart", null, typeof(Hediff_MissingPart));
    }

    public static class ThingDefOf
    {
        public static ThingDef Filth_Blood = BuiltIn.Def<ThingDef>("Filth_Blood");
        public static ThingDef Filth_TwistedFlesh = BuiltIn.Def<ThingDef>("Filth_TwistedFlesh");
        public static ThingDef Meat_Twisted = BuiltIn.Def<ThingDef>("Meat_Twisted");
    }

    public static class DamageDefOf
    {
        public static DamageDef Cut = BuiltIn.Def<DamageDef>("Cut");
    }

    public static class LetterDefOf
    {
        public static LetterDef NeutralEvent = BuiltIn.Def<LetterDef>("NeutralEvent");
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef NeutralEvent = BuiltIn.Def<MessageTypeDef>("NeutralEvent");
        public static MessageTypeDef PositiveEvent = BuiltIn.Def<MessageTypeDef>("PositiveEvent");
    }
}
