/*
 * Runs the flesh ascension outcome: when the ritual starts this toil, the invoker gets a random
 * mod mutation through the obelisk patch helpers, the target is killed by brain damage, blood and
 * flesh are scattered where the target lies, and one letter reports the result. The target dies
 * whether or not a mutation was gained. Both role defs come from the ritual def when it builds its
 * toils.
 */
using RimWorld;
using Verse;
using Verse.AI.Group;

namespace MoreTwistedMutations
{
    /// <summary>
    /// 定义仪式执行时真正发生的逻辑。
    /// </summary>
    public class PsychicRitualToil_FleshAscension : PsychicRitualToil
    {
        private PsychicRitualRoleDef invokerRole;
        private PsychicRitualRoleDef targetRole;

        protected PsychicRitualToil_FleshAscension()
        {
        }

        public PsychicRitualToil_FleshAscension(
            PsychicRitualRoleDef invokerRole,
            PsychicRitualRoleDef targetRole)
        {
            this.invokerRole = invokerRole;
            this.targetRole = targetRole;
        }

        public override void Start(PsychicRitual psychicRitual, PsychicRitualGraph parent)
        {
            Pawn invoker = psychicRitual.assignments.FirstAssignedPawn(invokerRole);
            Pawn target = psychicRitual.assignments.FirstAssignedPawn(targetRole);

            // Both roles must be filled; otherwise nothing happens at all, not even the letter.
            if (invoker == null || target == null)
            {
                return;
            }

            HediffDef gainedMutation =
                Patch_CompObelisk_Mutator_TriggerInteractionEffect.RandomAvailableModMutationDef(invoker);

            bool gainedSomething = false;

            if (gainedMutation != null)
            {
                gainedSomething =
                    Patch_CompObelisk_Mutator_TriggerInteractionEffect.TryApplyMutationSafely(
                        invoker,
                        gainedMutation
                    );
            }

            // The mess is made after the kill and reads PositionHeld and MapHeld, which give the
            // holder's location once the dead pawn sits inside its corpse.
            KillTargetByBrainDamage(target, invoker);
            MakeBloodAndFleshMess(target);

            // A mutation that was found but failed to apply also gets the no-mutation text;
            // gainedMutation.label is read only when gainedSomething is true, which implies it is
            // non-null.
            string resultText = gainedSomething
                ? invoker.LabelShortCap + " 获得了新的血肉变异：" + gainedMutation.label + "。"
                : invoker.LabelShortCap + " 已经没有可用的新血肉变异了。";

            Find.LetterStack.ReceiveLetter(
                "血肉升格完成",
                invoker.LabelShortCap +
                " 完成了血肉升格仪式。\n\n" +
                resultText +
                "\n\n" +
                target.LabelShortCap +
                " 的大脑在仪式中被不可名状的血肉力量摧毁。",
                LetterDefOf.NeutralEvent,
                invoker
            );
        }

        /// <summary>
        /// Hits the brain with a cut of 9999 damage and 999 armor penetration, credited to the
        /// invoker; if the pawn has no brain or survives the hit, Kill is called directly.
        /// </summary>
        private static void KillTargetByBrainDamage(Pawn target, Pawn invoker)
        {
            if (target == null || target.Dead)
            {
                return;
            }

            BodyPartRecord brain = target.health.hediffSet.GetBrain();

            if (brain != null)
            {
                DamageInfo dinfo = new DamageInfo(
                    DamageDefOf.Cut,
                    9999f,
                    999f,
                    -1f,
                    invoker,
                    brain
                );

                target.TakeDamage(dinfo);
            }

            if (!target.Dead && !target.Destroyed)
            {
                target.Kill(null);
            }
        }

        private static void MakeBloodAndFleshMess(Pawn target)
        {
            if (target == null || target.MapHeld == null)
            {
                return;
            }

            IntVec3 pos = target.PositionHeld;
            Map map = target.MapHeld;

            FleshbeastUtility.MeatSplatter(12, pos, map, FleshbeastUtility.MeatExplosionSize.Small);

            // CenteredOn with radius 3 gives a 7 by 7 square; at pos (10,10) it spans cells 7 to
            // 13 on both axes before it is clipped to the map.
            CellRect rect = CellRect.CenteredOn(pos, 3).ClipInsideMap(map);

            // Twenty random picks, which can repeat; a cell with no line of sight to the center
            // gets no filth, and each kept cell gets blood or twisted flesh at even odds.
            for (int i = 0; i < 20; i++)
            {
                IntVec3 c = rect.RandomCell;

                if (c.InBounds(map) && GenSight.LineOfSight(c, pos, map))
                {
                    FilthMaker.TryMakeFilth(
                        c,
                        map,
                        Rand.Bool ? ThingDefOf.Filth_Blood : ThingDefOf.Filth_TwistedFlesh
                    );
                }
            }
        }
    }
}
