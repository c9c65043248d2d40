/*
 * Runs the shipped publishTemplate.xsl over a small hand-written model file. It then checks the
 * HTML for the model name, the object heading, the column cells and the comments.
 */
using System;
using System.IO;
using System.Xml.Xsl;
using Xunit;

namespace DatabaseNoteTaker.Tests
{
    public class PublishTemplateTests
    {
        [Fact]
        public void DefaultStylesheetTurnsTheModelIntoHtml()
        {
            // Both temp files are deleted in the finally block even when an assertion fails.
            string modelFile = Path.GetTempFileName();
            string htmlFile = Path.GetTempFileName();
            try
            {
                // The shape PublishXmlFileOfModelOnly writes, comments already Markdown's HTML.
                File.WriteAllText(modelFile, @"<?xml version='1.0' encoding='utf-8'?>
<Model Name='Sales'>
  <Comment>&lt;p&gt;All &lt;em&gt;sales&lt;/em&gt; data&lt;/p&gt;</Comment>
  <Group Type='Table'>
    <Object Name='dbo.Orders' Created='2020-01-02T03:04:05'>
      <Comment>&lt;p&gt;One row an order&lt;/p&gt;</Comment>
      <Attributes>
        <Attribute name='Total' type='decimal(10,2)' null='not null' pk='true'><Comment>Sum of lines</Comment></Attribute>
      </Attributes>
    </Object>
  </Group>
</Model>");
                var xslt = new XslCompiledTransform();
                // The stylesheet is read from the test assembly's directory, so it has to be
                // deployed beside the tests.
                xslt.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "publishTemplate.xsl"));
                xslt.Transform(modelFile, htmlFile);
                string html = File.ReadAllText(htmlFile);

                Assert.Contains("<h1>Sales</h1>", html);
                // Comments in the model hold HTML as escaped text. Finding real em tags here, and
                // no &lt; anywhere in the output, shows the stylesheet writes that text out as
                // markup.
                Assert.Contains("<em>sales</em>", html);
                Assert.Contains("<h3>dbo.Orders</h3>", html);
                Assert.Contains("<p>One row an order</p>", html);
                Assert.Contains("<td>Total</td>", html);
                Assert.Contains("<td>decimal(10,2)</td>", html);
                Assert.Contains("<td>Sum of lines</td>", html);
                Assert.DoesNotContain("&lt;", html);
            }
            finally
            {
                File.Delete(modelFile);
                File.Delete(htmlFile);
            }
        }
    }
}
