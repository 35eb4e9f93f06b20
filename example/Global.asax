<%@ Application Language="C#" %>
<%@ Import Namespace="System.Xml" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<script runat="server">
    // Does the SharePoint host's part: serves the site's lists, read from App_Data/lists.xml, through SPContext.Current.
    void Application_Start(object sender, EventArgs e)
    {
        XmlDocument lists = new XmlDocument();
        lists.Load(Server.MapPath("~/App_Data/lists.xml"));
        SPWeb web = new SPWeb();
        foreach (XmlElement listElement in lists.SelectNodes("/Lists/List"))
        {
            SPList list = new SPList { Title = listElement.GetAttribute("Title") };
            foreach (XmlElement itemElement in listElement.SelectNodes("Item"))
            {
                SPListItem item = new SPListItem();
                foreach (XmlAttribute field in itemElement.Attributes)
                    item[field.Name] = field.Value;
                list.Items.Add(item);
            }
            web.Lists.Add(list);
        }
        SPContext.Current = new SPContext { Web = web };
    }
</script>
