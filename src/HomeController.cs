/*
 * Lets a user test connections to SQL Server or MySQL from web forms that are prefilled with
 * values read from environment variables. Each database has a GET action that fills ViewBag with
 * server, database, user and password defaults. It also has a POST action that builds a connection
 * string from the submitted fields, opens a connection and reports success or the exception
 * message. A successful SQL Server test stores its connection string in the shared static
 * DbHelper.strConn. The MySQL test stores nothing. Index shows the process environment, and About
 * and Contact show fixed messages.
 */
using aspnetDemo.Extensions;
using MySql.Data.MySqlClient;
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;

namespace aspnetDemo.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Prefills the SQL Server form. Any variable that is not set comes through as null, and
        /// that field starts empty.
        /// </summary>
        [HttpGet]
        public ActionResult ConnectDb()
        {
            ViewBag.uid = System.Environment.GetEnvironmentVariable("IOT.HOSTING.YKMDBSVC.MSSQLUSER");
            ViewBag.pwd = System.Environment.GetEnvironmentVariable("IOT_HOSTING_YKMDBSVC_MSSQLPASSWORD");
            ViewBag.server = System.Environment.GetEnvironmentVariable("YKMDBSVC_SERVICE_HOST");
            ViewBag.db = System.Environment.GetEnvironmentVariable("IOT.HOSTING.YKMDBSVC.MSSQLDATABASE");
            ViewBag.dbConnectionState = "";
            return View();
        }

        [HttpPost]
        public ActionResult testDbConnection(string servername, string database, string uid, string pwd)
        {
            // Starts as an empty string, so the view sees no error unless the catch replaces it
            // with the exception.
            ViewBag.error = string.Empty;
            try
            {                
                SqlConnectionStringBuilder connBuilder = new SqlConnectionStringBuilder();
                // Form fields that are left unbound arrive as null, so each one is turned into an
                // empty string before it reaches the builder.
                connBuilder.DataSource = servername ?? string.Empty;
                connBuilder.InitialCatalog = database ?? string.Empty;
                connBuilder.UserID = uid ?? string.Empty;
                connBuilder.Password = pwd ?? string.Empty;
                string strConn = connBuilder.ConnectionString;
                using (SqlConnection conn = new SqlConnection(strConn))
                {
                    conn.Open();
                    ViewBag.dbConnectionState = "数据库连接成功！";
                    // This line is only reached after Open succeeds, so a failed test keeps
                    // whatever value DbHelper.strConn held before.
                    DbHelper.strConn = strConn;                    
                }
            }
            catch (Exception ex)
            {
                ViewBag.dbConnectionState = "数据库连接失败:" + ex.Message;
                ViewBag.error = ex;
            }           

            return View("ConnectDb");
        }


        /// <summary>
        /// Same as ConnectDb, but for MySQL, and it also prefills a port.
        /// </summary>
        [HttpGet]
        public ActionResult connectMysql()
        {
            ViewBag.uid = System.Environment.GetEnvironmentVariable("IOT_HOSTING_YKMDBSERVICE_MYSQLUSER");
            ViewBag.pwd = System.Environment.GetEnvironmentVariable("IOT_HOSTING_YKMDBSERVICE_MYSQLPASSWORD");
            ViewBag.server = System.Environment.GetEnvironmentVariable("YKMDBSERVICE_SERVICE_HOST");
            ViewBag.db = System.Environment.GetEnvironmentVariable("IOT.HOSTING.YKMDBSERVICE.MYSQLDATABASE");
            ViewBag.port = System.Environment.GetEnvironmentVariable("YKMDBSERVICE_SERVICE_PORT_YKMDBSERVICE");
            ViewBag.dbConnectionState = "";
            return View("ConnectMysqlDb");
        }

        [HttpPost]
        public ActionResult connectMysql(string servername, string database, string uid, string pwd,string port)
        {
            ViewBag.error = string.Empty;
            MySqlConnectionStringBuilder connBuilder = new MySqlConnectionStringBuilder();
            connBuilder["server"] = servername ?? string.Empty;
            // A blank port leaves the key unset, so the builder's default port applies.
            if (!string.IsNullOrEmpty(port)) connBuilder["port"] = port;
            connBuilder["user"] = uid ?? string.Empty;
            connBuilder["password"] = pwd ?? string.Empty;
            connBuilder["database"] = database ?? string.Empty;
            string strConn = connBuilder.ConnectionString;

            // The connection is created outside the try so that finally can reach it. Close runs
            // whether or not Open threw.
            MySqlConnection mysqlDb = new MySqlConnection(strConn);
            try
            {
                mysqlDb.Open();
                ViewBag.dbConnectionState = "数据库连接成功！";                
            }
            catch (Exception ex)
            {
                ViewBag.dbConnectionState = "数据库连接失败:" + ex.Message;
                ViewBag.error = ex;                
            }
            finally
            {
                mysqlDb.Close();
            }            
            return View("ConnectMysqlDb");
        }


        public ActionResult Index()
        {            
            // Passes the whole environment variable table to the view.
            ViewBag.envs = System.Environment.GetEnvironmentVariables();
            
            return View();
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }
    }
}
