/*
 * Exposes two SOAP web methods: HelloWorld returns a fixed greeting, and check_login passes the id
 * and password to SqlAccess.Login_Check and returns its true or false answer.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


using System.Web.Services;
using System.ComponentModel;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Data.OleDb;

using System.Web.Services.Protocols;
using System.Web.Security;
using System.Security.Cryptography;


using DBAccess;




namespace ProjectSum

{
 [ToolboxItem(false)]
 [WebService(Namespace ="http://tempuri.org/")]
 [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
 public class WebService1 : System.Web.Services.WebService
 {

	[WebMethod]
  public string HelloWorld(){
    return("Hello World");
  }
  
  [WebMethod]
  public bool check_login(string id, string password){
		DBAccess.SqlAccess mda = new DBAccess.SqlAccess();
		return mda.Login_Check(id, password);
	}

 }
}
