/*
 * Does the host's part: starts the mod through the stand-in for the game, then plays each job on
 * a colonist and prints what the mod sends.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using MoreTwistedMutations;
using RimWorld;
using Verse;
using Verse.AI.Group;

// Start reads the mod's About.xml and Defs from four folders above the build output and runs its
// startup classes. It has to come first, because every def looked up by name below is null until
// then.
ModHost.Start(Path.Combine(AppContext.BaseDirectory, "../../../.."), typeof(MoreTwistedMutationsStartup).Assembly);
Pawn colonist = new Pawn("Mira") { Position = new IntVec3(10, 0, 10), Map = new Map(20, 20) };
// The clock is set to a nonzero value, so a stamped tick can be told apart from the field's
// default of 0.
Find.TickManager.TicksGame = 60000;

Console.WriteLine("\n== The mutator obelisk, triggered by the player, then not");
CompObelisk_Mutator obelisk = new CompObelisk_Mutator();
obelisk.TriggerInteractionEffect(colonist, true);
// The field is protected, so it is read through Harmony's reflection helper.
Console.WriteLine("Last effect tick: " + AccessTools.Field(typeof(CompObelisk), "lastInteractionEffectTick").GetValue(obelisk));
obelisk.TriggerInteractionEffect(colonist, false);

Console.WriteLine("\n== The catalyst, used from a stack of two");
// The catalyst's def and its use comp both come from the mod's XML. With two in the stack, the
// printed count shows whether one was used.
Thing catalyst = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamedSilentFail("MTM_FleshmassMutationCatalyst"));
catalyst.stackCount = 2;
((ThingWithComps)catalyst).GetComp<CompUseEffect>().DoEffect(colonist);
Console.WriteLine("Catalysts left: " + catalyst.stackCount);

Console.WriteLine("\n== The flesh ascension ritual");
var ritualDef = (PsychicRitualDef_InvocationCircle)DefDatabase<PsychicRitualDef>.GetNamedSilentFail("MTM_FleshAscension");
Pawn target = new Pawn("Prisoner") { Position = new IntVec3(5, 0, 5), Map = new Map(20, 20) };
PsychicRitual ritual = new PsychicRitual();
ritual.assignments.TryAssign(colonist, ritualDef.InvokerRole);
ritual.assignments.TryAssign(target, ritualDef.TargetRole);
ritualDef.CreateToils(ritual, new PsychicRitualGraph()).ForEach(toil => toil.Start(ritual, null));
Console.WriteLine("Prisoner dead: " + target.Dead + "; filth: " + target.Map.things.Count(t => t.def.defName.StartsWith("Filth")));
Console.WriteLine("Mira's hediffs: " + string.Join(", ", colonist.health.hediffSet.hediffs.Select(h => h.def.label)));
