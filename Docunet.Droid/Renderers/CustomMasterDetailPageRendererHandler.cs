/*
 * Holds state that the master-detail renderer shares across its handlers: its context, the page it
 * drives, and a queue of raw touch points for swipe detection. Disposing releases the
 * configuration and drops the context, at most once.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Docunet.Custom;
using Xamarin.Forms;

namespace Docunet.Droid.Renderers
{
    public class CustomMasterDetailPageRendererHandler : IDisposable
    {
        public Context AppContext;
        public CustomMasterDetailPage FormsElement;
        public Configuration config = new Configuration();
        /// <summary>
        /// Filled on touch down and move and cleared on up; the renderer may also swap in a new
        /// queue.
        /// </summary>
        public Queue<(float X, float Y)> CoordinateHistory = new Queue<(float X, float Y)>();
        private bool disposedValue = false;

        public CustomMasterDetailPageRendererHandler(Context context)
        {
            AppContext = context;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                config.Dispose();
                config = null;
                AppContext = null;

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
