/*
 * Displays a digital item's image, count and total credits. Item images are loaded from the asset
 * base URL plus the item's image path and cached in a static dictionary shared by every instance.
 * A failed load is cached as null, so that path is not retried and shows no image. Assigning null
 * stores it but leaves the previous display unchanged.
 */
using Solrarel.Diagnostics;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Collections.Generic;

namespace solrarel
{
    /// <summary>
    /// Interaction logic for DigitalItemView.xaml
    /// </summary>

    public partial class DigitalItemView : UserControl
    {
        DigitalItem _item;

        public DigitalItemView()
        {
            InitializeComponent();
        }

        public void LightenText()
        {
            // Only the CountTimes element is recoloured.
            CountTimes.Foreground = System.Windows.Media.Brushes.White;
        }

        public DigitalItem Item
        {
            get { return _item; }

            set
            {
                _item = value;

                if (_item != null)
                {
                    var imagePath = _item.ImagePath;
                    BitmapImage image;
                    // Cache hits skip creating a new BitmapImage, including hits on null entries
                    // recorded after a failure.
                    if (_imageCache.TryGetValue(imagePath, out image) == false)
                    {
                        try
                        {
                            image = new BitmapImage(new Uri(HttpUtilities.AdjustEndpoint(solrarel.Properties.Resources.w3_asset_url_base + imagePath)));
                            _imageCache[imagePath] = image;
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Downloading digital_item image failed: " + ex.Message);
                            _imageCache[imagePath] = null;
                        }
                    }

                    ItemImage.Source = image;

                    CountText.Text = string.Format("{0}", _item.Count);
                    CreditText.Text = string.Format("{0}", _item.TotalCredits);
                }
            }
        }

        /// <summary>
        /// Keyed by image path; entries are never removed.
        /// </summary>
        static Dictionary<String, BitmapImage> _imageCache = new Dictionary<String, BitmapImage>();
    }
}
