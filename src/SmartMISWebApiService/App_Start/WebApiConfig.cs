using System.Web.Http;

namespace SmartMISWebApiService
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // The controller's actions carry their routes: [Route("api/...")].
            config.MapHttpAttributeRoutes();
        }
    }
}
