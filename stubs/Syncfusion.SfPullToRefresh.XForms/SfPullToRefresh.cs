// Stands in for Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh and PullingEventArgs of the Syncfusion.Xamarin.SfPullToRefresh package.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public class PullingEventArgs : EventArgs
    {
        public PullingEventArgs(double progress)
        {
            Progress = progress;
        }

        /// <summary>
        /// How far the pull has gone towards a refresh, in percent.
        /// </summary>
        public double Progress { get; }

        /// <summary>
        /// Set to true to stop the pull from refreshing.
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Pull to refresh around <see cref="PullableContent"/>, built on a Xamarin.Forms
    /// <see cref="RefreshView"/>. A completed pull raises <see cref="Pulling"/>; unless cancelled
    /// the control starts refreshing and raises <see cref="Refreshing"/>. The app ends the refresh
    /// by setting <see cref="IsRefreshing"/> to false.
    /// </summary>
    [ContentProperty(nameof(PullableContent))]
    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty PullableContentProperty =
            BindableProperty.Create(nameof(PullableContent), typeof(View), typeof(SfPullToRefresh), null,
                propertyChanged: (b, o, n) => ((SfPullToRefresh)b)._refreshView.Content = (View)n);

        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfPullToRefresh)b).OnIsRefreshingChanged((bool)n));

        private readonly RefreshView _refreshView = new RefreshView();
        private bool _starting;

        public SfPullToRefresh()
        {
            _refreshView.Command = new Command(OnPulled);
            Content = _refreshView;
        }

        public event EventHandler<PullingEventArgs> Pulling;

        public event EventHandler Refreshing;

        public event EventHandler Refreshed;

        public View PullableContent { get => (View)GetValue(PullableContentProperty); set => SetValue(PullableContentProperty, value); }

        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }

        private void OnPulled()
        {
            var args = new PullingEventArgs(100);
            Pulling?.Invoke(this, args);
            if (args.Cancel)
            {
                _refreshView.IsRefreshing = false;
                return;
            }

            _starting = true;
            try
            {
                IsRefreshing = true;
            }
            finally
            {
                _starting = false;
            }
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        private void OnIsRefreshingChanged(bool isRefreshing)
        {
            if (_starting)
                return;
            // The refresh view only shows the state here; its command runs on a user's pull.
            var command = _refreshView.Command;
            _refreshView.Command = null;
            _refreshView.IsRefreshing = isRefreshing;
            _refreshView.Command = command;
            if (!isRefreshing)
                Refreshed?.Invoke(this, EventArgs.Empty);
        }
    }
}
