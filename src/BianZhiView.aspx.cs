/*
 * Lists BianZhi records, joined to sign-on names, in a paged grid filtered by seven drop-downs. On
 * first load Page_Load fills the owner and operator lists from the data itself. Administrators, or
 * any user when the ViewAll app setting is "Y", see every owner and operator; other users get only
 * their own rows, with the operator list locked to their id. Each filter handler calls BindGrid
 * with the current selections, where "全部" in any list means no condition on that column. BindGrid
 * ends in initialize, which hides the blank placeholder row and may show the operator column.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using DBAccess;
using System.Configuration;
namespace ProjectSum
{
    public partial class BianZhiView : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack == true)
            {
                // Response.Redirect with one argument ends the response, so the code below runs
                // only when a group is in the session.
                if (Session["IDGROUP"] == null)
                {
                    Response.Redirect("logoff.aspx");
                }
                string strSql1 = "select distinct Owner,b.Id,b.Serial from BianZhi a join Owner b on a.Owner=b.Name order by b.Id,b.Serial";
                string strSql2 = "select distinct a.Op,b.Name from BianZhi a join Signon b on a.op=b.id order by a.Op";
                // initialize uses the same test to show the operator column, so change the two
                // together.
                if (Session["IDGROUP"].ToString() == "Admin" || ConfigurationManager.AppSettings.Get("ViewAll") == "Y")
                {
                    // A count below one means no BianZhi row has a matching Owner, so the page
                    // shows the empty notice and skips binding the grid.
                    if (BindOwner(strSql1) > 0)
                    {
                        Container.Visible = true;
                        BindOp(strSql2);
                        lbOp.Visible = true;
                        drpOp.Visible = true;
                    }
                    else
                    {
                        NoContent.Visible = true;
                        return;
                    }
                }
                else
                {
                    // Doubling single quotes keeps the user id inside the SQL string literal.
                    strSql2 = "select distinct a.Op,b.Name from BianZhi a join Signon b on a.op=b.id where a.Op='" + Convert.ToString(Session["USERID"]).Replace("'", "''") + "'";
                    // The operator list is filled first, for two reasons: if the user has no rows
                    // there is nothing to show, and the list must hold the user's id before that
                    // id can be selected and locked below.
                    if (BindOp(strSql2) > 0)
                    {
                        Container.Visible = true;
                        drpOp.Items.FindByValue(Session["USERID"].ToString()).Selected = true;
                        drpOp.Enabled = false;
                        // Owners are limited to those on this user's rows, so the owner filter
                        // offers nothing outside the user's own records.
                        strSql1 = "select distinct Owner,b.Id,b.Serial from BianZhi a join Owner b on a.Owner=b.Name where a.Op='" + Convert.ToString(Session["USERID"]).Replace("'", "''") + "' order by b.Id,b.Serial";
                        BindOwner(strSql1);
                    }
                    else
                    {
                        NoContent.Visible = true;
                        return;
                    }
                }
                // The owner list starts on "全部" and the operator list on "全部" or the locked user
                // id. This first bind therefore shows everything the user may see, and a
                // restricted user sees only their own rows.
                BindGrid(drpProType.SelectedValue, drpProStatus.SelectedValue, drpOwner.SelectedValue, drpArchive.SelectedValue, drpRequest.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
            }
        }
        /// <summary>
        /// Fills the owner filter from the first column of each row, splitting on '&amp;' so one
        /// record can name several owners: the value "A&amp;B" adds items A and B. "全部" is inserted
        /// at the top only when rows came back, and the Retrieve count is returned for the caller's
        /// empty check.
        /// </summary>
        public int BindOwner(string strSql)
        {
            DataTable dtItems = new DataTable();
            string strResult;
            SqlAccess ma = new SqlAccess();
            int ir = ma.Retrieve(strSql, out dtItems, out strResult);
            if (ir > 0)
            {
                for (int i = 0; i < dtItems.Rows.Count; i++)
                {
                    string s = dtItems.Rows[i][0].ToString();
                    string[] sArray = s.Split('&');
                    for (int j = 0; j < sArray.Length; j++)
                    {
                        ListItem li = new ListItem();
                        li.Text = sArray[j];
                        li.Value = sArray[j];
                        drpOwner.Items.Add(li);
                    }
                }
                ListItem li0 = new ListItem();
                li0.Text = "全部";
                li0.Value = "全部";
                drpOwner.Items.Insert(0, li0);
            }
            return ir;
        }
        /// <summary>
        /// Fills the operator filter with the operator id as value and the sign-on name as text,
        /// then puts "全部" first. BindGrid filters Op by the value, not the text.
        /// </summary>
        public int BindOp(String strSql)
        {
            DataTable dtItems = new DataTable();
            string strResult;
            SqlAccess ma = new SqlAccess();
            int ir = ma.Retrieve(strSql, out dtItems, out strResult);
            if (ir > 0)
            {
                for (int i = 0; i < dtItems.Rows.Count; i++)
                {
                    ListItem li = new ListItem();
                    li.Value = dtItems.Rows[i][0].ToString();
                    li.Text = dtItems.Rows[i][1].ToString();
                    drpOp.Items.Add(li);
                }
                ListItem li0 = new ListItem();
                li0.Text = "全部";
                li0.Value = "全部";
                drpOp.Items.Insert(0, li0);
            }
            return ir;
        }
        /// <summary>
        /// Builds and runs the grid query from the filter values. A value equal to "全部" adds no
        /// condition, and strOrder "降序" sorts by Serial descending instead of ascending.
        /// </summary>
        public void BindGrid(string strProType, string strProStatus, string strOwner, string strArchive, string strRequest, string strOp, string strOrder)
        {
            string strSql = "select Serial,Op,ProjectName,Owner,ReportDate,";
            // Zero amounts are shown as '/' for Approve and as an empty cell for Cost, not as 0.
            strSql += "(case when cast(Approve as float)=0 then '/' else Approve end) as Approve,";
            strSql += "(case when cast(Cost as float)=0 then '' else Cost end) as Cost,Archive,Request,Scan,b.Name,ProType,";
            strSql += "ProStatus from BianZhi a join signon b on a.op=b.id";
            // The where clause is added only when at least one filter is set, so strWhere is never
            // empty below.
            if (strProType != "全部" || strProStatus != "全部" || strOwner != "全部" || strArchive != "全部" || strRequest != "全部" || strOp != "全部")
            {
                string strWhere = "";
                if (strProType != "全部")
                {
                    strWhere += " and ProType='" + (strProType ?? "").Replace("'", "''") + "'";
                }
                if (strProStatus != "全部")
                {
                    strWhere += " and ProStatus='" + (strProStatus ?? "").Replace("'", "''") + "'";
                }
                if (strOwner != "全部")
                {
                    strWhere += " and owner='" + (strOwner ?? "").Replace("'", "''") + "'";
                }
                if (strArchive != "全部")
                {
                    strWhere += " and Archive='" + (strArchive ?? "").Replace("'", "''") + "'";
                }
                if (strRequest != "全部")
                {
                    strWhere += " and Request='" + (strRequest ?? "").Replace("'", "''") + "' ";
                }
                if (strOp != "全部")
                {
                    strWhere += " and Op='" + (strOp ?? "").Replace("'", "''") + "' ";
                }
                // Each condition starts with " and", so dropping the first four characters leaves
                // a valid list. For example, ProType "A" with Op "7" gives " ProType='A' and
                // Op='7' " after "where".
                if (strWhere.StartsWith(" and"))
                {
                    strWhere = strWhere.Substring(4);
                }
                strSql += " where " + strWhere;
            }
            strSql+=" order by Serial ";
            if (strOrder == "降序")
            {
                strSql += " desc";
            }
            DataTable dt = new DataTable();
            string strResult;
            SqlAccess ma = new SqlAccess();
            int ir = ma.Retrieve(strSql, out dt, out strResult);
            // With no rows, a blank row is added so the grid still renders its layout. initialize
            // later clears that row's cells because its project name is empty.
            if (ir == 0)
            {
                DataRow row = dt.NewRow();
                row["ProjectName"] = "";
                row["Owner"] = "";
                row["ReportDate"] = "";
                row["Approve"] = "";
                row["Cost"] = "";
                row["Archive"] = "";
                row["Request"] = "";
                row["Scan"] = "";
                row["ProType"] = "";
                row["ProStatus"] = "";
                dt.Rows.Add(row);
            }
            GridView1.DataSource = dt.DefaultView;
            GridView1.DataBind();
            // The count label and the no-data alert follow the query result, not the placeholder
            // row.
            if (ir > 0)
            {
                lblCount.Text = "共" + ir + "条记录";
            }
            else
            {
                lblCount.Text = "";
                ClientScript.RegisterStartupScript(ClientScript.GetType(), "", "<script>alert('没有相关数据');</script>");
            }
            // The footer border is drawn only when all rows fit on one page.
            if (ir <= GridView1.PageSize && ir > 0)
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
        /// Adds a hover highlight and colours status cells. The cell indices are positions in the
        /// grid's column list, so reordering columns means changing them here.
        /// </summary>
        protected void GridView_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // The old background is kept in the page-global variable c so mouseout can restore
                // it.
                e.Row.Attributes.Add("onmouseover", "c=this.style.backgroundColor;this.style.backgroundColor='#04FFF9'");
                e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=c");
                // "未归档", "未开票" and "未扫描" are marked yellow, "待开票" pink and "取消" red.
                if (e.Row.Cells[5].Text == "未归档")
                {
                    e.Row.Cells[5].BackColor = System.Drawing.Color.Yellow;
                }
                if (e.Row.Cells[6].Text == "未开票")
                {
                    e.Row.Cells[6].BackColor = System.Drawing.Color.Yellow;
                }
                if (e.Row.Cells[6].Text == "待开票")
                {
                    e.Row.Cells[6].BackColor = System.Drawing.Color.Pink;
                }
                if (e.Row.Cells[7].Text == "未扫描")
                {
                    e.Row.Cells[7].BackColor = System.Drawing.Color.Yellow;
                }
                if (e.Row.Cells[10].Text == "取消")
                {
                    e.Row.Cells[10].BackColor = System.Drawing.Color.Red;
                }
                // The operator label inside the row, not a cell's text, decides whether cell 8 is
                // highlighted.
                Label lbop = (Label)e.Row.FindControl("lbOp");
                if (lbop.Text == "待定")
                {
                    e.Row.Cells[8].BackColor = System.Drawing.Color.Yellow;
                }
            }
        }
        /// <summary>
        /// Runs after every bind. Rows whose projName label is empty lose all their cells, which
        /// hides the placeholder added for an empty result. Column 8 is made visible for the same
        /// users who see all data, and nothing here hides it again.
        /// </summary>
        public void initialize()
        {
            for (int i = 0; i < GridView1.Rows.Count; i++)
            {
                Label projname = (Label)GridView1.Rows[i].FindControl("projName");
                if (projname.Text == "")
                {
                    GridView1.Rows[i].Controls.Clear();
                }
            }
            if ((string)Session["IDGROUP"] == "Admin" || ConfigurationManager.AppSettings.Get("ViewAll") == "Y")
            {
                GridView1.Columns[8].Visible = true;
            }
        }
        protected void GridView_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The new index is set before rebinding because the grid shows the page at PageIndex
            // when it is bound.
            GridView1.PageIndex = e.NewPageIndex;
            GridView_PageIndexChanged(sender, e);  //Mono未用DataSourceID时不触发PageIndexChanged
        }
        public void GridView_PageIndexChanged(object sender, EventArgs e)
        {
            BindGrid(drpProType.SelectedValue, drpProStatus.SelectedValue, drpOwner.SelectedValue, drpArchive.SelectedValue, drpRequest.SelectedValue,drpOp.SelectedValue, drpOrder.SelectedValue);
        }
        protected void drpProType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returning to the first page keeps the index in range when the new filter yields
            // fewer pages.
            GridView1.PageIndex = 0;
            BindGrid(drpProType.SelectedValue, drpProStatus.SelectedValue, drpOwner.SelectedValue, drpArchive.SelectedValue, drpRequest.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
        }
        protected void drpOp_SelectedIndexChanged(object sender, EventArgs e)
        {
            GridView1.PageIndex = 0;
            BindGrid(drpProType.SelectedValue, drpProStatus.SelectedValue, drpOwner.SelectedValue, drpArchive.SelectedValue, drpRequest.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
        }
        protected void drpProStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            GridView1.PageIndex = 0;
            BindGrid(drpProType.SelectedValue, drpProStatus.SelectedValue, drpOwner.SelectedValue, drpArchive.SelectedValue, drpRequest.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
        }
        protected void drpOwner_SelectedIndexChanged(object sender, EventArgs e)
        {
            GridView1.PageIndex = 0;
            BindGrid(drpProType.SelectedValue, drpProStatus.SelectedValue, drpOwner.SelectedValue, drpArchive.SelectedValue, drpRequest.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
        }
        protected void drpArchive_SelectedIndexChanged(object sender, EventArgs e)
        {
            GridView1.PageIndex = 0;
            BindGrid(drpProType.SelectedValue, drpProStatus.SelectedValue, drpOwner.SelectedValue, drpArchive.SelectedValue, drpRequest.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
        }
        protected void drpRequest_SelectedIndexChanged(object sender, EventArgs e)
        {
            GridView1.PageIndex = 0;
            BindGrid(drpProType.SelectedValue, drpProStatus.SelectedValue, drpOwner.SelectedValue, drpArchive.SelectedValue, drpRequest.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
        }
        protected void drpOrder_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the sort order changes here, so the current page is kept.
            BindGrid(drpProType.SelectedValue, drpProStatus.SelectedValue, drpOwner.SelectedValue, drpArchive.SelectedValue, drpRequest.SelectedValue, drpOp.SelectedValue, drpOrder.SelectedValue);
        }
    }
}
