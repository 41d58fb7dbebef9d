/*
 * Stands in for the game: cells, a map that keeps its walls and the things made on it, things with
 * comps made from their defs, and pawns with hediffs on the parts of their body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public struct IntVec3
    {
        public int x;
        public int y;
        public int z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct CellRect
    {
        public int minX;
        public int minZ;
        public int maxX;
        public int maxZ;

        public static CellRect CenteredOn(IntVec3 c, int radius) => new CellRect { minX = c.x - radius, minZ = c.z - radius, maxX = c.x + radius, maxZ = c.z + radius };

        public CellRect ClipInsideMap(Map map) => new CellRect { minX = Math.Max(minX, 0), minZ = Math.Max(minZ, 0), maxX = Math.Min(maxX, map.Size.x - 1), maxZ = Math.Min(maxZ, map.Size.z - 1) };

        public IntVec3 RandomCell => new IntVec3(Rand.RangeInclusive(minX, maxX), 0, Rand.RangeInclusive(minZ, maxZ));
    }

    public static class GenGrid
    {
        public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;
    }

    public static class GenSight
    {
        // True when no wall stands on the straight line between the two cells.
        public static bool LineOfSight(IntVec3 start, IntVec3 end, Map map)
        {
            int steps = Math.Max(Math.Abs(end.x - start.x), Math.Abs(end.z - start.z));
            for (int i = 1; i < steps; i++)
            {
                double t = (double)i / steps;
                if (map.walls.Contains(new IntVec3(start.x + (int)Math.Round((end.x - start.x) * t), 0, start.z + (int)Math.Round((end.z - start.z) * t))))
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Map
    {
        public IntVec3 Size;
        public HashSet<IntVec3> walls = new HashSet<IntVec3>();
        public List<Thing> things = new List<Thing>();

        public Map(int x, int z)
        {
            Size = new IntVec3(x, 1, z);
        }
    }

    public class Thing
    {
        public ThingDef def;
        public int stackCount = 1;
        public IntVec3 Position;
        public Map Map;
        public bool Destroyed;

        // A thing lies where it is; a dead pawn lies where it died.
        public IntVec3 PositionHeld => Position;
        public Map MapHeld => Map;
        public virtual string LabelShortCap => def.label;

        /// <summary>
        /// This stub only sets a flag, unlike the game, which also takes a spawned thing off its
        /// map.
        /// </summary>
        public void Destroy() => Destroyed = true;

        // Takes count items off the stack as a new thing, or the whole thing when it has no more.
        public Thing SplitOff(int count)
        {
            if (count >= stackCount)
            {
                return this;
            }
            stackCount -= count;
            Thing piece = ThingMaker.MakeThing(def);
            piece.stackCount = count;
            return piece;
        }
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();

        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();
    }

    public class ThingComp
    {
        public ThingWithComps parent;
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def)
        {
            Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            if (thing is ThingWithComps withComps)
            {
                foreach (CompProperties props in def.comps)
                {
                    // Each comp is made here without its CompProperties, unlike the game, which
                    // hands each comp its props when the comp is made.
                    ThingComp comp = (ThingComp)Activator.CreateInstance(props.compClass);
                    comp.parent = withComps;
                    withComps.comps.Add(comp);
                }
            }
            return thing;
        }
    }

    public class RaceProperties
    {
        public BodyDef body;
    }

    public class Pawn : ThingWithComps
    {
        private readonly string name;
        public bool Dead;
        public RaceProperties RaceProps = new RaceProperties { body = BodyDefOf.Human };
        public Pawn_HealthTracker health;

        public Pawn(string name)
        {
            this.name = name;
            health = new Pawn_HealthTracker(this);
        }

        public override string LabelShortCap => name;

        // Plainly, a hit destroys the part it hits; losing the brain kills.
        public void TakeDamage(DamageInfo dinfo)
        {
            bool brain = dinfo.HitPart == health.hediffSet.GetBrain();
            health.AddHediff(HediffDefOf.MissingBodyPart, dinfo.HitPart);
            if (brain)
            {
                Kill(dinfo);
            }
        }

        /// <summary>
        /// This stub only marks the pawn dead, while the game also leaves a corpse.
        /// </summary>
        public void Kill(DamageInfo? dinfo) => Dead = true;
    }

    public struct DamageInfo
    {
        public BodyPartRecord HitPart;

        // The stand-in's damage reads only the part hit.
        public DamageInfo(DamageDef def, float amount, float armorPenetration, float angle, Thing instigator, BodyPartRecord hitPart)
        {
            HitPart = hitPart;
        }
    }

    public class Pawn_HealthTracker
    {
        private readonly Pawn pawn;
        public readonly HediffSet hediffSet;

        public Pawn_HealthTracker(Pawn pawn)
        {
            this.pawn = pawn;
            hediffSet = new HediffSet(pawn);
        }

        public Hediff AddHediff(HediffDef def, BodyPartRecord part = null)
        {
            Hediff hediff = HediffMaker.MakeHediff(def, pawn);
            hediff.Part = part;
            AddHediff(hediff);
            return hediff;
        }

        /// <summary>
        /// This stub simply appends the hediff, unlike the game, where a new hediff can merge into
        /// one of the same def that is already present.
        /// </summary>
        public void AddHediff(Hediff hediff) => hediffSet.hediffs.Add(hediff);

        public void DropBloodFilth() => FilthMaker.TryMakeFilth(pawn.PositionHeld, pawn.MapHeld, ThingDefOf.Filth_Blood);
    }

    public class HediffSet
    {
        private readonly Pawn pawn;
        public readonly List<Hediff> hediffs = new List<Hediff>();

        public HediffSet(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public bool HasHediff(HediffDef def) => hediffs.Any(h => h.def == def);

        public bool HasMissingPartFor(BodyPartRecord part) => hediffs.Any(h => h is Hediff_MissingPart && h.Part == part);

        public bool HasDirectlyAddedPartFor(BodyPartRecord part) => hediffs.Any(h => h is Hediff_AddedPart && h.Part == part);

        public BodyPartRecord GetBrain() => pawn.RaceProps.body.AllParts.FirstOrDefault(p => p.def.defName == "Brain" && !HasMissingPartFor(p));
    }

    public class Hediff
    {
        public HediffDef def;
        public BodyPartRecord Part;
        public float Severity;
    }

    public class Hediff_AddedPart : Hediff
    {
    }

    public class Hediff_MissingPart : Hediff
    {
    }

    public static class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn)
        {
            // The pawn argument is ignored here, unlike the game, which sets the hediff's pawn.
            Hediff hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            return hediff;
        }
    }
}
