/*
 * Shows the photos from a point of sale's last visit, each labelled by the kind of record it
 * belongs to, or shows a message when there are none. The constructor starts Populate without
 * awaiting it. Populate fetches the photos, wraps each one's bytes as an image source and binds
 * the resulting list to the list view.
 */
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AnalyticsPhotosScreen : ContentPage
	{
		private string message = "";
		private bool isVisibleMessage;

		public string Message
		{
			get
			{
				return message;
			}

			set
			{
				message = value;

				OnPropertyChanged("Message");
			}
		}

		//Control de la visibilidad del mensaje.
		public bool IsVisibleMessage
		{
			get
			{
				return isVisibleMessage;
			}

			set
			{
				isVisibleMessage = value;

				OnPropertyChanged("IsVisibleMessage");
			}
		}

		public AnalyticsPhotosScreen(int visitId, int posId)
		{
			InitializeComponent();
			Populate(visitId, posId);
		}

		/// <summary>
		/// Because this is async void, the constructor returns before the photos arrive.
		/// </summary>
		async void Populate(int visitId, int posId)
		{
			IsBusy = true;

			List<Model.Photo> photos = await Manager.ConnectionManager.DefaultManager.GetLastVisitInventoryPhotos(posId);
			if (photos != null)
			{
				var list = new ObservableCollection<GenericChartItemDisplay>();
				foreach (Model.Photo ph in photos)
				{
					string desc = "";
					// Later checks overwrite earlier ones, so Promotion takes precedence over
					// Marketing material, which takes precedence over Inventory. If all three ids
					// are zero, the label stays empty.
					if (ph.idSpaceVisit != 0)
					{
						desc = "Inventory";
					}
					if (ph.idMktgMaterial != 0)
					{
						desc = "Marketing material";
					}
					if(ph.idPromotion != 0)
					{
						desc = "Promotion";
					}
					// The stream factory makes a new MemoryStream from the stored bytes each time
					// the image is read.
					list.Add(new GenericChartItemDisplay { Value1 = ImageSource.FromStream(() => new MemoryStream(ph.byteArrayImage)),
						Label = desc });
				}
				lvLastVisitPhotos.ItemsSource = list;
			}
			// This handles both a null result and an empty list.
			if(photos == null || photos.Count == 0)
			{
				IsVisibleMessage = true;
				Message = Resx.AppResources.AnalyticsPhotosScreenNoElements;
			}

			IsBusy = false;
		}

		/// <summary>
		/// Only Label and Value1 are filled in on this screen.
		/// </summary>
		private class GenericChartItemDisplay
		{
			public string Label { get; set; }
			public object Value1 { get; set; }
			public object Value2 { get; set; }
			public object Value3 { get; set; }
			public object Value4 { get; set; }
			public object Value5 { get; set; }
			public object Value6 { get; set; }
			public object Value7 { get; set; }
			public object Value8 { get; set; }
		}
	}
}
