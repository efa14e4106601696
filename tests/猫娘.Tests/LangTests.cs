using System.IO;
using System.Text;
using Xunit;

namespace 猫娘.Tests
{
    public class LangTests
    {
        [Fact]
        public void SwitchingLanguageRestartsInItAndComesBack()
        {
            using (var g = new GameRun())
            {
                string o = g.Console("nya lang en");
                Assert.Contains("Welcome home", o.Substring(o.LastIndexOf("nya lang en")));
                Assert.Equal("en", File.ReadAllText(Path.Combine(g.Dir, "猫娘的小本本", "config", "lang.dat")).Trim());
                o = g.Console("nya lang zh");
                Assert.Contains(GameRun.Text("ui_welcome_banner"), o.Substring(o.LastIndexOf("nya lang zh")));
                Assert.Contains("にゃ", g.Run("console debug -lang ja"));
            }
        }

        [Fact]
        public void ExportsAndAnExternalFileOverridesOneKeyUntilReset()
        {
            using (var g = new GameRun())
            {
                string o = g.Console("nya export", "nya export all", "nya export xx");
                Assert.Contains(GameRun.Text("sys_export_bad_lang", "xx"), o);
                string all = File.ReadAllText(Path.Combine(g.Dir, "猫娘的小本本", "lang.json"));
                foreach (string l in new[] { "\"zh\"", "\"en\"", "\"ja\"", "\"cmd_pet\"" }) Assert.Contains(l, all);
                Assert.Contains("\"cmd_pet\"", File.ReadAllText(Path.Combine(g.Dir, "猫娘的小本本", "lang_zh.json")));

                string ext = Path.Combine(g.Dir, "mine.json");
                File.WriteAllText(ext, "{\"zh\": {\"ui_welcome_banner\": \"自定义横幅喵\"}}", Encoding.UTF8);
                o = g.Console("nya lang load nope.json", "nya lang load " + ext);
                Assert.Contains("Lang fail: ", o);
                Assert.Contains("自定义横幅喵", o.Substring(o.LastIndexOf("Lang loaded")));
                Assert.Contains("Lang: " + ext, g.Console("nya lang path"));
                o = g.Console("nya lang reset");
                Assert.DoesNotContain("自定义横幅喵", o.Substring(o.LastIndexOf("Lang: (built-in)")));
            }
        }
    }
}
