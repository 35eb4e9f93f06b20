/*
 * Supplies an editing panel that lists the titles of all lists in the current SharePoint web and,
 * on apply, stores the chosen title as the map part's ListName.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;

namespace GoogleMapWebPart
{
    public class CustomToolPart : ToolPart
    {
        // Child controls
        DropDownList ddl;
        Panel toolPartPanel;
        TextBox tb;
        protected override void CreateChildControls()
        {

            toolPartPanel = new Panel();
            ddl = new DropDownList();

            ddl.ID = "ddl";

            var webList = Microsoft.SharePoint.SPContext.Current.Web.Lists;
            foreach (Microsoft.SharePoint.SPList l in webList)
            {
                // Each item gets the title as both text and value, so SelectedValue later yields
                // the title itself.
                ddl.Items.Add(l.Title);
            }
            tb = new TextBox();
            tb.ID = "tb";
            toolPartPanel.Controls.Add(ddl);
            toolPartPanel.Controls.Add(tb);
            Controls.Add(toolPartPanel);
            base.CreateChildControls();
        }
        public override void ApplyChanges()
        {
            GoogleMapWebPart wp = (GoogleMapWebPart)ParentToolPane.SelectedWebPart;
            // The cast assumes the edited part is a GoogleMapWebPart; GetListAsString later
            // matches this title without regard to letter case.
            wp.ListName = ddl.SelectedValue;
        }
    }
}
