/*
 * Page that shows a starting image in the image editor, lets a camera photo replace it, and sends
 * the editor's output to the second image when saving, instead of letting the editor save it.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Test : ContentPage
	{
		public Test ()
		{
			InitializeComponent ();
            ieTest.Source = ImageSource.FromFile("blueArrow.png");
            // The string names the toolbar items to hide, separated by commas.
            ieTest.SetToolbarItemVisibility("Undo,Redo,Flip,Rotate,Transform", false);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Camera.
            MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                CompressionQuality = 65,
                PhotoSize = PhotoSize.Small
            });


            if (file != null)
            {
                // The photo is copied into memory so the image data outlives the file stream,
                // which is disposed on the next line.
                MemoryStream ms = new MemoryStream();
                using (Stream photo = file.GetStream()) photo.CopyTo(ms);
                // Rewinds after copying, so the image is read from the start rather than from the
                // end.
                ms.Position = 0; 
                ieTest.Source = ImageSource.FromStream(() => { return ms; });
            }
        }

        private void IeTest_ImageSaving(object sender, Syncfusion.SfImageEditor.XForms.ImageSavingEventArgs args)
        {
            var stream = args.Stream;

            iEnd.Source = ImageSource.FromStream(() => { return stream; });
            // Cancelling stops the editor's own save, so the edited image only goes to iEnd.
            args.Cancel = true;

        }

        private void SfComboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {

        }
    }
}
