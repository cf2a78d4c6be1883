// Stand-in for SQL Server's sqlcmd: runs a script file (-i, batches split on GO) or a query (-Q) against the database
// that a connection string (-S) or a site's Web.config (-C, its default database) names, and prints each result set.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SqlServerStandIn
{
    public static class Sqlcmd
    {
        public static int Main(string[] args)
        {
            string connectionString = null, script = null;
            // -S takes a whole connection string and -C a Web.config path, where sqlcmd's -S names
            // a server and its -C trusts the server certificate.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "-S") connectionString = args[i + 1];
                else if (args[i] == "-C") connectionString = FromWebConfig(args[i + 1]);
                else if (args[i] == "-i") script = File.ReadAllText(args[i + 1]);
                else if (args[i] == "-Q") script = args[i + 1];
            }
            if (connectionString == null || script == null)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe (-S \"Data Source=FILE\" | -C Web.config) (-i script.sql | -Q \"query\")");
                return 2;
            }
            using (var connection = new StandInConnection { ConnectionString = connectionString })
            {
                connection.Open();
                foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => b.Trim() != ""))
                {
                    try
                    {
                        Engine engine = new StandInCommand { Connection = connection, CommandText = batch }.Run();
                        foreach (DataTable table in engine.Results) Print(table);
                        if (engine.RowsAffected >= 0) Console.WriteLine("(" + engine.RowsAffected + " rows affected)");
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("Msg: " + ex.Message);
                        // Stops at the first failing batch with exit code 1, which sqlcmd does
                        // only when given -b.
                        return 1;
                    }
                }
            }
            return 0;
        }

        static string FromWebConfig(string path)
        {
            XElement config = XElement.Load(path);
            string name = (string)config.Elements("dataConfiguration").Attributes("defaultDatabase").FirstOrDefault();
            XElement add = config.Elements("connectionStrings").Elements("add").First(e => name == null || (string)e.Attribute("name") == name);
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), "App_Data"));
            return (string)add.Attribute("connectionString");
        }

        static void Print(DataTable table)
        {
            Console.WriteLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows)
                Console.WriteLine(string.Join("\t", row.ItemArray.Select(v => v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(v))));
            Console.WriteLine("(" + table.Rows.Count + " rows affected)");
        }
    }
}
