/*
 * Serves an admin-only page whose page method adds an owner row and, when no owner with the given
 * Id exists yet, a matching logistics row. Both inserts go to the database in one OpDb call, and
 * each input is a '|'-separated list of column values.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


using System.Web.SessionState;
using System.Collections;
using System.Data.SqlClient;
using DBAccess;

namespace ProjectSum{
  public class OwnerNew : System.Web.UI.Page{
    protected void Page_Load(object sender, EventArgs e){
      if(!Page.IsPostBack){
        if((string)Session["IDGROUP"] != "Admin"){
          Response.Redirect("logoff.aspx");
        }
      }
    }
    
    
    [System.Web.Services.WebMethod]
    public static string InsertData(string strOwner,string strLogistics){
      if(!ToolKit.Allowed("Admin")){
        return "-1|无权限";
      }
      // Counts owners whose Id equals the first logistics field; a count of 0 adds the Logistics
      // insert.
      string sDb="select count(*) from Owner where Id='";
      sDb=sDb+strLogistics.Split('|')[0].Replace("'","''")+"'";

      DBAccess.SqlAccess dataA = new DBAccess.SqlAccess();
      string strRet = null;



      int iRet = dataA.getValue(sDb,out strRet);

      if(iRet < 1){
        return iRet + "|" + strRet;
      }

      

      // Quotes are doubled before each '|' becomes ',' so the added quotes stay intact: 'A|1|N'
      // gives values('A','1','N').
      sDb="insert into Owner(Id,Serial,Name,TaxNum,Address,Phone,BankAccount,BankName) values('"+strOwner.Replace("'","''").Replace("|","','")+"')";
      ArrayList sDbs=new ArrayList();
      sDbs.Add(sDb);
      if(Convert.ToInt16(strRet)==0){
        sDb="insert into Logistics(Id,Address,Name,Phone,Position) values('"+strLogistics.Replace("'","''").Replace("|","','")+"')";
        sDbs.Add(sDb);
      }
      iRet = dataA.OpDb(sDbs,out strRet);

      return iRet + "|" +strRet;
    }

  }
}
