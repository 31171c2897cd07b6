/*
 * Handles PAGE sections. Each section creates a new FuplaPage, which becomes the context's current
 * page and is filled by the page formatter. After filling, the page is placed in the page tree,
 * either at the top level under the page container or under the group title that is currently
 * open. The open group persists in _pageGroup across successive PAGE sections of one file visit.
 */
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services.Serialization;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
    internal partial class BaseFuplaIniFileVisitor
    {
        private class PageHandler : IniFileSectionHandler
        {
            public PageHandler(IFuplaModel model, ISymbolsManager symbolMgr, INetworkLabelManager labelMgr, IReportSender reportSender)
                : base(model, symbolMgr, labelMgr, reportSender)
            {
            }

            public override object GetOrCreateModel(IniContext context)
            {
                FuplaPage page = new FuplaPage(_symbolsMgr);
                // Setting CurrentPageId clears the per-page context; the visitor has already
                // post-processed the previous page because StartNewPage returns true.
                context.CurrentPageId = page.Id;
                return page;
            }

            public override IIniFormatter GetFormatter()
            {
                return new FuplaPage.FuplaPageFormatter();
            }

            public override bool StartNewPage()
            {
                return true;
            }

            /// <summary>
            /// The group title page currently open; VisitBegin creates a new handler per file, so a
            /// group never carries over between files.
            /// </summary>
            private FuplaPage _pageGroup;
            public override void PostDeserialization(IniContext context, object deserializedObject)
            {
                FuplaPage fuplaPage = deserializedObject as FuplaPage;
                // Objects that are not pages are ignored.
                if (fuplaPage == null)
                {
                    return;
                }
                // A basic page or a group title of another group closes any open group, so a new
                // title starts its own group at the top level.
                if (fuplaPage.PageType == PageType.BasicPage || (fuplaPage.PageType == PageType.GroupTitle && (_pageGroup == null || fuplaPage.GroupId != _pageGroup.GroupId)))
                {
                    _pageGroup = null;
                }
                if (_pageGroup == null)
                {
                    // Top-level placement; a group title placed here opens a new group for the
                    // pages that follow.
                    _model.AddElement(context.PageContainerId, fuplaPage, false);
                    if (fuplaPage.PageType == PageType.GroupTitle)
                    {
                        _pageGroup = fuplaPage;
                    }
                }
                else
                {
                    // Example: title G1, title G1, basic page gives a top-level G1 title, then a
                    // subtitle under it, then a top-level basic page; title G1 then title G2 gives
                    // two top-level groups.
                    if (fuplaPage.PageType == PageType.GroupTitle && fuplaPage.GroupId == _pageGroup.GroupId)
                    {
                        fuplaPage.SetPageType(PageType.GroupSubtitle);
                    }
                    // Any page that does not close the group, including the re-typed subtitle,
                    // becomes a child of the group title.
                    _model.AddElement(_pageGroup.Id, fuplaPage, false);
                }
            }
        }
    }
}
