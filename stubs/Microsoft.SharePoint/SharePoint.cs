// A plain stand-in for the SharePoint host's object model (Microsoft.SharePoint.dll), which can't be had here.
// It holds only the types and members that the web parts call; the host (a test or the example site) fills it.
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        public static SPContext Current { get; set; }
        public SPWeb Web { get; set; }
    }

    public class SPWeb
    {
        public SPListCollection Lists { get; } = new SPListCollection();
    }

    public class SPListCollection : List<SPList> { }

    public class SPList
    {
        public string Title { get; set; }
        public SPListItemCollection Items { get; } = new SPListItemCollection();
    }

    public class SPListItemCollection : List<SPListItem> { }

    public class SPListItem
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string fieldName]
        {
            get { object value; return values.TryGetValue(fieldName, out value) ? value : null; }
            set { values[fieldName] = value; }
        }

        public string Title { get { return (string)this["Title"]; } }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPHttpUtility
    {
        public static string HtmlEncode(string value) { return HttpUtility.HtmlEncode(value); }
        public static string EcmaScriptStringLiteralEncode(string value) { return HttpUtility.JavaScriptStringEncode(value); }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public enum Storage { None, Personal, Shared }

    public class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage) { }
    }

    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name) { }
    }

    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        // Mono's System.Web throws NotImplementedException from WebPart.Direction, which rendering reads.
        public override ContentDirection Direction { get { return ContentDirection.NotSet; } set { } }

        public virtual ToolPart[] GetToolParts() { return new ToolPart[0]; }
    }

    public class ToolPart : CompositeControl
    {
        public ToolPane ParentToolPane { get; internal set; }
        public virtual void ApplyChanges() { }
    }

    public class ToolPane : CompositeControl
    {
        public WebPart SelectedWebPart { get; set; }

        // Shows the selected web part's tool parts and an Apply button that applies each of them.
        protected override void CreateChildControls()
        {
            ToolPart[] toolParts = SelectedWebPart.GetToolParts();
            foreach (ToolPart toolPart in toolParts)
            {
                toolPart.ParentToolPane = this;
                Controls.Add(toolPart);
            }
            Button apply = new Button { ID = "apply", Text = "Apply" };
            apply.Click += delegate { foreach (ToolPart toolPart in toolParts) toolPart.ApplyChanges(); };
            Controls.Add(apply);
        }
    }
}
