/*
 * Renders a Google Maps (API v2) view of the items in a SharePoint list as a web part.
 * CreateChildControls writes the map's container div, then calls GetListAsString, which fills the
 * shared jsArray and jsCenter fields by ref from the list whose title matches ListName. jsArray
 * becomes a JavaScript statement that declares the marker data, and jsCenter becomes a GLatLng
 * expression for the map's centre. Those two strings, together with the zoom and control settings,
 * are built into one startup script. That script draws the map and adds one clickable marker per
 * list item. Any exception along this path replaces the div with the exception's message.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Microsoft.SharePoint;
using System.ComponentModel;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls.WebParts;

using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace GMap
{
    [Guid("1f654cfa-731a-4fc5-a2e1-b7c6d845554f")]
    public class GoogleMap : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>
        /// Holds the "var mapPoints = {'bindings': [...]};" statement that GetListAsString appends
        /// to; it must start empty, because that method only ever adds to it.
        /// </summary>
        string jsArray = string.Empty;
        /// <summary>
        /// Holds a "new GLatLng(lat,long)" expression, or stays empty when no list or no item was
        /// found. CreateChildControls treats empty as failure.
        /// </summary>
        string jsCenter = string.Empty;

        [Category("Settings"),DefaultValue(""),
        WebPartStorage(Storage.Shared),FriendlyName("List Name"),
        Description("List Name."),Browsable(false),
        Bindable(true)]
        public string ListName { get; set; }

        [Category("Settings"), DefaultValue(""),
        WebPartStorage(Storage.Shared), FriendlyName("Title Field"),
        Description("Title of Pointer Popup ."), Browsable(false),
        Bindable(true)]
        public string TitleField { get; set; }

        [Category("Settings"), DefaultValue(""),
        WebPartStorage(Storage.Shared), FriendlyName("Long Field"),
        Description("Long Field located in the List."),Browsable(true),
        Bindable(true)]
        public string LongField { get; set; }

        [Category("Settings"), DefaultValue(""),
        WebPartStorage(Storage.Shared), FriendlyName("Lat Field"),
        Description("Lat Field located in the List."),Browsable(false),
        Bindable(true)]
        public string LatField { get; set; }

        [Category("Settings"), DefaultValue(""),
        WebPartStorage(Storage.Shared), FriendlyName("Description Field"),
        Description("Description of Pointer Popup."), Browsable(false),
        Bindable(true)]
        public string DescField { get; set; }

        [Category("Settings"), DefaultValue(""),
        Personalizable(true),
        WebPartStorage(Storage.Shared), FriendlyName("API Key"),
        Description("Google API Key."), Browsable(false),
        Bindable(true)]
        [WebBrowsable(true)]
        public string APIKey { get; set; }

        [Category("Settings"), DefaultValue(""),
        Personalizable(true), WebBrowsable(true),
        WebPartStorage(Storage.Shared), FriendlyName("Enable Mouse Wheel Zoom"),
        Description("Mouse Wheel Zoom."), Browsable(false),
        Bindable(true)]
        public bool enableScrollWheelZoom { get; set; }

        [Category("Settings"), DefaultValue(""),
        Personalizable(true), WebBrowsable(true),
        WebPartStorage(Storage.Shared), FriendlyName("Enable Map Types"),
        Description("Map Types(Default,Satellite,Terrain)."), Browsable(false),
        Bindable(true)]
        public bool enableMapTypes { get; set; }

        [Category("Settings"), DefaultValue(""),
        Personalizable(true), WebBrowsable(true),
        WebPartStorage(Storage.Shared), FriendlyName("Map Scroll Control"),
        Description("Map Scroll Control."), Browsable(false),
        Bindable(true)]
        public bool ScrollControl { get; set; }
     

        /// <summary>
        /// This value is trimmed and inserted verbatim as the second argument of map.setCenter.
        /// When it is empty or blank, 13 is used instead.
        /// </summary>
        [Category("Settings"), DefaultValue(""),
        Personalizable(true), WebBrowsable(true),
        WebPartStorage(Storage.Shared), FriendlyName("Zoom Level(1-17)"),
        Description("Zoom Level."), Browsable(false),
        Bindable(true)]
        public string ZoomLevel { get; set; }

        public GoogleMap()
        {
           
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // These five assignments run on every call, so they replace any stored values before
            // the list is read.
            ListName = "Google Map List";
            TitleField = "Title";
            LatField = "Latitude";
            LongField = "Longitude";
            DescField = "Description";

            // Only ltl joins the control tree; MapScript's text reaches the page solely through
            // RegisterStartupScript below.
            LiteralControl ltl = new LiteralControl();
            Controls.Add(ltl);
            LiteralControl MapScript = new LiteralControl();
            try
            {
                // Unit.Empty converts to an empty string, so an unset Height or Width falls back
                // to "100%". For example, a Height of 300px gives "height:300px;".
                string height = Height.ToString() != "" ? Height.ToString() : "100%";
                string width = Width.ToString() != "" ? Width.ToString() : "100%";
                ltl.Text = "<div id='map_canvas' style='width:" + width + "; height:" + height + ";'></div>";
                // A missing key only changes the visible text. The script is still built with an
                // empty key unless a later step throws and overwrites the text.
                if (APIKey == null) { this.APIKey = ""; ltl.Text = "API Key not Found!"; }
                if (ZoomLevel == null) { this.ZoomLevel = ""; }
                // Both fields are passed by ref, so the results land directly in the instance
                // fields used below.
                GetListAsString(ListName, ref jsArray, ref jsCenter);
                // An empty jsCenter covers both a list that was not found and a list with no
                // items. The message thrown here becomes the part's text through the catch block.
                if (string.IsNullOrEmpty(jsCenter)) throw new Exception("List not Found or empty!");
                // The first script tag loads the map API with the key. The inline function then
                // centres the map, runs the jsArray statement so that mapPoints exists, and adds
                // the wheel-zoom and large-control calls only when those flags are set.
                MapScript.Text = "<script src='http://maps.google.com/maps?file=api&amp;v=2&amp;key=" + APIKey.Trim() + "' type='text/javascript'></script>" +
                    "<script type='text/javascript'>" +
                    "    function initializeGMap() " +
                    "    {" +
                    "        if (GBrowserIsCompatible()) {" +
                    "        var map = new GMap2(document.getElementById('map_canvas'));" +
                    "        map.setCenter(" + jsCenter + ", " + (!string.IsNullOrEmpty(ZoomLevel.Trim()) ? ZoomLevel.Trim() : "13") + ");" +
                    "        " + jsArray + " " + (enableScrollWheelZoom ? "map.enableScrollWheelZoom();" : "") + (ScrollControl ? "map.addControl(new GLargeMapControl3D());" : "");
                // This adds the physical map type and a hierarchical type control that nests
                // hybrid under satellite with a "Labels" entry.
                if (enableMapTypes)
                {
                    MapScript.Text += "        map.addMapType(G_PHYSICAL_MAP);" +
                        "        var hControl = new GHierarchicalMapTypeControl();" +
                        "        hControl.addRelationship(G_SATELLITE_MAP, G_HYBRID_MAP, 'Labels', false);" +
                        "        map.addControl(hControl);" +
                        "        ";
                }
                // This loop turns each binding into a marker. Lat and Long are passed to GLatLng
                // as the quoted strings that GetListAsString produced.
                MapScript.Text += "        for (var i = 0; i < mapPoints.bindings.length; i++) {" +
                    "           var point = new GLatLng(mapPoints.bindings[i].Lat,mapPoints.bindings[i].Long);" +
                    "           var marker = createMarker(point,mapPoints.bindings[i].Title,mapPoints.bindings[i].Description, map, mapPoints.bindings[i].IsCenter);" +
                    "            map.addOverlay(marker);" +
                    "        }" +
                    "       }" +
                    "    }";
                // Each marker gets its own click handler that opens an info window: the title is
                // shown in bold, followed by the unescaped description.
                MapScript.Text += "function createMarker(point, title, description, map, iscenter) " +
                    "{ " +
                    "        var marker = new GMarker(point);" +
                    "        GEvent.addListener(marker, 'click', " +
                    "function() {marker.openInfoWindowHtml('<b>' + title + '</b><br/>' + unescape(description));}); " +
                    "        return marker;" +
                    " }";
                // The script calls initializeGMap as soon as it runs. Startup scripts are emitted
                // near the end of the form, after the map_canvas div has been rendered.
                MapScript.Text += "initializeGMap();</script>";
                // The key "googlemap" is registered once per page, so a second instance on the
                // same page adds no second script.
                Page.RegisterStartupScript("googlemap", MapScript.Text);
            }
            catch (Exception ex)
            {
                // Any failure, including a rethrow from GetListAsString, leaves only the message
                // visible, and no script is registered if the failure happens before that
                // registration.
                ltl.Text = ex.Message;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        /// <summary>
        /// Scans the current web's lists for a title matching ListName. For the first match it
        /// builds the bindings array and the centre expression, then stops. If no title matches,
        /// both strings stay unchanged.
        /// </summary>
        protected void GetListAsString(string ListName, ref string jsArray, ref string jsCenter)
        {
            try
            {
                SPListCollection lists = SPContext.Current.Web.Lists;
                foreach (SPList list in lists)
                {
                    // The match ignores case and surrounding whitespace, so " google map list "
                    // matches "Google Map List".
                    if (list.Title.Trim().ToLowerInvariant() == this.ListName.Trim().ToLowerInvariant())
                    {
                        // container for all bindings
                        jsArray += "var mapPoints = {'bindings': [";
                        // Columns are read by the fixed names Title, Latitude, Longitude,
                        // Description and IsCenter, and a null value becomes an empty string.
                        foreach (SPListItem item in list.Items)
                        {
                            //comma seperated strings for each item
                            string Title = (item["Title"] == null) ? "" : item["Title"].ToString();
                            string Latitude = (item["Latitude"] == null) ? "" : item["Latitude"].ToString();
                            string Longitude = (item["Longitude"] == null) ? "" : item["Longitude"].ToString();
                            // the popup shows Description as HTML after unescape(), so it is HTML-encoded, '%' too
                            string Description = (item["Description"] == null) ? "" : SPHttpUtility.HtmlEncode(item["Description"].ToString()).Replace("%", "&#37;").Replace("\r\n", "<br/>");
                            // Lower-casing makes a Boolean field's "True" compare equal to "true"
                            // below.
                            string IsCenter = (item["IsCenter"] == null) ? "" : item["IsCenter"].ToString().ToLower();
                            // Every value is written as a single-quoted JavaScript string and each
                            // object ends with a comma. Two items give "{...},{...}," until the
                            // trailing comma is trimmed.
                            jsArray += "{'Title' : '" + SPHttpUtility.EcmaScriptStringLiteralEncode(SPHttpUtility.HtmlEncode(Title)) + "'," +
                                "'Lat': '" + SPHttpUtility.EcmaScriptStringLiteralEncode(Latitude) + "' , " +
                                "'Long': '" + SPHttpUtility.EcmaScriptStringLiteralEncode(Longitude) + "', " +
                                "'Description' : '" + SPHttpUtility.EcmaScriptStringLiteralEncode(Description) + "', " +
                                "'IsCenter' : '" + SPHttpUtility.EcmaScriptStringLiteralEncode(IsCenter) + "' }," ;
                            // Only the first item flagged "true" sets the centre; later flagged
                            // items are skipped because jsCenter is no longer empty.
                            if (IsCenter == "true" && string.IsNullOrEmpty(jsCenter))
                            {
                                jsCenter += "new GLatLng('" + SPHttpUtility.EcmaScriptStringLiteralEncode(Latitude) + "','" + SPHttpUtility.EcmaScriptStringLiteralEncode(Longitude) + "')";
                            }

                        }
                        // With no flagged item, the first item's coordinates become the centre. An
                        // empty list leaves jsCenter empty, which CreateChildControls reports as
                        // an error.
                        if (string.IsNullOrEmpty(jsCenter) && list.Items.Count > 0)
                        {
                            string Latitude = (list.Items[0]["Latitude"] == null) ? "" : list.Items[0]["Latitude"].ToString();
                            string Longitude = (list.Items[0]["Longitude"] == null) ? "" : list.Items[0]["Longitude"].ToString();
                            jsCenter += "new GLatLng('" + SPHttpUtility.EcmaScriptStringLiteralEncode(Latitude) + "','" + SPHttpUtility.EcmaScriptStringLiteralEncode(Longitude) + "')";

                        }
                        // close js array
                        jsArray = jsArray.TrimEnd(new char[] { ',' });
                        // After the trim, the array closes as "]};". An empty list gives "var
                        // mapPoints = {'bindings': []};".
                        jsArray +=  "]};";

                        // we got list and array, we can return now
                        break;
                    }
                }

            }
            catch (Exception)
            {
                // The rethrow hands the exception to CreateChildControls, which displays its
                // message.
                throw;
            }
        }
    }
}
