/*
 * Holds Markdown conversion settings as plain get/set properties, with no defaults or validation
 * of their own.
 */
namespace MarkdownSharp
{
    public class MarkdownOptions
    {
        public string EmptyElementSuffix { get; set; }

        public bool LinkEmails { get; set; }

        public bool StrictBoldItalic { get; set; }

        public bool AutoHyperlink { get; set; }

        public bool AutoNewlines { get; set; }

        public bool EncodeProblemUrlCharacters { get; set; }
    }
}
