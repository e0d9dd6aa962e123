using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PDF2SQL.Tests
{
    public class FormIceBlueTests
    {
        static string[] Listed(FormIceBlue form)
        {
            var list = (ListBox)form.Controls["listBox1"];
            return list.Items.Cast<object>().Select(item => list.GetItemText(item)).ToArray();
        }

        [Fact]
        public void StartListsTheChosenDatabasesTemplatesAndNamesItInTheTitle()
        {
            TestDb.AddTemplate("Nova", "Nova start", 0);
            TestDb.AddTemplate("TrailerDecking", "TrailerDecking start", 0);

            using (var nova = new FormIceBlue("nova", "tester"))
            using (var trailer = new FormIceBlue("TrailerDecking", "tester"))
            {
                Assert.EndsWith(" - nova - tester", nova.Text);
                Assert.Contains("Nova start", Listed(nova));
                Assert.DoesNotContain("TrailerDecking start", Listed(nova));
                Assert.Contains("TrailerDecking start", Listed(trailer));
                Assert.DoesNotContain("Nova start", Listed(trailer));
            }
        }
    }
}
