/*
 * Plain result holders: RESTClient returns RestAPIResult, while the GeneralResult family reports a
 * failure flag with a message, optionally adding a code or data string.
 */
namespace Lib.Network
{
    public class RestAPIResult
    {
        public bool Success;
        public string Message;
    }
    public class GeneralResult
    {
        public bool Failed { get; set; }
        public string ErrorMessage { get; set; }
    }
    public class ServerResult : GeneralResult
    {
        public string Data { get; set; }
        public int Code { get; set; }
    }
    public class ApplyResult : GeneralResult
    {
        public int Code { get; set; }
    }
    public class Parameter
    {
        public string Data { get; set; }
    }
}
