using System.Web.UI.WebControls;

// Mono's System.Web throws NotImplementedException from WebPart.Direction, which rendering reads:
// web.config maps GMap.GoogleMap to this class.
public class MonoGoogleMap : GMap.GoogleMap
{
    public override ContentDirection Direction { get { return ContentDirection.NotSet; } set { } }
}
