/*
 * A sign-in page that passes the entered credentials to the Database procedures and branches on
 * their result codes. A login code of "0" stores the username in session and redirects to
 * Default.aspx, and "1" shows an alert. Registration shows a success or username-taken alert. Any
 * other code produces no response. Visitors who already have session data are redirected away on
 * load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

namespace ShoutBox
{
    public partial class Login : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Any session entry, not only Username, counts as signed in.
            if(Session.Count == 0)
            {
                Session.Clear();
            }
            else
            {
                Response.Redirect("/Default.aspx");
            }
        }

        protected void LoginButton_Click(object sender, EventArgs e)
        {
            string sUsername = Username.Text;
            string sPassword = Password.Text;
            string sLogin = Database.LoginUser(sUsername, sPassword);

            //Returns the value of the login procedure
            switch(sLogin){
                case "0":
                    Session["Username"] = sUsername;
                    // Response.Redirect ends the response here, so the break after it is not
                    // reached.
                    Response.Redirect("/Default.aspx");
                    break;
                case "1":
                    Response.Write("<script>alert('Invalid Username or Password');</script>");
                    // Clears the session so the next load does not treat this visitor as signed
                    // in.
                    Session.Clear();
                    break;
            }
        }

        protected void RegisterButton_Click(object sender, EventArgs e)
        {
            string sUsername = Username.Text;
            string sPassword = Password.Text;
            string sLogin = Database.RegisterUser(sUsername, sPassword);

            //Returns the value of the register procedure
            switch (sLogin)
            {
                case "0":
                    // JavaScriptStringEncode escapes quotes and backslashes so the name stays
                    // inside the single-quoted alert string.
                    Response.Write("<script>alert('The Account " + HttpUtility.JavaScriptStringEncode(sUsername) + " Has Been Registered Successfully');</script>");
                    break;
                case "1":
                    // Code "1" means the username is already in use; nothing is written to the
                    // session.
                    Response.Write("<script>alert('The Username " + HttpUtility.JavaScriptStringEncode(sUsername) + " Is Currently In Use');</script>");
                    break;
            }
        }
    }
}
