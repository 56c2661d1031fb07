/*
 * A plain stand-in for EPiServer CMS: the URL rewrite provider and the HTTP module that starts the
 * site's initializable modules and raises ConvertedToInternal for each request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using EPiServer.Core;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.PlugIn;

namespace EPiServer.Web
{
    public class UrlRewriteEventArgs : EventArgs
    {
        public UrlRewriteEventArgs(UrlBuilder url)
        {
            Url = url;
        }

        public UrlBuilder Url { get; private set; }

        public bool IsMappableUrl { get; set; }
    }

    public class UrlRewriteProvider
    {
        public event EventHandler<UrlRewriteEventArgs> ConvertedToInternal;

        internal void OnConvertedToInternal(UrlRewriteEventArgs e)
        {
            var handler = ConvertedToInternal;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// The stand-in's external URL is the internal one, so the URL is left as it is.
        /// </summary>
        public bool ConvertToExternal(UrlBuilder url, PageReference pageLink, Encoding encoding)
        {
            return true;
        }
    }

    public class InitializationModule : IHttpModule
    {
        private static readonly object InitializationLock = new object();
        private static List<IInitializableModule> _modules;

        public void Init(HttpApplication application)
        {
            lock (InitializationLock)
            {
                if (_modules == null)
                {
                    var engine = new InitializationEngine();
                    // Every [InitializableModule] type is created and initialized in the order it
                    // is found, and ModuleDependencyAttribute ignores its argument, while
                    // EPiServer orders modules so that each one's dependencies initialize first.
                    _modules = PlugInLocator.TypesWith<InitializableModuleAttribute>()
                        .Select(type => (IInitializableModule)Activator.CreateInstance(type, true))
                        .ToList();
                    _modules.ForEach(module => module.Initialize(engine));
                    AppDomain.CurrentDomain.DomainUnload += (sender, e) => _modules.ForEach(module => module.Uninitialize(engine));
                }
            }

            application.BeginRequest += BeginRequest;
        }

        private static void BeginRequest(object sender, EventArgs e)
        {
            var context = ((HttpApplication)sender).Context;
            var url = new UrlBuilder(context.Request.Url.PathAndQuery);
            var requested = url.ToString();
            var args = new UrlRewriteEventArgs(url)
                       {
                           IsMappableUrl = url.Path.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase)
                       };

            Global.UrlRewriteProvider.OnConvertedToInternal(args);

            var rewritten = args.Url.ToString();
            if (rewritten != requested)
                context.RewritePath(rewritten);
        }

        public void Dispose()
        {
        }
    }
}
