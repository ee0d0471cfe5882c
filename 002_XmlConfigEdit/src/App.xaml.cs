using System.Windows;

namespace XmlConfigEdit
{
    /// <summary>
    /// Application
    /// </summary>
    public partial class App : Application
    {
    }
}
