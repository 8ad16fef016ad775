/*
 * Android renderer that draws the Xamarin.Forms CheckBox with a native CheckBox and keeps the two
 * in step: a tap on the native box writes IsChecked, and any element property change writes the
 * native Checked state.
 */
using Android.Widget;
using CalroMex.Controls;
using CalroMex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ACheckBox = Android.Widget.CheckBox;

[assembly: ExportRenderer(typeof(Xamarin.Forms.CheckBox), typeof(CheckBoxRenderer))]
namespace CalroMex.Droid
{
    public class CheckBoxRenderer : ViewRenderer<Xamarin.Forms.CheckBox, ACheckBox>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.CheckBox> e)
        {
            base.OnElementChanged(e);

            // The native box and its CheckedChange handler are created only once; a later element
            // reuses them and just gets its IsChecked copied in below.
            if (Control == null)
            {
                ACheckBox checkbox = new ACheckBox(this.Context);
                checkbox.CheckedChange += CheckBoxCheckedChanged;
                SetNativeControl(checkbox);
            }

            if (e.NewElement != null)
            {
                Control.Checked = e.NewElement.IsChecked;
            }
        }

        private void CheckBoxCheckedChanged(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            Element.IsChecked = e.IsChecked;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            Control.Checked = Element.IsChecked;
        }
    }
}
