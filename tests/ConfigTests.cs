using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    // MiriRix's settings form, built from a config XML file (read through BRAVEVIA) and kept in the
    // registry (Mono's, under the tests' home folder).
    public class ConfigTests
    {
        const string Key = "Software\\ZaldeVanConfigTest";

        [Fact]
        public void SettingsFormIsBuiltFromNodesThatFollowTheirSiblings()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            string file = Path.Combine(Path.GetTempPath(), "configtest" + Guid.NewGuid().ToString("N") + ".xml");
            // Written without whitespace, so each node follows its sibling directly.
            string item = "<{0} x_label=\"5\" y=\"{1}\" x_input=\"100\" input_width=\"80\" type=\"{2}\"><key>{3}</key><label>{3}</label><default>{4}</default></{0}>";
            File.WriteAllText(file, "<config><tabs>a|b</tabs>"
                + "<a name=\"a\" path=\"" + Key + "\\A\"><count>1</count>" + string.Format(item, "a1", 5, "bool", "Flag", 0) + "</a>"
                + "<b name=\"b\" path=\"" + Key + "\\B\"><count>2</count>" + string.Format(item, "b1", 5, "bool", "Flag", 1)
                + string.Format(item, "b2", 30, "text", "Name", "x") + "</b></config>");
            MiriRix.Config conf = new MiriRix.Config();
            try
            {
                conf.ShowConfig(file, "a|b", false);
                Form form = Harness.Get<Form>(conf, "cform");
                Assert.NotNull(form);
                Harness.Pump(100);
                TabControl tabs = Harness.Get<TabControl>(conf, "ctab");
                Assert.Equal(new[] { "a", "b" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                // Each item's default, read from its own node, is stored under its own tab's path.
                Assert.True(tabs.TabPages[1].Controls.OfType<CheckBox>().Single().Checked);
                Assert.Equal("x", tabs.TabPages[1].Controls.OfType<TextBox>().Single().Text);
                Assert.Equal(0, Registry.CurrentUser.OpenSubKey(Key + "\\A").GetValue("Flag"));
                Assert.Equal(1, Registry.CurrentUser.OpenSubKey(Key + "\\B").GetValue("Flag"));
                Assert.Equal("x", Registry.CurrentUser.OpenSubKey(Key + "\\B").GetValue("Name"));
                form.Close();
            }
            finally
            {
                conf.Dispose();
                File.Delete(file);
                Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            }
        }
    }
}
