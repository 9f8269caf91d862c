namespace ShoutBox
{
    public partial class Login
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm LoginForm;

        protected global::System.Web.UI.WebControls.TextBox Username;

        protected global::System.Web.UI.WebControls.TextBox Password;

        protected global::System.Web.UI.WebControls.Button LoginButton;

        protected global::System.Web.UI.WebControls.Button RegisterButton;
    }
}
