/*
 * Backs an admin page for one schedule entry: page methods read it, list its operation history as
 * HTML, update it with a history record, or delete it with its history. Serials pass isSerial
 * before entering SQL text, and replies are the database result code then text, split by '^' for
 * reads and '|' for writes. getReportSerial builds the next report number for the configured year.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Collections;
using System.Configuration;
using System.Data;

using System.Web.Services;
using DBAccess;


namespace ProjectSum{
  public class SchedulDetail:System.Web.UI.Page{
    protected void Page_Load(object sender, EventArgs e){
      if(!Page.IsPostBack){
        if((string)Session["IDGROUP"] != "Admin"){
          Response.Redirect("logoff.aspx");
        }        
      }
    }

    /// <summary>
    /// Accepts any string long.TryParse accepts, such as "42" or "-3"; callers otherwise return a
    /// parameter error.
    /// </summary>
    private static bool isSerial(string strSerial){
      long serial;
      return long.TryParse(strSerial,out serial);
    }
    
    [System.Web.Services.WebMethod]
    public static string getDetail(string strSerial){
      if(!ToolKit.Allowed("Admin")){
        return "-1^无权限";
      }
      if(!isSerial(strSerial)){
        return "-1^参数无效";
      }
      StringBuilder retText=new StringBuilder();
      string s="select ProjName,Owner,BizType,AttoDate,Progress,PlanDate,ActuDate,Status,AttoType,Op,Name,ReportSerial from t_schedule a join signon b on a.Op=b.id where Serial="+strSerial;
      string errText=null;
      DataTable tempTable;
      DBAccess.SqlAccess access = new DBAccess.SqlAccess();
      // Only the first returned row is used; its twelve columns are trimmed and joined with '|' in
      // select order.
      int rt=access.Retrieve(s,out tempTable,out errText);
      if(rt < 1){
        retText.Append(errText);
      }else{
        retText.Append(tempTable.Rows[0][0].ToString().Trim());
        for(int i=1;i<tempTable.Columns.Count;i++){
          retText.Append("|"+tempTable.Rows[0][i].ToString().Trim());
        }
      }
      return rt+"^"+retText.ToString();
    }

    [System.Web.Services.WebMethod]
    public static string getOpRec(string strSerial){
      if(!ToolKit.Allowed("Admin")){
        return "-1^无权限";
      }
      if(!isSerial(strSerial)){
        return "-1^参数无效";
      }
      StringBuilder retText = new StringBuilder();
      // Rows come newest first; style 120 renders OpTs as yyyy-mm-dd hh:mi:ss.
      string s="select a.id,Name,Op,Remark,convert(varchar,a.OpTs,120) as opts from OpRec a join Signon b on a.id=b.id where Type='S' and Serial="+strSerial+" order by OpTs desc";
      string errText=null;
      DataTable tempTable;
      DBAccess.SqlAccess access = new DBAccess.SqlAccess();
      int rt=access.Retrieve(s,out tempTable,out errText);
      if(rt < 1){
        retText.Append(errText);
      }else{
        retText.Append("<table cellpadding='0' cellspacing='0' border='0'>");
        string remark=null;
        for(int i = 0;i<tempTable.Rows.Count;i++){
          if(i%2 == 0){
            retText.Append("<tr style='height:24px;'>");
          }else{
            retText.Append("<tr style='height:24px;background-color:white'>");
          }
          // Numbers count down, so with 3 records the newest gets 3 and the oldest 1.
          retText.Append("<td valign='top' align='center' style='width:50px;'>"+(tempTable.Rows.Count - i)+"</td>");
          //Name
          retText.Append("<td valign='top' style='width:90px;'>"+HttpUtility.HtmlEncode(tempTable.Rows[i][1].ToString().Trim())+"</td>");
          //Action
          retText.Append("<td valign='top' style='width:70px'>"+HttpUtility.HtmlEncode(tempTable.Rows[i][2].ToString().Trim())+"</td>");
          //Remark
          remark="<table cellpadding='0' cellspacing='0' border='0'><tr><td valign='top' align='left' style='width:80px;'>"+HttpUtility.HtmlEncode(tempTable.Rows[i][3].ToString().Trim()).Replace("：","</td><td style='width:305px'>").Replace("$","</td></tr><tr><td align='left'>")+"</td></tr></table>";
          // The remark is HTML-encoded first, then each full-width colon splits a label cell from
          // a value cell and each '$' starts a new row, so 'A：B$C：D' gives two label and value
          // rows.
          retText.Append("<td valign='top' style='width:390px'>"+remark+"</td>");
          //Ts
          retText.Append("<td valign='top' style='width:150px'>"+tempTable.Rows[i][4].ToString().Trim()+"</td>");
          retText.Append("</tr>");
        }
        retText.Append("<tr style='height:24px;background-color:white'><td colspan='5'></td></tr>");
        retText.Append("</table>");
      }
      return rt+"^"+retText.ToString();
    }
    
    [System.Web.Services.WebMethod]
    public static string UpdateData(string strDatas){
      if(!ToolKit.Allowed("Admin")){
        return "-1|无权限";
      }
      string Ts = string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now);
      // strDatas must hold at least three '|'-separated parts: the serial, a comma-separated
      // col=value list and the remark; fewer throws when items are indexed.
      string[] items = strDatas.Split('|');
      ArrayList values=new ArrayList();
      // SetClause checks items[1] against the listed columns and fills values with the update's
      // parameters; a null result counts as invalid input.
      string set=ToolKit.SetClause(items[1],"ProjName,Owner,BizType,AttoDate,Progress,PlanDate,ActuDate,Status,AttoType,ReportSerial",values);
      if(!isSerial(items[0]) || set == null){
        return "-1|参数无效";
      }
      string s = "update t_schedule set "+set+",OpTs='"+Ts+"'";
      s = s+" where Serial="+items[0];
      ArrayList ArSql=new ArrayList();
      // The update is queued with its parameter array while the history insert is plain text; OpDb
      // receives both together.
      ArSql.Add(new object[]{s,values.ToArray()});

      string[] t = items[1].Split(',');
      string status=null;
      // Takes the first Status=value pair with quotes stripped; without one, status stays null and
      // Op is written as ''.
      for(int i=0;i<t.Length;i++){
        string[] t1 = t[i].Split('=');
        
        if(t1[0].Trim() == "Status"){
          status=t1[1].Trim().Replace("'","");
          
          break;
        }
      }

      // Records the change as a type 'S' history row, stamped with the session user and the same
      // Ts as the update.
      s="insert into OpRec(Type,Serial,Id,Op,Remark,OpTs) values('S',"+items[0]+",'"+System.Web.HttpContext.Current.Session["USERID"]+"','"+status+"','"+items[2].Replace("'","''")+"','"+Ts+"')";
      ArSql.Add(s);

      
      DBAccess.SqlAccess access = new DBAccess.SqlAccess();




      string errText=null;
      
      int rt=access.OpDb(ArSql,out errText);
      
      return rt+"|"+errText;
    }


    [System.Web.Services.WebMethod]
    public static string DeleteData(string strSerial){
      if(!ToolKit.Allowed("Admin")){
        return "-1|无权限";
      }
      if(!isSerial(strSerial)){
        return "-1|参数无效";
      }

      ArrayList sDbs = new ArrayList();

      // Removes the schedule row and all its type 'S' history rows in one OpDb call.
      string s="delete from t_schedule where serial="+strSerial;sDbs.Add(s);
      s="delete from OpRec where type='S' and serial="+strSerial;sDbs.Add(s);
      string ret_text=null;
      DBAccess.SqlAccess access = new DBAccess.SqlAccess();
      
      int iRet = access.OpDb(sDbs,out ret_text);

      
      return iRet+"|"+ret_text;

    }

    public string getReportSerial(){
      string appYear = ConfigurationManager.AppSettings.Get("Year");
      string maxSerialTaiZhang=null,maxSerialSchedul=null,maxSerialAll=null;
      // Report numbers have a twelve-character prefix, the year at characters 13 to 16 and a
      // three-digit sequence at 18 to 20; each query takes the highest sequence for the configured
      // year.
      string s1="select max(cast(substring(ReportSerial,18,3) as int)) from TaiZhang where substring(ReportSerial,13,4)='"+appYear+"'";
      string s2="select max(cast(substring(ReportSerial,18,3) as int)) from t_schedule where substring(ReportSerial,13,4)='"+appYear+"'";

      DBAccess.SqlAccess access = new DBAccess.SqlAccess();
      int rt1 = access.getValue(s1,out maxSerialTaiZhang);
      int rt2 = access.getValue(s2,out maxSerialSchedul);
      // A result of 0 is treated as no number yet, above 0 as a number, and below 0 returns that
      // call's text instead of a serial.
      if(rt1 == 0){
        if(rt2 == 0){
          maxSerialAll="IXLERIO-H13-"+appYear+"-001";
        }else if(rt2 > 0){
          maxSerialAll=(Convert.ToInt16(maxSerialSchedul)+1).ToString();
          maxSerialAll="IXLERIO-H13-"+appYear+"-"+("000"+maxSerialAll).Substring(maxSerialAll.Length);
          
        }else{
          maxSerialAll = maxSerialSchedul;
        }
      }else if(rt1 > 0){
        if(rt2 == 0){
          maxSerialAll=(Convert.ToInt16(maxSerialTaiZhang)+1).ToString();
          maxSerialAll="IXLERIO-H13-"+appYear+"-"+("000"+maxSerialAll).Substring(maxSerialAll.Length);
        }else if(rt2 > 0){
          // With both tables, the larger sequence wins: 7 and 12 give 13, padded via "000"+"13"
          // and Substring(2) to "013".
          maxSerialAll = ((Convert.ToInt16(maxSerialTaiZhang)>Convert.ToInt16(maxSerialSchedul))?maxSerialTaiZhang:maxSerialSchedul);
          maxSerialAll=(Convert.ToInt16(maxSerialAll)+1).ToString();
          maxSerialAll="IXLERIO-H13-"+appYear+"-"+("000"+maxSerialAll).Substring(maxSerialAll.Length);
        }else{
          maxSerialAll = maxSerialSchedul;
        }
      }else{
        maxSerialAll = maxSerialTaiZhang;
      }
      return maxSerialAll;
    }

  }
}
