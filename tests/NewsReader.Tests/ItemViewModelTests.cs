using System.Collections.Generic;
using Xunit;

namespace NewsReader.Tests
{
    public class ItemViewModelTests
    {
        [Fact]
        public void DescriptionIsCutAfterIndex150AndNotifiesOnlyOnChange()
        {
            var item = new ItemViewModel();
            var changes = new List<string>();
            item.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // Over 160 characters: cut at the first space at or after index 150.
            string spaced = new string('a', 155) + " " + new string('b', 44);
            item.Description = spaced;
            Assert.Equal(new string('a', 155) + "...", item.Description);
            Assert.Equal(new[] { "Description" }, changes);

            // The same long text again stores the same cut value and fires nothing.
            item.Description = spaced;
            Assert.Single(changes);

            // A space before index 150 does not count; with none after it the whole text is kept.
            string unspaced = new string('c', 100) + " " + new string('d', 99);
            item.Description = unspaced;
            Assert.Equal(unspaced + "...", item.Description);

            // 160 characters or fewer are kept as they are.
            string shortText = new string('e', 150) + " " + new string('f', 9);
            item.Description = shortText;
            Assert.Equal(shortText, item.Description);
            Assert.Equal(3, changes.Count);
        }
    }
}
