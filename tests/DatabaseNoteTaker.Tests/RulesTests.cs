/*
 * Small checks of helper rules: schema splitting, column sorting, file hashing, object id round
 * trips, comment trimming and when a filter counts as applied.
 */
using System.IO;
using System.Linq;
using System.Text;
using DatabaseNoteTaker.Misc;
using DatabaseNoteTaker.Model;
using Xunit;

namespace DatabaseNoteTaker.Tests
{
    public class RulesTests
    {
        [Fact]
        public void SeparateSchemaAndObjectSplitsAtTheFirstDotOnly()
        {
            // Only the first dot splits, so a dot inside the object name survives. A name with no
            // dot gives a single element.
            Assert.Equal(new[] { "dbo", "Orders.Old" }, Utils.separateSchemaAndObject("dbo.Orders.Old"));
            Assert.Equal(new[] { "Orders" }, Utils.separateSchemaAndObject("Orders"));
        }

        [Fact]
        public void SortAttributesForUIOrdersBySortOrderThenName()
        {
            var list = new AttributeValuesList();
            foreach (var (name, order) in new[] { ("b", "1"), ("a", "2"), ("c", "1"), ("z", "10") })
                list.Add(name, new AttributeValues { { "name", name }, { "sortOrder", order } });

            // sortOrder compares as a number: z with 10 comes after a with 2, although text order
            // would put it first. b and c tie on 1 and are then ordered by name.
            Assert.Equal(new[] { "b", "c", "a", "z" }, Utils.SortAttributesForUI(list).Select(x => x["name"]));
        }

        [Fact]
        public void GenerateMD5ofFileGivesTheLowercaseHexDigest()
        {
            string file = Path.GetTempFileName();
            try
            {
                // UTF8Encoding(false) writes no byte-order mark, so the file holds exactly the
                // three bytes of abc.
                File.WriteAllText(file, "abc", new UTF8Encoding(false));
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.GenerateMD5ofFile(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DatabaseObjectIdRoundTripsANameHoldingAColon()
        {
            // The id goes to a string and back, and the colon inside the name must survive the
            // trip.
            var id = new DatabaseObjectId(new DatabaseObjectId(GroupType.Function, "dbo.odd:name").ToString());

            Assert.Equal(GroupType.Function, id.GroupType);
            Assert.Equal("dbo.odd:name", id.Name);
        }

        [Fact]
        public void CommentTextIsStoredTrimmedAndAWhitespaceEditIsNoChange()
        {
            var comment = new Comment("note");
            comment.Text = "  note  ";
            // Padded text that trims back to the old value does not count as a change.
            Assert.False(comment.HasChanged);

            comment.Text = " other\n";
            Assert.Equal("other", comment.Text);
            Assert.True(comment.HasChanged);
        }

        [Fact]
        public void FilterIsAppliedByAShowFlagButNotBySearchText()
        {
            var filter = new FilterSettings { SearchFilter = "Orders" };
            Assert.False(filter.IsFilterApplied());

            filter.ShowNonRemoved = false;
            Assert.True(filter.IsFilterApplied());
        }
    }
}
