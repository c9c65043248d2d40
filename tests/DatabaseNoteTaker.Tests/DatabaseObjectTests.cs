/*
 * Tests DatabaseObject's completeness score and how it loads from a project XML element. Each test
 * builds its input in memory. The loading tests cover columns, comments, history, the Deleted flag
 * and the error for a missing Name.
 */
using System;
using System.Xml;
using DatabaseNoteTaker.Model;
using Xunit;

namespace DatabaseNoteTaker.Tests
{
    public class DatabaseObjectTests
    {
        [Fact]
        public void CompletenessCountsTheObjectCommentAndEachColumnComment()
        {
            var obj = new DatabaseObject(GroupType.Table);
            foreach (string name in new[] { "a", "b", "c", "d" })
                obj.Attributes.Add(name, new AttributeValues { { "name", name } });
            // Four columns and no comments give zero.
            Assert.Equal(0, obj.Completeness());

            obj.Comment.Text = "Orders";
            obj.AttributeComments.Add("a", new Comment("first"));
            obj.AttributeComments.Add("b", new Comment("second"));
            obj.AttributeComments.Add("c", new Comment(""));
            // The expected 0.6 is three filled out of five: the object comment, a and b, against
            // one object comment plus four columns, with the empty comment on c not counting. The
            // third argument compares to ten decimal places.
            Assert.Equal(0.6, obj.Completeness(), 10);
        }

        [Fact]
        public void LoadFromReadsColumnsCommentsHistoryAndDeleted()
        {
            var doc = new XmlDocument();
            doc.LoadXml(@"<Object Name='dbo.Orders' Deleted='True'>
  <Comment>Orders placed</Comment>
  <Attributes>
    <Attribute name='Id' type='int' sortOrder='1'><Comment>Key</Comment></Attribute>
    <Attribute name='Total' type='decimal(10,2)' sortOrder='2' />
  </Attributes>
  <History><Record When='2020-01-02T03:04:05' Who='ann' Description='Loaded' /></History>
</Object>");
            var obj = new DatabaseObject(GroupType.Table);
            obj.LoadFrom(doc.DocumentElement);

            Assert.Equal("dbo.Orders", obj.Name);
            Assert.True(obj.Deleted);
            Assert.Equal("Orders placed", obj.Comment.Text);
            // Columns come back in document order, Id then Total.
            Assert.Equal(new[] { "Id", "Total" }, obj.Attributes.Keys);
            Assert.Equal("decimal(10,2)", obj.Attributes["Total"]["type"]);
            Assert.Equal("Key", obj.AttributeComments["Id"].Text);
            // A column without a Comment element gets no entry in AttributeComments.
            Assert.False(obj.AttributeComments.ContainsKey("Total"));
            var record = Assert.Single(obj.History);
            Assert.Equal(("Loaded", "ann"), (record.Description, record.Who));
            // The When text has no zone. The expected value reads it as UTC and converts it to
            // local time, so the test holds in any time zone.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc).ToLocalTime(), record.When);
        }

        [Fact]
        public void LoadFromAnObjectWithNoNameThrows()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Object><Comment>x</Comment></Object>");

            // Assert.Throws matches the exact type, so a derived exception type would fail here.
            var ex = Assert.Throws<Exception>(() => new DatabaseObject(GroupType.View).LoadFrom(doc.DocumentElement));
            Assert.Equal("Object has no Name", ex.Message);
        }
    }
}
