/*
 * Replaces the mutator obelisk's effect when a player triggers it: a mutation the pawn can still
 * take is picked at random, applied and reported in a letter, and the obelisk's last effect tick
 * is stamped only on success. Candidate lists are filtered through CanApplyMutation, and
 * TryApplyMutationSafely then adds the chosen hediff, handling attached mutations itself and
 * passing the others to FleshbeastUtility. The public pick and apply methods are shared with the
 * catalyst item and the ritual toil, which use a list without the fleshmass stomach. Triggers not
 * made by the player fall through to the game's own effect.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

namespace MoreTwistedMutations
{
    [HarmonyPatch(typeof(CompObelisk_Mutator), "TriggerInteractionEffect")]
    public static class Patch_CompObelisk_Mutator_TriggerInteractionEffect
    {
        /// <summary>
        /// Harmony prefix: returning true runs the original method and returning false skips it.
        /// Once the trigger is the player's, every path below returns false, so the original effect
        /// does not run then, even when no mutation is applied.
        /// </summary>
        public static bool Prefix(CompObelisk_Mutator __instance, Pawn interactor, bool triggeredByPlayer = false)
        {
            if (!triggeredByPlayer)
            {
                return true;
            }

            HediffDef picked = RandomAvailableMutationDef(interactor);

            if (picked == null)
            {
                Find.LetterStack.ReceiveLetter(
                    "畸变方尖碑：变异失败",
                    interactor.LabelShortCap + " 已经没有可用的血肉变异部位了。",
                    LetterDefOf.NeutralEvent,
                    interactor
                );

                return false;
            }

            if (TryApplyMutationSafely(interactor, picked))
            {
                // Stamped only after a successful mutation, so both failure letters leave the
                // obelisk's last effect tick unchanged.
                SetLastInteractionEffectTick(__instance);

                Find.LetterStack.ReceiveLetter(
                    "畸变方尖碑：血肉变异",
                    interactor.LabelShortCap +
                    " 在畸变方尖碑的影响下发生了新的血肉变异：" +
                    picked.label + "。",
                    LetterDefOf.NeutralEvent,
                    interactor
                );
            }
            else
            {
                Find.LetterStack.ReceiveLetter(
                    "畸变方尖碑：变异失败",
                    interactor.LabelShortCap +
                    " 未能发生新的血肉变异。可能是对应身体部位不存在，或该部位已经被其他植入物占用。",
                    LetterDefOf.NeutralEvent,
                    interactor
                );
            }

            return false;
        }

        private static HediffDef RandomAvailableMutationDef(Pawn pawn)
        {
            // Each call builds a new list, so the removals below change no shared state.
            List<HediffDef> defs = AllMutationDefs();

            // GetNamedSilentFail yields null for a def name that is not loaded, so absent mod defs
            // drop out here before the fit check.
            defs.RemoveAll(x => x == null);
            defs.RemoveAll(x => !CanApplyMutation(pawn, x));

            // Null tells the caller that nothing fits, and the prefix turns it into the failure
            // letter.
            if (defs.Count == 0)
            {
                return null;
            }

            return defs.RandomElement();
        }

        private static List<HediffDef> AllMutationDefs()
        {
            // The full obelisk pool is two built-in mutations plus the named mod defs;
            // RandomAvailableModMutationDef repeats this list without FleshmassStomach, so a new
            // mutation has to be added to both lists.
            return new List<HediffDef>
            {
                HediffDefOf.Tentacle,
                HediffDefOf.FleshmassStomach,

                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_FleshmassMutatedHeart"),
                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_FleshmassMutatedLung"),
                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_FleshmassMutatedLeg"),
                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_FleshmassMutatedSpine"),
                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_BrainstemBoneSpur"),
                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_FleshmassMutatedTongue"),
                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_FleshmassMutatedSkin"),
            };
        }

        /// <summary>
        /// 给新的“血肉升格”仪式使用。
        /// 排除原版血肉胃。
        /// </summary>
        public static HediffDef RandomAvailableModMutationDef(Pawn pawn)
        {
            // Filtered the same way as RandomAvailableMutationDef; a null result is reported by
            // the callers as having no mutation left.
            List<HediffDef> defs = new List<HediffDef>
            {
                HediffDefOf.Tentacle,
                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_FleshmassMutatedHeart"),
                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_FleshmassMutatedLung"),
                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_FleshmassMutatedLeg"),
                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_FleshmassMutatedSpine"),
                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_BrainstemBoneSpur"),
                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_FleshmassMutatedTongue"),
                DefDatabase<HediffDef>.GetNamedSilentFail("MTM_FleshmassMutatedSkin"),
            };

            defs.RemoveAll(x => x == null);
            defs.RemoveAll(x => !CanApplyMutation(pawn, x));

            if (defs.Count == 0)
            {
                return null;
            }

            return defs.RandomElement();
        }

        /// <summary>
        /// Fit depends on the mutation kind. Attached mutations fit when the pawn lacks that hediff
        /// and its body has any part of the install part def. Others fit when some matching part is
        /// missing or has no directly added part: with one bionic leg and one natural leg the
        /// natural leg qualifies, while two bionic legs give false.
        /// </summary>
        public static bool CanApplyMutation(Pawn pawn, HediffDef mutation)
        {
            if (pawn == null || mutation == null || mutation.defaultInstallPart == null)
            {
                return false;
            }

            if (IsAttachedMutation(mutation))
            {
                if (pawn.health.hediffSet.HasHediff(mutation))
                {
                    return false;
                }

                BodyPartRecord part = pawn
                    .RaceProps.body.GetPartsWithDef(mutation.defaultInstallPart)
                    .FirstOrDefault();

                return part != null;
            }

            List<BodyPartRecord> parts = pawn
                .RaceProps.body.GetPartsWithDef(mutation.defaultInstallPart)
                .ToList();

            // A body with no part of the install part def can never take this mutation.
            if (parts.Count == 0)
            {
                return false;
            }

            foreach (BodyPartRecord part in parts)
            {
                bool missing = pawn.health.hediffSet.HasMissingPartFor(part);
                bool hasAdded = pawn.health.hediffSet.HasDirectlyAddedPartFor(part);

                // A missing part also counts, so a pawn who lost the part can still receive the
                // mutation there.
                if (missing || !hasAdded)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when a hediff was added. Callers pick the def through CanApplyMutation
        /// first; the attached branch here re-checks only for a duplicate hediff.
        /// </summary>
        public static bool TryApplyMutationSafely(Pawn pawn, HediffDef mutation)
        {
            if (pawn == null || mutation == null || mutation.defaultInstallPart == null)
            {
                return false;
            }

            // Only the attached branch uses this first matching part, but the null check below
            // guards both branches.
            BodyPartRecord part = pawn
                .RaceProps.body.GetPartsWithDef(mutation.defaultInstallPart)
                .FirstOrDefault();

            if (part == null)
            {
                return false;
            }

            if (IsAttachedMutation(mutation))
            {
                if (pawn.health.hediffSet.HasHediff(mutation))
                {
                    return false;
                }

                // 皮肤和脊刺这类 Attached 变异保留原版流程：
                // 它们会加到已有的身体部位上，而不是直接把肢体/内脏替换成变异部位。
                pawn.health.AddHediff(mutation, part);
                AddMutationSideEffects(pawn);
                return true;
            }

            // 心脏、肺、腿等变异走原版 FleshbeastUtility.TryGiveMutation。
            return FleshbeastUtility.TryGiveMutation(pawn, mutation);
        }

        /// <summary>
        /// Adds BloodLoss at severity 0.2, drops blood filth three times and makes a small meat
        /// splatter at the pawn's held position; only the attached branch calls this.
        /// </summary>
        private static void AddMutationSideEffects(Pawn pawn)
        {
            Hediff bloodloss = HediffMaker.MakeHediff(HediffDefOf.BloodLoss, pawn);
            bloodloss.Severity = 0.2f;
            pawn.health.AddHediff(bloodloss);

            for (int i = 0; i < 3; i++)
            {
                pawn.health.DropBloodFilth();
            }

            FleshbeastUtility.MeatSplatter(3, pawn.PositionHeld, pawn.MapHeld, FleshbeastUtility.MeatExplosionSize.Small);
        }

        /// <summary>
        /// Matches by defName, so renaming one of these defs moves it onto the FleshbeastUtility
        /// path.
        /// </summary>
        private static bool IsAttachedMutation(HediffDef mutation)
        {
            return mutation.defName == "MTM_FleshmassMutatedSkin"
                || mutation.defName == "MTM_BrainstemBoneSpur"
                || mutation.defName == "MTM_FleshmassMutatedTongue";
        }

        private static void SetLastInteractionEffectTick(CompObelisk_Mutator instance)
        {
            // Writes the current game tick into the field on the base CompObelisk by reflection
            // through AccessTools, which also finds non-public fields.
            AccessTools.Field(typeof(CompObelisk), "lastInteractionEffectTick")
                .SetValue(instance, Find.TickManager.TicksGame);
        }
    }
}
