// Stands in for Xamarin.Forms.Platform.Android's Forms class and ExportRendererAttribute: starts Xamarin.Forms
// on the (console) Android platform and registers the app's renderers.
using System;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static Context _context;

        public static bool IsInitialized { get; private set; }

        /// <summary>The activity Forms was initialised with.</summary>
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context => _context;

        /// <summary>
        /// Points Xamarin.Forms at this platform: main-thread dispatch, timers, the device's sizes, and the
        /// renderers, effects and dependencies exported by the app's assemblies.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            _context = activity ?? throw new ArgumentNullException(nameof(activity));
            if (IsInitialized) return;

            Device.PlatformServices = new ConsolePlatformServices(activity);
            Device.Info = new ConsoleDeviceInfo(activity);
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ResourcesProvider>();
            DependencyService.Register<Deserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute), typeof(ExportImageSourceHandlerAttribute) });
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
    {
        public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
