using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Application.NavigationModel
{
    /// <summary>
    /// Actions to perform, when navigating to a Page. 
    /// </summary>
    /// <remarks>
    /// Multiple actions can be flag'd together. 
    /// </remarks>
    public enum PageNavigationAction
    {
        /// <summary>
        /// Page Navigation resulted, does nothing
        /// </summary>
        DoNothing = 0,
        /// <summary>
        /// Page Navigation wants to select the page
        /// </summary>
        SelectPage = 1,
        /// <summary>
        /// Page Navigation wants to activate the page
        /// </summary>
        ActivatePage = 2
    }
}
