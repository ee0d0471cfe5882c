using System.Windows;

namespace XmlConfigEdit
{
    /// <summary>
    /// Application
    /// </summary>
    public class App : Application
    {
    }
}
