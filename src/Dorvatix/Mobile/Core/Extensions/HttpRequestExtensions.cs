/*
 * Tells whether a request comes from a mobile device. A request value "ismobiledevice" (as the
 * edit-panel preview adds to its URL) decides when it is given; otherwise the browser
 * capabilities do.
 */
using System.Web;
using Dorvatix.Mobile.TemplateProvider.Extensions;

namespace Dorvatix.Mobile.Core.Extensions
{
    public static class HttpRequestExtensions
    {
        public static bool IsMobileDevice(this HttpRequest request)
        {
            return request.GetValue("ismobiledevice", request.Browser.IsMobileDevice);
        }
    }
}
