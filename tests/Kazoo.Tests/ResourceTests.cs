using System.Linq;
using System.Reflection;
using KazooAndroid;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// 007's Resource class: the ids aapt makes from Resources/ beside those of the first commit.
    /// </summary>
    public class ResourceTests
    {
        [Fact]
        public void MadeIdsJoinTheFirstCommitOnesWithoutSharingAValue()
        {
            Assert.Equal(0x7f08014c, Resource.Id.toolbar);
            Assert.Equal(0x7f0a008f, Resource.Layout.ShowUpdateView);
            Assert.NotEqual(0, Resource.Layout.AddToView);
            Assert.Equal(2, Resource.Styleable.GridView.Length);

            var ids = typeof(Resource).GetNestedTypes().Where(t => t != typeof(Resource.Styleable))
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).Select(f => (int)f.GetValue(null)).ToList();
            Assert.Equal(ids.Count, ids.Distinct().Count());
        }
    }
}
