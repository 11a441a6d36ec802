/*
 * Draws an artist browser on a canvas: a main artist in the centre, similar artists placed around
 * it by angle, and six guide ellipses. setArtistsDataProvider must be called before the control
 * loads, because Loaded asks the provider for the main artist's similar artists at once. The
 * provider hands results back through setSimilarArtists. Clicking a similar artist either just
 * selects it (when the main artist is pinned) or moves it to the centre over 0.25 s; then a timer
 * tick makes it the main artist and requests its neighbours. All geometry comes from
 * updateControlsSizeAndPosition, rerun on resize and after each list change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows.Shapes;

namespace NewArtistBrowser
{
    public partial class ArtistBrowserUserControl : UserControl
    {
        /// <summary>
        /// Serves as the DataContext and holds the pinned flag read by the click logic.
        /// </summary>
        private ArtistBrowserUserControlDataModel dataModel = new ArtistBrowserUserControlDataModel();

        private ArtistControls mainArtistControls;
        private ArtistsDataProvider artistsDataProvider;
        /// <summary>
        /// Each key is a fraction between the minimum and maximum radius of the position ellipse:
        /// 0.1, 0.3, 0.5, 0.7, 0.9 and 1.1. The last one draws slightly outside the maximum.
        /// </summary>
        private Dictionary<double, Ellipse> greyEllipses = new Dictionary<double,Ellipse>();
        /// <summary>
        /// Always also holds mainArtistControls, so layout and fading loop over one list;
        /// clearCanvas keeps only that entry.
        /// </summary>
        private List<ArtistControls> similarArtistsControlsList = new List<ArtistControls>();
        private ArtistControls selectedArtist;
        private DispatcherTimer animationTimer;

        public ArtistBrowserUserControl()
        {
            InitializeComponent();

            SizeChanged += new SizeChangedEventHandler(ArtistBrowserUserControl_SizeChanged);
            DataContext = dataModel;

            Loaded += new RoutedEventHandler(ArtistBrowserUserControl_Loaded);
            // A static hook shared by all ArtistControls, so the most recently built control
            // receives the clicks.
            ArtistControls.actionOnSelected = (a) => { onArtistClicked(a);};
            // The starting main artist uses angle 0 and index -1, which is outside the range
            // 0..n-1 given to similar artists.
            mainArtistControls = new ArtistControls(canvas, new SimilarArtist("Rihanna", 0, 0), 0, -1);
            mainArtistControls.IsMainArtist = true;
            similarArtistsControlsList.Add(mainArtistControls);
            // z-index 100 keeps the pin buttons above the guide ellipses, which sit at z-index 1.
            Panel.SetZIndex(buttonPinned, 100);
            Panel.SetZIndex(buttonUnpinned, 100);

            for (int i = 0; i < 6; i++)
            {
                Ellipse e = new Ellipse();
                e.StrokeThickness = 1.0;
                e.Stroke = Brushes.DarkGreen;
                canvas.Children.Add(e);
                Panel.SetZIndex(e, 1);
                greyEllipses[0.1 + 0.2 * i] = e;
            }
        }

        void ArtistBrowserUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            updateControlsSizeAndPosition();
            // Treated as a click on the main artist, which fetches its similar artists; the data
            // provider must already be set.
            onArtistClicked( mainArtistControls );
        }

        void buttonPinnedUnpinned_Click(object sender, RoutedEventArgs e)
        {
            dataModel.IsMainArtistPinned = ! dataModel.IsMainArtistPinned;
            if( dataModel.IsMainArtistPinned )
            {
                buttonPinned.Visibility = Visibility.Visible;
                buttonUnpinned.Visibility = Visibility.Hidden;
            }
            else
            {
                buttonPinned.Visibility = Visibility.Hidden;
                buttonUnpinned.Visibility = Visibility.Visible;
            }
            // Toggling pin mode always clears the current selection.
            setSelectedArtist(null);
        }

        private void ArtistBrowserUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updateControlsSizeAndPosition();
        }

        public void setArtistsDataProvider(ArtistsDataProvider adp)
        {
            artistsDataProvider = adp;
        }

        public void setSimilarArtists(List<SimilarArtist> similarArtists)
        {
            mainArtistControls.resetAnimations();
            clearCanvas();
            if (similarArtists.Count > 0)
            {
                // Sorts descending, so index 0 is the most similar and the last index the least;
                // the caller's list is reordered and its Similarity values are overwritten below.
                similarArtists.Sort((SimilarArtist a, SimilarArtist b) => { return b.Similarity.CompareTo(a.Similarity); });
                SimetricPositionsDistributor distributor = new SimetricPositionsDistributor();
                int[] positions = distributor.calculatePositions(similarArtists.Count);
                
                double min = similarArtists[similarArtists.Count - 1].Similarity;
                double max = similarArtists[0 ].Similarity;
                // With 8 artists, angleStep is π/4; an artist given slot 3 ends up at 3π/4
                // radians.
                double angleStep = 2 * Math.PI / similarArtists.Count;

                for (int i = 0; i < similarArtists.Count; i++)
                {
                    double finalAngle = angleStep * positions[i];
                    // Rescales similarity to 0..1. With min 0.2 and max 0.7, a value of 0.45
                    // becomes 0.5. A spread of 0.05 or less sets every value to 1 instead of
                    // dividing by a tiny range.
                    if (max - min > 0.05)
                    {
                        similarArtists[i].Similarity = ((similarArtists[i].Similarity - min) / (max - min));
                    }
                    else
                    {
                        similarArtists[i].Similarity = 1;
                    }
                    similarArtistsControlsList.Add(new ArtistControls(canvas, similarArtists[i], finalAngle, i));
                }
            }
           
            updateControlsSizeAndPosition();
        }

        private void clearCanvas()
        {
            // The main artist's controls stay on the canvas; every other control is removed before
            // the list is rebuilt.
            foreach (ArtistControls ac in similarArtistsControlsList)
            {
                if (!ac.IsMainArtist )
                {
                    ac.removeControlsFromCanvas();
                }
            }
            similarArtistsControlsList.Clear();
            similarArtistsControlsList.Add(mainArtistControls);
            selectedArtist = null;
        }

        private void updateControlsSizeAndPosition()
        {
            double marginBottom = 20;
            double centerX = canvas.ActualWidth / 2;
            // The centre is raised by the full 20 px margin, while the usable half height shrinks
            // by only 10 px.
            double centerY = canvas.ActualHeight / 2 - marginBottom;
            double halfWidth = canvas.ActualWidth / 2;
            double halfHeight = (canvas.ActualHeight - marginBottom) / 2;
            double smallestHalfDimension = halfWidth > halfHeight ? halfHeight : halfWidth;
            
            double powerFactor = 3;
            EllipsisData imagesEllipsisData;
            // in this mode radii of images ellipsis is equal for both dimensions
            bool equalImagesEllipsisDimensions = true;
            if (equalImagesEllipsisDimensions)
            {
                double maxImagesEllipsisDimensionsSize = halfWidth > halfHeight ? halfHeight : halfWidth;
                // With powerFactor 3, the image ellipse's maximum radius is the smaller half
                // dimension divided by 6, and its minimum is that dimension divided by 12.
                imagesEllipsisData = new EllipsisData(maxImagesEllipsisDimensionsSize / (2 * powerFactor), maxImagesEllipsisDimensionsSize / (2 * powerFactor), maxImagesEllipsisDimensionsSize / (4 * powerFactor), maxImagesEllipsisDimensionsSize / (4 * powerFactor));
            }
            else
            {
                imagesEllipsisData = new EllipsisData(halfWidth / (2 * powerFactor), halfHeight / (2 * powerFactor), halfWidth / (4 * powerFactor), halfHeight / (4 * powerFactor));
            }
            double factor = 0.4;
            // The position ellipse stops one image radius short of the edge, and its minimum is
            // 40% of that. On a 600×420 canvas, the image radii are 33.3 and 16.7, the position
            // maximum radii are 266.7 by 166.7, and the minimum radii are 106.7 by 66.7.
            EllipsisData positionEllipsis = new EllipsisData(halfWidth - imagesEllipsisData.maxRadiusX, halfHeight - imagesEllipsisData.maxRadiusY, factor * (halfWidth - imagesEllipsisData.maxRadiusX), factor * (halfHeight - imagesEllipsisData.maxRadiusY));

            GuiData guiData = new GuiData(centerX, centerY, positionEllipsis, imagesEllipsisData);
            guiData.maxLineWidth = smallestHalfDimension / 30;

            foreach (KeyValuePair<double, Ellipse> pair in greyEllipses)
            {
                // Linear interpolation by key: key 0.5 with a 106.7 minimum and 266.7 maximum
                // gives 186.7.
                double radiusX = guiData.positionEllipsis.minRadiusX + pair.Key * (guiData.positionEllipsis.maxRadiusX - guiData.positionEllipsis.minRadiusX);
                double radiusY = guiData.positionEllipsis.minRadiusY + pair.Key * (guiData.positionEllipsis.maxRadiusY - guiData.positionEllipsis.minRadiusY);
                // An Ellipse is placed by its top-left corner, so the radius is subtracted from
                // the centre.
                Canvas.SetLeft(pair.Value, guiData.centerX - radiusX);
                Canvas.SetTop(pair.Value, guiData.centerY - radiusY);
                pair.Value.Width = 2 * radiusX;
                pair.Value.Height = 2 * radiusY;
            }
            foreach (ArtistControls ac in similarArtistsControlsList)
            {
                ac.updateSizeAndPosition(guiData);
            }

            updatePinButtonsPositions(guiData);
        }

        private void updatePinButtonsPositions(GuiData guiData)
        {
            // Both buttons share the top-right corner of the central image area; the click handler
            // shows only one of them at a time.
            Canvas.SetLeft(buttonPinned, guiData.centerX + guiData.imagesEllipsis.maxRadiusX);
            Canvas.SetTop (buttonPinned, guiData.centerY - guiData.imagesEllipsis.maxRadiusY);
            Canvas.SetLeft(buttonUnpinned, guiData.centerX + guiData.imagesEllipsis.maxRadiusX);
            Canvas.SetTop (buttonUnpinned, guiData.centerY - guiData.imagesEllipsis.maxRadiusY);
        }

        /// <summary>
        /// Deselects the previous artist before marking the new one; null just clears the
        /// selection.
        /// </summary>
        private void setSelectedArtist(ArtistControls artist)
        {
            if (selectedArtist != null)
            {
                selectedArtist.setSelected(false);
            }
            selectedArtist = artist;
            if (selectedArtist != null)
            {
                selectedArtist.setSelected(true);
            }
        }

        private void onArtistClicked(ArtistControls artist)
        {
            // Clicking the centre artist reloads its similar artists without any animation.
            if (artist.IsMainArtist)
            {
                artistsDataProvider.getSimilarArtists(artist.artistData.Name, this);
            }
            else if (dataModel.IsMainArtistPinned)
            {
                setSelectedArtist(artist);
            }
            else
            {
                // The timer is created and its handler attached only once, then reused for every
                // later move.
                if (animationTimer == null)
                {
                    animationTimer = new DispatcherTimer();
                    animationTimer.Tick += new EventHandler(animationTimer_Tick);
                }
                TimeSpan timeSpan = TimeSpan.FromSeconds(0.25);
                animationTimer.Interval = timeSpan;
                // disable User control till end of animation so that user cannot interfere
                this.IsEnabled = false;
                // The old main artist loses its flag before the move, so the loop below fades it
                // too and a later clearCanvas removes it.
                mainArtistControls.IsMainArtist = false;
                artist.moveTo(mainArtistControls, timeSpan);
                foreach (ArtistControls ac in similarArtistsControlsList)
                {
                    if (ac != artist)
                    {
                        ac.fadeAway( timeSpan );
                    }
                }
                // The clicked artist becomes mainArtistControls before the timer starts, so the
                // tick acts on it.
                artist.IsMainArtist = true;
                mainArtistControls = artist;
                animationTimer.Start();
            }
        }

        void animationTimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first makes the tick run once per click.
            animationTimer.Stop();
            this.IsEnabled = true; // allow user interaction
            mainArtistControls.resetAnimations();
            mainArtistControls.startDownloadAnimation();
            updateControlsSizeAndPosition();
            // Requests neighbours for the new main artist; the faded controls stay listed until
            // clearCanvas runs from setSimilarArtists.
            artistsDataProvider.getSimilarArtists(mainArtistControls.artistData.Name, this);
        }
    }
}
