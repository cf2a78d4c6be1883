<%@ Page Language="C#" EnableSessionState="True" ValidateRequest="false" EnableEventValidation="false" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Data.Common" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="System.Text" %>
<%@ Import Namespace="Microsoft.Practices.EnterpriseLibrary.Data" %>
<%@ Import Namespace="Newtonsoft.Json" %>
<%@ Import Namespace="Newtonsoft.Json.Linq" %>
<%@ Import Namespace="SmartMISWebApiService.App_Code" %>
<script runat="server">
    // A page of the tests' own that calls a BALWeb public method as the SmartMIS pages do, inside a request:
    // ?call=NAME&args=[JSON values, in base64]&sig=Type,Type (picks an overload)&session={JSON}. It answers {result, html} as
    // JSON; a call that writes the response itself (Excel exports, sign-out) answers what it writes.
    readonly List<Control> rendered = new List<Control>();
    DbTransaction transaction;

    public override void VerifyRenderingInServerForm(Control control) { }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request["session"] != null)
            foreach (JProperty p in JObject.Parse(Request["session"]).Properties()) Session[p.Name] = (string)p.Value;
        // The test mail server's certificate is its own, self-signed.
        System.Net.ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, errors) => true;
        JArray args = JArray.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Request["args"])));
        string sig = Request["sig"];
        MethodInfo method = typeof(BALWeb).GetMethods().First(m => m.Name == Request["call"] && m.GetParameters().Length == args.Count
            && (sig == null || sig == string.Join(",", m.GetParameters().Select(p => p.ParameterType.Name))));
        object[] values = method.GetParameters().Select((p, i) => Arg(p.ParameterType, args[i])).ToArray();
        object result;
        try { result = method.Invoke(new BALWeb(), values); }
        catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
        if (transaction != null) transaction.Commit();
        if (method.Name == "ClientFuncCallBack") return;
        var html = new StringWriter();
        foreach (Control c in rendered) c.RenderControl(new HtmlTextWriter(html));
        Response.ContentType = "application/json";
        Response.Write(JsonConvert.SerializeObject(new { result, html = html.ToString() }));
        Response.End();
    }

    object Arg(Type type, JToken value)
    {
        if (type == typeof(Control)) return this;
        if (type == typeof(Type)) return GetType();
        if (type == typeof(Database)) return DatabaseFactory.CreateDatabase();
        if (type == typeof(DbTransaction))
        {
            DbConnection connection = DatabaseFactory.CreateDatabase().CreateConnection();
            connection.Open();
            return transaction = connection.BeginTransaction();
        }
        if (type == typeof(GridView) || typeof(ListControl).IsAssignableFrom(type))
        {
            var control = (WebControl)Activator.CreateInstance(type);
            control.ID = "c" + rendered.Count;
            form1.Controls.Add(control);
            rendered.Add(control);
            if (control is GridView && value.Type == JTokenType.Array)
            {
                ((GridView)control).DataSource = value.ToObject<DataTable>();
                control.DataBind();
            }
            if (control is ListControl)
                foreach (JArray item in value) ((ListControl)control).Items.Add(new ListItem((string)item[0], (string)item[1]) { Selected = (bool)item[2] });
            return control;
        }
        if (type == typeof(DataTable) && value.Type == JTokenType.Object)
        {
            var table = new DataTable();
            foreach (JToken column in value["columns"]) table.Columns.Add((string)column);
            return table;
        }
        return value.ToObject(type);
    }
</script>
<html><body><form id="form1" runat="server"><asp:ScriptManager ID="scripts" runat="server" /></form></body></html>
