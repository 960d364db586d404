using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FlickrWall.Tests
{
    public class StartTests
    {
        [Fact]
        public void Main_starts_into_the_tray_with_sources_and_intervals_listed()
        {
            using (var program = new Running())
            {
                Assert.False(program.Get(() => program.Form.Visible));
                Assert.True(program.Get(() => program.Field<NotifyIcon>("trayIcon").Visible));
                Assert.Equal(new[] { "Explore top 100", "Tag top 100", "Public favorites", "Photostream", "Group", "Place", "Only one photo" },
                    program.Get(() => program.Control<ComboBox>("sourceComboBox").Items.Cast<string>().ToArray()));
                Assert.Equal(5, program.Get(() => program.Control<ComboBox>("intervalComboBox").Items.Count));
            }
        }
    }
}
