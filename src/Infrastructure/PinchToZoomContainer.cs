/*
 * Zooms and pans its Content in response to its own pinch recognizer, which the constructor adds.
 * Scale accumulates across gestures in currentScale. startScale is a snapshot taken when a gesture
 * starts, and xOffset/yOffset hold the translation saved when the last gesture completed. Each
 * Running update grows the scale, finds the pinch point as a fraction of the content, and shifts
 * the content so that point stays under the fingers. The shift is clamped so the content never
 * leaves the container.
 */
using System;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.Infrastructure
{
    /// <summary>
    /// Lets the user zoom its content with two fingers, around the point between them, between
    /// scale 1 and MaxScale; the content never leaves the container's bounds.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        public const double MaxScale = 4;

        /// <summary>
        /// This persists between gestures, so a second pinch continues from the scale the first one
        /// left.
        /// </summary>
        private double currentScale = 1;
        private double startScale = 1;
        /// <summary>
        /// These hold the translation saved at the last Completed; they are zero before any pinch.
        /// </summary>
        private double xOffset;
        private double yOffset;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
            {
                return;
            }

            switch (e.Status)
            {
                case GestureStatus.Started:
                    startScale = Content.Scale;
                    // Anchoring at the top-left makes scaling grow to the right and downward, so
                    // translation alone positions the content.
                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    break;

                case GestureStatus.Running:
                    // Each update adds (e.Scale - 1) * startScale. For example, with startScale 1
                    // and e.Scale 1.1, a scale of 1 becomes 1.1. The result is then held within 1
                    // to MaxScale.
                    currentScale += (e.Scale - 1) * startScale;
                    currentScale = Math.Max(1, Math.Min(MaxScale, currentScale));

                    // The pinch origin in the content's own coordinates.
                    double renderedX = Content.X + xOffset;
                    double deltaX = renderedX / Width;
                    double deltaWidth = Width / (Content.Width * startScale);
                    // originX is the pinch point as a fraction of the content's width, with 0 at
                    // its left edge.
                    double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                    double renderedY = Content.Y + yOffset;
                    double deltaY = renderedY / Height;
                    double deltaHeight = Height / (Content.Height * startScale);
                    double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                    // The content shifts left by the growth of the part lying left of the origin.
                    // For example, with width 300, originX 0.5, currentScale 1.2, startScale 1 and
                    // xOffset 0, the target is -30.
                    double targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                    double targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                    // The range runs from -Width*(scale-1) to 0, so neither edge comes inside the
                    // container. At scale 1 the range is [0,0], which snaps the content back.
                    Content.TranslationX = Clamp(targetX, -Content.Width * (currentScale - 1), 0);
                    Content.TranslationY = Clamp(targetY, -Content.Height * (currentScale - 1), 0);
                    Content.Scale = currentScale;
                    break;

                case GestureStatus.Completed:
                    // The final translation is saved as the base for the next gesture.
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
            }
        }

        private static double Clamp(double value, double min, double max)
        {
            return value < min ? min : (value > max ? max : value);
        }
    }
}
