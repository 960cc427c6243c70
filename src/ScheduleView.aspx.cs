/*
 * Shows t_schedule rows for the Admin group in a paged, filterable GridView on an ordinary
 * postback page. The first load fills the owner, biz type, op and status drop-downs from distinct
 * t_schedule values, each led by "全部", and then binds the grid. Every filter change, order change
 * and page change calls BindGrid again with all five selections, which rebuilds the query from
 * scratch. An empty result is bound as one blank row that initialize then clears.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DBAccess;
using System.Data;

namespace ProjectSum
{
    public partial class ScheduleView : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // Response.Redirect ends the response, so nothing below runs for a non-admin; the
                // check is made only on the first request.
                if((string)Session["IDGROUP"] != "Admin")
                    Response.Redirect("logoff.aspx");
                string strSql = "select distinct Owner,b.Id,b.Serial from t_schedule a join Owner b on a.Owner=b.Name order by b.Id,b.Serial";
                // A result of 0 or less from the owner query shows NoContent instead of the
                // container and skips the other lists and the grid.
                if (BindOwner(strSql) > 0)
                {
                    Container.Visible = true;
                }
                else
                {
                    NoContent.Visible = true;
                    return;
                }
                strSql = "select distinct BizType,b.Id from t_schedule a join BizType b on a.BizType=b.Name order by b.Id";
                BindBizType(strSql);
                strSql = "select distinct Op,Name from t_schedule a join signon b on a.Op=b.Id order by Name";
                BindOp(strSql);
                strSql = "select distinct Status from t_schedule order by Status";
                BindStatus(strSql);
                BindGrid(drpOwner.SelectedValue, drpBizType.SelectedValue, drpStatus.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
            }
        }

        /// <summary>
        /// An Owner value can hold several owners joined by '&amp;', so each part is added once,
        /// and FindByValue skips repeats; rows "A&amp;B" and "B" give the items A and B. "全部" is
        /// inserted at index 0 after the loop, so it is the item selected by default.
        /// </summary>
        public int BindOwner(string strSql)
        {   
            DataTable dt = new DataTable();
            string strResult = default(string); // 初始值是null
            SqlAccess sa = new SqlAccess();
            int iResult = sa.Retrieve(strSql, out dt, out strResult);
            if (iResult > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string[]  vOwner = dt.Rows[i][0].ToString().Split('&');
                    for (int j = 0; j < vOwner.Length; j++)
                    {
                        if (this.drpOwner.Items.FindByValue(vOwner[j]) != null)
                        {
                            continue;   // 同一单位只列一次
                        }
                        ListItem item = new ListItem();
                        item.Text = vOwner[j];
                        item.Value = vOwner[j];
                        this.drpOwner.Items.Add(item);
                    }
                }
                ListItem item1 = new ListItem();
                item1.Text = "全部";
                item1.Value = "全部";
                this.drpOwner.Items.Insert(0, item1);
            }
            return iResult;
            
        }

        /// <summary>
        /// Each row's first column becomes both the text and the value of an item, and "全部" goes
        /// first; Page_Load ignores the returned code.
        /// </summary>
        public int BindBizType(string strSql)
        {
            DataTable dt = new DataTable();
            string strResult = default(string); // 初始值是null
            SqlAccess sa = new SqlAccess();
            int iResult = sa.Retrieve(strSql, out dt, out strResult);
            if (iResult > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ListItem item = new ListItem();
                    item.Text = dt.Rows[i][0].ToString();
                    item.Value = dt.Rows[i][0].ToString();
                    this.drpBizType.Items.Add(item);
                }
                ListItem item1 = new ListItem();
                item1.Text = "全部";
                item1.Value = "全部";
                this.drpBizType.Items.Insert(0, item1);
            }
            return iResult;
        }

        public int BindStatus(string strSql)
        {
            DataTable dt = new DataTable();
            string strResult = default(string); // 初始值是null
            SqlAccess sa = new SqlAccess();
            int iResult = sa.Retrieve(strSql, out dt, out strResult);
            if (iResult > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ListItem item = new ListItem();
                    item.Text = dt.Rows[i][0].ToString();
                    item.Value = dt.Rows[i][0].ToString();
                    this.drpStatus.Items.Add(item);
                }
                ListItem item1 = new ListItem();
                item1.Text = "全部";
                item1.Value = "全部";
                this.drpStatus.Items.Insert(0, item1);
            }
            return iResult;
        }


        /// <summary>
        /// Items show the signon Name but carry the Op id as value, so BindGrid's Op filter
        /// compares ids.
        /// </summary>
        public int BindOp(string strSql)
        {
            DataTable dt = new DataTable();
            string strResult = default(string); // 初始值是null
            SqlAccess sa = new SqlAccess();
            int iResult = sa.Retrieve(strSql, out dt, out strResult);
            if (iResult > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ListItem item = new ListItem();
                    item.Value = dt.Rows[i][0].ToString();
                    item.Text = dt.Rows[i][1].ToString();
                    this.drpOp.Items.Add(item);
                }
                ListItem item1 = new ListItem();
                item1.Text = "全部";
                item1.Value = "全部";
                this.drpOp.Items.Insert(0, item1);
            }
            return iResult;
        }

        public void BindGrid(String strOwner,String strBizType,String strStatus,String strOp,String strOrder)
        {
            string strSql = "select Serial,ProjName,Owner,BizType,AttoDate,";
            // Progress1 is Progress from its first line feed onward, line feed included. For
            // 'ab\ncd' (LEN 5, line feed at 3) this is substring(3,3), which gives '\ncd'. With no
            // line feed CHARINDEX gives 0, and substring(0, LEN+1) returns the whole text.
            strSql += "substring(Progress,CHARINDEX(CHAR(10), Progress),LEN(progress)-CHARINDEX(CHAR(10), Progress)+1) as Progress1,";
            strSql += "Progress,PlanDate,ActuDate,Status,AttoType,Name,subString(ReportSerial,13,8) as ReportSerial1,ReportSerial from t_schedule a join signon b on a.op=b.id";
            if (!(strOwner == "全部" && strBizType == "全部" && strStatus == "全部" && strOp == "全部"))
            {
                string strSubSql = "";
                if (strOwner != "全部")
                {
                    // Wrapping both sides in '&' matches only whole owner names: '&A&' is found in
                    // '&A&B&', but '&A&' is not found in '&AB&C&'.
                    strSubSql += " and charindex('&'+@p0+'&','&'+owner+'&')>0";   // 多个委托单位以&连接
                }
                if (strBizType != "全部")
                {
                    strSubSql += " and BizTYpe='" + strBizType.Replace("'", "''") + "'";
                }
                if (strStatus != "全部")
                {
                    strSubSql += " and Status='" + strStatus.Replace("'", "''") + "' ";
                }
                if (strOp != "全部")
                {
                    strSubSql += " and Op='" + strOp.Replace("'", "''") + "' ";
                }
                // The outer condition ensures at least one clause, and every clause starts with "
                // and", so removing four characters leaves text that begins with a space after
                // "where".
                if (strSubSql.StartsWith(" and"))
                {
                    strSubSql = strSubSql.Substring(4);
                }
                strSql += " where " + strSubSql;
            }
            strSql +=" order by AttoDate ";
            if (strOrder == "降序")
            {
                strSql += "desc";
            }
            strSql +=",Serial desc";
            DataTable dt = new DataTable();
            string strResult = default(String);
            SqlAccess sa = new SqlAccess();
            // @p0 is always supplied, even when the query has no owner clause to use it.
            int iResult = sa.Retrieve(strSql, new object[] { strOwner }, out dt, out strResult);
            // With no rows, a blank row is added so the grid still binds one row, and initialize
            // clears that row's cells afterwards; columns not set here stay null.
            if (iResult == 0)
            {
                DataRow dr = dt.NewRow();
                dr["ProjName"] = "";
                dr["Owner"] = "";
                dr["BizType"] = "";
                dr["AttoDate"] = "";
                dr["Progress1"] = "";
                dr["PlanDate"] = "";
                dr["ActuDate"] = "";
                dr["Status"] = "";
                dr["AttoType"] = "";
                dr["Name"] = "";
                dt.Rows.Add(dr);
            }
            GridView1.DataSource = dt.DefaultView;
            GridView1.DataBind();
            if (iResult > 0)
            {
                this.lblCount.Text = "共" + iResult + "条记录";
            }
            else
            {
                this.lblCount.Text = "";
                ClientScript.RegisterStartupScript(this.ClientScript.GetType(), "", "<script>alert('没有相关数据');</script>");
            }
            // The footer gets a border only when the result count is between 1 and PageSize, so
            // everything fits on one page.
            if (iResult <= GridView1.PageSize && iResult > 0)
            {
                GridView1.FooterStyle.BorderWidth = 1;
            }
            else
            {
                GridView1.FooterStyle.BorderWidth = 0;
            }
            initialize();
        }

        /// <summary>
        /// The hover script keeps the old background in a global variable c and restores it on
        /// mouseout. Cell 7 gets CellCss2 when the op label reads "待定", and cell 9 gets CellCss1
        /// when the status is not "已完成". These cell indexes must match the column order in the
        /// markup.
        /// </summary>
        protected void GridView_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // 鼠标经过时，行背景色变 
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                e.Row.Attributes.Add("onmouseover", "c=this.style.backgroundColor;this.style.backgroundColor='#04FFF9'");
                e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=c");
                Label lbOp = (Label)e.Row.FindControl("lbOp"); 
                if (lbOp.Text == "待定")
                {
                    e.Row.Cells[7].CssClass = "CellCss2";
                }
                Label lbStatus = (Label)e.Row.FindControl("lbStatus");
                if (lbStatus.Text != "已完成")
                {
                    e.Row.Cells[9].CssClass = "CellCss1";
                }
            }
        }

        /// <summary>
        /// Clears the cells of every row whose projName label is empty; this is how the placeholder
        /// row added by BindGrid disappears.
        /// </summary>
        public void initialize()
        {
            for (int i = 0; i < GridView1.Rows.Count; i++)
            {
                Label projName = (Label)GridView1.Rows[i].FindControl("projName");
                if (projName.Text == "")
                {
                    GridView1.Rows[i].Controls.Clear();
                }
            }
        }

        /// <summary>
        /// The new PageIndex takes effect because the data are fetched again and rebound.
        /// </summary>
        protected void GridView_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            this.GridView1.PageIndex = e.NewPageIndex;
            GridView_PageIndexChanged(sender, e);  //Mono未用DataSourceID时不触发PageIndexChanged
        }

        public void GridView_PageIndexChanged(object sender, EventArgs e)
        {
            BindGrid(drpOwner.SelectedValue, drpBizType.SelectedValue, drpStatus.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
        }

        /// <summary>
        /// A filter change returns to the first page, since the old index may lie past the end of
        /// the new result; changing only the order keeps the current page.
        /// </summary>
        protected void drpOp_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.GridView1.PageIndex = 0;
            BindGrid(drpOwner.SelectedValue, drpBizType.SelectedValue, drpStatus.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
        }

        protected void drpOwner_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.GridView1.PageIndex = 0;
            BindGrid(drpOwner.SelectedValue, drpBizType.SelectedValue, drpStatus.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
        }

        protected void drpBizType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.GridView1.PageIndex = 0;
            BindGrid(drpOwner.SelectedValue, drpBizType.SelectedValue, drpStatus.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
        }

        protected void drpStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.GridView1.PageIndex = 0;
            BindGrid(drpOwner.SelectedValue, drpBizType.SelectedValue, drpStatus.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
        }

        protected void drpOrder_SelectedIndexChanged(object sender, EventArgs e)
        {
            BindGrid(drpOwner.SelectedValue, drpBizType.SelectedValue, drpStatus.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
        }
    

    }
}
