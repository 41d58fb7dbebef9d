/*
 * Stands in for the game: the item use comp, the mutator obelisk, fleshbeast mutations and meat,
 * filth, and the psychic ritual types that the mod's ritual builds on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using Verse.AI.Group;

namespace RimWorld
{
    public class CompUseEffect : ThingComp
    {
        public virtual void DoEffect(Pawn usedBy)
        {
        }
    }

    public abstract class CompObelisk : ThingComp
    {
        protected int lastInteractionEffectTick;
    }

    public class CompObelisk_Mutator : CompObelisk
    {
        // The game's own effect, plainly: the tick stamped and a message.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TriggerInteractionEffect(Pawn interactor, bool triggeredByPlayer = false)
        {
            lastInteractionEffectTick = Find.TickManager.TicksGame;
            Messages.Message("The mutator obelisk's own effect reaches " + interactor.LabelShortCap + ".", interactor, MessageTypeDefOf.NeutralEvent, true);
        }
    }

    public static class FleshbeastUtility
    {
        public enum MeatExplosionSize
        {
            Small
        }

        // Puts the mutation in place of the first part of its def that is missing or not added.
        public static bool TryGiveMutation(Pawn pawn, HediffDef mutation)
        {
            HediffSet set = pawn.health.hediffSet;
            BodyPartRecord part = pawn.RaceProps.body.GetPartsWithDef(mutation.defaultInstallPart)
                .FirstOrDefault(p => set.HasMissingPartFor(p) || !set.HasDirectlyAddedPartFor(p));
            if (part == null)
            {
                return false;
            }
            set.hediffs.RemoveAll(h => h.Part == part);
            pawn.health.AddHediff(mutation, part);
            return true;
        }

        public static void MeatSplatter(int count, IntVec3 center, Map map, MeatExplosionSize size)
        {
            map?.things.Add(new Thing { def = ThingDefOf.Meat_Twisted, stackCount = count, Position = center, Map = map });
        }
    }

    public static class FilthMaker
    {
        public static bool TryMakeFilth(IntVec3 c, Map map, ThingDef filthDef)
        {
            if (map == null || !c.InBounds(map))
            {
                return false;
            }
            map.things.Add(new Thing { def = filthDef, Position = c, Map = map });
            return true;
        }
    }

    public class PsychicRitualRoleDef : Def
    {
    }

    public class PsychicRitualDef : Def
    {
        // The game's gathering and invoking toils are not rebuilt: the stand-in has none.
        public virtual List<PsychicRitualToil> CreateToils(PsychicRitual psychicRitual, PsychicRitualGraph parent)
        {
            return new List<PsychicRitualToil>();
        }
    }

    public class PsychicRitualDef_InvocationCircle : PsychicRitualDef
    {
        public PsychicRitualRoleDef invokerRole;
        public PsychicRitualRoleDef targetRole;

        public PsychicRitualRoleDef InvokerRole => invokerRole;
        public PsychicRitualRoleDef TargetRole => targetRole;
    }

    // The game's target cleanup is not rebuilt: here it does nothing when started.
    public class PsychicRitualToil_TargetCleanup : PsychicRitualToil
    {
        public PsychicRitualToil_TargetCleanup(PsychicRitualRoleDef invokerRole, PsychicRitualRoleDef targetRole)
        {
        }
    }
}

namespace Verse.AI.Group
{
    public class PsychicRitualRoleAssignments
    {
        private readonly Dictionary<PsychicRitualRoleDef, Pawn> pawns = new Dictionary<PsychicRitualRoleDef, Pawn>();

        public void TryAssign(Pawn pawn, PsychicRitualRoleDef role) => pawns[role] = pawn;

        public Pawn FirstAssignedPawn(PsychicRitualRoleDef role)
        {
            pawns.TryGetValue(role, out Pawn pawn);
            return pawn;
        }
    }

    public class PsychicRitual
    {
        public readonly PsychicRitualRoleAssignments assignments = new PsychicRitualRoleAssignments();
    }

    public class PsychicRitualGraph
    {
    }

    public class PsychicRitualToil
    {
        public virtual void Start(PsychicRitual psychicRitual, PsychicRitualGraph parent)
        {
        }
    }
}
