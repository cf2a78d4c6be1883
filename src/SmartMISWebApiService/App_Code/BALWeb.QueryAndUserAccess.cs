/*
 * Runs an ad hoc insert, update or delete SQL statement inside its own transaction, formats a date
 * with an English ordinal day suffix, and reads a user's add, edit and delete rights for a page.
 * Each database method opens its own connection from the default Enterprise Library database, so
 * they share no connection state and can be called in any order.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace SmartMISWebApiService.App_Code
{
    public partial class BALWeb
    {
        #region Public Method
        /// <summary>
        /// Add , Update , Delete Query
        /// </summary>
        public int IUDQueryData(string SQLQuery)
        {
            Database database = DatabaseFactory.CreateDatabase();
            int RowsAffected = 0;
            using (DbConnection cn = database.CreateConnection())
            {
                cn.Open();
                // The statement runs inside this transaction, so a failure leaves no partial
                // changes behind.
                DbTransaction tx = cn.BeginTransaction();
                try
                {
                    DbCommand IUDCMD;
                    IUDCMD = database.GetSqlStringCommand(SQLQuery);
                    // A timeout of zero removes the time limit, so long statements are not cut
                    // off.
                    IUDCMD.CommandTimeout = 0;
                    RowsAffected = database.ExecuteNonQuery(IUDCMD, tx);
                    tx.Commit();
                }
                catch (Exception ex)
                {
                    // If the command throws, the change is rolled back and RowsAffected stays 0,
                    // so callers should check ErrorDesc rather than rely on the count alone.
                    tx.Rollback();
                    ErrorNo = ex.GetHashCode().ToString();
                    ErrorDesc = ex.Message;
                }
                finally
                {
                    cn.Close();
                }
                return RowsAffected;
            }
        }

        public enum cCommandType
        {
            Text,
            StoredProcedure
        }
        public string DateOrdinal(DateTime dt)
        {
            string strOrdinalDate;
            string month = dt.ToString("MMM");
            string year = dt.ToString("yyyy");
            int num = dt.Day;
            // For day 23, lastDigit is 3 and w is the tens digit 2, which gives "23rd".
            int lastDigit = num % 10;
            double w = Math.Floor(num / 10f) % 10;
            // Days 10 to 19 always take "th", so 11, 12 and 13 avoid "st", "nd" and "rd".
            if (w == 1)
            {
                strOrdinalDate = num + "th " + month+ " " + year;
                return strOrdinalDate;
            }
            switch (lastDigit)
            {
                case 1:
                    strOrdinalDate = num + "st";
                    break;
                case 2:
                    strOrdinalDate = num + "nd";
                    break;
                case 3:
                    strOrdinalDate = num + "rd";
                    break;
                default:
                    strOrdinalDate = num + "th";
                    break;
            }
            strOrdinalDate = strOrdinalDate + " " + month+ " " + year;
            return strOrdinalDate;
        }
        public string GetUserAccess(string sPageName, int iUserID)
        {
            string sAccess = "";
            DataTable dt = new DataTable();

            Database database = DatabaseFactory.CreateDatabase();
            DbCommand cmd;
            string Query = @"SELECT UD.[Add],UD.Edit,UD.[Delete] 
        FROM USERMANAGEMENT UM INNER JOIN UserDetails UD ON UM.USERID=UD.UserId
        INNER JOIN MenuMaster MM ON MM.MenuId=UD.MenuId
        WHERE UM.UserId=" + iUserID + " AND MM.RouteURLDesc=@RouteURLDesc";
            cmd = database.GetSqlStringCommand(Query);
            // A null page name is sent as DBNull, which matches no row under SQL equality and so
            // yields the all-false default.
            database.AddInParameter(cmd, "@RouteURLDesc", DbType.String, (object)sPageName ?? DBNull.Value);
            dt = database.ExecuteDataSet(cmd).Tables[0];
            // Only the first matching row is used; its Add, Edit and Delete values are joined with
            // hyphens.
            if (dt.Rows.Count > 0)
                sAccess = dt.Rows[0]["Add"].ToString() + "-" + dt.Rows[0]["Edit"] + "-" + dt.Rows[0]["Delete"];
            else
                sAccess = "false-false-false";

            return sAccess;
        }

        #endregion
    }
}
