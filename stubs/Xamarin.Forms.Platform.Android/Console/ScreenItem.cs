// Part of the Xamarin.Forms.Platform.Android stand-in: one numbered line of what the console screen shows and the
// actions a user can take on it (what tapping, typing into or toggling the native view would do on Android).
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class ScreenItem
    {
        public ScreenItem(string text, int depth)
        {
            Text = text;
            Depth = depth;
        }

        public int Number { get; set; }

        public string Text { get; set; }

        public int Depth { get; }

        public Action Tap { get; set; }

        public Action<string> Type { get; set; }

        public Action Submit { get; set; }

        public Action Toggle { get; set; }

        public Func<IReadOnlyList<string>> Options { get; set; }

        public Action<string> Pick { get; set; }

        public Action More { get; set; }

        public Action Refresh { get; set; }
    }
}
