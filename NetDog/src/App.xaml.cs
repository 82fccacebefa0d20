using System.Windows;

namespace NetDog
{
    public partial class App : Application
    {
    }
}
