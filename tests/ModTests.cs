/*
 * Tests of the mod's jobs, started from its folder through the stand-in for the game as the host
 * does; then the mutation rules the jobs rest on.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI.Group;
using Xunit;
using static MoreTwistedMutations.Patch_CompObelisk_Mutator_TriggerInteractionEffect;

namespace MoreTwistedMutations.Tests
{
    public class ModTests
    {
        /// <summary>
        /// This hediff def is outside the database, is of class Hediff_AddedPart and has no install
        /// part. It is used to fill a part so that HasDirectlyAddedPartFor reports the part as
        /// taken.
        /// </summary>
        private static readonly HediffDef Bionic = new HediffDef { hediffClass = typeof(Hediff_AddedPart) };

        /// <summary>
        /// The mod is loaded once for the whole class. DefDatabase, the letters, the messages and
        /// the clock are static and outlive each test, so tests compare with counts taken first or
        /// read only the last entry.
        /// </summary>
        static ModTests()
        {
            ModHost.Start(Path.Combine(AppContext.BaseDirectory, "../../../.."), typeof(MoreTwistedMutationsStartup).Assembly);
        }

        public ModTests()
        {
            // xUnit makes a new instance for each test, so every test starts from the same random
            // sequence.
            Rand.Seed = 1;
        }

        private static HediffDef Named(string defName) => DefDatabase<HediffDef>.GetNamedSilentFail(defName);

        private static Pawn Colonist() => new Pawn("Colonist") { Position = new IntVec3(10, 0, 10), Map = new Map(20, 20) };

        // No mutation fits a body without parts.
        private static Pawn Exhausted()
        {
            Pawn pawn = Colonist();
            // With an empty BodyDef, GetPartsWithDef finds no part for any def, so the stub's
            // TryGiveMutation returns false.
            pawn.RaceProps = new RaceProperties { body = new BodyDef() };
            return pawn;
        }

        /// <summary>
        /// This fails unless exactly one hediff other than blood loss is present. It returns that
        /// hediff's label, which the letters and messages are expected to end with.
        /// </summary>
        private static string Mutation(Pawn pawn) => Assert.Single(pawn.health.hediffSet.hediffs, h => h.def != HediffDefOf.BloodLoss).def.label;

        private static object LastEffectTick(CompObelisk obelisk) => AccessTools.Field(typeof(CompObelisk), "lastInteractionEffectTick").GetValue(obelisk);

        private static ThingWithComps Catalysts()
        {
            Thing catalyst = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamedSilentFail("MTM_FleshmassMutationCatalyst"));
            // Two are put in the stack, so a count of 1 afterwards tells a use from none.
            catalyst.stackCount = 2;
            return (ThingWithComps)catalyst;
        }

        private static void RunRitual(Pawn invoker, Pawn target)
        {
            var def = (PsychicRitualDef_InvocationCircle)DefDatabase<PsychicRitualDef>.GetNamedSilentFail("MTM_FleshAscension");
            PsychicRitual ritual = new PsychicRitual();
            ritual.assignments.TryAssign(invoker, def.InvokerRole);
            ritual.assignments.TryAssign(target, def.TargetRole);
            def.CreateToils(ritual, new PsychicRitualGraph()).ForEach(toil => toil.Start(ritual, null));
        }

        [Fact]
        public void StartPatchesTheObeliskUnderTheModsId()
        {
            Patches patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(CompObelisk_Mutator), "TriggerInteractionEffect"));
            Assert.Contains("vallalio.moretwistedmutations", patches.Owners);
        }

        [Fact]
        public void ObeliskTriggeredByThePlayerMutatesAndStampsTheTick()
        {
            Pawn pawn = Colonist();
            CompObelisk_Mutator obelisk = new CompObelisk_Mutator();
            int messages = Messages.log.Count;
            Find.TickManager.TicksGame = 500;

            obelisk.TriggerInteractionEffect(pawn, true);

            // Letters are kept as "label: text", so the part before the first colon is the label.
            Assert.Equal("畸变方尖碑：血肉变异", Find.LetterStack.letters.Last().Split(':')[0]);
            Assert.EndsWith(Mutation(pawn) + "。", Find.LetterStack.letters.Last());
            Assert.Equal(500, LastEffectTick(obelisk));
            // The stub's own effect posts a message, so an unchanged count shows that the game's
            // effect did not run on a player trigger.
            Assert.Equal(messages, Messages.log.Count);
        }

        [Fact]
        public void ObeliskFailsWhenNothingFitsAndLeavesOtherTriggersToTheGame()
        {
            Pawn pawn = Exhausted();
            CompObelisk_Mutator obelisk = new CompObelisk_Mutator();
            Find.TickManager.TicksGame = 700;

            obelisk.TriggerInteractionEffect(pawn, true);
            Assert.EndsWith("没有可用的血肉变异部位了。", Find.LetterStack.letters.Last());
            // The failed player trigger leaves the field at its default of 0. The non-player call
            // below reaches the game's effect, which stamps 700 and sends no letter.
            Assert.Equal(0, LastEffectTick(obelisk));

            int letters = Find.LetterStack.letters.Count;
            obelisk.TriggerInteractionEffect(pawn, false);
            Assert.Equal(letters, Find.LetterStack.letters.Count);
            Assert.Equal(700, LastEffectTick(obelisk));
        }

        [Fact]
        public void CatalystMutatesItsUserAndUsesUpOne()
        {
            Pawn pawn = Colonist();
            ThingWithComps catalyst = Catalysts();

            catalyst.GetComp<CompUseEffect>().DoEffect(pawn);

            Assert.StartsWith("PositiveEvent", Messages.log.Last());
            Assert.EndsWith(Mutation(pawn) + "。", Messages.log.Last());
            Assert.Equal(1, catalyst.stackCount);
        }

        [Fact]
        public void CatalystKeepsItsStackWhenNothingFits()
        {
            ThingWithComps catalyst = Catalysts();

            catalyst.GetComp<CompUseEffect>().DoEffect(Exhausted());

            // A failure is expected as a NeutralEvent message, while the success above is a
            // PositiveEvent.
            Assert.StartsWith("NeutralEvent", Messages.log.Last());
            Assert.Equal(2, catalyst.stackCount);
        }

        [Fact]
        public void RitualMutatesTheInvokerAndKillsTheTargetInAMess()
        {
            Pawn invoker = Colonist();
            Pawn target = Colonist();
            // A wall at x = 8 hides the cells west of it from the body at x = 10.
            target.Map.walls.UnionWith(Enumerable.Range(0, 20).Select(z => new IntVec3(8, 0, z)));

            RunRitual(invoker, target);

            Assert.Contains("获得了新的血肉变异：" + Mutation(invoker), Find.LetterStack.letters.Last());
            Assert.True(target.Dead);
            // In the stub, a hit on the brain adds a MissingBodyPart there and kills the pawn.
            // GetBrain skips missing brains, so it gives null.
            Assert.Null(target.health.hediffSet.GetBrain());
            Thing[] filth = target.Map.things.Where(t => t.def == ThingDefOf.Filth_Blood || t.def == ThingDefOf.Filth_TwistedFlesh).ToArray();
            Assert.InRange(filth.Length, 1, 20);
            // A range of x = 10 plus or minus 3 spans 7 to 13. Column 7 lies behind the wall at 8
            // and drops out, while 8 itself stays in sight because LineOfSight checks only the
            // cells between the two ends.
            Assert.All(filth, f => Assert.InRange(f.Position.x, 8, 13));
            Assert.Contains(target.Map.things, t => t.def == ThingDefOf.Meat_Twisted);
        }

        [Fact]
        public void RitualWithARoleUnassignedDoesNothing()
        {
            Pawn target = Colonist();
            int letters = Find.LetterStack.letters.Count;

            // Passing null makes FirstAssignedPawn give null for the invoker role, and the test
            // expects no death, nothing on the map and no letter.
            RunRitual(null, target);

            Assert.False(target.Dead);
            Assert.Empty(target.Map.things);
            Assert.Equal(letters, Find.LetterStack.letters.Count);
        }

        [Fact]
        public void CanApplyMutationFollowsTheKindOfMutation()
        {
            Pawn pawn = Colonist();
            HediffDef skin = Named("MTM_FleshmassMutatedSkin");
            HediffDef leg = Named("MTM_FleshmassMutatedLeg");
            BodyPartRecord[] legs = pawn.RaceProps.body.GetPartsWithDef(leg.defaultInstallPart).ToArray();

            pawn.health.AddHediff(skin);
            Assert.False(CanApplyMutation(pawn, skin));

            // With both legs holding an added part, no leg is left for the leg mutation.
            pawn.health.AddHediff(Bionic, legs[0]);
            pawn.health.AddHediff(Bionic, legs[1]);
            Assert.False(CanApplyMutation(pawn, leg));

            // Swapping leg 0's added part for a missing part frees that leg again, since a missing
            // part counts as open.
            pawn.health.hediffSet.hediffs.RemoveAll(h => h.Part == legs[0]);
            pawn.health.AddHediff(HediffDefOf.MissingBodyPart, legs[0]);
            Assert.True(CanApplyMutation(pawn, leg));
        }

        [Fact]
        public void AttachedMutationComesWithBloodLossAndFilth()
        {
            Pawn pawn = Colonist();

            Assert.True(TryApplyMutationSafely(pawn, Named("MTM_BrainstemBoneSpur")));

            // The bone spur is expected to cost 0.2 blood loss and to drop three blood filth on
            // the map.
            Assert.Equal(0.2f, pawn.health.hediffSet.hediffs.Single(h => h.def == HediffDefOf.BloodLoss).Severity);
            Assert.Equal(3, pawn.Map.things.Count(t => t.def == ThingDefOf.Filth_Blood));
        }
    }
}
