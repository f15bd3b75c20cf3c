// Stand-in for Syncfusion's SfPicker (package Syncfusion.SfPicker.XForms): the app only imports the
// namespace and uses none of its members, so the type is empty.
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public class SfPicker : View { }
}
