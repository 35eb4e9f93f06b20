<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>GMap.GoogleMap</title></head>
<body>
  <form runat="server">
    <gm:GoogleMap ID="map" runat="server" APIKey="YOUR_API_KEY" ZoomLevel="14" Width="800px" Height="500px"
      enableScrollWheelZoom="true" enableMapTypes="true" ScrollControl="true" />
  </form>
</body>
</html>
