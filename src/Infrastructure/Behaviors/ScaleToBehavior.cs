/*
 * Plays a shrink-and-restore animation on a view each time one of the view's tap recognizers
 * fires. When attached, the behaviour keeps the view and subscribes OnTapped to each
 * TapGestureRecognizer already present. It also listens to the gesture collection so that
 * recognizers added or removed later are wired or unwired. Detaching removes both kinds of
 * subscription and clears the stored view. Each tap awaits two ScaleTo animations in turn, so the
 * view reaches Scale and then returns to 1.
 */
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.Infrastructure.Behaviors
{
    /// <summary>
    /// When the view is tapped (through its own tap gestures), it shrinks to Scale and grows
    /// back, each way in Length milliseconds.
    /// </summary>
    public class ScaleToBehavior : Behavior<View>
    {
        /// <summary>
        /// The default 0.8 shrinks the view to 80% of its size.
        /// </summary>
        public static readonly BindableProperty ScaleProperty =
            BindableProperty.Create(nameof(Scale), typeof(double), typeof(ScaleToBehavior), 0.8);

        /// <summary>
        /// The default of 100 ms covers each half of the animation, so a tap animates for 200 ms in
        /// total.
        /// </summary>
        public static readonly BindableProperty LengthProperty =
            BindableProperty.Create(nameof(Length), typeof(uint), typeof(ScaleToBehavior), 100u);

        /// <summary>
        /// This is null while detached, and OnTapped then does nothing.
        /// </summary>
        private View associatedView;

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public uint Length
        {
            get { return (uint)GetValue(LengthProperty); }
            set { SetValue(LengthProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            associatedView = bindable;

            // The tap gestures may be added after the behaviour: follow the collection.
            foreach (var tap in bindable.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                tap.Tapped += OnTapped;
            }
            // The handler is added only when the collection raises change notifications; otherwise
            // only the recognizers present at attach time are followed.
            if (bindable.GestureRecognizers is INotifyCollectionChanged gestures)
            {
                gestures.CollectionChanged += OnGesturesChanged;
            }
        }

        protected override void OnDetachingFrom(View bindable)
        {
            if (bindable.GestureRecognizers is INotifyCollectionChanged gestures)
            {
                gestures.CollectionChanged -= OnGesturesChanged;
            }
            foreach (var tap in bindable.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                tap.Tapped -= OnTapped;
            }
            associatedView = null;
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// Removed recognizers are unwired before new ones are wired, so a replaced entry ends with
        /// exactly one subscription.
        /// </summary>
        private void OnGesturesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var tap in e.OldItems.OfType<TapGestureRecognizer>())
                {
                    tap.Tapped -= OnTapped;
                }
            }
            if (e.NewItems != null)
            {
                foreach (var tap in e.NewItems.OfType<TapGestureRecognizer>())
                {
                    tap.Tapped += OnTapped;
                }
            }
        }

        private async void OnTapped(object sender, System.EventArgs e)
        {
            // The field is copied first because a detach during the first await sets it to null;
            // the second animation still runs on the captured view.
            var view = associatedView;
            if (view == null)
            {
                return;
            }

            await view.ScaleTo(Scale, Length);
            // The view returns to 1, not to whatever scale it had before the tap.
            await view.ScaleTo(1, Length);
        }
    }
}
