/*
 * Backs a budget-preparation record page. The page itself only checks the session, and four static
 * page methods do the work for client script. getDetail returns one BianZhi row as status plus a
 * pipe-joined list of fields. getOpRec renders that record's type 'B' operation log as an HTML
 * table. UpdateData writes the row and a log entry in one OpDb batch, then may mail a notice built
 * from getDetail's output, and DeleteData removes the row and its log. Every method first calls
 * ToolKit.Allowed; the two readers answer "status^payload" and the two writers answer
 * "status|payload".
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Configuration;
using DBAccess;

namespace ProjectSum
{
	public class BianZhiDetail : System.Web.UI.Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				// The session check runs only on the first request; postbacks skip it.
				if (Session["IDGROUP"] == null)
				{				//验证未通过，退出
					Response.Redirect("logoff.aspx");
				}
			}
		}


		[System.Web.Services.WebMethod]
		public static string getDetail(string strSerial)
		{
			//获取各字段的值
			if (!ToolKit.Allowed(null))
			{
				return "-1^未登录";
			}
			// On success the payload lists the fields in SELECT order, joined by '|', so callers
			// read them by position: 0 ProjectName, 1 Owner, 2 AttorneyDate, 3 ReportDate, 4
			// Approve, 5 Cost, 18 Formula, 19 BillPlan, 21 operator Name.
			System.Text.StringBuilder strJson = new System.Text.StringBuilder();
			string strErr = null;
			long lSerial;
			// A serial that does not parse leaves lSerial at 0, so the query looks up Serial=0.
			long.TryParse(strSerial, out lSerial);
			string strSql = "select ProjectName,Owner,AttorneyDate,ReportDate,Approve,Cost,OADate,Archive,Request,Code1,Code2,"+
					"Scan,Remark,Zjy,Zjs,StampDate,ProType,ProStatus,Formula,BillPlan,Op,b.Name from BianZhi a join Signon b on a.op=b.id where Serial="+lSerial;

			SqlAccess da = new SqlAccess();
			DataTable dt = null;
			int r = da.Retrieve(strSql, out dt, out strErr);
			// With no matching row r is 0, and the payload is whatever strErr holds instead of
			// field values.
			if (r < 1)
			{
				strJson.Append(strErr);
			}
			else
			{
				// Only the first row is read, and values are trimmed but not escaped, so a '|'
				// inside a field shifts every later position for callers that split on '|'.
				strJson.Append(dt.Rows[0][0].ToString().Trim());
				for (int i = 1; i < dt.Columns.Count; i++ )
				{
					strJson.Append("|" + dt.Rows[0][i].ToString().Trim());
				}
			}

			return r.ToString() + "^" + strJson.ToString();
		}

		[System.Web.Services.WebMethod]
		public static string getOpRec(string strSerial)
		{
			//获取字段值
			if (!ToolKit.Allowed(null))
			{
				return "-1^未登录";
			}
			System.Text.StringBuilder table = new System.Text.StringBuilder();
			string strErr = null;
			long lSerial;
			long.TryParse(strSerial, out lSerial);
			// Log rows for this serial come newest first, and style 120 formats opts as yyyy-mm-dd
			// hh:mi:ss.
			string strSql = "select a.id,Name,Op,Remark,convert(varchar,a.OpTs,120) as opts from OpRec a "+
					"join Signon b on a.id=b.id where Type='B' and Serial=" + lSerial+" order by OpTs desc";

			SqlAccess da = new SqlAccess();
			DataTable dt = null;
			int r = da.Retrieve(strSql, out dt, out strErr);
			if (r < 1)
			{
				table.Append(strErr);
			}
			else
			{
				table.Append("<table cellpadding='0' cellspacing='0' border='0'>");
				string strRemark = null;

				// Even rows keep the default background and odd rows are white, giving stripes.
				// The sequence number counts down from the row count, so with 3 rows the newest
				// shows 3 and the oldest 1.
				for (int i = 0; i < dt.Rows.Count; i++ )
				{
					if (i % 2 == 0)
					{
						table.Append("<tr style='height:24px;'>");
					}
					else
					{
						table.Append("<tr style='height:24px;background-color:white'>");
					}
					//序号
					table.Append("<td valign='top' align='center' style='width:50px;'>" + (dt.Rows.Count - i).ToString() + "</td>");
					//经办人
					table.Append("<td valign='top' style='width:90px;'>" + HttpUtility.HtmlEncode(dt.Rows[i][1].ToString().Trim()) + "</td>");
					//日期
					table.Append("<td valign='top' style='width:70px'>" + HttpUtility.HtmlEncode(dt.Rows[i][2].ToString().Trim()) + "</td>");
					//备注
					strRemark = "<table cellpadding='0' cellspacing='0' border='0'><tr><td valign='top' align='left' style='width:80px;'>" +
							HttpUtility.HtmlEncode(dt.Rows[i][3].ToString().Trim()).Replace("：", "</td><td style='width:305px'>").Replace("$", "</td></tr><tr><td align='left'>") + "</td></tr></table>";

					// The remark is HTML-encoded first. Then each full-width colon splits a label
					// cell from a value cell, and each '$' starts a new row, so "A：x$B：y" becomes
					// a two-row nested table.
					table.Append("<td valign='top' style='width:390px'>" + strRemark + "</td>");
					//操作
					table.Append("<td valign='top' style='width:150px'>" + dt.Rows[i][4].ToString().Trim() + "</td>");

					table.Append("</tr>");
				}
				//添加最后的边线
				table.Append("<tr style='height:24px;background-color:white'><td colspan='5'></td></tr>");
				table.Append("</table>");
			}

			// The caller splits on the first '^' to separate the status from the HTML or the error
			// text.
			return r.ToString() + "^" + table.ToString();
		}

		[System.Web.Services.WebMethod]
		public static string UpdateData(string strDatas)
		{
			//添加操作记录
			if (!ToolKit.Allowed(null))
			{
				return "-1|未登录";
			}
			// One timestamp string serves both the BianZhi OpTs column and the log row, so the two
			// match exactly.
			string strNow = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
			// The input is read as "serial|assignments|mailFlag|remark". items[1] holds
			// comma-separated Field=value pairs, items[2] is "1" to send mail, and items[3] is the
			// log remark. Items 0, 1 and 3 are always read.
			string[] items = strDatas.Split('|');
			long lSerial;
			ArrayList values = new ArrayList();
			// ToolKit.SetClause builds the SET text from items[1] against the listed column names
			// and fills values with the parameter values. A null result is answered as invalid
			// input.
			string strSet = ToolKit.SetClause(items[1], "ProjectName,Owner,AttorneyDate,ReportDate,Approve,Cost,OADate,Archive,Request,Code1,Code2,Scan,Remark,Zjy,Zjs,StampDate,ProType,ProStatus,Formula,BillPlan", values);
			if (!long.TryParse(items[0], out lSerial) || strSet == null)
			{
				return "-1|参数无效";
			}

			//更新数据，修改的值作为参数
			string query = "update BianZhi set " + strSet + ",OpTs='" + strNow + "'";
			query = query + " where Serial=" + lSerial;

			//将多个sql语句放入arraylist
			ArrayList alSql = new ArrayList();
			// The update is queued as a {sql, parameters} pair, while the log insert below is
			// queued as a plain string. OpDb receives both in one list.
			alSql.Add(new object[] { query, values.ToArray() });

			// The Request pair is found in the same assignment text with its quotes stripped and
			// becomes the log's Op column. Without such a pair strRequest stays null and
			// concatenates as empty.
			string[] strArray = items[1].Split(',');
			string strRequest = null;
			for (int i = 0; i < strArray.Length; i++)
			{
				string[] strArray2 = strArray[i].Split('=');
				if (strArray2[0].Trim() == "Request")
				{
					strRequest = strArray2[1].Trim().Replace("'", "");

					break;
				}
			}

			//更新操作记录
			query = "insert into OpRec(Type,Serial,Id,Op,Remark,OpTs) values('B',";
			query = query + lSerial + ",'" + Convert.ToString(System.Web.HttpContext.Current.Session["USERID"]).Replace("'", "''") + "','" + strRequest + "','" + items[3].Replace("'", "''") + "','" + strNow + "')";
			alSql.Add(query);

			string strErr = null;
			SqlAccess accData = new SqlAccess();

			// A status below 1 returns at once, so no mail is sent after a failed write.
			int r = accData.OpDb(alSql, out strErr);
			if (r < 1)
			{
				return r.ToString() + "|" + strErr;
			}

			//申请开票的话，发提示邮件。
			if (items[2] == "1")
			{
				// The record is reloaded through getDetail and read by the field positions listed
				// there. If that read fails, index 1 of the '^' split is the error text.
				string[] strData = getDetail(items[0]).Split('^')[1].Split('|');
				query = "select (case when b.Address is null or b.Address='' then '(无)' else b.Address end)+'|'+" +
						"(case when b.Name is null or b.Name='' then '(无)' else b.Name end)+'|'+" +
						"(case when b.Phone is null or b.Phone='' then '(无)' else b.Phone end) " +
						"from Owner a join Logistics b on a.Id=b.Id where a.Name='" + strData[1].Replace("'", "''") + "'";

				// getValue hands back the concatenated address|name|phone through strErr when r >
				// 0. An r of 0 means no logistics row, and a negative r is an error.
				r = accData.getValue(query, out strErr);
				if (r < 0)
				{
					return r.ToString() + "|" + strErr;
				}
				// Any empty address, name or phone already shows as (无) from the query. A missing
				// row gets three (无) here.
				string[] strExpress = (r > 0 ? strErr : "(无)|(无)|(无)").Split('|');	//无快递信息时同样显示(无)
				string body = "收件地址：" + strExpress[0];
				body += "<br>收件姓名：" + strExpress[1];
				body += "<br>联系电话：" + strExpress[2];

				body += "<br>=============== 项目信息 ===============";
				body += "<br>项目名称：" + strData[0];
				body += "<br>委托单位：" + strData[1];
				body += "<br>业务类型：预算编制";
				body += "<br>委托日期：" + strData[2];
				body += "<br>编制日期：" + strData[3];
				body += "<br>招标控制价：" + strData[4] + "元";
				body += "<br>预算编制费：" + strData[5] + "元";
				// The formula is appended only when BillPlan (position 19) equals "1".
				if (strData[19] == "1")
				{
					body += "，计算公式 = " + strData[18];
				}

				string strTo = ConfigurationManager.AppSettings.Get("MailTo");
				// r and strErr are replaced by SendMail's result, so the reply then reports the
				// mail send rather than the database write.
				r = ToolKit.SendMail(strTo, "更新：预算编制-" + strData[0], body, false, "", out strErr);
			}
			return r.ToString() + "|" + strErr;
		}

		//删除数据
		[System.Web.Services.WebMethod]
		public static string DeleteData(string strSerial)
		{
			if (!ToolKit.Allowed(null))
			{
				return "-1|未登录";
			}
			//将多个sql语句放入arraylist
			long lSerial;
			// An unparsable serial becomes 0.
			long.TryParse(strSerial, out lSerial);
			ArrayList alSql = new ArrayList();
			string deleteSql = "delete from BianZhi where serial=" + lSerial;
			// Both deletes go through one OpDb call, and the reply is its result and error text
			// joined by '|'.
			alSql.Add(deleteSql);
			deleteSql = "delete from OpRec where type='B' and serial=" + lSerial;
			alSql.Add(deleteSql);

			string strErr = null;
			SqlAccess accData = new SqlAccess();

			return accData.OpDb(alSql, out strErr).ToString() + "|" + strErr;
		}

	}
}
