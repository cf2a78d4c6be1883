/*
 * On start, configures log4net from its XML configuration, then registers Web API routes via
 * WebApiConfig.
 */
using System.Web.Http;

namespace SmartMISWebApiService
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            log4net.Config.XmlConfigurator.Configure();
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
