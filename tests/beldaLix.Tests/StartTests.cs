using System.Linq;
using Xunit;

namespace beldaLix.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchShowsFirstScreen()
        {
            var activity = Phone.Activity;
            Assert.Same(activity, App.Activity);
            Assert.Contains("UI('Home');", activity.webView.Scripts);
        }
    }
}
