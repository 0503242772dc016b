/*
 * Saves a read record and a find record for one user, exports a report for each from Results, and
 * reads each PDF back through the pdftotext tool. The test checks the title, details, remarks and
 * grid text. The second report is made after switching to Traditional Chinese.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class ReportTests : PlayerTest
{
    [Fact]
    public void ReportHoldsTitlesDetailsRemarksAndGrid()
    {
        Save("Ann", Record("read", "2026-01-02 10:00:00"), Record("find", "2026-01-03 09:00:00"));
        StartWithUsers("Ann");
        var report = Path.Combine(Users, "Reports", "Ann - 2026-01-03 09_00_00.pdf");
        // Select 0 is the find record, which is the reverse of the saving order. The colons in its
        // time become underscores in the report's name.
        Assert.Contains("message: " + Users + "/Reports/Ann - 2026-01-03 09_00_00.pdf [OK]", Do("press Results", "select 0", "press Report"));
        var text = PdfText(report);
        Assert.Contains("Find 2026-01-03 09:00:00 With colour glasses Time limit : 60s Total : 10 'C', Found : 2", text);
        // The hits 24 and 2 are numbered in that order. Position 2 (row 0, column 2) prints 2,
        // position 13 (row 1, column 2) was missed and prints *, and position 24 (row 2, column 2)
        // prints 1.
        Assert.Contains("steady A B 2 D E F G H I J K A B * D E F G H I J K A B 1 D", text);

        // Two escapes lead back to Main, and index 1 switches the language to Traditional Chinese.
        Do("escape", "escape", "pick LanguageDropdown 1", "press Results", "select 1", "press Report");
        text = PdfText(Path.Combine(Users, "Reports", "Ann - 2026-01-02 10_00_00.pdf"));
        Assert.Contains("閱讀 2026-01-02 10:00:00 有間隔 有顏色眼鏡 ABCDEFGHIJKLMNOPQRSTUVWXYZ 完成時間 : 42.5秒 steady A B C D E F G H I J K", text);
    }

    static string PdfText(string file)
    {
        var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", new[] { file, "-" }) { RedirectStandardOutput = true });
        // Runs of whitespace are collapsed, so the PDF's line breaks and spacing do not affect the
        // checks.
        return Regex.Replace(pdftotext.StandardOutput.ReadToEnd(), @"\s+", " ");
    }
}
