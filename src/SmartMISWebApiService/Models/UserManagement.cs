// A user of the SmartMIS app: log-in, passwords, device registration and the app version check.
namespace SmartMISWebApiService.Models
{
    public class UserManagement
    {
        public string LoginId { get; set; }
        public string PWord { get; set; }
        public string NewPword { get; set; }
        public string UserType { get; set; }
        public string Email { get; set; }
        public string sOTP { get; set; }
        public string VersionCodeForAndroid { get; set; }
        public string VersionCodeForIOS { get; set; }
    }
}
