// Stands in for WPF's System.Windows.Application (PresentationFramework). The VS Shell's
// ThreadHelper asks for the running WPF application's dispatcher before it takes the UI thread's
// own (Package.GetGlobalService, ServiceProvider.CreateFromSetSite); no WPF application runs here.
namespace System.Windows
{
  public class Application : System.Windows.Threading.DispatcherObject
  {
    public static Application Current
    {
      get { return null; }
    }
  }
}
