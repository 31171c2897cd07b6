using System.Collections.Generic;

namespace ZALRIVO.PG5.Fupla.Model.Core.IdAllocators
{
    /// <summary>
    /// Issues increasing macro ids and remembers released ids per macro type so they can be reused
    /// by the same type.
    /// </summary>
    internal class MacroIdAllocator : IMacroIdAllocator
    {
        #region IMacroIdAllocator Interface implementation

        /// <summary>
        /// Gets <see cref="MacroId"/> based on provided <paramref name="macroIdValue"/>.
        /// </summary>
        /// <param name="macroIdValue">The <see cref="MacroId"/> value.</param>
        /// <returns>The <see cref="MacroId"/> object created.</returns>
        public MacroId GetMacroId( int macroIdValue )
        {
            MacroId id;

            lock ( instanceLock ) {
                id = new MacroId( macroIdValue );
                // Keeps nextId above any explicitly requested value, e.g. requesting 7 while
                // nextId is 3 makes nextId 8.
                if ( macroIdValue >= nextId ) {
                    nextId = macroIdValue + 1;
                }
            }

            return id;
        }

        /// <summary>
        /// Creates a new <see cref="MacroId"/> based on context's <see cref="nextId"/>.
        /// </summary>
        /// <returns>The <see cref="MacroId"/> object created.</returns>
        public MacroId CreateMacroId()
        {
            MacroId id;

            lock ( instanceLock ) {
                id = new MacroId( nextId );
                nextId++;
            }

            return id;
        }

        /// <summary>
        /// Gets or Creates a <see cref="MacroId"/> on provided <paramref name="macroIdValue"/> depending if the identifier have been registered as reusable on destruction of a <see cref="MacroId"/> object of the same type.
        /// </summary>
        /// <param name="macroIdValue">The <see cref="MacroId"/> value.</param>
        /// <param name="macroTypeName">The <see cref="MacroId"/> name to verify if it have be deleted recently.</param>
        /// <returns>The <see cref="MacroId"/> object created if not reusable.</returns>
        public MacroId GetOrCreateMacroId( int macroIdValue, string macroTypeName )
        {
            // This method and UpdateReference read and change reusableMacroIds without taking
            // instanceLock.
            MacroId id = new MacroId( macroIdValue );
            string macroType;

            // Search the candidate <see cref="MacroId"/> in the reusable dictionary
            if ( reusableMacroIds.TryGetValue( id, out macroType ) ) {

                // If it shares the same macro type name, it allows reusability!
                if ( macroType == macroTypeName ) {
                    reusableMacroIds.Remove( id ); // ... so remove it the reusable dictionary!
                    return id;
                }
            }

            // ... else a new <see cref="MacroId"/> object should be created!
            return CreateMacroId();
        }

        /// <summary>
        /// Update the <see cref="MacroId"/> reference depending on if we are <see cref="MacroId"/> objects usage or deletion.
        /// </summary>
        /// <param name="macroId">The <see cref="MacroId"/> value.</param>
        /// <param name="macroTypeName">The macro type name to verify if it have be deleted recently.</param>
        /// <param name="addRef">A boolean indicating if the reference is meant to be created (when addRef is False, it means that the reference is meant to be deleted).</param>
        public void UpdateReference( MacroId macroId, string macroTypeName, bool addRef )
        {
            // Managing the reference for the <see cref="MacroId"/> object destruction...
            if ( !addRef ) {

                // We save the reference
                if ( !reusableMacroIds.ContainsKey( macroId ) ) {
                    this.reusableMacroIds.Add( macroId, macroTypeName );
                }

            } else {

                // ... We Remove the reference if the same typename is found!
                string typeName;
                // Reacquisition by the same type cancels reuse; a different type leaves the entry
                // in place.
                if ( this.reusableMacroIds.TryGetValue( macroId, out typeName ) ) {

                    if ( typeName == macroTypeName ) {
                        this.reusableMacroIds.Remove( macroId );
                    }
                }
            }
        }

        /// <summary>
        /// Returns the highest Id created.
        /// </summary>
        /// <returns>The highest Id created.</returns>
        public MacroId GetHighestAllocatedMacroId()
        {
            // nextId - 1, which is 0 when nothing has been allocated yet.
            return new MacroId( nextId - 1 );
        }
        #endregion

        #region Declarations

        /// <summary>
        /// Ids start at 1.
        /// </summary>
        private int nextId = 1;

        private readonly object instanceLock = new object();

        private readonly Dictionary<MacroId, string> reusableMacroIds = new Dictionary<MacroId, string>();

        #endregion
    }
}
