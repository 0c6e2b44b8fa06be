/*
 * Renders the grid's pager as a one-cell table: a previous-page image, the text "Page X of Y" and
 * a next-page image. Each enabled image is wrapped in a link that posts back to this pager with
 * the argument "previouspage" or "nextpage". Disabled images show blank.gif with no link. When
 * there is no grid, or the grid has only one page, nothing is written.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;

using Aras.IOM;

namespace Aras.WebParts
{
    public class CustomPager : SPGridViewPager
    {

        protected override void Render(HtmlTextWriter output)
        {
            // Example: with PageCount 1 and PageIndex 0, both links are disabled, so no markup is
            // written.
            if (GridViewControl != null && (PreviousPageLinkIsEnabled || NextPageLinkIsEnabled))
            {
                output.Write("<table cellspacing='0' border='0' style='width:100%;'><tr><td align='center' valign='middle' style='padding-top:0px;padding-bottom:4px;vertical-align:middle;font-weight:bold;color:DarkBlue;background-color:#f2f2f2;border-color:LightGrey;border-width:1px;border-style:solid;'>");
                RenderImage(output, PreviousPageLinkIsEnabled, "previouspage", "/_layouts/images/prev.gif", "/_layouts/images/blank.gif", "Previous Page");
                // PageIndex starts at zero, so index 2 of 5 pages shows "Page 3 of 5".
                output.Write(string.Format("Page {0} of {1}", (GridViewControl.PageIndex + 1).ToString(), GridViewControl.PageCount.ToString()));
                RenderImage(output, NextPageLinkIsEnabled, "nextpage", "/_layouts/images/next.gif", "/_layouts/images/blank.gif", "Next Page");
                output.Write("</td></tr></table>");
            }
        }

        /// <summary>
        /// True on every page after the first.
        /// </summary>
        private bool PreviousPageLinkIsEnabled
        {
            get
            {
                if (GridViewControl != null)
                    if (GridViewControl.PageIndex > 0)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Example: with 5 pages, index 4 gives 4 &lt; 4, which is false, so the last page has no
        /// next link.
        /// </summary>
        private bool NextPageLinkIsEnabled
        {
            get
            {
                if (GridViewControl != null)
                    if (GridViewControl.PageIndex < (GridViewControl.PageCount - 1))
                        return true;
                return false;
            }
        }

        /// <summary>
        /// An enabled image gets enabledImageUrl and an anchor around it; a disabled one gets
        /// disabledImageUrl as a plain img tag. toolTip becomes the alt text in both cases.
        /// </summary>
        private void RenderImage(HtmlTextWriter output, bool isEnabled, string postbackEventArgument, string enabledImageUrl, string disabledImageUrl, string toolTip)
        {
            string imageUrl = disabledImageUrl;
            if (isEnabled)
            {
                output.Write("<a href=\"javascript:");
                // GetPostBackEventReference returns script that posts the form back with this
                // control as the target and postbackEventArgument as the argument.
                output.Write(Page.ClientScript.GetPostBackEventReference(this, postbackEventArgument));
                output.Write("\">");
                imageUrl = enabledImageUrl;
            }
            output.Write("<img src=\"");
            output.Write(imageUrl);
            output.Write("\" border=\"0\" alt=\"");
            output.Write(toolTip);
            output.Write("\"/>");
            if (isEnabled)
            {
                output.Write("</a>");
            }
        }
    }
}
