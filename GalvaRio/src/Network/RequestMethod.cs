/*
 * HTTP request method names as uppercase string constants, matching the standard method tokens.
 */
namespace GalvaRio.Network
{
    /// <summary>
    /// 常用请求Method
    /// </summary>
    public static class RequestMethod
    {
        public const string GET = "GET";
        public const string POST = "POST";
        public const string PUT = "PUT";
        public const string HEAD = "HEAD";
    }
}
