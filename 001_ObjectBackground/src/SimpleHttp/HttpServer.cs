/*
 * Declares a callback type that receives an HttpReq together with a string of data.
 */
namespace SimpleHttp
{
    internal delegate void PostDataHandler(HttpReq req, string data);
}
