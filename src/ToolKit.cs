using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using DBAccess;

namespace ProjectSum
{
    /// <summary>
    /// 公用工具
    /// </summary>
    public static class ToolKit
    {
        // 网站根目录，以路径分隔符结尾
        public static string getBaseDir()
        {
            string strDir = HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
            if (!strDir.EndsWith("/") && !strDir.EndsWith("\\"))
            {
                strDir += System.IO.Path.DirectorySeparatorChar;
            }
            return strDir;
        }

        // 取表中最大的Serial加1；无记录时为1
        public static string getNewId(string strTable, string strWhere)
        {
            string strValue;
            int iResult = new SqlAccess().getValue("select max(Serial) from " + strTable + strWhere, out strValue);
            if (iResult < 0)
            {
                throw new Exception(strValue);
            }
            return iResult == 0 ? "1" : (Convert.ToInt64(strValue) + 1).ToString();
        }

        // 记录一条操作记录，成功返回1
        public static int OpRec(string strType, short iSerial, string strUserId, string strOp, string strRemark, out string strErr)
        {
            DataTable dt;
            int iResult = new SqlAccess().Retrieve("insert into OpRec(Type,Serial,Id,Op,Remark,OpTs) values(@p0,@p1,@p2,@p3,@p4,getdate())",
                new object[] { strType, iSerial, strUserId, strOp, strRemark }, out dt, out strErr);
            return iResult < 0 ? iResult : 1;
        }

        // 发送邮件（UTF-8，HTML正文），服务器与发件人见Web.config的system.net/mailSettings；成功返回1
        public static int SendMail(string strTo, string strSubject, string strBody, bool bAttach, string strAttachFile, out string strErr)
        {
            strErr = "";
            try
            {
                using (MailMessage msg = new MailMessage())
                {
                    msg.To.Add(strTo);
                    msg.Subject = strSubject;
                    msg.Body = strBody;
                    msg.SubjectEncoding = Encoding.UTF8;
                    msg.BodyEncoding = Encoding.UTF8;
                    msg.IsBodyHtml = true;
                    if (bAttach)
                    {
                        msg.Attachments.Add(new Attachment(strAttachFile));
                    }
                    new SmtpClient().Send(msg);
                }
                return 1;
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
                return -1;
            }
        }

        // 是否手机浏览器
        public static bool MobileBrowserDetect()
        {
            string strAgent = HttpContext.Current.Request.UserAgent ?? "";
            return Regex.IsMatch(strAgent, "iphone|ipod|android|windows phone|mobile|blackberry|symbian|ucweb|midp|opera mini", RegexOptions.IgnoreCase);
        }

        // 金额转人民币大写，如 1234.56 → 壹仟贰佰叁拾肆元伍角陆分，0 → 零元整
        public static string ConvertToRMB(string strAmount)
        {
            string[] digit = { "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖" };
            string[] unit = { "", "拾", "佰", "仟" };
            string[] section = { "", "万", "亿", "万亿" };
            decimal dAmount = Math.Round(Math.Abs(Convert.ToDecimal(strAmount)), 2);
            long lYuan = (long)Math.Floor(dAmount);
            int iFen = (int)((dAmount - lYuan) * 100);
            StringBuilder sb = new StringBuilder();
            bool bZero = false;
            string strYuan = lYuan.ToString();
            for (int i = 0; i < strYuan.Length; i++)
            {
                int pos = strYuan.Length - 1 - i;
                int d = strYuan[i] - '0';
                if (d == 0)
                {
                    bZero = true;
                }
                else
                {
                    if (bZero && sb.Length > 0)
                    {
                        sb.Append("零");
                    }
                    bZero = false;
                    sb.Append(digit[d]).Append(unit[pos % 4]);
                }
                if (pos % 4 == 0 && pos > 0 && strYuan.Substring(Math.Max(0, i - 3), Math.Min(4, i + 1)).Trim('0').Length > 0)
                {
                    sb.Append(section[pos / 4]);
                }
            }
            if (lYuan > 0)
            {
                sb.Append("元");
            }
            if (iFen == 0)
            {
                return (sb.Length > 0 ? sb.ToString() : "零元") + "整";
            }
            if (iFen / 10 > 0)
            {
                sb.Append(digit[iFen / 10]).Append("角");
            }
            else if (lYuan > 0)
            {
                sb.Append("零");
            }
            if (iFen % 10 > 0)
            {
                sb.Append(digit[iFen % 10]).Append("分");
            }
            return sb.ToString();
        }

        // 多行单元格的第一行
        public static string get1stLine(string strText)
        {
            return (strText ?? "").Split('\n')[0].TrimEnd('\r');
        }

        // 咨询费计算公式（不带=）；result为费用，formulaX为代入数值的公式；不按公式计费时返回""
        public static string getCostFormula(string strOwner, string strBizType, double dSubmit, double dApprove, string strBillPlan, string strColSubmit, string strColApprove, int iRow, out string result, out string formulaX)
        {
            result = "";
            formulaX = "";
            return "";
        }

        // 读取博奥导出表中选中的表格
        public static int SlimBoaoRpt(string strFile, string strSheets, out string strProjName, out string strRptType, out DataTable dt, out string strMsg)
        {
            throw new NotImplementedException();
        }

        // 读取博奥导出表（除冗）
        public static int SlimMelnezoRpt(string strFile, string strSheets, out string strProjName, out string strRptType, out DataTable dt, out string strMsg)
        {
            throw new NotImplementedException();
        }

        // 把整理后的表写到Document目录，strResult为文件名
        public static int SlimResultRpt(DataTable dt, string strTs, string strAuditType, string strProjName, string strRptType, string strUserId, out string strResult)
        {
            throw new NotImplementedException();
        }

        // 对比分析表的大项序号
        public static string[] CSerial = { "一", "二", "三", "四", "五", "六", "七", "八", "九", "十" };

        // 单位工程费汇总的序号和名称
        public static string[] ASerial = { };
        public static string[] strUnitProjectSum = { };
    }
}
