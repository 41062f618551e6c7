/*
 * An empty base for document migrations, with one virtual method per step. Each step takes the
 * Document and does nothing unless a subclass overrides it. The step names run from a source to a
 * target version: first in three-part form up to 1_3_1, then as plain integers from 1 to 27. A
 * subclass overrides only the steps it needs. The Wrapper setter and Commit are also no-ops here,
 * so they act only in subclasses that override them.
 */
using SpaceClaim.Api.V251;

namespace SelsaTo
{
    /// <summary>
    /// The class is abstract but has no abstract members. A subclass compiles with no overrides,
    /// and every step it leaves alone stays a no-op.
    /// </summary>
    public abstract class Updater
    {
        /// <summary>
        /// Write-only, with no getter, and this base discards the value. A subclass that needs the
        /// wrapper must override the setter and keep the value itself.
        /// </summary>
        public virtual CustomWrapper Wrapper
        {
            set {}
        }

        /// <summary>
        /// A no-op here; any work it stands for has to come from an override.
        /// </summary>
        public virtual void Commit()
        {}

        public virtual void UpdateFrom_1_1_0_to_1_1_1(Document document) { }

        public virtual void UpdateFrom_1_1_1_to_1_1_2(Document document) { }

        public virtual void UpdateFrom_1_1_2_to_1_1_3(Document document) { }

        public virtual void UpdateFrom_1_1_3_to_1_1_4(Document document) { }

        public virtual void UpdateFrom_1_1_4_to_1_1_5(Document document) { }

        public virtual void UpdateFrom_1_1_5_to_1_1_6(Document document) { }

        public virtual void UpdateFrom_1_1_6_to_1_1_7(Document document) { }

        public virtual void UpdateFrom_1_1_7_to_1_1_8(Document document) { }

        public virtual void UpdateFrom_1_1_8_to_1_1_9(Document document) { }

        public virtual void UpdateFrom_1_1_9_to_1_1_10(Document document) { }

        public virtual void UpdateFrom_1_1_10_to_1_1_11(Document document) { }

        public virtual void UpdateFrom_1_1_11_to_1_1_12(Document document) { }

        public virtual void UpdateFrom_1_1_12_to_1_1_13(Document document) { }

        public virtual void UpdateFrom_1_1_13_to_1_1_14(Document document) { }

        public virtual void UpdateFrom_1_1_14_to_1_1_15(Document document) { }
        
        public virtual void UpdateFrom_1_1_15_to_1_1_16(Document document) { }

        public virtual void UpdateFrom_1_1_16_to_1_1_17(Document document) { }

        public virtual void UpdateFrom_1_1_17_to_1_1_18(Document document) { }

        /// <summary>
        /// Goes from 1_1_18 straight to 1_2_0. This is where the minor part of the three-part
        /// numbering advances.
        /// </summary>
        public virtual void UpdateFrom_1_1_18_to_1_2_0(Document document) { }

        public virtual void UpdateFrom_1_2_0_to_1_2_1(Document document) { }

        public virtual void UpdateFrom_1_2_1_to_1_2_2(Document document) { }

        public virtual void UpdateFrom_1_2_2_to_1_2_3(Document document) { }

        public virtual void UpdateFrom_1_2_3_to_1_2_4(Document document) { }

        public virtual void UpdateFrom_1_2_4_to_1_2_5(Document document) { }

        public virtual void UpdateFrom_1_2_5_to_1_2_6(Document document) { }

        public virtual void UpdateFrom_1_2_6_to_1_2_7(Document document) { }

        public virtual void UpdateFrom_1_2_7_to_1_2_8(Document document) { }

        public virtual void UpdateFrom_1_2_8_to_1_2_9(Document document) { }

        public virtual void UpdateFrom_1_2_9_to_1_3_0(Document document) { }

        public virtual void UpdateFrom_1_3_0_to_1_3_1(Document document) { }

        /// <summary>
        /// Links the three-part names to the integer numbering. Its target is 1, and the steps
        /// after it count up from 1.
        /// </summary>
        public virtual void UpdateFrom_1_3_1_to_1(Document document) { }

        public virtual void UpdateFrom_1_to_2(Document document) { }

        public virtual void UpdateFrom_2_to_3(Document document) { }

        public virtual void UpdateFrom_3_to_4(Document document) { }

        public virtual void UpdateFrom_4_to_5(Document document) { }

        public virtual void UpdateFrom_5_to_6(Document document) { }

        public virtual void UpdateFrom_6_to_7(Document document) { }

        public virtual void UpdateFrom_7_to_8(Document document) { }

        public virtual void UpdateFrom_8_to_9(Document document) { }

        public virtual void UpdateFrom_9_to_10(Document document) { }

        public virtual void UpdateFrom_10_to_11(Document document) { }

        public virtual void UpdateFrom_11_to_12(Document document) { }

        public virtual void UpdateFrom_12_to_13(Document document) { }

        public virtual void UpdateFrom_13_to_14(Document document) { }

        public virtual void UpdateFrom_14_to_15(Document document) { }

        public virtual void UpdateFrom_15_to_16(Document document) { }

        /// <summary>
        /// Covers 16 to 19 in one step. No method targets 17 or 18, so any migration between 16 and
        /// 19 belongs in this one.
        /// </summary>
        public virtual void UpdateFrom_16_to_19(Document document) { }

        public virtual void UpdateFrom_19_to_20(Document document) { }

        public virtual void UpdateFrom_20_to_21(Document document) { }

        public virtual void UpdateFrom_21_to_22(Document document) { }

        public virtual void UpdateFrom_22_to_23(Document document) { }

        public virtual void UpdateFrom_23_to_24(Document document) { }

        public virtual void UpdateFrom_24_to_25(Document document) { }

        public virtual void UpdateFrom_25_to_26(Document document) { }

        /// <summary>
        /// This is the last step declared. A later version would need a new virtual method here
        /// before a subclass could override it.
        /// </summary>
        public virtual void UpdateFrom_26_to_27(Document document) { }
    }
}
