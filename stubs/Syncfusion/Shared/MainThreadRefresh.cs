// Part of the stand-ins for the Syncfusion controls: redraws a control on the main thread, once for several changes made on other threads.
using System;
using Xamarin.Forms;

namespace Syncfusion.StandIn
{
    internal sealed class MainThreadRefresh
    {
        readonly Action redraw;
        readonly object gate = new object();
        bool pending;

        public MainThreadRefresh(Action redraw)
        {
            this.redraw = redraw;
        }

        public void Request()
        {
            bool invoke;
            try
            {
                invoke = Device.IsInvokeRequired;
            }
            catch (InvalidOperationException)
            {
                invoke = false;
            }
            if (!invoke)
            {
                redraw();
                return;
            }
            lock (gate)
            {
                if (pending)
                {
                    return;
                }
                pending = true;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                lock (gate)
                {
                    pending = false;
                }
                redraw();
            });
        }
    }
}
