/*
 * A plain stand-in for EPiServer CMS, the host program that the add-on runs in: the site-wide rewrite
 * provider, a URL builder that parses and rebuilds path and query, site URL helpers and the user
 * control base class.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using EPiServer.Web;

namespace EPiServer
{
    public static class Global
    {
        public static UrlRewriteProvider UrlRewriteProvider = new UrlRewriteProvider();
    }

    public class UrlBuilder
    {
        private const string LanguageKey = "language";
        private readonly string _authority = string.Empty;

        public UrlBuilder(string url)
        {
            url = url ?? string.Empty;
            var queryStart = url.IndexOf('?');
            Path = queryStart < 0 ? url : url.Substring(0, queryStart);
            QueryCollection = HttpUtility.ParseQueryString(queryStart < 0 ? string.Empty : url.Substring(queryStart + 1));

            var schemeEnd = Path.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd < 0)
                return;
            var pathStart = Path.IndexOf('/', schemeEnd + 3);
            _authority = pathStart < 0 ? Path : Path.Substring(0, pathStart);
            Path = pathStart < 0 ? "/" : Path.Substring(pathStart);
        }

        public string Path { get; set; }

        public NameValueCollection QueryCollection { get; private set; }

        public string QueryLanguage
        {
            get { return QueryCollection[LanguageKey]; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    QueryCollection.Remove(LanguageKey);
                else
                    QueryCollection[LanguageKey] = value;
            }
        }

        public Uri Uri
        {
            get { return new Uri(ToString(), UriKind.RelativeOrAbsolute); }
        }

        public override string ToString()
        {
            var pairs = QueryCollection.AllKeys.SelectMany(key => (QueryCollection.GetValues(key) ?? new string[0])
                .Select(value => key == null ? HttpUtility.UrlEncode(value) : HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(value)));
            var query = string.Join("&", pairs);
            return _authority + Path + (query.Length == 0 ? string.Empty : "?" + query);
        }
    }

    public static class UriSupport
    {
        public static Uri SiteUrl
        {
            get
            {
                var request = HttpContext.Current.Request;
                // The site URL is built from the current request's host and application path,
                // where EPiServer reads the site URL configured for the site.
                return new Uri(request.Url.GetLeftPart(UriPartial.Authority) + HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/");
            }
        }

        public static string Combine(string first, string second)
        {
            return first.TrimEnd('/') + "/" + second.TrimStart('/');
        }
    }

    /// <summary>
    /// Empty in this stub, while EPiServer's UserControlBase also gives the control the current
    /// page and its data.
    /// </summary>
    public class UserControlBase : UserControl
    {
    }
}
