/*
 * Dashboard over TaiZhang project records with eight dropdown filters. On the first load it fills
 * the owner, business-type and operator lists. The Admin group, or any user when ViewAll is "Y",
 * sees all records; others see only their own, with the operator list locked. BindGrid turns the
 * current dropdown values into a filtered, ordered query and binds it, and initialize then blanks
 * placeholder rows and reveals the operator column for admins. Each filter change returns to the
 * first page and rebinds, while paging and order changes keep the page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Configuration;
using DBAccess;


namespace ProjectSum
{
	/// <summary>
	/// 工作台总体情况显示
	/// </summary>

	public class ProjectView : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl Container;
		/// <summary>
		/// Every filter uses "全部" as its match-all value, and BindGrid skips a condition whenever
		/// it sees that value.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList drpOwner,drpBizType,drpArchive,drpRequest;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbOp;
		protected System.Web.UI.WebControls.DropDownList drpOp,drpProType,drpProStatus,drpOrder;
		protected System.Web.UI.HtmlControls.HtmlGenericControl NoContent;
		protected System.Web.UI.WebControls.GridView GridView1;
		protected System.Web.UI.WebControls.Label lblCount;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				if (Session["IDGROUP"]==null)
				{				
					//验证未通过，退出
					Response.Redirect("logoff.aspx");
				}

				string strsql="select distinct Owner,b.Id,b.Serial from TaiZhang a join Owner b on a.Owner=b.Name order by b.Id,b.Serial";
				string strOp="select distinct a.Op,b.Name from TaiZhang a join Signon b on a.op=b.id order by a.Op";
				string strBizType="select distinct BizType,b.Id from TaiZhang a join BizType b on a.BizType=b.Name order by b.Id";

				// This test is repeated in initialize to decide whether the operator column is
				// shown.
				if ((string)Session["IDGROUP"]=="Admin" || ConfigurationManager.AppSettings.Get("ViewAll")=="Y")
				{
					//Admin组，可以看到所有项目记录
					if (BindOwner(strsql)>0)
					{
						// The container appears only when at least one owner was found.
						Container.Visible=true;
						BindOp(strOp);
						BindBizType(strBizType);
						lbOp.Visible=true;
						drpOp.Visible=true;
					}
					else
					{
						// NoContent is shown and the grid is never bound on this path.
						NoContent.Visible=true;
						return;

					}
				}					
				else
				{
					//其他组，只看到自己的项目
					strOp="select distinct a.Op,b.Name from TaiZhang a join Signon b on a.op=b.id where a.Op='"+EscapeSql(Session["USERID"])+"'";
					if (BindOp(strOp)>0)
					{
						Container.Visible=true;
						// Preselecting the user's own entry and disabling the list keeps every
						// later BindGrid call filtered to that operator.
						drpOp.Items.FindByValue((string)Session["USERID"]).Selected=true;
						drpOp.Enabled=false;
						strsql="select distinct Owner,b.Id,b.Serial from TaiZhang a join Owner b on a.Owner=b.Name where a.Op='"+EscapeSql(Session["USERID"])+"' order by b.Id,b.Serial";
						// BindOwner's count is not checked here, since the operator query already
						// returned rows.
						BindOwner(strsql);

						strBizType="select distinct BizType,b.Id from TaiZhang a join BizType b on a.BizType=b.Name where a.Op='"+EscapeSql(Session["USERID"])+"' order by b.Id";
						BindBizType(strBizType);
					}
					else
					{
						NoContent.Visible=true;
						return;
					}
				}
				//显示历史记录总表
				BindGrid(drpProType.SelectedValue,drpProStatus.SelectedValue,drpOwner.SelectedValue,drpBizType.SelectedValue,drpArchive.SelectedValue,
					drpRequest.SelectedValue,drpOp.SelectedValue,drpOrder.SelectedValue);

			}
		}

		/// <summary>
		/// Returns the raw row count from the query, and a caller uses it to decide between showing
		/// the container and showing NoContent.
		/// </summary>
		public int BindOwner(string strSql)
		{
			//绑定合同单位
			DataTable dt= new DataTable();
			string strErr=null;
			SqlAccess da=new SqlAccess();
			
			int count=da.Retrieve(strSql,out dt,out strErr);//数据库执行，若大于0，为正常；
			if (count>0)
			{
				for (int i=0;i<dt.Rows.Count;i++)
				{
					// An owner field may join several unit names with '&'. Each name is added
					// once, so rows "A&B" and "B&C" give A, B, C.
					string[] temp=dt.Rows[i][0].ToString().Split('&');
					//分割拼接的字符
					for (int j=0;j<temp.Length;j++)
					{
						if (drpOwner.Items.FindByValue(temp[j])!=null)
						{
							continue;	//同一单位只列一次
						}
						ListItem li=new ListItem();
						li.Text=temp[j];
						li.Value=temp[j];
						drpOwner.Items.Add(li);
					}
				}
				ListItem lt=new ListItem();
				lt.Text="全部";
				lt.Value="全部";
				// The "全部" entry is added only when rows exist, so an empty result leaves the list
				// without a match-all item.
				drpOwner.Items.Insert(0,lt);
			}
			return count;
		}		

		public int BindBizType(string strSql)
		{
			//绑定业务类型
			DataTable dt= new DataTable();
			string strErr=null;
			SqlAccess da=new SqlAccess();
			
			int count=da.Retrieve(strSql,out dt,out strErr);//数据库执行，若大于0，为正常；
			if (count>0)
			{
				for (int i=0;i<dt.Rows.Count;i++)
				{
					ListItem li=new ListItem();
					li.Text=dt.Rows[i][0].ToString();
					li.Value=dt.Rows[i][0].ToString();
					// No de-duplication is done here; the query's DISTINCT supplies unique names.
					drpBizType.Items.Add(li);
				}
				ListItem lt=new ListItem();
				lt.Text="全部";
				lt.Value="全部";
				drpBizType.Items.Insert(0,lt);
			}
			return count;
		}		

		public int BindOp(string strSql)
		{
			//绑定经办人
			DataTable dt= new DataTable();
			string strErr=null;
			SqlAccess da=new SqlAccess();
			
			int count=da.Retrieve(strSql,out dt,out strErr);//数据库执行，若大于0，为正常；
			if (count>0)
			{
				for (int i=0;i<dt.Rows.Count;i++)
				{
					ListItem li=new ListItem();
					// The value is the operator id, which BindGrid compares with Op, while the
					// text is the display name.
					li.Value=dt.Rows[i][0].ToString();
					li.Text=dt.Rows[i][1].ToString();
					drpOp.Items.Add(li);
				}
				ListItem lt=new ListItem();
				lt.Text="全部";
				lt.Value="全部";
				drpOp.Items.Insert(0,lt);
			}
			return count;
		}		

	
		////////////////////////////////////////////////////////////////////////绑定GridView
		public void BindGrid(string strProType,string strProStatus,string strOwner,string strBizType,string strArchive,
													string strRequest,string strOp,string strOrder)
		{			
			//“历史记录”
			
			//SQL查询语句

			string strSql="select Serial,Op,ProjectName,Owner,BizType,ReportDate,subString(ReportSerial,13,8) as ReportSerial1,ReportSerial,";
			// ReportSerial1 is the eight characters starting at position 13 of ReportSerial. Zero
			// amounts for Submit, Approve and Cost display as '/'.
			strSql+="(case when cast(Submit as float)=0 then '/' else Submit end) as Submit,";
			strSql+="(case when cast(Approve as float)=0 then '/' else Approve end) as Approve,";
			strSql+="(case when cast(Cost as float)=0 then '/' else Cost end) as Cost,AttorneyType,Archive,Request,Scan,b.Name,ProType,";
			strSql+="ProStatus from TaiZhang a join signon b on a.op=b.id";

			// A WHERE clause is built only when at least one filter is not "全部". The order
			// dropdown never adds a condition.
			if (!(strProType=="全部" && strProStatus=="全部" && strOwner=="全部" && strBizType=="全部" 
				&& strArchive=="全部" && strRequest=="全部" && strOp=="全部")) 
			{
				//判断用户是否选择某合同单位，
				string strSQLPlus="";
				if (strProType!="全部")
				{
					strSQLPlus+=" and ProType='"+EscapeSql(strProType)+"'";
				}
				if (strProStatus!="全部")
				{
					strSQLPlus+=" and ProStatus='"+EscapeSql(strProStatus)+"'";
				}
				// The owner goes in as parameter @p0, wrapped in '&' so that only whole names
				// match. "B" finds '&B&' in '&A&B&C&' but not inside "AB".
				if (strOwner!="全部")
				{
					//委托单位可能是以&拼接的多个单位，其中含有所选单位即可
					strSQLPlus+=" and charindex('&'+@p0+'&','&'+owner+'&')>0";
				}
				if (strBizType!="全部")
				{
					strSQLPlus+=" and BizTYpe='"+EscapeSql(strBizType)+"'";
				}
				if (strArchive!="全部")
				{
					strSQLPlus+=" and Archive='"+EscapeSql(strArchive)+"'";
				}
				if (strRequest!="全部")
				{
					strSQLPlus+=" and Request='"+EscapeSql(strRequest)+"' ";
				}
				if (strOp!="全部")
				{
					strSQLPlus+=" and Op='"+EscapeSql(strOp)+"' ";
				}
				// The leading " and" is cut off, so " and ProType='x' and Op='y'" becomes "
				// ProType='x' and Op='y'".
				if (strSQLPlus.StartsWith(" and"))
				{
					strSQLPlus=strSQLPlus.Substring(4);
				}
				strSql+=" where "+strSQLPlus;
				
			}
			//判断排序顺序
			if (strOrder=="降序")
			{
				// "降序" sorts descending by ReportSerial, then Serial; any other value sorts
				// ascending.
				strSql+=" order by ReportSerial desc, Serial desc";
			}
			else
			{
				strSql+=" order by ReportSerial, Serial";
			}
			

			DataTable dt= new DataTable();
			string strErr=null;
			SqlAccess da=new SqlAccess();
			
			// strOwner is always passed as @p0, even when no owner condition is in the query.
			int count=da.Retrieve(strSql,new object[]{strOwner},out dt,out strErr);//数据库执行，若大于0，为正常；所选委托单位为参数@p0

			// With zero rows a single blank row is added so the grid still renders. initialize
			// later clears that row because its project name is empty.
			if (count==0)
			{
				//没有产生数据

				DataRow dr=dt.NewRow();
				dr["ProjectName"]="";
				dr["Owner"]="";
				dr["BizType"]="";
				dr["ReportDate"]="";
				dr["ReportSerial1"]="";
				dr["Submit"]="";
				dr["Approve"]="";
				dr["Cost"]="";
				dr["AttorneyType"]="";
				dr["Archive"]="";
				dr["Request"]="";
				dr["Scan"]="";
				dr["Name"]="";
				dr["ProStatus"]="";
				dt.Rows.Add(dr);
			}

			GridView1.DataSource=dt.DefaultView;
			GridView1.DataBind();

			if (count>0)
			{
				lblCount.Text="共"+count+"条记录";
			}
			else
			{
				//没有产生数据，或查询出错
				lblCount.Text="";
				// A negative count alerts the JavaScript-encoded error text; a count of 0 alerts
				// "没有相关数据".
				this.ClientScript.RegisterStartupScript(this.ClientScript.GetType(),"","<script>alert('"+(count<0?HttpUtility.JavaScriptStringEncode(strErr):"没有相关数据")+"');</script>");
			}

			// The footer border is drawn only when all rows fit on one page.
			if (count<=GridView1.PageSize && count>0)
			{
				GridView1.FooterStyle.BorderWidth=1;
			}
			else
			{
				GridView1.FooterStyle.BorderWidth=0;
								
			}			
			// initialize has to follow DataBind because it walks the freshly bound GridView1.Rows.
			initialize();
		}

		/// <summary>
		/// Doubles single quotes, and Convert.ToString turns a null value into an empty string.
		/// </summary>
		private static string EscapeSql(object value)
		{
			//SQL字符串中的单引号转义
			return Convert.ToString(value).Replace("'","''");
		}

		/// <summary>
		/// Cell indexes refer to fixed grid column positions. Cells 5 to 7 that show '/' are padded
		/// with non-breaking spaces.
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

				//单元格用&+空格 补充单元格长度  计算机误差问题
				if (e.Row.Cells[5].Text=="/")
				{
					e.Row.Cells[5].Text="/&nbsp;&nbsp;&nbsp;&nbsp;";
				}
				if (e.Row.Cells[6].Text=="/")
				{
					e.Row.Cells[6].Text="/&nbsp;&nbsp;&nbsp;&nbsp;";
				}
				if (e.Row.Cells[7].Text=="/")
				{
					e.Row.Cells[7].Text="/&nbsp;&nbsp;&nbsp;&nbsp;";
				}

				//归档，为“未归档”字体显示设置红色
				Label lbTemp=(Label)e.Row.FindControl("lbArchive");
				// CellCss1 marks missing steps (未归档, 未开票, 未扫描) and CellCss2 marks pending ones
				// (待开票, and 待定 in the operator cell).
				if (lbTemp.Text=="未归档")
				{
					e.Row.Cells[9].CssClass ="CellCss1";
				}
				lbTemp=(Label)e.Row.FindControl("lbRequest");
				if (lbTemp.Text=="未开票")
				{
					e.Row.Cells[10].CssClass ="CellCss1";
				}
				if (lbTemp.Text=="待开票")
				{
					e.Row.Cells[10].CssClass ="CellCss2";
				}

				lbTemp=(Label)e.Row.FindControl("lbScan");
				if (lbTemp.Text=="未扫描")
				{
					e.Row.Cells[11].CssClass="CellCss1";
				}

				// A cancelled status (取消) is shown as white text on red.
				if (e.Row.Cells[14].Text=="取消")
				{
					e.Row.Cells[14].BackColor=System.Drawing.Color.Red;
					e.Row.Cells[14].ForeColor=System.Drawing.Color.White;
				}
				
				//其他操作；
	
				lbTemp=(Label)e.Row.FindControl("lbOp");
				if (lbTemp.Text=="待定")
				{
					e.Row.Cells[12].CssClass="CellCss2";
				}
				
				
				
			}		
		
		}

		public void initialize()
		{
			//用来初始化表格中的内容
			for (int k=0;k<GridView1.Rows.Count;k++)
			{
				Label lbTemp=(Label)(GridView1.Rows[k].FindControl("projName"));
				// An empty project label marks the placeholder row from BindGrid, and all of its
				// cell controls are removed.
				if (lbTemp.Text=="")
				{
					GridView1.Rows[k].Controls.Clear();
				}
			}

			if ((string)Session["IDGROUP"]=="Admin" || ConfigurationManager.AppSettings.Get("ViewAll")=="Y")
			{
				// Column 12 is made visible only under the same Admin or ViewAll test used in
				// Page_Load.
				GridView1.Columns[12].Visible=true;
			}

		}
		protected void GridView_PageIndexChanging(Object sender, GridViewPageEventArgs e)
		{
			//翻页操作
			GridView1.PageIndex=e.NewPageIndex;
			GridView_PageIndexChanged(sender,e);	//Mono未用DataSourceID时不触发PageIndexChanged
		}

		public void GridView_PageIndexChanged(Object sender, EventArgs e)
		{
			//翻页，执行查询
			BindGrid(drpProType.SelectedValue,drpProStatus.SelectedValue,drpOwner.SelectedValue,drpBizType.SelectedValue,
				drpArchive.SelectedValue,drpRequest.SelectedValue,drpOp.SelectedValue,drpOrder.SelectedValue);
		}

		/////////////////////////////////////
		///筛选条件的改变事件；
		protected void drpProType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Returning to page 0 before rebinding keeps a new, possibly shorter result from
			// opening past its last page.
			GridView1.PageIndex=0;
			BindGrid(drpProType.SelectedValue,drpProStatus.SelectedValue,drpOwner.SelectedValue,drpBizType.SelectedValue,
				drpArchive.SelectedValue,drpRequest.SelectedValue,drpOp.SelectedValue,drpOrder.SelectedValue);
		}

		protected void drpOp_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			GridView1.PageIndex=0;
			BindGrid(drpProType.SelectedValue,drpProStatus.SelectedValue,drpOwner.SelectedValue,drpBizType.SelectedValue,
				drpArchive.SelectedValue,drpRequest.SelectedValue,drpOp.SelectedValue,drpOrder.SelectedValue);
		}

		protected void drpProStatus_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			GridView1.PageIndex=0;
			BindGrid(drpProType.SelectedValue,drpProStatus.SelectedValue,drpOwner.SelectedValue,drpBizType.SelectedValue,
				drpArchive.SelectedValue,drpRequest.SelectedValue,drpOp.SelectedValue,drpOrder.SelectedValue);
		}

		protected void drpOwner_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			GridView1.PageIndex=0;
			BindGrid(drpProType.SelectedValue,drpProStatus.SelectedValue,drpOwner.SelectedValue,drpBizType.SelectedValue,
				drpArchive.SelectedValue,drpRequest.SelectedValue,drpOp.SelectedValue,drpOrder.SelectedValue);
		}

		protected void drpBizType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			GridView1.PageIndex=0;
			BindGrid(drpProType.SelectedValue,drpProStatus.SelectedValue,drpOwner.SelectedValue,drpBizType.SelectedValue,
				drpArchive.SelectedValue,drpRequest.SelectedValue,drpOp.SelectedValue,drpOrder.SelectedValue);
		}

		protected void drpArchive_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			GridView1.PageIndex=0;
			BindGrid(drpProType.SelectedValue,drpProStatus.SelectedValue,drpOwner.SelectedValue,drpBizType.SelectedValue,
				drpArchive.SelectedValue,drpRequest.SelectedValue,drpOp.SelectedValue,drpOrder.SelectedValue);
		}

		protected void drpRequest_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			GridView1.PageIndex=0;
			BindGrid(drpProType.SelectedValue,drpProStatus.SelectedValue,drpOwner.SelectedValue,drpBizType.SelectedValue,
				drpArchive.SelectedValue,drpRequest.SelectedValue,drpOp.SelectedValue,drpOrder.SelectedValue);
		}
		/// <summary>
		/// The current page index is kept and only the sort order changes.
		/// </summary>
		protected void drpOrder_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			//分页不变，直接读取数据显示
			BindGrid(drpProType.SelectedValue,drpProStatus.SelectedValue,drpOwner.SelectedValue,drpBizType.SelectedValue,
				drpArchive.SelectedValue,drpRequest.SelectedValue,drpOp.SelectedValue,drpOrder.SelectedValue);
		}
	}
}
