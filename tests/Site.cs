/*
 * Starts the site once for every test class in the "site" collection and gives tests helpers
 * around it. The constructor walks up to the folder holding start.sh, picks a free port, runs
 * start.sh with SITE, PORT and MAIL_HOST, waits for its ready line, snapshots the new database and
 * then polls an API route until it answers. Dispose stops the process and deletes the site folder.
 * Fresh restores the snapshot and clears delivered mail, so each test calling it sees the same
 * rows. Post and Get unwrap string answers, Sql runs batches on the database file, Mails parses
 * mail files, and OpenTemplates counts template files the server process holds open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartMIS.Tests
{
    /// <summary>
    /// Every class marked [Collection("site")] shares one Site instance. Parallel runs are off at
    /// assembly level because the tests share one database file and one mail folder.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site> { }

    public class Mail
    {
        public string To, Subject, Text;
    }

    // The site as start.sh lays it out and serves it, on a port and a mail address of its own; each test starts
    // from the database that the schema made, plus the rows below and its own.
    public sealed class Site : IDisposable
    {
        /// <summary>
        /// This address is handed to start.sh and written into SMTPSettings by Fresh.
        /// </summary>
        public const string MailHost = "127.0.0.2";
        /// <summary>
        /// Read once, so every test in a run uses the same year even across midnight.
        /// </summary>
        public static readonly int Year = DateTime.Now.Year;
        /// <summary>
        /// Stored as the PWord of each seeded login.
        /// </summary>
        public static readonly string Secret = "5EF50BDFAEBA5BE9DABDC9804099A663"; // EncryptPassword("secret")
        /// <summary>
        /// The GUID gives each run its own folder under the temp directory.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "smartmis-tests-" + Guid.NewGuid().ToString("N"));
        readonly string mailDir, database, pristine;
        readonly Process process;
        /// <summary>
        /// Redirects are not followed, so a redirect response reaches the tests as it is. The long
        /// timeout covers slow first requests.
        /// </summary>
        readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false }) { Timeout = TimeSpan.FromMinutes(3) };

        public Site()
        {
            // If start.sh is never found, GetDirectoryName eventually returns null and
            // Path.Combine throws.
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "start.sh"))) repo = Path.GetDirectoryName(repo);
            mailDir = Path.Combine(Root, "App_Data", "Mail");
            database = Path.Combine(Root, "App_Data", "SmartMIS.db");
            pristine = database + ".schema";
            Directory.CreateDirectory(Root);
            // The test page is placed at the site root, where Page posts to it.
            File.Copy(Path.Combine(repo, "tests", "Pages", "BalWeb.aspx"), Path.Combine(Root, "BalWeb.aspx"));
            int port;
            // Port 0 lets the system choose a free port. The listener is stopped so the site can
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            http.BaseAddress = new Uri("http://127.0.0.1:" + port + "/");
            var start = new ProcessStartInfo("bash", Path.Combine(repo, "start.sh")) { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["SITE"] = Root;
            start.EnvironmentVariables["PORT"] = port.ToString();
            start.EnvironmentVariables["MAIL_HOST"] = MailHost;
            process = Process.Start(start);
            string line;
            // Lines are read until the ready line appears. A null line means start.sh ended its
            // output first.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("SmartMIS Web API at")) { }
            if (line == null) throw new InvalidOperationException("start.sh stopped before the site started");
            // The snapshot is taken after start.sh reports the site up and before any test writes,
            // and Fresh copies it back.
            File.Copy(database, pristine);
            // Requests failing with an exception are retried once a second. After 60 tries the
            // exception is no longer caught and the constructor fails.
            for (int i = 0; ; i++)
            {
                try { if (http.GetAsync("api/SelectTopmonthfromparam").Result.IsSuccessStatusCode) break; }
                catch (AggregateException) when (i < 60) { }
                System.Threading.Thread.Sleep(1000);
            }
        }

        public void Dispose()
        {
            // start.sh gets TERM, then up to 30 seconds to exit before its folder is deleted.
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(30000);
            Directory.Delete(Root, true);
        }

        // A fresh database with the rows most tests share; no mail yet.
        public void Fresh()
        {
            // Overwrites the database with the schema snapshot, which drops every row any earlier
            // test added.
            File.Copy(pristine, database, true);
            foreach (string file in Directory.GetFiles(Path.Combine(mailDir, "new"))) File.Delete(file);
            // Employee ids follow insertion order: E1 has ReptTo 2 and HODId 3, E2 has only HODId
            // 3, and E4 is at location 23 with a LeftDate. User 4 administers locations 1 and 23,
            // and user 5 administers location 1. Only employee 1 gets a CL balance of 5 for the
            // year.
            Sql(@"INSERT INTO Location VALUES (1, 'Mumbai', 'SUNDAY'), (23, 'Pune', 'SUNDAY')
INSERT INTO Employee (EmpCode, Prefix, [Name], EMail, LocId, CatID, ReptTo, HODId, EnableGeoFence, LeftDate) VALUES
 ('E1', 'Ms.', 'Asha', 'asha@example.com', 1, 1, 2, 3, 1, NULL), ('E2', 'Mr.', 'Ravi', 'ravi@example.com', 1, 1, NULL, 3, 0, NULL),
 ('E3', 'NA', 'Kiran', 'kiran@example.com', 1, 1, NULL, NULL, 0, NULL), ('E4', 'Mr.', 'Gopal', 'gopal@example.com', 23, 1, NULL, NULL, 0, '2025-01-31'),
 ('E5', 'Ms.', 'Meera', 'meera@example.com', 1, 1, NULL, NULL, 0, NULL)
INSERT INTO UserManagement (LoginId, PWord, UserType) VALUES ('E1', '" + Secret + "', 'EMPLOYEE'), ('E2', '" + Secret + @"', 'RECOMMEND'),
 ('E3', '" + Secret + "', 'HOD'), ('admin', '" + Secret + "', 'ADMIN'), ('E5', '" + Secret + @"', 'ADM')
INSERT INTO SubUserManagement VALUES (4, 1), (4, 23), (5, 1)
INSERT INTO MenuMaster VALUES (1, 'TimeCard', 'TimeCard.aspx'), (2, 'LeaveApplication', 'LeaveApplication.aspx'), (3, 'LeaveApproval', 'LeaveApproval.aspx')
INSERT INTO UserDetails (UserId, MenuId, [Add], Edit, [Delete]) VALUES (1, 1, 1, 1, 1), (1, 2, 1, 0, 0)
INSERT INTO Leave (LeaveCode, Balance) VALUES ('CL', 1), ('LWP', 0), ('CO', 0)
INSERT INTO LeaveBalance VALUES (1, " + Year + @", 1, 5)
INSERT INTO LeaveFlow VALUES (1, 'Recommend', 1, 0, 1), (1, 'HOD', 0, 1, 1), (1, 'Entry', 0, 0, 1), (1, 'Admin', 0, 1, 1)
INSERT INTO SMTPSettings VALUES ('" + MailHost + "', 'smartmis@example.com', 'smartmis', '')");
        }

        /// <summary>
        /// Opens a new connection per call and loads the reader into a DataTable, so a batch with
        /// no SELECT gives an empty table.
        /// </summary>
        public DataTable Sql(string batch)
        {
            using (var connection = new StandInConnection { ConnectionString = "Data Source=" + database })
            {
                connection.Open();
                var table = new DataTable();
                using (var reader = new StandInCommand { Connection = connection, CommandText = batch }.ExecuteReader())
                    table.Load(reader);
                return table;
            }
        }

        /// <summary>
        /// Takes the first column of the first row and throws when the query returns no rows.
        /// </summary>
        public object Scalar(string query) { return Sql(query).Rows[0][0]; }

        // An action answers a string as JSON, most of them JSON in it: a message comes back as the app shows it.
        static string Read(HttpResponseMessage response)
        {
            // Each body is a JSON string. When that string is itself quoted JSON, it is decoded
            // once more so messages come back plain, and a JSON null comes back as null.
            string answer = JsonConvert.DeserializeObject<string>(response.Content.ReadAsStringAsync().Result);
            return answer != null && answer.StartsWith("\"") ? JsonConvert.DeserializeObject<string>(answer) : answer;
        }

        public string Post(string route, object body)
        {
            return Read(http.PostAsync("api/" + route, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result);
        }

        public string Get(string route) { return Read(http.GetAsync("api/" + route).Result); }

        public JObject PostObject(string route, object body) { return JObject.Parse(Post(route, body)); }
        public JArray PostArray(string route, object body) { return JArray.Parse(Post(route, body)); }
        public JArray GetArray(string route) { return JArray.Parse(Get(route)); }

        // BALWeb's public call from the tests' page, inside a request.
        public HttpResponseMessage Page(string call, object[] args, string sig = null, object session = null)
        {
            // The arguments travel as base64 of their JSON.
            var form = new Dictionary<string, string> { { "call", call }, { "args", Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(args))) } };
            if (sig != null) form["sig"] = sig;
            if (session != null) form["session"] = JsonConvert.SerializeObject(session);
            return http.PostAsync("BalWeb.aspx", new FormUrlEncodedContent(form)).Result;
        }

        public JObject PageResult(string call, object[] args, string sig = null)
        {
            HttpResponseMessage response = Page(call, args, sig);
            string text = response.Content.ReadAsStringAsync().Result;
            // A failed status fails the test with the response body as the message.
            Assert.True(response.IsSuccessStatusCode, text);
            return JObject.Parse(text);
        }

        public List<Mail> Mails()
        {
            // Mails are ordered by write time. To and Subject come from the first line starting
            // with each header, and angle brackets are trimmed off the address.
            return Directory.GetFiles(Path.Combine(mailDir, "new")).OrderBy(File.GetLastWriteTimeUtc).Select(File.ReadAllText).Select(text => new Mail
            {
                To = text.Split('\n').First(l => l.StartsWith("To:")).Substring(3).Trim(' ', '\r', '<', '>'),
                Subject = text.Split('\n').First(l => l.StartsWith("Subject:")).Substring(8).Trim(),
                Text = text
            }).ToList();
        }

        public string MailReport(string name) { return Path.Combine(Root, "MailReports", name); }

        // How many mail templates (Masters/) the site's process holds open.
        public int OpenTemplates()
        {
            // pgrep matches the server by the site root in its command line. find then lists that
            // process's descriptors that link into Masters/, and the count is their number.
            string pid = Run("pgrep", "-f -- --applications=/:" + Root).Trim();
            return Run("find", "/proc/" + pid + "/fd -lname " + Root + "/Masters/*").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        static string Run(string file, string arguments)
        {
            using (Process run = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // All output is read before waiting, so a full output pipe cannot stall the child.
                string output = run.StandardOutput.ReadToEnd();
                run.WaitForExit();
                return output;
            }
        }
    }
}
