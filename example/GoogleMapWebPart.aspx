<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>GoogleMapWebPart.GoogleMapWebPart</title></head>
<body>
  <form runat="server">
    <gm:GoogleMapWebPart ID="map" runat="server" ListName="Offices" LatField="Latitude" LongField="Longitude"
      APIKey="YOUR_API_KEY" Width="800px" Height="500px" />
  </form>
</body>
</html>
