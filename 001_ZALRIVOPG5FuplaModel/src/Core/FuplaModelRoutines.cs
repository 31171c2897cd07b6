/*
 * Factory helpers create blocks, pages, page separators, groups, FBoxes and connectors, passing
 * the model's symbol manager and, where needed, the macro id or network label managers. The two
 * template builders deep-copy either whole pages or a selection of elements from one page into a
 * new TemplateFile. In both, the template file acts as the target macro id allocator with the Copy
 * strategy. The model's symbol and network label managers copy the symbols and labels each source
 * element uses into the template's own managers. The cloned page is then added to the template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Model.Helpers;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
    /// <summary>
    /// Fupla model helper.
    /// </summary>
    internal class FuplaModelRoutines 
    {
        #region Public static routines

        public static FuplaBlock CreateBlock( ISymbolsManager symbolMgr, BlockType blockType, int blockValue, string comment )
        {
            return new FuplaBlock( symbolMgr, blockType, blockValue, comment );
        }

        public static FuplaPage CreatePage( ISymbolsManager symbolMgr, int width, int height )
        {
            return new FuplaPage( symbolMgr, width, height );
        }

        public static FuplaPage CreatePageSeparator( ISymbolsManager symbolMgr, int groupId )
        {
            // A group id of 0 yields a FirstPageInBlock separator, and any other id a
            // GroupFirstPage; both are created with an empty name.
            PageType pageType = ( groupId == 0 ? PageType.FirstPageInBlock : PageType.GroupFirstPage );
            return new FuplaPage( symbolMgr, pageType, groupId, string.Empty );
        }

        public static FBox CreateFBox( ISymbolsManager symbolMgr, IMacroIdAllocator macroIdAllocator, FBoxType type )
        {
            return new FBox( symbolMgr, macroIdAllocator, type, null );
        }

        public static FBox CreateFBox( ISymbolsManager symbolMgr, IMacroIdAllocator macroIdAllocator, FBoxType type, FBox sourceFBox )
        {
            return new FBox( symbolMgr, macroIdAllocator, type, sourceFBox );
        }

        public static FuplaPage CreateGroup( ISymbolsManager symbolMgr, int groupId, string groupName )
        {
            return new FuplaPage( symbolMgr, PageType.Group, groupId, groupName );
        }

        public static Connector CreateSymbolConnector( ISymbolsManager symbolMgr, INetworkLabelManager networkLabMgr, Point position, uint width, bool isOutput, int symbolId )
        {
            return new Connector( symbolMgr, networkLabMgr, position, symbolId, width, isOutput ? NetworkIoType.PhysicalOutput : NetworkIoType.PhysicalInput );
        }

        public static Connector CreateNetworkLabelConnector( ISymbolsManager symbolMgr, INetworkLabelManager networkLabMgr, Point position, uint width, bool isOutput, bool allocateNewName )
        {
            // The label id comes from the network label manager, which may allocate a new name
            // depending on allocateNewName, and is cast to int to serve as the connector's symbol
            // id.
            var connector = new Connector(
                symbolMgr,
                networkLabMgr,
                position,
                ( int )networkLabMgr.GetOrCreateNetworkLabel( allocateNewName ),
                width,
                isOutput ? NetworkIoType.NetworkLabelOutput : NetworkIoType.NetworkLabelInput );

            connector.UpdateNetworkLabelsReferences( true );
            return connector;
        }

        public static TemplateFile CreateTemplateFromPages( IFuplaModel model, ISymbolsManager symbolMgr, INetworkLabelManager networkLabMgr, ICollection<FuplaId> sourcePageIds, bool copyChildPages )
        {
            TemplateFile templateFile = new TemplateFile( model ); // root template

            // Passing the template file as the target allocator means macro ids of the copied
            // elements are handled by the template, not the source model.
            DeepCopyContext deepCopyContext = new DeepCopyContext( MacroIdAllocationStrategy.Copy, copyChildPages, templateFile );
            // Do for every page
            foreach ( FuplaId pageId in sourcePageIds ) {
                FuplaPage fuplaPage = model.GetElement<FuplaPage>( pageId );
                // Ids that do not resolve to a page are skipped silently, so the template may
                // contain fewer pages than requested.
                if ( fuplaPage == null ) {
                    continue;
                }

                // Clone and add the page
                IModelElement newElt = fuplaPage.DeepCopy( deepCopyContext );

                // The loop runs over the source page's elements, so each Id passed to the managers
                // is a source element id despite the variable name.
                foreach ( var eltClone in fuplaPage.EnumerateElements<IModelElement>() ) {
                    // Copy any used predefined symbols in the template file...
                    symbolMgr.CopyUsedSymbols( eltClone.Id, templateFile.SymbolMgr, null );

                    networkLabMgr.CopyUsedNetworkLabels( eltClone.Id, templateFile.NetworkLabelMgr );
                }

                templateFile.AddElement( newElt, true );
            }
            return templateFile;
        }

        public static TemplateFile CreateTemplateFromPageElements( IFuplaModel model, ISymbolsManager symbolMgr, INetworkLabelManager networkLabMgr, ICollection<FuplaId> sourcePageElementIds, bool resetPredefinedSymbols, bool deleteInconsistentNetworks )
        {
            // Only the first selected id decides which page is used; if the collection is empty or
            // no page is found, the method returns null.
            InstanciationContext context = new InstanciationContext( model, sourcePageElementIds.FirstOrDefault() );

            if ( context.Page == null ) {
                return null;
            }

            TemplateFile templateFile = new TemplateFile( model ); // root template

            // Lines whose network is only partly selected are dropped from a copy of the
            // selection so no dangling lines are copied.
            sourcePageElementIds = new List<FuplaId>( sourcePageElementIds );
            if ( deleteInconsistentNetworks ) {

                foreach ( Network network in context.Page.EnumerateElements<Network>() ) {
                    foreach ( Line line in network.EnumerateChildElements<Line>() ) {

                        foreach ( ConnectionPoint connectionPoint in line.EnumerateConnectionPoints() ) {

                            // At a network end, a line is kept if the element owning that point is
                            // selected; at an inner point, it is kept if some other line joined
                            // there is selected. The first point that fails removes the line and
                            // stops checking it.
                            if ( connectionPoint.IsNetworkEnd ) {
                                if ( sourcePageElementIds.Contains( connectionPoint.Owner.Id ) ) {
                                    continue;
                                }
                            } else {

                                IEnumerable<Line> connectedLines
                                    = from connectedLine in connectionPoint.ConnectedElements.EnumerateElements<Line>() where !line.Id.Equals( connectedLine.Id ) select connectedLine;
                                if ( connectedLines.Any( lin => sourcePageElementIds.Contains( lin.Id ) ) ) {
                                    continue;
                                }
                            }

                            // The selection is not covering the complete network....
                            sourcePageElementIds.Remove( line.Id );
                            break;
                        }
                    }
                }
            }

            // Only the remaining selected ids are cloned; this context uses the constructor that
            // copies child pages.
            FuplaPage pageClone = ( FuplaPage )context.Page.DeepCopy( sourcePageElementIds, new DeepCopyContext( MacroIdAllocationStrategy.Copy, templateFile ) );
            // Do for every used collection
            foreach ( IModelElement elt in from elt in context.Page.EnumerateElements<IModelElement>() where sourcePageElementIds.Contains( elt.Id ) select elt ) {

                HashSet<int> predefinedSymbols = null;

                // With resetting on, the element's predefined symbol ids are passed to
                // CopyUsedSymbols; otherwise null is passed.
                if ( resetPredefinedSymbols ) {
                    predefinedSymbols = new HashSet<int>( elt.EnumerateUsedPredefinedSymbolIds() );
                }

                // Copy any used predefined symbols in the template file...
                symbolMgr.CopyUsedSymbols( elt.Id, templateFile.SymbolMgr, predefinedSymbols );

                networkLabMgr.CopyUsedNetworkLabels( elt.Id, templateFile.NetworkLabelMgr );
            }

            templateFile.AddElement( pageClone, true );

            // The reset runs on the cloned elements after the page is in the template, so the
            // source page keeps its references.
            if ( resetPredefinedSymbols ) {
                foreach ( IModelElement element in pageClone.EnumerateElements<IModelElement>() ) {
                    element.ResetPredefinedSymbolsReferences();
                }
            }

            return templateFile;
        }
        
        #endregion
    }
}
