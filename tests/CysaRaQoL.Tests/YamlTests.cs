/*
 * Checks QolAdminYaml.Parse, which reads nested keys, lists and values into a tree and adds each
 * bad row to the problems list as "line N: reason" while still reading the rows around it.
 */
using System.Collections.Generic;
using CysaRa.Content;
using Xunit;

namespace CysaRa.Tests
{
    public class YamlTests
    {
        [Fact]
        public void ReadsANestedTableAndReportsAMalformedRow()
        {
            var problems = new List<string>();
            var root = QolAdminYaml.Parse("Boar:\n  max: 3\n  drops:\n    - item: Coins\n      chance: 0.5\n  not a pair\n", problems);
            // The file says "Boar" but "boar" finds it, so key lookup ignores case.
            var boar = root.Get("boar");
            Assert.Equal(3f, boar.Number("max", 0f));
            Assert.Equal("Coins", boar.Get("drops").List[0].Text("item"));
            Assert.Equal(0.5f, boar.Get("drops").List[0].Number("chance", 0f));
            Assert.Equal(new[] { "line 6: not a pair" }, problems);
        }

        [Fact]
        public void ReadsRowsAfterAnIndentedFirstRowAndColonsInListItems()
        {
            var problems = new List<string>();
            var root = QolAdminYaml.Parse("  Boar:\n    max: 3\nNeck:\n  times:\n    - 10:30\n    - at:\n", problems);
            // The two indented opening rows are both reported, yet the rows after them are still
            // read.
            Assert.Equal(new[] { "line 1: the spacing is wrong here", "line 2: the spacing is wrong here" }, problems);
            Assert.Equal("10:30", root.Get("neck").Get("times").List[0].Value);
            // A list item whose key has no value gives an empty string.
            Assert.Equal("", root.Get("neck").Get("times").List[1].Text("at"));

            problems.Clear();
            QolAdminYaml.Parse("- a\nBoar: 1\n", problems);
            Assert.Equal(new[] { "line 2: the spacing is wrong here" }, problems);
        }
    }
}
