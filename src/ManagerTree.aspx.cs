using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.Admin.SingleSignOnManager
{
	/// <summary>
	/// Page hosting the domain, group and user tree; its controls are bound from the markup by
	/// field name, so the names must match the control IDs.
	/// </summary>
	public class ManagerTree : Welririx.UI.Web.Controls.Page
	{
        protected Welririx.UI.Web.Controls.GroupBox RightGroup;
        protected Welririx.UI.Web.Controls.GroupBox LeftGroup;
        protected Welririx.UI.Web.Controls.Splitter Splitter1;
        protected Welririx.UI.Web.Controls.UserControlContainer uccUsers;
        protected Welririx.UI.Web.Controls.NavigationBar nvManagerTree;
        protected Welririx.UI.Web.Controls.MenuCommand mcGroupAdd;
        protected Welririx.UI.Web.Controls.Button btAction;
		protected Welririx.UI.Web.Controls.Tree trDomainsGroupsUsers;

		private void Page_Load(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// InitializeComponent must run before base.OnInit so the Load handler is attached before
		/// the page lifecycle raises Load.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
