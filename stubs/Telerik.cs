// Stand-in for Telerik.Web.UI: the two control types that Default.aspx.designer.cs declares; nothing of them is called.
namespace Telerik.Web.UI
{
    public class RadScriptManager
    {
    }

    public class RadAjaxManager
    {
    }
}
