// Type-load stand-in for WPF's PresentationCore under Mono, which has no WPF. Only the base classes of
// a WPF user control, empty: they let Mono load a class whose members name a WPF control (a view
// item manager's GenerateViewItemWpfUserControl) so its non-WPF logic can be tested. Nothing WPF runs
// on them. On Windows the real, strong-named assembly is loaded instead.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Media
{
    public abstract class Visual : System.Windows.DependencyObject { }
}

namespace System.Windows
{
    public class UIElement : System.Windows.Media.Visual { }
}
