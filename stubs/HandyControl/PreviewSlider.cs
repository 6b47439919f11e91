// Stand-in for the HandyControl control library (not served by NuGet): only the XAML namespace
// and the PreviewSlider control that SymeLor's main window uses, as a plain Slider.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls
{
    public class PreviewSlider : Slider
    {
    }
}
