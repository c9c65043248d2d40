// Stand-in for MarkdownSharp's Markdown class, which the package registry here does not serve.
// It has only the members this program calls and hands the conversion to the Markdig package.
namespace MarkdownSharp
{
    public class Markdown
    {
        /// <summary>
        /// The options are taken for the callers' sake; Markdig's CommonMark defaults apply.
        /// </summary>
        public Markdown(MarkdownOptions options)
        {
        }

        /// <summary>
        /// Returns the text as HTML.
        /// </summary>
        public string Transform(string text)
        {
            return global::Markdig.Markdown.ToHtml(text);
        }
    }
}
