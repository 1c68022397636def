/*
 * Runs NPSReport.exe as a child process under mono and checks the URL it prints, the interval it
 * writes to an ini file and what it adds to its log. Typed lines stand for page events: finish,
 * fail, and WSClientFunction calls carrying JSON. A submit sets 30 days, and a dismissal steps the
 * interval from none to 7 and then to 30. The last test calls JsCallManager directly in this
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;
using NPSReport;
using Xunit;

public class NpsReportTests
{
    // NPSReport.exe in its own output folder, built in the same configuration as the tests.
    static readonly string Exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../NPSReport/src/bin",
        Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'))), "net48/NPSReport.exe"));
    static readonly string Log = Path.Combine(Path.GetDirectoryName(Exe), "log/NPSReport.log");

    // Starts the program under mono; the page's side is written to its standard input.
    static Process Start(params string[] args)
    {
        var info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args))
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        return Process.Start(info);
    }

    static string Run(string input, params string[] args)
    {
        using (Process p = Start(args))
        {
            p.StandardInput.Write(input);
            p.StandardInput.Close();
            // Standard output is read to its end before waiting, so a full output pipe cannot
            // block the child while the test waits for it to exit.
            string output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(4000), "the window did not close");
            return output;
        }
    }

    // What the program adds to its log while the action runs.
    static string LogOf(Action action)
    {
        // Only the length is kept, so the result is the text appended during the action; a missing
        // log counts as empty.
        int before = File.Exists(Log) ? File.ReadAllText(Log).Length : 0;
        action();
        return File.ReadAllText(Log).Substring(before);
    }

    static string Ini(string contents)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, contents);
        return path;
    }

    const string Finish = "finish\n";
    const string Submit = "WSClientFunction {\"action\":\"WS_APP_SUBMIT\"}\n";
    const string CloseWindow = "WSClientFunction {\"action\":\"WS_APP_CLOSE_WINDOW\"}\n";

    [Fact]
    public void StartsWithTheSurveyUrlAndSubmitSetsThirtyDays()
    {
        string ini = Ini("[Product]\nNPSPopupInterval=7\n");
        string output = Run(Finish + Submit + CloseWindow, "-pid", "5", "-pv", "1.0", "-lng", "de", "-email", "a+b@c.d", "-uid", "u1",
            "-ut", "2", "-tid", "t1", "-did", "d1", "-style", "dark", "-iniPath", ini);
        // Each value is escaped, the JSON {"tid":"t1","did":"d1","pid":5,"pv":"1.0","ut":2,"uid":"u1"} too.
        Assert.Equal("https://survey.example/nps2/?embed=desktop&lang=de&email=a%2Bb%40c.d&theme=dark&source="
            + "%7B%22tid%22%3A%22t1%22%2C%22did%22%3A%22d1%22%2C%22pid%22%3A5%2C%22pv%22%3A%221.0%22%2C%22ut%22%3A2%2C%22uid%22%3A%22u1%22%7D", output.Trim());
        Assert.Contains("NPSPopupInterval = 30", File.ReadAllText(ini));
        // The ini gets spaces on both sides of the equals sign; the log line has a space before it
        // only.
        Assert.Contains("Write NPSPopupInterval =30", File.ReadAllText(Log));
    }

    [Fact]
    public void DismissalStepsTheInterval()
    {
        string ini = Ini("[Product]\n");
        Run(Finish + CloseWindow, "-iniPath", ini);
        Assert.Contains("NPSPopupInterval = 7", File.ReadAllText(ini));
        Run(Finish + CloseWindow, "-iniPath", ini);
        Assert.Contains("NPSPopupInterval = 30", File.ReadAllText(ini));

        // Without -iniPath nothing is written, so the log gains no write line.
        Assert.DoesNotContain("Write NPSPopupInterval", LogOf(() => Run(Finish + CloseWindow, "-lng", "en")));
    }

    [Fact]
    public void LoadFailureClosesTheWindowAsADismissal()
    {
        string ini = Ini("[Product]\nNPSPopupInterval=0\n");
        Run("fail\n", "-iniPath", ini);
        Assert.Contains("NPSPopupInterval = 7", File.ReadAllText(ini));
    }

    [Fact]
    public void MessageWithoutActionIsLoggedAndTheWindowStays()
    {
        Assert.Contains("NullReferenceException", LogOf(() =>
        {
            using (Process p = Start("-lng", "en"))
            {
                p.StandardInput.Write(Finish + "WSClientFunction {\"other\":1}\n");
                // Flush, not Close, so the message reaches the program while its input stays open;
                // still running after 1.5 s shows the window stayed.
                p.StandardInput.Flush();
                Assert.False(p.WaitForExit(1500));
                p.StandardInput.Write(CloseWindow);
                p.StandardInput.Close();
                Assert.True(p.WaitForExit(4000));
            }
        }));
    }

    [Fact]
    public void ExitsWhenThePageHasNotLoadedInFiveSeconds()
    {
        var clock = Stopwatch.StartNew();
        using (Process p = Start("-lng", "en"))
        {
            Assert.True(p.WaitForExit(10000));
            // The lower bound is half a second under the five-second load timeout, leaving room
            // for timer slack.
            Assert.InRange(clock.ElapsedMilliseconds, 4500, 10000);
        }
    }

    [Fact]
    public void JsCallManagerHandsTheJsonToItsCallback()
    {
        string received = null;
        new JsCallManager(json => received = json).WSClientFunction("{\"action\":\"x\"}");
        Assert.Equal("{\"action\":\"x\"}", received);
        // A null callback must not throw.
        new JsCallManager(null).WSClientFunction("{}");
    }
}
