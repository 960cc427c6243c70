/*
 * Shows every owner with its logistics details in a paged grid for admins only. BindGrid queries
 * and binds the data, and each page change rebinds it from the database.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


using System.Web.SessionState;
using System.Data;
using System.Data.SqlClient;
using DBAccess;

namespace ProjectSum{
  public class OwnerView : System.Web.UI.Page{
    protected HtmlForm form1;
    protected GridView GridView1;
    protected Label lblCount;

    protected void Page_Load(object sender, EventArgs e){
      if(!Page.IsPostBack){
        if((string)Session["IDGROUP"] != "Admin"){
          Response.Redirect("logoff.aspx");
        }
        BindGrid();
      }
    }
    
    public void BindGrid(){
      
      string sDb="select a.Id,Serial,a.Name,TaxNum,a.Address,a.Phone,BankAccount,BankName,";
      // Builds lAddress from one labelled line per logistics field and drops any line whose field
      // is null or empty, so an owner with only a phone gets a single line.
      sDb = sDb+"(case when b.Address is null or b.Address='' then '' else '收件地址：'+b.Address+'\n' end)";
      sDb=sDb+"+(case when b.Name is null or b.Name=''  then '' else '收件姓名：'+b.Name+'\n' end)";
      sDb=sDb+"+(case when b.Phone is null or b.Phone='' then '' else '联系电话：'+b.Phone+'\n' end)";
      sDb=sDb+"+(case when Position is null or Position='' then '' else '导航定位：'+Position end) ";
      // The inner join leaves out owners that have no Logistics row with the same Id.
      sDb=sDb+"as lAddress from Owner a join Logistics b ";
      sDb=sDb+"on a.Id=b.Id ";
      sDb=sDb+"order by a.Id,Serial";
      DataTable temp=new DataTable();
      string ret_text=null;
      DBAccess.SqlAccess dataA = new DBAccess.SqlAccess();
      
      // Retrieve returns the row count; zero or less clears the count label and shows a no-data
      // alert.
      int rows=dataA.Retrieve(sDb,out temp,out ret_text);
      
      GridView1.DataSource = temp.DefaultView;
      GridView1.DataBind();
      if(rows >0) lblCount.Text ="共"+rows+"条记录";
      else{
        lblCount.Text="";
        ClientScript.RegisterStartupScript(ClientScript.GetType(),"","<script>alert('没有相关数据');</script>");
      }
      // The footer gets a border only when all rows fit on one page, e.g. 8 rows with a page size
      // of 10.
      if(rows <= GridView1.PageSize && rows > 0){
        GridView1.FooterStyle.BorderWidth = 1;
      }else{
        GridView1.FooterStyle.BorderWidth = 0;
      }
    }
    
    protected void GridView_RowDataBound(object sender, GridViewRowEventArgs e){
      if(e.Row.RowType == DataControlRowType.DataRow){
        // Saves the row's current background in the page-global c so mouseout can restore it.
        e.Row.Attributes.Add("onmouseover","c=this.style.backgroundColor;this.style.backgroundColor='#04FFF9'");
        e.Row.Attributes.Add("onmouseout","this.style.backgroundColor=c");
      }
    }
    
    protected void GridView_PageIndexChanging(Object sender, GridViewPageEventArgs e){
      GridView1.PageIndex = e.NewPageIndex;
      GridView_PageIndexChanged(sender, e);  //Mono未用DataSourceID时不触发PageIndexChanged
    }
    
    public void GridView_PageIndexChanged(Object sender,EventArgs e){
      BindGrid();
    }


  }
}
