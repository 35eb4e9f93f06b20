<%@ Page Language="C#" %>
<%@ Register TagPrefix="sp" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<script runat="server">
    void Page_Init(object sender, EventArgs e) { pane.SelectedWebPart = map; }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>GoogleMapWebPart.GoogleMapWebPart</title></head>
<body>
  <form runat="server">
    <gm:GoogleMapWebPart ID="map" runat="server" ListName="Offices" LatField="Latitude" LongField="Longitude"
      APIKey="YOUR_API_KEY" Width="800px" Height="500px" />
    <sp:ToolPane ID="pane" runat="server" />
  </form>
</body>
</html>
