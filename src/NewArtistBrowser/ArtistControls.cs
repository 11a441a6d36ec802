/*
 * Builds and drives the canvas visuals for one artist in a radial browser: a line from the centre,
 * a rounded bordered image and a name label under it. updateSizeAndPosition either places the
 * artist in the centre as the main artist or at its angle, nearer the centre for higher similarity
 * and larger for higher weight. moveTo, fadeAway and startDownloadAnimation animate these
 * elements. resetAnimations clears the image pulse and the transforms. A click on the image or
 * label calls the static actionOnSelected with this instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;

namespace NewArtistBrowser
{
    class ArtistControls
    {
        /// <summary>
        /// Shared by all instances and called directly by the click handlers, so it must be
        /// assigned before any image or label can be clicked.
        /// </summary>
        public static Action<ArtistControls> actionOnSelected;
        /// <summary>
        /// Stacking order: main artist (100) above similar artists (50) above new images (30) above
        /// labels (20) above the line (10).
        /// </summary>
        const int mainArtistZIndex = 100;
        const int similarArtistsZIndex = 50;
        const int labelsZIndex = 20;

        private bool isMainArtist = false;
        Canvas canvas;
        public FrameworkElement imageControl;
        public Line line;
        public TextBlock label;

        public SimilarArtist artistData;
        double angle;
        int index;
        private ArtistControls(){}
        /// <summary>
        /// Adds three children to the canvas; removeControlsFromCanvas takes them off again.
        /// </summary>
        public ArtistControls(Canvas canvas, SimilarArtist data, double angle, int index)
        {
            this.canvas = canvas;
            canvas.Background = Brushes.Black;
            artistData = data;
            this.angle = angle;
            this.index = index;
            line = new Line();
            line.SnapsToDevicePixels = true;
            line.Stroke = Brushes.Green;
            canvas.Children.Add(line);
            Panel.SetZIndex(line, 10);

            Border canvasImage = new Border();
            canvasImage.BorderThickness = new Thickness(2);
            canvasImage.CornerRadius = new CornerRadius(15);
            // Without an image URI the border is filled dark green. With a malformed URI the Uri
            // constructor throws; the message is traced and the border is left without a
            // background.
            if(string.IsNullOrEmpty(data.ImageUriString))
                canvasImage.Background = Brushes.DarkGreen;
            else
            {
                try
                {
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri(data.ImageUriString, UriKind.Absolute);
                    bi.EndInit();
                    canvasImage.Background = new ImageBrush(bi);
                }
                catch(Exception e)
                {
                    Trace.WriteLine(e.Message);
                }

            }
            imageControl = canvasImage;
            imageControl.MouseDown += (a, b) => { actionOnSelected(this); };
            canvas.Children.Add(imageControl);
            Panel.SetZIndex(imageControl, 30);

            label = new TextBlock();
            label.Text = data.Name;
            label.TextAlignment = TextAlignment.Center;
            label.MouseDown += (a, b) => { actionOnSelected(this); };
            label.Foreground = Brushes.LightGreen;
            canvas.Children.Add(label);
            Panel.SetZIndex(label, labelsZIndex);
        }

        public bool IsMainArtist
        {
            get 
            {
                return isMainArtist;
            }
            set
            {
                // Becoming the main artist removes the line from the canvas. Setting false later
                // does not add it back.
                if(value == true)
                {
                    canvas.Children.Remove(line);
                    Panel.SetZIndex(imageControl, mainArtistZIndex);
                    Panel.SetZIndex(label, mainArtistZIndex);
                }
                else
                {
                    Panel.SetZIndex(imageControl, similarArtistsZIndex);
                    Panel.SetZIndex(label, similarArtistsZIndex);
                }

                isMainArtist=value;
            }
        }

        public void removeControlsFromCanvas()
        {
            canvas.Children.Remove(imageControl);
            canvas.Children.Remove(line);
            canvas.Children.Remove(label);
        }

        public void setSelected(bool selected)
        {
            // Only a Border gets the gold highlight, and the constructor always creates a Border.
            if (imageControl is Border)
            {
                Border imageBorder = imageControl as Border;
                if (selected)
                    imageBorder.BorderBrush = Brushes.Gold;
                else
                    imageBorder.BorderBrush = null;
            }
        }

        public void updateSizeAndPosition(GuiData data)
        {
            // The main artist fills the full image ellipsis, centred on the centre point, with the
            // label placed just below the image.
            if (IsMainArtist)
            {
                imageControl.Width = 2*data.imagesEllipsis.maxRadiusX;
                imageControl.Height = 2 * data.imagesEllipsis.maxRadiusY;
                Canvas.SetLeft(imageControl, data.centerX - data.imagesEllipsis.maxRadiusX);
                Canvas.SetTop(imageControl, data.centerY - data.imagesEllipsis.maxRadiusY);

                label.Width = imageControl.Width;
                Canvas.SetLeft(label, data.centerX - data.imagesEllipsis.maxRadiusX);
                Canvas.SetTop(label, data.centerY + data.imagesEllipsis.maxRadiusY);
            }
            else
            {
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);
                double sim = artistData.Similarity;
                // Boosts the similarity of the first eight artists. Indices 0-3 get (2s+1)/3, e.g.
                // 0.4 becomes 0.6. Indices 4-7 get (2s+0.6)/3, e.g. 0.4 becomes 0.467. From index
                // 8 on the raw value is used.
                if(index<4)
                {
                    sim = (sim * 2 + 1) / 3;
                }
                else
                {
                    if(index<8)
                        sim = (sim*2+0.6)/3;
                }
                // Interpolates from the maximum radius at similarity 0 down to the minimum radius
                // at 1. With max 300, min 100 and s 0.6 the length is 300 - 200*0.6 = 180.
                double lineLength = data.positionEllipsis.maxRadiusX - (data.positionEllipsis.maxRadiusX - data.positionEllipsis.minRadiusX ) * sim;
                double lineHeight = data.positionEllipsis.maxRadiusY - (data.positionEllipsis.maxRadiusY - data.positionEllipsis.minRadiusY) * sim;
                line.X1 = data.centerX;
                line.Y1 = data.centerY;
                line.X2 = line.X1 + lineLength * cos;
                line.Y2 = line.Y1 + lineHeight * sin;
                // Thickness uses the raw Similarity, not the boosted value, so it runs from
                // minLineWidth to maxLineWidth.
                line.StrokeThickness = data.minLineWidth +
                                    (data.maxLineWidth - data.minLineWidth)*artistData.Similarity;

                // Weight 0 gives the minimum image radius and weight 1 gives the maximum.
                double radiusX = data.imagesEllipsis.minRadiusX + (data.imagesEllipsis.maxRadiusX - data.imagesEllipsis.minRadiusX) * artistData.Weight;
                double radiusY = data.imagesEllipsis.minRadiusY + (data.imagesEllipsis.maxRadiusY - data.imagesEllipsis.minRadiusY) * artistData.Weight;
                imageControl.Height = 2 * radiusY;
                label.Width = imageControl.Width = 2*radiusX;

                // The image is centred on the line's end point, and the label's top sits at the
                // image's bottom edge.
                double left = line.X2 - radiusX;
                double top = line.Y2 - radiusY;
                double bottom = line.Y2 + radiusY;
                Canvas.SetLeft(imageControl, left);
                Canvas.SetTop(imageControl, top);
                Canvas.SetLeft(label, left);
                Canvas.SetTop(label, bottom);
            }
        }

        //combined animations
        public void moveTo(ArtistControls oldMainArtist, TimeSpan animationDuration)
        {
            // Moves this artist onto the old main artist's place using render transforms only, so
            // Canvas.Left/Top and Width/Height keep their old values while the animation runs.
            FrameworkElement sourceControl = oldMainArtist.imageControl;

            DoubleAnimation aLeftMainControl = new DoubleAnimation(0,
                                                Canvas.GetLeft(sourceControl) - Canvas.GetLeft(imageControl), animationDuration);
            DoubleAnimation aTopMainControl = new DoubleAnimation(0,
                                                Canvas.GetTop(sourceControl) - Canvas.GetTop(imageControl), animationDuration);

            // Each scale runs from 1 to the ratio of the target size to this size. Scaling happens
            // about the top-left corner (CenterX/Y = 0), so moving the top-left corner is enough
            // to line up with the target.
            DoubleAnimation scaleX = new DoubleAnimation(1, sourceControl.Width / imageControl.Width, animationDuration);
            DoubleAnimation changeX = new DoubleAnimation(imageControl.Width / 2, sourceControl.Width / 2, animationDuration);
            DoubleAnimation scaleY = new DoubleAnimation(1, sourceControl.Height / imageControl.Height, animationDuration);
            DoubleAnimation changeY = new DoubleAnimation(imageControl.Height / 2, sourceControl.Height / 2, animationDuration);

            TranslateTransform tf = new TranslateTransform();
            ScaleTransform scale = new ScaleTransform();
            scale.CenterX = 0;
            scale.CenterY = 0;
            // Children of a TransformGroup are applied in order: scale first, then translate. The
            // translation is therefore in canvas units and is not scaled.
            TransformGroup group = new TransformGroup();
            group.Children.Add(scale);
            group.Children.Add(tf);
            imageControl.RenderTransform = group;

            scale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleX);
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleY);
            tf.BeginAnimation(TranslateTransform.XProperty, aLeftMainControl);
            tf.BeginAnimation(TranslateTransform.YProperty, aTopMainControl);


            // The label is only moved, not scaled.
            label.RenderTransform = new TranslateTransform();
            label.RenderTransform.BeginAnimation(TranslateTransform.XProperty,
                                                 new DoubleAnimation(0, Canvas.GetLeft(oldMainArtist.label) -
                                                                        Canvas.GetLeft(label), animationDuration));

            label.RenderTransform.BeginAnimation(TranslateTransform.YProperty,
                                                 new DoubleAnimation(0, Canvas.GetTop(oldMainArtist.label) -
                                                                        Canvas.GetTop(label), animationDuration));

            // The line's end shrinks back to its start at the centre.
            line.BeginAnimation(Line.X2Property, new DoubleAnimation(line.X2, line.X1 , animationDuration));
            line.BeginAnimation(Line.Y2Property, new DoubleAnimation(line.Y2, line.Y1, animationDuration));
        }

        public void fadeAway(TimeSpan animationDuration)
        {
            // One animation instance fades all three elements together from 1 to 0.
            DoubleAnimation a = new DoubleAnimation(1, 0, animationDuration);
            label.BeginAnimation(TextBlock.OpacityProperty, a);
            imageControl.BeginAnimation(Border.OpacityProperty, a);
            line.BeginAnimation(Line.OpacityProperty, a);
        }

        public void startDownloadAnimation()
        {
            // Pulses between full and half opacity, one second each way, repeating until it is
            // cleared.
            DoubleAnimation da = new DoubleAnimation(1,0.5,TimeSpan.FromSeconds(1));
            da.RepeatBehavior = RepeatBehavior.Forever;
            da.AutoReverse = true;
            // TextBlock.OpacityProperty is the same dependency property as
            // UIElement.OpacityProperty, so this animates the Border's opacity.
            imageControl.BeginAnimation(TextBlock.OpacityProperty, da);
        }

        public void resetAnimations()
        {
            // A null clock removes the image's opacity animation. Clearing the transforms makes
            // all three elements draw at their Canvas positions again.
            imageControl.ApplyAnimationClock(TextBlock.OpacityProperty, null);
            imageControl.RenderTransform = null;
            label.RenderTransform = null;
            line.RenderTransform = null;
        }
    }
}
