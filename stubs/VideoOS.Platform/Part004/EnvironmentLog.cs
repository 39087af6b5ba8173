// Stands in for the host SDK's EnvironmentManager.Log(bool isError, string where, string message),
// the overload without a source name (also called by 002: keep one copy when both land).
namespace VideoOS.Platform
{
    public partial class EnvironmentManager
    {
        public void Log(bool isError, string where, string message)
        {
            Log("", isError, where, message);
        }
    }
}
