/*
 * User control that shows a user's avatar, starting with the application's "logo" drawing and
 * replacing it with the downloaded image when fetching and decoding succeed. The image and a
 * fallback flag live in a small INotifyPropertyChanged object that is swapped in as the
 * DataContext, so bindings pick up the change. The fetch runs synchronously inside the
 * constructor, and any failure leaves the logo in place.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Net.RestApi;

namespace solrarel
{
	/// <summary>
	/// Interaction logic for AvatarImage.xaml
	/// </summary>
	public partial class AvatarImage : UserControl
	{
		private class AvatarSource : INotifyPropertyChanged
		{
			public event PropertyChangedEventHandler PropertyChanged;

			private ImageSource valueValue;
			public ImageSource Value
			{
				get
				{
					return valueValue;
				}

				set
				{
					// Raises PropertyChanged on every set, even when the same image is assigned
					// again.
					valueValue = value;
					NotifyPropertyChanged("Value");
				}
			}

			private bool valueIsFallbackValue;
			public bool ValueIsFallback
			{
				get
				{
					return valueIsFallbackValue;
				}

				set
				{
					if (value != valueIsFallbackValue)
					{
						valueIsFallbackValue = value;
						NotifyPropertyChanged("ValueIsFallback");
					}
				}
			}

			public AvatarSource(ImageSource value, bool valueIsFallback)
			{
				Value = value;
				ValueIsFallback = valueIsFallback;
			}

			private void NotifyPropertyChanged(string propertyName)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private static DrawingImage defaultImage;

		static AvatarImage()
		{
			// Resolved once per type from application resources, so "logo" must be defined before
			// the first AvatarImage is created.
			defaultImage = (DrawingImage)(Application.Current.FindResource("logo"));
		}

		public AvatarImage() : this(null) {}

		public AvatarImage(string avatarImagePath)
		{
			this.InitializeComponent();
			this.DataContext = new AvatarSource(defaultImage, true);
			this.FetchAvatar(avatarImagePath);
		}

		private void FetchAvatar(string avatarImagePath)
		{
			try
			{
				// OnLoad caching decodes the image fully before the using block disposes the
				// stream; only the first frame is kept.
				using (var stream = new System.IO.MemoryStream(ImagesApi.GetUserAvatar(avatarImagePath)))
				{
					// Access to first frame for gif avoids exceptions, and avoids bounding frame size issues. Videogames gifs!
					var avatarImage = System.Windows.Media.Imaging.BitmapDecoder.Create(stream,System.Windows.Media.Imaging.BitmapCreateOptions.None,System.Windows.Media.Imaging.BitmapCacheOption.OnLoad).Frames.First();
					this.DataContext = new AvatarSource(avatarImage, false);
				}
			}
			catch(Exception)
			{
			}
		}
	}
}
