using System.Windows;

namespace DealerCodeWpf;

public partial class App : Application
{
}
