namespace ZALRIVO.PG5.Fupla.Model.Core
{
    /// <summary>
    /// This class is used to set specific states used in the deep-copy process.
    /// </summary>
    public class DeepCopyContext
    {
        /// <summary>
        /// Strategy selecting how macro ids are handled in the copy.
        /// </summary>
        public MacroIdAllocationStrategy MacroIdAllocation { get; private set; }
        public bool CopyChildPages { get; private set; }
        /// <summary>
        /// Allocator of the copy's target, used to obtain macro ids there.
        /// </summary>
        public IMacroIdAllocator TargetMacroIdHandler { get; private set; }

        /// <summary>
        /// Constructor of the deep-copy context that handles every children pages.
        /// </summary>
        public DeepCopyContext( MacroIdAllocationStrategy macroIdAllocation, IMacroIdAllocator targetMacroIdHandler )
            : this( macroIdAllocation, true, targetMacroIdHandler )
        {
        }

        /// <summary>
        /// Constructor of the deep-copy context.
        /// </summary>
        public DeepCopyContext( MacroIdAllocationStrategy macroIdAllocation, bool copyChildPages, IMacroIdAllocator targetMacroIdHandler )
        {
            this.MacroIdAllocation = macroIdAllocation;
            this.CopyChildPages = copyChildPages;
            this.TargetMacroIdHandler = targetMacroIdHandler;
        }
    }
}
