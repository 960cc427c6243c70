/*
 * Takes an uploaded Excel workbook, saves it under History with a timestamp suffix, and scans its
 * second worksheet for four values: a first non-empty cell, a numeric code, a client unit name and
 * a date written with 年/月/日. The reply is plain text "status$message". Status 1 carries the four
 * values joined by '|', 0 means none was found, and -1 means not logged in or an exception. The
 * saved copy is deleted only when status is 1.
 */
using System;
using System.IO;
using System.Collections;
using System.Web;
using System.Text.RegularExpressions;
using Aspose.Cells;


namespace ProjectSum
{
	/// <summary>
	/// 从Excel表上传预算编制信息
	/// </summary>
	public class BianZhiNewHandler : System.Web.IHttpHandler, System.Web.SessionState.IRequiresSessionState
	{
		public void ProcessRequest(HttpContext context)
		{
			context.Response.ClearContent();
			context.Response.ContentType = "text/plain";
			context.Response.Charset = "UTF-8";
			if (!ToolKit.Allowed(null))
			{
				context.Response.Write("-1$未登录");
				return;
			}
			string sUploadFileName = null;
			string strFullPath = null;
			int r = 0;
			string msg = "";
			try
			{
				ArrayList errData = new ArrayList();

				HttpPostedFile f = context.Request.Files[0];
				// Backslashes become '/' so a full Windows-style client path is cut to its last
				// segment. A name without '.' makes LastIndexOf return -1 and Substring throw,
				// which ends in the catch.
				sUploadFileName = Path.GetFileName(f.FileName.Replace('\\', '/'));
				string file = sUploadFileName.Substring(0, sUploadFileName.LastIndexOf('.'));
				string Exten = sUploadFileName.Substring(sUploadFileName.LastIndexOf('.')).ToLower();
				if (Exten != ".xls" && Exten != ".xlsx")
				{
					throw new Exception("上传文件格式错误");
				}
				string newFileName = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now); //生成新的文件名字
				//保存上传的文件
				strFullPath = ToolKit.getBaseDir() + "History\\" + file + "_" + newFileName + Exten;
				f.SaveAs(strFullPath);

				//审核升位数，从Excel文件中读取定案单基本信息
				string oldCode = "";
				string newCode = "";
				string ownerDoc = "";
				string spDate = "";
				Workbook book = new Workbook(strFullPath);
				//判断是否有足够的表格，如果没有则出错
				if (book.Worksheets.Count<4)
				{
					throw new Exception("上传文件格式错误");
				}

				// At least four worksheets are required, though only index 1 is read.
				Worksheet sheet1 = book.Worksheets[1];//第二张表
				string temp=null;
				// Each cell fills at most one slot and then breaks out of the column loop, so each
				// row yields at most one value. The order of the tests sets priority, and the very
				// first non-empty cell always becomes newCode.
				for (int r1 = 0; r1 < sheet1.Cells.Rows.Count; r1++)
				{
					for (int c1 = 0; c1 < sheet1.Cells.Columns.Count; c1++)
					{
						if (sheet1.Cells[r1, c1].Value != null)
						{
							temp = sheet1.Cells[r1, c1].Value.ToString().Trim().Replace(" ", "");
							//升位数
							if (temp!="" && newCode=="")
							{
								newCode = temp;
								break;
							}
							// Only digits, commas and dots are kept, so text such as "编号12.5号"
							// yields "12.5".
							if (Regex.Replace(temp, @"[^0-9,.]+", "") != "" && oldCode == "")
							{
								//定案单基本信息
								oldCode = Regex.Replace(temp, @"[^0-9,.]+", "");
								break;
							}
							// A unit name must contain 监狱 or 公司, must not contain the fixed
							// excluded name, and is taken only once.
							if (temp.Contains("监狱") || temp.Contains("公司"))
							{
								//委托单位
								if (!temp.Contains("示例咨询") && ownerDoc == "")
								{
									ownerDoc = temp;
									break;
								}
							}
							if (temp.Contains("年") && temp.Contains("月") && temp.Contains("日") && spDate == "")
							{
								//成文日期(签批日期）
								spDate = temp.Replace("年", "-").Replace("月", "-").Replace("日", "");
								break;
							}
						}
					}
					// Scanning stops as soon as all four slots are filled.
					if (newCode != "" && oldCode != "" && ownerDoc != "" && spDate != "")
					{
						break;
					}
				}

				// Only a total miss gives status 0. Partial finds still return 1 with empty slots
				// between the '|' separators.
				if (newCode == "" && oldCode == "" && ownerDoc == "" && spDate == "")
				{
					msg = "找不到匹配信息，请检查定案单";
				}
				else
				{
					r = 1;
					msg = newCode + "|" + oldCode + "|" + ownerDoc + "|" + spDate;
				}
				context.Response.Write(r + "$" + msg);
			}
			catch (Exception ex)
			{
				r = -1;
				msg = "文件“" + sUploadFileName + "”处理失败。\n原因：" + ex.Message;
				context.Response.Write(r + "$" + msg);
			}
			finally
			{
				// On status 0 or -1 the saved file stays in History. Response.End closes the
				// request on every path.
				if (r > 0 && File.Exists(strFullPath)) File.Delete(strFullPath);
				context.Response.End();
			}
		}

		/// <summary>
		/// Returning false makes the runtime create a new handler instance for each request.
		/// </summary>
		public bool IsReusable
		{
			get
			{
				return false;
			}
		}

	}
}
