/*
 * Shows a paged grid of all operation log entries to users whose session AUTHLEVEL is at least 4.
 * BindGrid runs one union query over OpRec for six log types and binds it on the first load and
 * again on each page change. RowDataBound adds hover highlighting to data rows.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DBAccess;

namespace ProjectSum
{
	/// <summary>
	/// OpRecView 的摘要说明。
	/// </summary>
	public class OpRecView : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.GridView GridView1;
		protected System.Web.UI.WebControls.Label lblCount;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				// A missing AUTHLEVEL converts to 0, so users without one are redirected.
				if (Convert.ToInt16(Session["AUTHLEVEL"])<4)
				{
					//验证未通过，退出
					Response.Redirect("logoff.aspx");
				}

				//显示操作记录总表
				BindGrid();
			}
		}

		////////////////////////////////////////////////////////////////////////绑定GridView
		public void BindGrid()
		{			
			//“操作记录”
			
			//SQL查询语句
			string strSql="select Type,cast(a.Serial as varchar) as Serial,ProjName,Name,a.Op,replace(a.Remark,'$','；') as Remark,";
			// Types S, P and B are joined to their own project tables for the project name, and
			// '$' in their remarks is shown as '；'.
			strSql+="convert(varchar,a.OpTs,120) as opts from OpRec a join t_schedule b on a.Serial=b.Serial join signon c on a.Id=c.Id ";
			strSql+="where Type='S' ";
			strSql+="union ";
			strSql+="select Type,cast(a.Serial as varchar) as Serial,ProjectName as ProjName,Name,a.Op,replace(a.Remark,'$','；') as Remark,";
			strSql+="convert(varchar,a.OpTs,120) as opts from OpRec a join TaiZhang b on a.Serial=b.Serial join signon c on a.Id=c.Id ";
			strSql+="where Type='P' ";
			strSql+="union ";
			strSql+="select Type,cast(a.Serial as varchar) as Serial,ProjectName as ProjName,Name,a.Op,replace(a.Remark,'$','；') as ";
			strSql+="Remark,convert(varchar,a.OpTs,120) as opts from OpRec a join BianZhi b on a.Serial=b.Serial join signon c on ";
			strSql+="a.Id=c.Id where Type='B' ";
			strSql+="union ";
			strSql+="select Type,cast(a.Serial as varchar) as Serial,SUBSTRING(Remark,1,LEN(Remark)-CHARINDEX('$',REVERSE(Remark))) as ProjName,";
			strSql+="Name,a.Op,SUBSTRING(Remark,LEN(Remark)-CHARINDEX('$',REVERSE(Remark))+2,LEN(Remark)) as Remark,convert(varchar,a.OpTs,120) as opts ";
			// For types 'O' and 'R' the remark holds the project name before its last '$'.
			// "Proj$A$note" gives ProjName "Proj$A" and Remark "note".
			strSql+="from OpRec a join signon b on a.Id=b.Id where Type in ('O','R') ";
			// UNION drops duplicate rows, and the final ORDER BY sorts all parts together by time,
			// newest first.
			strSql+="order by Opts desc";
						

			DataTable dt= new DataTable();
			string strErr=null;
			SqlAccess da=new SqlAccess();
			
			int count=da.Retrieve(strSql,out dt,out strErr);//数据库执行，若大于0，为正常；
			
			GridView1.DataSource=dt.DefaultView;
			GridView1.DataBind();

			if (count>0)
			{
				// The count label is set only when the query returned rows.
				lblCount.Text="共"+count+"条记录";
			}

			// The footer border is drawn only when every row fits on one page.
			if (count<=GridView1.PageSize && count>0)
			{
				GridView1.FooterStyle.BorderWidth=1;
			}
			else
			{
				GridView1.FooterStyle.BorderWidth=0;
								
			}			
		}

		/// <summary>
		/// The hover script saves the row's colour in the page-global variable c and restores it on
		/// mouseout.
		/// </summary>
		protected void GridView_RowDataBound(object sender, GridViewRowEventArgs e) 
		{
			//添加鼠标移动颜色
			if (e.Row.RowType == DataControlRowType.DataRow)
			{
				//当鼠标停留时更改背景色 
				e.Row.Attributes.Add("onmouseover","c=this.style.backgroundColor;this.style.backgroundColor='#04FFF9'"); 
				

				//当鼠标移开时还原背景色 
				e.Row.Attributes.Add("onmouseout","this.style.backgroundColor=c"); 


			}		
		
		}

		protected void GridView_PageIndexChanging(Object sender, GridViewPageEventArgs e)
		{
			//翻页操作
			GridView1.PageIndex=e.NewPageIndex;
			GridView_PageIndexChanged(sender,e);	//Mono未用DataSourceID时不触发PageIndexChanged
		}

		/// <summary>
		/// Rebinds with the PageIndex already set by the caller.
		/// </summary>
		public void GridView_PageIndexChanged(Object sender, EventArgs e)
		{
			//翻页，执行查询
			BindGrid();
		}
	}
}
