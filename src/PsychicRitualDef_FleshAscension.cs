/*
 * Extends the invocation circle ritual by appending two toils after the base toils: first one that
 * mutates the invoker and kills the target, then the standard target cleanup, so cleanup runs
 * after the target has died.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI.Group;

namespace MoreTwistedMutations
{
    public class PsychicRitualDef_FleshAscension : PsychicRitualDef_InvocationCircle
    {
        public override List<PsychicRitualToil> CreateToils(PsychicRitual psychicRitual, PsychicRitualGraph parent)
        {
            List<PsychicRitualToil> toils = base.CreateToils(psychicRitual, parent);

            // 补一个自定义 toil：投射者获得新的血肉变异，目标被大脑伤害/仪式效果处死。
            toils.Add(new PsychicRitualToil_FleshAscension(InvokerRole, TargetRole));

            // 原版目标清理。
            toils.Add(new PsychicRitualToil_TargetCleanup(InvokerRole, TargetRole));

            return toils;
        }
    }
}
