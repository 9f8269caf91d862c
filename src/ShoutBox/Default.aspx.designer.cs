namespace ShoutBox
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm ChatForm;

        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::System.Web.UI.WebControls.TextBox MessageArea;

        protected global::System.Web.UI.WebControls.Button SendMessage;

        protected global::System.Web.UI.WebControls.Label ActiveUsers;

        protected global::System.Web.UI.WebControls.Label Notice;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl MainChat;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ActiveUserList;
    }
}
