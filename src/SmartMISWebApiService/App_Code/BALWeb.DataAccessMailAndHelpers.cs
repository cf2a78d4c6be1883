/*
 * Runs raw SQL text and stored procedures against the default Enterprise Library database,
 * returning scalars, DataSets or DataTables. It wraps insert, update and delete procedures in
 * transactions that log failures through the InsertErrorLog procedure instead of rethrowing. It
 * also binds and filters WebForms grids, drop-down lists and check lists, sends mail using
 * settings read from the session or the SMTPSettings table, and converts between minute counts and
 * HH:MM text. Each data method creates its database from configuration on every call, and every
 * command sets CommandTimeout to 0. The error and SMTP fields are instance state that each failing
 * call or mail send overwrites.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Text;
using System.Web.UI.WebControls;
using System.Net.Mail;
using System.Web.UI;
using System.Drawing;

namespace SmartMISWebApiService.App_Code
{
    public partial class BALWeb
    {
        /// <summary>
        /// Set by the IUD and IU catch blocks just before InsertErrorLog is called. Each failure
        /// overwrites them, so they hold only the last logged error on this instance.
        /// </summary>
        private string ErrorNo;
        private string ErrorDesc;
        private string ModuleName;
        private string PageName;
        private string EmpID;
        private string MethodName;
        /// <summary>
        /// AutoEMail1 fills all three from the session. AutoEMail and AutoEMailWithAttach set only
        /// smtpserver. The values stay on the instance after the call returns.
        /// </summary>
        private string smtpserver, uname, pwd;

        /// <summary>
        /// Returns true for an empty-string value and for any text DateTime.Parse accepts under the
        /// current culture. It returns false when parsing throws, and also for a null argument,
        /// because ToString then throws inside the try.
        /// </summary>
        public bool fnIsDate(object objDate)
        {
            try
            {
                if (objDate.ToString() != "")
                {
                    DateTime objNewDate = new DateTime();
                    // The parsed value is not kept. Only whether Parse throws decides the result.
                    objNewDate = DateTime.Parse(objDate.ToString());
                }
                return true;
            }

            catch (Exception ex)
            {
                Console.Write(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Converts the first column of the first row with Convert.ToInt32. No rows gives a null
        /// scalar, which converts to 0, while a DBNull or non-numeric value makes the conversion
        /// throw.
        /// </summary>
        public Int32 fnGetIntScalar(string sqlQuery)
        {
            int nScalarval = 0;
            string strMsg = "";
            try
            {
                Database db = DatabaseFactory.CreateDatabase();
                System.Data.Common.DbCommand dbCmd = db.GetSqlStringCommand(sqlQuery);
                // A timeout of 0 lets the command run with no time limit. Every command built in
                // this file does the same.
                dbCmd.CommandTimeout = 0;
                nScalarval = Convert.ToInt32(db.ExecuteScalar(dbCmd));
            }
            catch (Exception ex)
            {
                strMsg = ex.Message;
                // A bare throw rethrows with the original stack, so callers see the database
                // exception itself.
                throw;
            }
            return nScalarval;
        }
        public string fnReturnScalar(string sProcName, object[] paramvalues, string sParamName)
        {
            string sScalarval = "";
            string strMsg = "";
            try
            {
                Database db = DatabaseFactory.CreateDatabase();
                System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand(sProcName, paramvalues);
                dbCmd.CommandTimeout = 0;
                db.ExecuteNonQuery(dbCmd);
                sScalarval = dbCmd.Parameters[sParamName].Value.ToString();
            }
            catch (Exception ex)
            {
                strMsg = ex.Message;
                throw;
            }
            return sScalarval;
        }
        /// <summary>
        /// Runs the procedure the same way but reads no output, so it always returns an empty
        /// string once execution succeeds.
        /// </summary>
        public string fnReturnScalar(string sProcName, object[] paramvalues)
        {
            string sScalarval = "";
            string strMsg = "";
            try
            {
                Database db = DatabaseFactory.CreateDatabase();
                System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand(sProcName, paramvalues);
                dbCmd.CommandTimeout = 0;
                db.ExecuteNonQuery(dbCmd);
            }
            catch (Exception ex)
            {
                strMsg = ex.Message;
                throw;
            }
            return sScalarval;
        }

        public string fnGetStringScalar(string sqlQuery)
        {
            string sScalarval = "";
            string strMsg = "";
            try
            {
                Database db = DatabaseFactory.CreateDatabase();
                System.Data.Common.DbCommand dbCmd = db.GetSqlStringCommand(sqlQuery);
                dbCmd.CommandTimeout = 0;
                // The null-conditional stops before ToString, so a query with no rows returns
                // null, while a DBNull value returns an empty string.
                sScalarval = db.ExecuteScalar(dbCmd)?.ToString();
            }
            catch (Exception ex)
            {
                strMsg = ex.Message;
                throw;
            }
            return sScalarval;
        }

        /// <summary>
        /// Returns one table per result set of the SQL text. The DataSet created first is replaced,
        /// and exceptions propagate because there is no try.
        /// </summary>
        public DataSet fnGetDataset(string sqlQuery)
        {
            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCmd;
            DataSet objDS = new DataSet();
            dbCmd = db.GetSqlStringCommand(sqlQuery);
            dbCmd.CommandTimeout = 0;
            objDS = db.ExecuteDataSet(dbCmd);
            return objDS;
        }
        /// <summary>
        /// The name is typed as object, so a call passing a plain string binds to the SQL-text
        /// overload above. To run a procedure with no parameters, the caller must pass an
        /// object-typed value.
        /// </summary>
        public DataSet fnGetDataset(object sProcName)
        {
            DataSet dsData = new DataSet();
            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand(sProcName.ToString());
            dbCmd.CommandTimeout = 0;
            dsData = db.ExecuteDataSet(dbCmd);
            return dsData;
        }

        /// <summary>
        /// Values are matched by position to the parameters discovered for the procedure.
        /// </summary>
        public DataSet fnGetDataset(string sProcName, object[] paramvalues)
        {
            DataSet dsData = new DataSet();
            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand(sProcName, paramvalues);
            dbCmd.CommandTimeout = 0;
            dsData = db.ExecuteDataSet(dbCmd);
            return dsData;
        }

        public DataTable fnGetDataTable(string sqlQuery)
        {
            DataTable dtData = new DataTable();
            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCmd = db.GetSqlStringCommand(sqlQuery);
            dbCmd.CommandTimeout = 0;
            // Only the first result set is kept. SQL that returns no result set leaves Tables
            // empty, and indexing it throws.
            dtData = db.ExecuteDataSet(dbCmd).Tables[0];
            return dtData;
        }
        /// <summary>
        /// The same rule as the DataSet overloads applies: a string argument alone selects the
        /// SQL-text version, so this one needs an object-typed name.
        /// </summary>
        public DataTable fnGetDataTable(object sProcName)
        {
            DataTable dtData = new DataTable();
            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand(sProcName.ToString());
            dbCmd.CommandTimeout = 0;
            dtData = db.ExecuteDataSet(dbCmd).Tables[0];
            return dtData;
        }
        /// <summary>
        /// params lets callers list values inline, such as fnGetDataTable("Proc", id, name). At
        /// least one value is needed to reach this overload instead of the SQL-text one.
        /// </summary>
        public DataTable fnGetDataTable(string sProcName, params object[] paramvalues)
        {
            DataTable dtData = new DataTable();
            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand(sProcName, paramvalues);
            dbCmd.CommandTimeout = 0;
            dtData = db.ExecuteDataSet(dbCmd).Tables[0];
            return dtData;
        }
        /// <summary>
        /// Returns "Invalid Email-ID" when the text fails the pattern and an empty string when it
        /// matches. The validator control only holds the pattern, and Regex.IsMatch does the check,
        /// which throws on a null email.
        /// </summary>
        public string ValidateEmail(string email)
        {
            var validateEmail = new RegularExpressionValidator();
            // The domain allows one or two dot-separated labels before a final 2 to 4 character
            // letter-or-digit part, optionally followed by a dot and exactly two more characters.
            // An address with three labels before the final part is therefore rejected.
            validateEmail.ValidationExpression = @"^([\w\d\-\.]+)@{1}(([\w\d\-]{1,67})|([\w\d\-]+\.[\w\d\-]{1,67}))\.(([a-zA-Z\d]{2,4})(\.[a-zA-Z\d]{2})?)$";
            if (!System.Text.RegularExpressions.Regex.IsMatch(email, validateEmail.ValidationExpression))
            {
                return "Invalid Email-ID";
            }
            else
                return "";
        }
        public void InsertErrorLog(string sErrorNo, string sErrorMessage, string sUserName, string sModule_Name, string sPage_Name, string sMethodName)
        {
            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand("InsertErrorLog");
            db.AddInParameter(dbCmd, "@ErrorNo", System.Data.DbType.String, sErrorNo);
            db.AddInParameter(dbCmd, "@ErrorMessage", System.Data.DbType.String, sErrorMessage);
            db.AddInParameter(dbCmd, "@SessionId", System.Data.DbType.String, sUserName);
            db.AddInParameter(dbCmd, "@ModuleName", System.Data.DbType.String, sModule_Name);
            db.AddInParameter(dbCmd, "@Page", System.Data.DbType.String, sPage_Name);
            db.AddInParameter(dbCmd, "@MethodName", System.Data.DbType.String, sMethodName);
            dbCmd.CommandTimeout = 0;
            db.ExecuteNonQuery(dbCmd);
        }

        public string IUDProcData(string storedProcName, object[] paramvalues, object[] logData)
        {
            string strMessage = "";
            Database db = DatabaseFactory.CreateDatabase();
            using (System.Data.Common.DbConnection cnn = db.CreateConnection())
            {
                cnn.Open();
                // The transaction is handed to ExecuteNonQuery so that the command runs on this
                // opened connection.
                System.Data.Common.DbTransaction tran = cnn.BeginTransaction();

                try
                {
                    System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand(storedProcName, paramvalues);
                    dbCmd.CommandTimeout = 0;
                    db.ExecuteNonQuery(dbCmd, tran);
                    strMessage = dbCmd.Parameters["@Message"].Value.ToString();
                    tran.Commit();
                }

                catch (Exception Ex)
                {
                    tran.Rollback();
                    // The number is the exception object's hash code, so it differs for each
                    // exception instance.
                    ErrorNo = Ex.GetHashCode().ToString();
                    ErrorDesc = Ex.Message;
                    EmpID = logData[0].ToString();
                    ModuleName = logData[1].ToString();
                    PageName = logData[2].ToString();
                    MethodName = logData[3].ToString();
                    InsertErrorLog(ErrorNo, ErrorDesc, EmpID, ModuleName, PageName, MethodName);
                }

                finally
                {
                    // The using block disposes the connection as well, and closing twice is
                    // harmless.
                    cnn.Close();
                }
                return strMessage;
            }
        }
        /// <summary>
        /// Runs inside a database and transaction owned by the caller and neither commits nor rolls
        /// back, leaving both to the caller. Errors are logged and swallowed, so the caller sees a
        /// failure only as an empty return. The log row is written on a separate command, so it
        /// persists even if the caller later rolls back.
        /// </summary>
        public string IUDProcData(Database db, System.Data.Common.DbTransaction sqlTran, string storedProcName, object[] paramvalues, object[] logData)
        {
            String strMessage = "";
            try
            {
                System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand(storedProcName, paramvalues);
                dbCmd.CommandTimeout = 0;
                db.ExecuteNonQuery(dbCmd, sqlTran);
                strMessage = dbCmd.Parameters["@Message"].Value.ToString();
            }

            catch (Exception Ex)
            {
                ErrorNo = Ex.GetHashCode().ToString();
                ErrorDesc = Ex.Message;
                EmpID = logData[0].ToString();
                ModuleName = logData[1].ToString();
                PageName = logData[2].ToString();
                MethodName = logData[3].ToString();
                InsertErrorLog(ErrorNo, ErrorDesc, EmpID, ModuleName, PageName, MethodName);
            }
            return strMessage;
        }

        /// <summary>
        /// Behaves like IUDProcData but reads no output and returns nothing, so failures show up
        /// only in the error log.
        /// </summary>
        public void IUDProcData1(string storedProcName, object[] paramvalues, object[] logData)
        {
            Database db = DatabaseFactory.CreateDatabase();
            using (System.Data.Common.DbConnection cnn = db.CreateConnection())
            {
                cnn.Open();
                System.Data.Common.DbTransaction tran = cnn.BeginTransaction();

                try
                {
                    System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand(storedProcName, paramvalues);
                    dbCmd.CommandTimeout = 0;
                    db.ExecuteNonQuery(dbCmd, tran);
                    tran.Commit();
                }

                catch (Exception Ex)
                {
                    tran.Rollback();
                    ErrorNo = Ex.GetHashCode().ToString();
                    ErrorDesc = Ex.Message;
                    EmpID = logData[0].ToString();
                    ModuleName = logData[1].ToString();
                    PageName = logData[2].ToString();
                    MethodName = logData[3].ToString();
                    InsertErrorLog(ErrorNo, ErrorDesc, EmpID, ModuleName, PageName, MethodName);
                }

                finally
                {
                    cnn.Close();
                }
            }
        }
        /// <summary>
        /// Reads two named output parameters after execution and joins them with a dash. The first
        /// is cast to bool, so it must be a bit output: a value of 1 and "Saved" give "True-Saved".
        /// A DBNull first value makes the cast throw, which rolls back and returns an empty string.
        /// </summary>
        public string IUProcData(string storedProcName, object[] paramvalues, string sOutParamName1, string sOutParamName2)
        {
            string strMessage = "";
            Database db = DatabaseFactory.CreateDatabase();
            using (System.Data.Common.DbConnection cnn = db.CreateConnection())
            {
                cnn.Open();
                System.Data.Common.DbTransaction tran = cnn.BeginTransaction();

                try
                {
                    System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand(storedProcName, paramvalues);
                    dbCmd.CommandTimeout = 0;
                    db.ExecuteNonQuery(dbCmd, tran);
                    strMessage = (bool)dbCmd.Parameters[sOutParamName1].Value + "-" + dbCmd.Parameters[sOutParamName2].Value.ToString();
                    tran.Commit();
                }

                catch (Exception Ex)
                {
                    tran.Rollback();
                    ErrorNo = Ex.GetHashCode().ToString();
                    ErrorDesc = Ex.Message;
                    // Only the procedure name is logged, in the method column, and the user,
                    // module and page columns are left empty.
                    InsertErrorLog(ErrorNo, ErrorDesc, "", "", "", storedProcName);
                }

                finally
                {
                    cnn.Close();
                }
                return strMessage;
            }
        }

        /// <summary>
        /// Same as IUProcData without the bool cast. The first value is concatenated as an object,
        /// so a bit output still gives "True", while DBNull becomes empty and yields results such
        /// as "-Saved" instead of an exception.
        /// </summary>
        public string IUProcData1(string storedProcName, object[] paramvalues, string sOutParamName1, string sOutParamName2)
        {
            string strMessage = "";
            Database db = DatabaseFactory.CreateDatabase();
            using (System.Data.Common.DbConnection cnn = db.CreateConnection())
            {
                cnn.Open();
                System.Data.Common.DbTransaction tran = cnn.BeginTransaction();

                try
                {
                    System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand(storedProcName, paramvalues);
                    dbCmd.CommandTimeout = 0;
                    db.ExecuteNonQuery(dbCmd, tran);
                    strMessage = dbCmd.Parameters[sOutParamName1].Value + "-" + dbCmd.Parameters[sOutParamName2].Value.ToString();
                    tran.Commit();
                }

                catch (Exception Ex)
                {
                    tran.Rollback();
                    ErrorNo = Ex.GetHashCode().ToString();
                    ErrorDesc = Ex.Message;
                    InsertErrorLog(ErrorNo, ErrorDesc, "", "", "", storedProcName);
                }
                finally
                {
                    cnn.Close();
                }
                return strMessage;
            }
        }

        /// <summary>
        /// Caller-owned transaction variant of IUDProcData1. The caller decides whether to commit,
        /// and errors are only logged.
        /// </summary>
        public void IUDProcData1(Database db, System.Data.Common.DbTransaction sqlTran, string storedProcName, object[] paramvalues, object[] logData)
        {
            try
            {
                System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand(storedProcName, paramvalues);
                dbCmd.CommandTimeout = 0;
                db.ExecuteNonQuery(dbCmd, sqlTran);
            }

            catch (Exception Ex)
            {
                ErrorNo = Ex.GetHashCode().ToString();
                ErrorDesc = Ex.Message;
                EmpID = logData[0].ToString();
                ModuleName = logData[1].ToString();
                PageName = logData[2].ToString();
                MethodName = logData[3].ToString();
                InsertErrorLog(ErrorNo, ErrorDesc, EmpID, ModuleName, PageName, MethodName);
            }
        }

        /// <summary>
        /// Runs the procedure in its own transaction with the same commit, rollback and logging
        /// steps as IUDProcData1.
        /// </summary>
        public void IUDExecProcQuery(string storedProcName, object[] paramvalues, object[] logData)
        {
            Database db = DatabaseFactory.CreateDatabase();
            using (System.Data.Common.DbConnection cnn = db.CreateConnection())
            {
                cnn.Open();
                System.Data.Common.DbTransaction tran = cnn.BeginTransaction();

                try
                {
                    System.Data.Common.DbCommand dbCmd = db.GetStoredProcCommand(storedProcName, paramvalues);
                    dbCmd.CommandTimeout = 0;
                    db.ExecuteNonQuery(dbCmd, tran);
                    tran.Commit();
                }

                catch (Exception Ex)
                {
                    tran.Rollback();
                    ErrorNo = Ex.GetHashCode().ToString();
                    ErrorDesc = Ex.Message;
                    EmpID = logData[0].ToString();
                    ModuleName = logData[1].ToString();
                    PageName = logData[2].ToString();
                    MethodName = logData[3].ToString();
                    InsertErrorLog(ErrorNo, ErrorDesc, EmpID, ModuleName, PageName, MethodName);
                }

                finally
                {
                    cnn.Close();
                }
            }
        }

        /// <summary>
        /// Adds a blank row to the caller's table, which stays in the table afterwards, so the grid
        /// binds one row and renders its header. That row's cells are then replaced by a single red
        /// message cell, and every column of dtData must accept nulls for the blank row to be
        /// added.
        /// </summary>
        public void SetGridViewEmptyTemplate(DataTable dtData, GridView gvData)
        {
            dtData.Rows.Add(dtData.NewRow()); // Add Empty Row
            gvData.DataSource = dtData; // set the source of the gridview to the Dataset
            gvData.DataBind(); // Bind the gridview
            int columncount = gvData.Rows[0].Cells.Count;
            gvData.Rows[0].Cells.Clear();// clear all the cells in the row
            gvData.Rows[0].Cells.Add(new TableCell()); //add a new blank cell
            // The span is the bound cell count plus 2. For example, five bound cells give a span
            // of 7.
            gvData.Rows[0].Cells[0].ColumnSpan = columncount + 2; //set the column span to the new added cell
            gvData.Rows[0].Cells[0].Text = "No Data Founds";
            gvData.Rows[0].Cells[0].ForeColor = Color.Red;
        }
        /// <summary>
        /// Reads HeaderRow and FooterRow, which the grid creates while binding, so call this after
        /// DataBind. TableSection places those rows in thead and tfoot elements.
        /// </summary>
        public void SetGridViewHeaderRowFooterRow(GridView gvData)
        {
            gvData.ShowFooter = true;
            gvData.UseAccessibleHeader = true;
            gvData.HeaderRow.TableSection = TableRowSection.TableHeader;
            gvData.FooterRow.TableSection = TableRowSection.TableFooter;
        }
        /// <summary>
        /// Despite the name, this produces an MD5 hash of the UTF-8 bytes, not a reversible
        /// encryption. The same input always gives the same 32-character uppercase hex string, so a
        /// value can only be compared by hashing the candidate text the same way.
        /// </summary>
        public string EncryptPassword(string sPassword)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] bs = System.Text.Encoding.UTF8.GetBytes(sPassword);
            bs = md5.ComputeHash(bs);
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            foreach (byte b in bs)
            {
                // X2 writes each byte as two uppercase hex digits, so a byte of 10 becomes "0A".
                s.Append(b.ToString("X2"));
            }
            sPassword = s.ToString();
            return sPassword;
        }

        /// <summary>
        /// The filter is set on the table's DefaultView, so it stays on the caller's table and
        /// affects later uses of that view. An invalid expression throws, and the exception is
        /// written to the console and rethrown.
        /// </summary>
        public void fnGetFilterData(GridView gvData, DataTable dtFilterData, string sFilterExp)
        {
            try
            {
                dtFilterData.DefaultView.RowFilter = sFilterExp;
                gvData.DataSource = dtFilterData.DefaultView;
                gvData.DataBind();
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
                throw;
            }
        }
        public void fnGetFilterData(DropDownList ddlData, DataTable dtData, string sFilterExp, string sDataTextField, string sDataValueField, bool bAddSelect)
        {
            try
            {
                dtData.DefaultView.RowFilter = sFilterExp;
                ddlData.DataSource = dtData.DefaultView;
                ddlData.DataTextField = sDataTextField;
                ddlData.DataValueField = sDataValueField;
                ddlData.DataBind();
                // The "Select"/"NA" item is inserted after DataBind, because binding replaces the
                // list items.
                if (bAddSelect)
                {
                    ddlData.Items.Insert(0, new ListItem("Select", "NA"));
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// ToTable copies the filtered rows into a new table, but the RowFilter stays set on the
        /// source table's DefaultView.
        /// </summary>
        public DataTable fnGetFilterData(DataTable dtData, string sFilterExp)
        {
            DataTable dtFilter;
            try
            {
                dtData.DefaultView.RowFilter = sFilterExp;
                dtFilter = dtData.DefaultView.ToTable();
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
                throw;
            }
            return dtFilter;
        }

        /// <summary>
        /// Stops at the first selected item. An empty list returns false.
        /// </summary>
        public bool IsSelected(RadioButtonList rbList)
        {
            bool Selected = false;

            foreach (ListItem item in rbList.Items)
            {
                if (item.Selected)
                {
                    Selected = true;
                    return Selected;
                }
            }
            return Selected;
        }
        /// <summary>
        /// Counts every selected item, so an empty list gives 0.
        /// </summary>
        public int CheckedCount(CheckBoxList cbList)
        {
            int cnt = 0;
            foreach (ListItem item in cbList.Items)
            {
                if (item.Selected)
                {
                    cnt++;
                }
            }
            return cnt;
        }
        public string GetSelectedItems(CheckBoxList cbList)
        {
            StringBuilder sb = new StringBuilder();
            string sValue;
            foreach (ListItem item in cbList.Items)
            {
                if (item.Selected)
                    sb.Append(string.Format("{0},", item.Value));
            }

            // Selected values "A" and "C" give "A,C", and no selection gives an empty string.
            // TrimEnd also strips commas that end the last value itself.
            sValue = sb.ToString().TrimEnd(',');
            return sValue;
        }

        /// <summary>
        /// Parses the minute count with the current culture and formats it as HH:MM. Hours come
        /// from truncated TotalHours and can pass 24: "90" gives "01:30" and "1500" gives "25:00".
        /// Fractional seconds are dropped, so "90.5" also gives "01:30", and non-numeric text
        /// throws.
        /// </summary>
        public string StringToTime(string sMins)
        {
            string strTime = null;
            decimal min_total = Convert.ToDecimal(sMins);
            TimeSpan ts = TimeSpan.FromMinutes(decimal.ToDouble(min_total));
            int hh = (int)ts.TotalHours;
            int mm = ts.Minutes;
            string hour = Convert.ToString(hh);
            hour = hour.PadLeft(2, '0');
            string min = Convert.ToString(mm);
            min = min.PadLeft(2, '0');
            strTime = hour + ":" + min;
            return strTime;
        }

        /// <summary>
        /// Forwards to ScriptManager.RegisterClientScriptBlock, which emits the script on full and
        /// partial postbacks.
        /// </summary>
        public void ClientFuncCallBack(Control control, Type type, String key, String script, bool addScriptTags)
        {
            ScriptManager.RegisterClientScriptBlock(control, type, key, script, addScriptTags);
        }

        /// <summary>
        /// Returns without sending when the session has no smtpserver entry. It needs a current
        /// HttpContext with session state, and the fromemail, username and pwd entries must also
        /// exist, or ToString on a missing one throws and is rethrown. The message is HTML with
        /// high priority, sent over SSL with the session credentials.
        /// </summary>
        public void AutoEMail1(string strTo, string strSubject, string strBodyMessage)
        {
            if (HttpContext.Current.Session["smtpserver"] == null) { return; }
            try
            {
                string fromAddress = HttpContext.Current.Session["fromemail"].ToString();
                MailMessage mailMsg = new MailMessage(fromAddress, strTo);
                mailMsg.IsBodyHtml = true;
                mailMsg.Subject = strSubject;
                mailMsg.Body = strBodyMessage;
                mailMsg.Priority = MailPriority.High;
                smtpserver = HttpContext.Current.Session["smtpserver"].ToString();
                uname = HttpContext.Current.Session["username"].ToString();
                pwd = HttpContext.Current.Session["pwd"].ToString();
                using (SmtpClient smtp = new SmtpClient(smtpserver))
                {
                    smtp.EnableSsl = true;
                    smtp.Credentials = new System.Net.NetworkCredential(uname, pwd);
                    smtp.Send(mailMsg);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unknown exception occurred {0} ", ex.Message);
                Console.WriteLine("{0}", ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// Reads the settings from the first row of SMTPSettings. With no rows or an empty
        /// smtpserver, it returns without sending or throwing.
        /// </summary>
        public void AutoEMail(string strTo, string strSubject, string strBodyMessage)
        {
            string strsel = "Select * from SMTPSettings";
            DataTable dt1 = fnGetDataTable(strsel);
            if (dt1.Rows.Count > 0)
            {
                if (string.IsNullOrEmpty(dt1.Rows[0]["smtpserver"].ToString())) { return; }
                try
                {
                    string fromAddress = dt1.Rows[0]["fromemail"].ToString();
                    System.Web.Mail.MailMessage mailMsg = new System.Web.Mail.MailMessage();
                    mailMsg.From = fromAddress;
                    mailMsg.To = strTo;
                    mailMsg.BodyFormat = System.Web.Mail.MailFormat.Html;
                    mailMsg.Subject = strSubject;
                    mailMsg.Body = strBodyMessage;
                    mailMsg.Priority = System.Web.Mail.MailPriority.High;
                    smtpserver = dt1.Rows[0]["smtpserver"].ToString();
                    // SmtpMail.SmtpServer is static, so setting it changes the server for every
                    // sender in the process.
                    System.Web.Mail.SmtpMail.SmtpServer = smtpserver;
                    System.Web.Mail.SmtpMail.Send(mailMsg);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unknown exception occurred {0} ", ex.Message);
                    Console.WriteLine("{0}", ex.ToString());
                    throw;
                }
            }
        }
        /// <summary>
        /// Works like AutoEMail, adding a Cc list and one attachment built from the file path in
        /// sAttPath.
        /// </summary>
        public void AutoEMailWithAttach(string strTo,string sCCEmail, string strSubject, string strBodyMessage, string sAttPath)
        {
            string strsel = "Select * from SMTPSettings";
            DataTable dt1 = fnGetDataTable(strsel);
            if (dt1.Rows.Count > 0)
            {
                if (string.IsNullOrEmpty(dt1.Rows[0]["smtpserver"].ToString())) { return; }
                try
                {
                    string fromAddress = dt1.Rows[0]["fromemail"].ToString();
                    System.Web.Mail.MailMessage mailMsg = new System.Web.Mail.MailMessage();
                    mailMsg.From = fromAddress;
                    mailMsg.To = strTo;
                    mailMsg.Cc = sCCEmail;
                    mailMsg.Attachments.Add(new System.Web.Mail.MailAttachment(sAttPath));
                    mailMsg.BodyFormat = System.Web.Mail.MailFormat.Html;
                    mailMsg.Subject = strSubject;
                    mailMsg.Body = strBodyMessage;
                    mailMsg.Priority = System.Web.Mail.MailPriority.High;
                    smtpserver = dt1.Rows[0]["smtpserver"].ToString();
                    System.Web.Mail.SmtpMail.SmtpServer = smtpserver;
                    System.Web.Mail.SmtpMail.Send(mailMsg);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unknown exception occurred {0} ", ex.Message);
                    Console.WriteLine("{0}", ex.ToString());
                    throw;
                }
            }
        }
        /// <summary>
        /// Turns "HH:MM" into total minutes, so "02:45" gives 165. This is the inverse of
        /// StringToTime for whole minutes. Text without a colon throws IndexOutOfRangeException,
        /// and parts after a second colon are ignored.
        /// </summary>
        public int TimetoInt(string sHHMM)
        {
            int iminutes = 0;
            int hr = int.Parse(sHHMM.Split(':')[0]);
            int min = int.Parse(sHHMM.Split(':')[1]);
            iminutes = (hr * 60) + min;

            return iminutes;
        }
        public string GetWeekDayName(DateTime sDate)
        {
            String sWeekDay = "";
            // Rebuilding the date drops the time part, which does not change the weekday.
            DateTime dt = new DateTime(sDate.Year, sDate.Month, sDate.Day);
            // "dddd" gives the full day name in the current culture, which is then uppercased, for
            // example "MONDAY" under an English culture.
            sWeekDay = dt.ToString("dddd");
            return sWeekDay.ToUpper();
        }
        /// <summary>
        /// Returns only the text before the first delimiter, so ("12|34", '|') gives "12". Input
        /// without the delimiter comes back whole.
        /// </summary>
        public string ConvertStringToArray(string sInputVal, char delim)
        {
            String sOutputVal = "";
            var sSplit = sInputVal.Split(delim);
            return sOutputVal = sSplit[0];
        }
    }
}
