/*
 * Handles an Excel upload: it saves a timestamped copy, runs ToolKit.SlimMelnezoRpt on the chosen
 * sheets and then SlimResultRpt on its result table, and writes an HTML message with a download
 * link or the failure reason. Either step returning below 1 throws with its message, which the
 * catch turns into the reply. The finally block logs the attempt for users below authority level
 * 4, deletes the copy only after success, and ends the response.
 */
using System;
using System.Web;

namespace ProjectSum{
  public class auditSlimHandler : IHttpHandler,System.Web.SessionState.IRequiresSessionState
  {
    public void ProcessRequest (HttpContext context) {
      context.Response.ClearContent();
      context.Response.ContentType = "text/html";
      context.Response.Charset = "UTF-8";
      string auditType=null;
      string auditText = null;
      string strSheets = null;
      string strFileName = null;
      string strProjName = null;

      string theFile="";
      string theDest=null;
      string opRes = "成功";
      int theResult = 0;

      try{
        auditType = context.Request.Form["strAuditType"];
        auditText = context.Request.Form["strAuditText"];
        strSheets = context.Request.Form["strSheets"];

        HttpPostedFile file1 = context.Request.Files[0];

        string strTs = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);

        strFileName=System.IO.Path.GetFileName(file1.FileName).ToLower();
        if(System.IO.Path.GetExtension(strFileName)!=".xls" && System.IO.Path.GetExtension(strFileName)!=".xlsx"){
          throw new System.Exception("文件格式错误，只能上传.xls或.xlsx文件");
        }

        // LastIndexOf(".xls") fits both extensions, so "Report.XLSX" becomes
        // "report_<yyyyMMddHHmmss>.xlsx" under History.
        string dName = strFileName.Substring(0,strFileName.LastIndexOf(".xls"));
        string dSuffix = strFileName.Substring(strFileName.LastIndexOf(".xls"));
        theFile=ToolKit.getBaseDir()+"History\\"+dName+"_"+strTs+dSuffix;
        file1.SaveAs(theFile);

        System.Data.DataTable dtResult;
        string strRptType;

        if(ToolKit.SlimMelnezoRpt(theFile,strSheets,out strProjName,out strRptType,out dtResult,out theDest)<1){
          throw new System.Exception(theDest);
        }

        if(ToolKit.SlimResultRpt(dtResult,strTs,auditType,strProjName,strRptType,(string)System.Web.HttpContext.Current.Session["USERID"],out theDest) < 1){
          throw new System.Exception(theDest);
        }

        theDest="文件“"+HttpUtility.HtmlEncode(strFileName)+"”处理成功<br>点击以下链接下载结果文件<br><a href='document/"+HttpUtility.HtmlEncode(theDest)+"' download='"+HttpUtility.HtmlEncode(theDest)+"'>"+HttpUtility.HtmlEncode(theDest)+"</a>";
        theResult = 1;
        context.Response.Write(theDest);
      }catch(System.Exception e){
        opRes = "失败（"+e.Message.Replace("<br>","。")+"）";
        theResult=-1;
        // The message is HTML-encoded and only <br> and the red span markup are restored, so step
        // errors can format their text.
        context.Response.Write("文件\""+HttpUtility.HtmlEncode(strFileName)+"\"处理失败<br>原因："+HttpUtility.HtmlEncode(e.Message).Replace("&lt;br&gt;","<br>").Replace("&lt;span style=&#39;color:red&#39;&gt;","<span style='color:red'>").Replace("&lt;/span&gt;","</span>"));
      }finally{
        if(Convert.ToInt16(HttpContext.Current.Session["AUTHLEVEL"]) < 4){
          // The log remark is the file name, '$', the outcome and the submitted audit text in
          // brackets.
          ToolKit.OpRec("O",Convert.ToInt32(ToolKit.getNewId("OpRec"," where Type='O'")),(string)System.Web.HttpContext.Current.Session["USERID"],"博奥除冗",strFileName+"$"+opRes+"（"+auditText+"）",out theDest);
        }

        if(theResult > 0 && System.IO.File.Exists(theFile)){
          System.IO.File.Delete(theFile);
        }
        context.Response.End();
      }
    

    }
 
    

    public bool IsReusable {
      get {
        // False makes ASP.NET create a new handler for each request.
        return false;
      }
    }
  }

}
