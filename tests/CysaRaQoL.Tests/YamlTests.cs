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
            var boar = root.Get("boar");
            Assert.Equal(3f, boar.Number("max", 0f));
            Assert.Equal("Coins", boar.Get("drops").List[0].Text("item"));
            Assert.Equal(0.5f, boar.Get("drops").List[0].Number("chance", 0f));
            Assert.Equal(new[] { "line 6: not a pair" }, problems);
        }
    }
}
