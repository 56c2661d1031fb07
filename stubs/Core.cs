/*
 * A plain stand-in for EPiServer CMS: the page data that the add-on reads.
 */
namespace EPiServer.Core
{
    public class PageData
    {
        public string LinkURL { get; set; }

        public string LanguageBranch { get; set; }

        public PageReference PageLink { get; set; }
    }

    public class PageReference
    {
    }
}
