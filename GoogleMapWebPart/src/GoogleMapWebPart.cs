/*
 * Renders a Google Maps map whose markers come from the items of a SharePoint list in the current
 * web. CreateChildControls calls GetListAsString, which finds the list whose title matches
 * ListName and fills the jsArray and jsCenter fields with JavaScript text: a mapPoints object
 * literal and a GLatLng expression for the centre. That text is spliced into a script block added
 * to the page header, which loads the map API with APIKey, applies the optional controls and adds
 * one clickable marker per item. GetToolParts adds CustomToolPart so editors can pick the list.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace GoogleMapWebPart
{
    [CLSCompliant(true),
    Guid("d269a415-e85b-4260-8d96-ae0da51640f3")]
    public class GoogleMapWebPart : Microsoft.SharePoint.WebPartPages.WebPart
    {
        /// <summary>
        /// Receives the mapPoints declaration text from GetListAsString through a ref parameter.
        /// </summary>
        private string jsArray = string.Empty;
        /// <summary>
        /// Receives the GLatLng expression for the map centre; staying empty after GetListAsString
        /// means no list matched or the matching list had no items.
        /// </summary>
        private string jsCenter = string.Empty;

        public GoogleMapWebPart()
        {

        }

        [FriendlyName("List Name"), Category("Settings"), Bindable(true),
        Description("List Name."), WebBrowsable(true), Personalizable(true),
        Browsable(false), WebPartStorage(Storage.Shared), DefaultValue("")]
        public string ListName { get; set; }

        /// <summary>
        /// Used as the item indexer key for the longitude value; LatField plays the same part for
        /// latitude.
        /// </summary>
        [FriendlyName("Long Field"), Category("Settings"), Bindable(true),
        Description("Long Field located in the List."), WebBrowsable(true), Personalizable(true),
        Browsable(true), WebPartStorage(Storage.Shared), DefaultValue("")]
        public string LongField { get; set; }

        [FriendlyName("Lat Field"), Category("Settings"), Bindable(true),
        Description("Lat Field located in the List."), WebBrowsable(true), Personalizable(true),
        Browsable(false), WebPartStorage(Storage.Shared), DefaultValue("")]
        public string LatField { get; set; }
        
        /// <summary>
        /// Appended to the map API script URL as its key parameter.
        /// </summary>
        [FriendlyName("API Key"), Category("Settings"), Bindable(true),
        Description("Google API Key."), WebBrowsable(true), Personalizable(true),
        Browsable(false), WebPartStorage(Storage.Shared), DefaultValue("")]
        public string APIKey { get; set; }

        [FriendlyName("Enable Wheel Zoom"), Category("Settings"), Bindable(true),
        Description("Mouse Wheel Zoom."), WebBrowsable(true), Personalizable(true),
        Browsable(false), WebPartStorage(Storage.Shared), DefaultValue("")]
        public Boolean enableScrollWheelZoom { get; set; }

        [FriendlyName("Enable Map Types"), Category("Settings"), Bindable(true),
        Description("Map Types(Default,Satellite,Terrain)."), WebBrowsable(true), Personalizable(true),
        Browsable(false), WebPartStorage(Storage.Shared), DefaultValue("")]
        public Boolean enableMapTypes { get; set; }

        [FriendlyName("ScrollControl"), Category("Settings"), Bindable(true),
        Description("Map Scroll Control."), WebBrowsable(true), Personalizable(true),
        Browsable(false), WebPartStorage(Storage.Shared), DefaultValue("")] 
        public Boolean ScrollControl { get; set; }

        /// <summary>
        /// Any exception, including the one for a missing or empty list, puts its message into the
        /// canvas text, so the part shows the error instead of a map.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            LiteralControl mapCanvas = new LiteralControl();
            LiteralControl mapScript = new LiteralControl();
            try
            {
                //Web Part Properties
                string height = this.Height.ToString() == "" ? "300px" : this.Height.ToString();
                // An unset Height or Width converts to an empty string, so the map falls back to
                // 300px high by 100% wide.
                string width = this.Width.ToString() == "" ? "100%" : this.Width.ToString();
                //Create Map Div
                mapCanvas.Text = "<div id='map_canvas' style='width:" + width + "; height:" + height + ";'></div>";
                //Build JavaScript object
                GetListAsString(ListName, ref jsArray, ref jsCenter);
                // A title that matches no list and a matching list with no items both leave
                // jsCenter empty, and either case ends here.
                if (string.IsNullOrEmpty(jsCenter)) throw new Exception("List not Found or empty!");
                //build Map from object
                mapScript.Text = "<script src='http://maps.google.com/maps?file=api&amp;v=2&amp;key=" + APIKey 
                + "' type='text/javascript'></script><script type='text/javascript'>"
                +"    function initializeGMap() " 
                +"    {"
                + "        if (GBrowserIsCompatible()) {"
                + "        var map = new GMap2(document.getElementById('map_canvas'));"
                + "        map.setCenter(" + jsCenter + ", 13);"
                + "        " +  jsArray + " "
                + (this.enableScrollWheelZoom == true ? "map.enableScrollWheelZoom();" : "")
                + (this.ScrollControl == true ? "map.addControl(new GLargeMapControl3D());" : "");

                // Adds the physical map type and a hierarchical control that nests hybrid under
                // satellite as a 'Labels' option.
                if (this.enableMapTypes == true)
                {
                    mapScript.Text += "        map.addMapType(G_PHYSICAL_MAP);"
                        + "        var hControl = new GHierarchicalMapTypeControl();"
                        + "        hControl.addRelationship(G_SATELLITE_MAP, G_HYBRID_MAP, 'Labels', false);"
                        + "        map.addControl(hControl);";
                }

                // Adds one marker per mapPoints entry, then runs initializeGMap through
                // $(document).ready, so the page must already provide $; createMarker opens the
                // item's title in an info window on click.
                mapScript.Text += "        for (var i = 0; i < mapPoints.bindings.length; i++) {"
                        + "           var point = new GLatLng(mapPoints.bindings[i].Lat,mapPoints.bindings[i].Long);"
                        + "           var marker = createMarker(point,mapPoints.bindings[i].Title);"
                        + "            map.addOverlay(marker);"
                        + "        }"
                        + "       }"
                        + "    }"
                        + "$(document).ready("
                        + "     function(){"
                        + "         initializeGMap();});"
                        +"function createMarker(point, info) {"
                        + "         var marker = new GMarker(point);"
                        + "        GEvent.addListener(marker, 'click', function() {marker.openInfoWindowHtml(info);}); "
                        + "         return marker; }"
                        + "  </script>";
                //add map canvas to the web part
                Page.Header.Controls.Add(mapScript);
                // The script goes to the page header while the div stays inside the web part, so
                // the fixed id map_canvas is what links the two.
                Controls.Add(mapCanvas); 
            }
            catch (Exception ex) { mapCanvas.Text = ex.Message; Controls.Add(mapCanvas); }
        }
        /// <summary>
        /// Keeps the standard tool parts and appends the list picker after them.
        /// </summary>
        public override ToolPart[] GetToolParts()
        {
            List<ToolPart> toolParts = new List<ToolPart>(base.GetToolParts());
            toolParts.Add(new CustomToolPart());
            return toolParts.ToArray();
        }
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }
        /// <summary>
        /// Scans every list in the current web and, for each one whose title matches the ListName
        /// property case-insensitively, appends its items to jsArray and sets jsCenter if it is
        /// still empty.
        /// </summary>
        protected void GetListAsString(string ListName, ref  string jsArray, ref string jsCenter )
        {
            try
            {
                var webList = Microsoft.SharePoint.SPContext.Current.Web.Lists;
                foreach (Microsoft.SharePoint.SPList l in webList)
                {
                    if (l.Title.ToLowerInvariant() == this.ListName.ToLowerInvariant())
                    {
                        jsArray += " var mapPoints = {'bindings': [";
                        foreach (Microsoft.SharePoint.SPListItem li in l.Items)
                        {
                            // Values sit inside single quotes in JavaScript, hence
                            // EcmaScriptStringLiteralEncode; the title is HTML-encoded first
                            // because it is shown as info-window HTML. Example: title A, Long 4.9,
                            // Lat 52.3 gives {'Title' : 'A','Long': '4.9', 'Lat': '52.3'},.
                            jsArray += "{'Title' : '" + SPHttpUtility.EcmaScriptStringLiteralEncode(SPHttpUtility.HtmlEncode(li.Title.Trim())) + "','Long': '" 
                                + SPHttpUtility.EcmaScriptStringLiteralEncode(Convert.ToString(li[LongField]).Trim()) + "', 'Lat': '" 
                                + SPHttpUtility.EcmaScriptStringLiteralEncode(Convert.ToString(li[LatField]).Trim()) + "'},";
                            // The first item whose IsCenter value reads as true in any letter case
                            // becomes the centre; later ones are skipped because jsCenter is then
                            // non-empty.
                            if (string.IsNullOrEmpty(jsCenter) && Convert.ToString(li["IsCenter"]).ToLowerInvariant() == "true")
                            {
                                jsCenter += "new GLatLng(parseFloat('" + SPHttpUtility.EcmaScriptStringLiteralEncode(Convert.ToString(li[LatField]).Trim()) + "'),parseFloat('"
                                         + SPHttpUtility.EcmaScriptStringLiteralEncode(Convert.ToString(li[LongField]).Trim()) + "'))"; 
                            }
                        }
                        // Without such an item the first item centres the map; an empty list
                        // leaves jsCenter empty.
                        if (string.IsNullOrEmpty(jsCenter) && l.Items.Count > 0)
                        {
                            jsCenter += "new GLatLng(parseFloat('" + SPHttpUtility.EcmaScriptStringLiteralEncode(Convert.ToString(l.Items[0][LatField]).Trim()) + "'),parseFloat('"
                                     + SPHttpUtility.EcmaScriptStringLiteralEncode(Convert.ToString(l.Items[0][LongField]).Trim()) + "'))";
                        }

                        // Drops the comma after the last entry before closing the array; with no
                        // items the result is ' var mapPoints = {'bindings': []};'.
                        jsArray = jsArray.TrimEnd(',');
                        jsArray += "]};";
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            
        }
    }
}
