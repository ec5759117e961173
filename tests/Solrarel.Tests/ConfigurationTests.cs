using System;
using System.IO;
using Solrarel.Configuration;
using Xunit;

namespace Solrarel.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void HomeIsTheTestsOwn()
        {
            Assert.Equal("/tmp/solrarel-tests-home", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
        }
    }
}
