/*
 * Lets the user zoom a view with two fingers and pan it once it is zoomed. Pinch updates scale the
 * content from its top-left anchor and shift it so the pinch point stays put. The result is
 * clamped so the content always covers its original area, and pan updates move it within the same
 * bounds. Both handlers share the saved offsets, which are written only when a gesture completes,
 * so each new gesture starts where the last one stopped.
 */
using System;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Renderers
{
    /// <summary>
    /// Wraps a view so it can be zoomed with a pinch and moved with a pan while zoomed.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        /// <summary>
        /// Scale accumulated across pinches; it never drops below 1.
        /// </summary>
        private double _currentScale = 1;
        private double _startScale = 1;
        /// <summary>
        /// Translation saved at the end of the last pinch or pan.
        /// </summary>
        private double _xOffset;
        private double _yOffset;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
                return;

            if (e.Status == GestureStatus.Started)
            {
                _startScale = Content.Scale;
                // A top-left anchor lets the translation math and the clamp bounds below measure
                // from the content's origin.
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }

            if (e.Status == GestureStatus.Running)
            {
                // The scale never goes below the original size.
                _currentScale += (e.Scale - 1) * _startScale;
                _currentScale = Math.Max(1, _currentScale);

                // Keeps the point between the fingers in place while the content grows.
                double renderedX = Content.X + _xOffset;
                // ScaleOrigin is relative to the container, so the content's rendered position is
                // converted into the same 0 to 1 units.
                double deltaX = renderedX / Width;
                double deltaWidth = Width / (Content.Width * _startScale);
                double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                double renderedY = Content.Y + _yOffset;
                double deltaY = renderedY / Height;
                double deltaHeight = Height / (Content.Height * _startScale);
                double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                double targetX = _xOffset - (originX * Content.Width) * (_currentScale - _startScale);
                double targetY = _yOffset - (originY * Content.Height) * (_currentScale - _startScale);

                // At scale 2 and width 300, X may range from -300 to 0, so no empty edge shows.
                Content.TranslationX = Clamp(targetX, -Content.Width * (_currentScale - 1), 0);
                Content.TranslationY = Clamp(targetY, -Content.Height * (_currentScale - 1), 0);
                Content.Scale = _currentScale;
            }

            if (e.Status == GestureStatus.Completed)
            {
                _xOffset = Content.TranslationX;
                _yOffset = Content.TranslationY;
            }
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Panning only moves zoomed content, inside the area it covers.
            if (Content == null || Content.Scale <= 1)
                return;

            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    // TotalX counts from the start of this pan, so it is added to the offset saved
                    // when the last gesture completed.
                    Content.TranslationX = Clamp(_xOffset + e.TotalX, -Content.Width * (Content.Scale - 1), 0);
                    Content.TranslationY = Clamp(_yOffset + e.TotalY, -Content.Height * (Content.Scale - 1), 0);
                    break;

                case GestureStatus.Completed:
                    _xOffset = Content.TranslationX;
                    _yOffset = Content.TranslationY;
                    break;
            }
        }

        private static double Clamp(double value, double min, double max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
    }
}
