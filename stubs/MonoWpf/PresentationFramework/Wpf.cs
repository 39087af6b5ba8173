// Type-load stand-in for WPF's PresentationFramework under Mono, which has no WPF: the base classes of
// a WPF user control, empty (see PresentationCore/Wpf.cs).
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public class FrameworkElement : UIElement { }
}

namespace System.Windows.Controls
{
    public class Control : System.Windows.FrameworkElement { }
    public class ContentControl : Control { }
    public class UserControl : ContentControl { }
}
