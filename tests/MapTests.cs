/*
 * Tests that build a page with a head and a form, fill the SharePoint stub's web with lists, and
 * render the GoogleMap control and GoogleMapWebPart into that page to check the markup and script
 * they emit. The web part writes its map script into the page head, so those tests render the head
 * separately from the form. xunit builds a new instance for each test, so every test gets a fresh
 * page and a fresh SPContext.Current.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

// Each test sets the static SPContext.Current, so they all stay in this one class (one xunit collection).
public class MapTests
{
    // Mono's System.Web throws NotImplementedException from WebPart.Direction, which rendering reads.
    class GoogleMap : GMap.GoogleMap
    {
        public override ContentDirection Direction { get { return ContentDirection.NotSet; } set { } }
    }

    readonly Page page = new Page();
    readonly HtmlForm form = new HtmlForm();
    readonly HtmlHead head = new HtmlHead();
    readonly SPWeb web = new SPWeb();

    public MapTests()
    {
        page.Controls.Add(head);
        page.Controls.Add(form);
        // Page.Header is set by the head's OnInit, as a served page runs it
        typeof(HtmlHead).GetMethod("OnInit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(head, new object[] { EventArgs.Empty });
        // Replacing the static context in every test keeps lists added by an earlier test out of
        // this test's web.
        SPContext.Current = new SPContext { Web = web };
    }

    /// <summary>
    /// Each row is "Title,lat,long,IsCenter" and must hold four comma-separated values, or
    /// values[i] throws. For example, "Bridge,48.85,2.35," splits into four values with an empty
    /// last one, so that item has no IsCenter. Lists join web.Lists in call order, so the first
    /// call gives Lists[0].
    /// </summary>
    void AddList(string title, string latField, string longField, params string[] rows)
    {
        var list = new SPList { Title = title };
        foreach (string row in rows)
        {
            string[] fields = { "Title", latField, longField, "IsCenter" };
            string[] values = row.Split(',');
            var item = new SPListItem();
            for (int i = 0; i < fields.Length; i++)
                if (values[i] != "") item[fields[i]] = values[i]; // an empty field reads as null, as in SharePoint
            list.Items.Add(item);
        }
        web.Lists.Add(list);
    }

    static string Render(Control control)
    {
        var writer = new StringWriter();
        control.RenderControl(new HtmlTextWriter(writer));
        return writer.ToString();
    }

    /// <summary>
    /// The part is added to the form before rendering because the form is where it renders in the
    /// page.
    /// </summary>
    string RenderInForm(System.Web.UI.WebControls.WebParts.WebPart part)
    {
        form.Controls.Add(part);
        // FindControl calls EnsureChildControls; no control has the ID "none", so the result is
        // ignored.
        part.FindControl("none"); // runs the part's own CreateChildControls
        return Render(form);
    }

    /// <summary>
    /// A null ZoomLevel renders the default zoom 13, while "5" is written as given.
    /// </summary>
    [Theory]
    [InlineData(null, "13")]
    [InlineData("5", "5")]
    public void GoogleMapDrawsEveryItemCentredOnTheIsCenterItem(string zoomLevel, string expectedZoom)
    {
        AddList("Google Map List", "Latitude", "Longitude", "Tower,51.5,-0.12,False", "Bridge,48.85,2.35,True");
        web.Lists[0].Items[0]["Description"] = "Tea & <b>cakes</b>\r\nat four";

        string html = RenderInForm(new GoogleMap { APIKey = "key", ZoomLevel = zoomLevel });

        Assert.Contains("<div id='map_canvas'", html);
        Assert.Contains("key=key'", html);
        Assert.Contains(@"{'Title' : 'Tower','Lat': '51.5' , 'Long': '-0.12', 'Description' : 'Tea &amp; &lt;b&gt;cakes&lt;/b&gt;\u003cbr/\u003eat four'", html);
        Assert.Contains("{'Title' : 'Bridge','Lat': '48.85' , 'Long': '2.35'", html);
        Assert.Contains("map.setCenter(new GLatLng('48.85','2.35'), " + expectedZoom + ");", html);
    }

    [Fact]
    public void GoogleMapWithoutIsCenterItemIsCentredOnTheFirstItem()
    {
        // The empty last value leaves IsCenter null, so no item is the centre and the first item
        // is used.
        AddList("Google Map List", "Latitude", "Longitude", "Tower,51.5,-0.12,False", "Bridge,48.85,2.35,");

        Assert.Contains("map.setCenter(new GLatLng('51.5','-0.12'), 13);", RenderInForm(new GoogleMap { APIKey = "key" }));
    }

    [Fact]
    public void GoogleMapWithoutApiKeyShowsApiKeyNotFound()
    {
        AddList("Google Map List", "Latitude", "Longitude", "Tower,51.5,-0.12,True");

        string html = RenderInForm(new GoogleMap());

        Assert.Contains("API Key not Found!", html);
        Assert.DoesNotContain("<div id='map_canvas'", html);
    }

    [Fact]
    public void GoogleMapWebPartPutsTheNamedListsItemsAndCentreInThePageHead()
    {
        AddList("Google Map List", "Latitude", "Longitude", "Tower,51.5,-0.12,True");
        // Both York and Hull are marked True, but the expected centre is York, the first True
        // item. The Lat and Lng field names are read instead of the defaults, and the other list's
        // Tower must not appear.
        AddList("Offices", "Lat", "Lng", "Leeds,53.8,-1.55,", "York,53.96,-1.08,True", "Hull,53.74,-0.33,True");
        var map = new GoogleMapWebPart.GoogleMapWebPart { ListName = "Offices", LatField = "Lat", LongField = "Lng", APIKey = "key" };

        Assert.Contains("<div id='map_canvas'", RenderInForm(map));
        // The map script goes into the page head, not the form, so the head is rendered on its
        // own.
        string script = Render(head);
        Assert.Contains("{'Title' : 'Leeds','Long': '-1.55', 'Lat': '53.8'}", script);
        Assert.Contains("{'Title' : 'York','Long': '-1.08', 'Lat': '53.96'},{'Title' : 'Hull','Long': '-0.33', 'Lat': '53.74'}]};", script);
        Assert.DoesNotContain("Tower", script);
        Assert.Contains("map.setCenter(new GLatLng(parseFloat('53.96'),parseFloat('-1.08')), 13);", script);
        Assert.Contains("new GLatLng(mapPoints.bindings[i].Lat,mapPoints.bindings[i].Long)", script);
    }

    [Fact]
    public void GoogleMapWebPartWithoutIsCenterItemIsCentredOnTheFirstItem()
    {
        AddList("Offices", "Lat", "Lng", "Leeds,53.8,-1.55,False", "York,53.96,-1.08,False");

        RenderInForm(new GoogleMapWebPart.GoogleMapWebPart { ListName = "Offices", LatField = "Lat", LongField = "Lng" });

        Assert.Contains("map.setCenter(new GLatLng(parseFloat('53.8'),parseFloat('-1.55')), 13);", Render(head));
    }

    [Fact]
    public void GoogleMapWebPartWithoutTheNamedListShowsListNotFoundAndNoMapScript()
    {
        AddList("Google Map List", "Latitude", "Longitude", "Tower,51.5,-0.12,True");

        string html = RenderInForm(new GoogleMapWebPart.GoogleMapWebPart { ListName = "Offices", LatField = "Lat", LongField = "Lng" });

        Assert.Contains("List not Found or empty!", html);
        // When the list is missing, the head must carry no map script at all, not just an error
        // message in the body.
        Assert.DoesNotContain("map.setCenter", Render(head));
    }

    [Fact]
    public void CustomToolPartListsTheWebsListsAndAppliesTheChosenOneAsListName()
    {
        // These lists have no rows because only their titles fill the drop-down.
        AddList("Google Map List", "Latitude", "Longitude");
        AddList("Offices", "Lat", "Lng");
        var map = new GoogleMapWebPart.GoogleMapWebPart { ListName = "Google Map List" };
        var pane = new ToolPane { SelectedWebPart = map };
        form.Controls.Add(map);
        form.Controls.Add(pane);

        // Reading pane.Controls builds the pane's children, so the tool part from GetToolParts is
        // at index 0 and the Apply button comes after it.
        var toolPart = Assert.IsType<GoogleMapWebPart.CustomToolPart>(pane.Controls[0]);
        var lists = (DropDownList)toolPart.FindControl("ddl");
        Assert.Equal(new[] { "Google Map List", "Offices" }, lists.Items.Cast<ListItem>().Select(item => item.Text));
        lists.SelectedValue = "Offices";
        // ApplyChanges is called directly, in place of a click on the Apply button.
        toolPart.ApplyChanges();

        Assert.Equal("Offices", map.ListName);
    }
}
