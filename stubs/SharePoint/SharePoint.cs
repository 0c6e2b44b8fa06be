// A plain stand-in for SharePoint's assembly, the host program that loads the web part. It holds
// only the types and members that src/ uses, so that the part builds and runs on a plain
// ASP.NET page.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>Ends the request on an error page that shows the message.</summary>
        public static void TransferToErrorPage(string message)
        {
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.Write("<html><body><h2>Error</h2><p>" + HttpUtility.HtmlEncode(message) + "</p></body></html>");
            response.End();
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public enum Storage { None }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage) { Storage = storage; }
        public Storage Storage { get; private set; }
    }

    /// <summary>The base of SharePoint's web parts.</summary>
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        // Mono's WebPart throws from Direction, which Panel reads while rendering.
        public override ContentDirection Direction { get { return ContentDirection.NotSet; } set { } }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>A GridView that, like SharePoint's, draws no pager row of its own.</summary>
    public class SPGridView : GridView
    {
        public SPGridView() { PagerSettings.Visible = false; }

        internal void ChangePage(int newPageIndex)
        {
            OnPageIndexChanging(new GridViewPageEventArgs(newPageIndex));
        }
    }

    public class SPBoundField : BoundField { }

    /// <summary>
    /// Pager for a grid of the same naming container. It takes the postback arguments
    /// "previouspage" and "nextpage" and raises the grid's PageIndexChanging from them.
    /// </summary>
    public class SPGridViewPager : Control, IPostBackEventHandler
    {
        public string GridViewId { get; set; }

        public GridView GridViewControl
        {
            get { return NamingContainer == null ? null : NamingContainer.FindControl(GridViewId) as GridView; }
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            SPGridView grid = GridViewControl as SPGridView;
            if (grid == null)
                return;
            if (eventArgument == "previouspage")
                grid.ChangePage(grid.PageIndex - 1);
            else if (eventArgument == "nextpage")
                grid.ChangePage(grid.PageIndex + 1);
        }
    }
}
