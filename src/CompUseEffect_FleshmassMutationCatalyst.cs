/*
 * Consumes one catalyst to give its user a random mod mutation, picked and applied through the
 * obelisk patch's shared helpers, which leave out the fleshmass stomach. When no mutation fits or
 * applying fails, only a message appears and the item is kept.
 */
using RimWorld;
using Verse;

namespace MoreTwistedMutations
{
    public class CompUseEffect_FleshmassMutationCatalyst : CompUseEffect
    {
        public override void DoEffect(Pawn usedBy)
        {
            // The base effect runs before the mutation check, so it happens even when nothing
            // fits.
            base.DoEffect(usedBy);

            HediffDef picked = Patch_CompObelisk_Mutator_TriggerInteractionEffect.RandomAvailableModMutationDef(usedBy);

            if (picked == null)
            {
                Messages.Message(
                    usedBy.LabelShortCap + " 已经没有可用的新血肉变异了。",
                    usedBy,
                    MessageTypeDefOf.NeutralEvent,
                    true
                );
                return;
            }

            if (Patch_CompObelisk_Mutator_TriggerInteractionEffect.TryApplyMutationSafely(usedBy, picked))
            {
                Messages.Message(
                    usedBy.LabelShortCap + " 的身体在血肉变异催化剂的影响下发生了变化：" + picked.label + "。",
                    usedBy,
                    MessageTypeDefOf.PositiveEvent,
                    true
                );

                // 使用成功后消耗 1 个。
                parent.SplitOff(1).Destroy();
            }
            else
            {
                Messages.Message(
                    usedBy.LabelShortCap + " 未能发生血肉变异。",
                    usedBy,
                    MessageTypeDefOf.NeutralEvent,
                    true
                );
            }
        }
    }
}
