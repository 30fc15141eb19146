namespace FT
{
    /// <summary>The site's base page.</summary>
    public class BasePageUI : System.Web.UI.Page
    {
    }
}
