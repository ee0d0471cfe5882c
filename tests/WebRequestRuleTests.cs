using Xunit;

namespace KaraokeShell.Tests
{
    /// <summary>
    /// The web remote's path rule: a request stays inside what the handler serves (the template, and
    /// by absolute path only the images in the template, Temp and library images folders).
    /// </summary>
    public class WebRequestRuleTests
    {
        [Theory]
        [InlineData("/images/bg.jpg", false)]
        [InlineData("/DEFAULTFOLDERIMAGE.jpg", false)]
        [InlineData("/C:/KS/Templates/Default/images/entity.jpg", false)]
        [InlineData("/C:/KS/Temp/10_0_0_5_0.jpg", false)]
        [InlineData("/d:/lib/images/7.JPG", false)]
        [InlineData("/C:/KS/Temp/10_0_0_5.xml", true)]
        [InlineData("/C:/KS/config.xml", true)]
        [InlineData("/C:/KS/Templates/DefaultX/a.jpg", true)]
        [InlineData("/C:/KS/Temp/../Logs/a.jpg", true)]
        [InlineData("/../config.xml", true)]
        [InlineData("//server/share/a.jpg", true)]
        [InlineData(@"/\Windows\win.ini", true)]
        [InlineData("/TEMPLATE://home.html", true)]
        public void RequestStaysInsideTheServedFolders(string url, bool refused)
        {
            Assert.Equal(refused, WebRequestHandler.LeavesBaseFolder(url, @"C:\KS\Templates\Default\", @"C:\KS\Temp\", @"D:\Lib\Images"));
        }

        [Theory]
        [InlineData("Default", false)]
        [InlineData(@"..\..\Windows", true)]
        [InlineData(@"C:\Other", true)]
        public void AskedTemplateStaysInTheTemplatesFolder(string template, bool refused)
        {
            Assert.Equal(refused, WebRequestHandler.LeavesBaseFolder(template));
        }
    }
}
