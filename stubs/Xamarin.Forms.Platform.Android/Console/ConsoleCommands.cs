// Part of the Xamarin.Forms.Platform.Android stand-in: the user's typed actions on the console screen (what a
// finger, the keyboard, the back key and the device's scanners would do on Android).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Content;
using ConsoleDevice;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed partial class ConsoleScreen
    {
        public const string Help =
            "Commands (N is a line number):\n" +
            "  tap N              tap a button, row, tab, menu, toolbar item or dialog button\n" +
            "  type N text        type text into a field (replaces it; 'type N' clears it)\n" +
            "  submit N           press Enter in a field\n" +
            "  toggle N           flip a switch, checkbox or radio button\n" +
            "  pick N [item]      choose an item (name or number) of a picker, a date or a time; without item: list them\n" +
            "  more N / refresh N show more rows of a list / pull it to refresh\n" +
            "  back               the Android back key\n" +
            "  menu               open or close the flyout menu\n" +
            "  scan <barcode>     hold a barcode to the camera/scanner\n" +
            "  nfc <hex id> [text] touch an NFC tag (with an NDEF text record)\n" +
            "  rfid <epc>         a tag read by the RFID reader\n" +
            "  wedge <text>       a keyboard-wedge reader types text and Enter into the focused field\n" +
            "  photo <file>       take a picture with the open camera\n" +
            "  open <uri>         open a link to the app (e.g. a sign-in callback)\n" +
            "  show | wait <ms> | help | quit";

        /// <summary>Carries out one typed line. Returns false when it could not (the reason is printed).</summary>
        public bool Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return true;
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "tap":
                        Require(Item(rest, out _).Tap, "There is nothing to tap there.")();
                        return true;
                    case "type":
                        {
                            var item = Item(rest, out var text);
                            Require(item.Type, "That line does not take text.")(text);
                            return true;
                        }
                    case "submit":
                    case "enter":
                        Require(Item(rest, out _).Submit, "That line is not a text field.")();
                        return true;
                    case "toggle":
                        Require(Item(rest, out _).Toggle, "That line cannot be toggled.")();
                        return true;
                    case "pick":
                        {
                            var item = Item(rest, out var choice);
                            var pick = Require(item.Pick, "That line is not a picker.");
                            if (choice.Length == 0)
                            {
                                if (item.Options == null) throw new ScreenException("Type the value after the line number.");
                                var options = item.Options();
                                Console.WriteLine(string.Join("\n", options.Select((o, i) => $"   {i + 1}. {o}")));
                                return false;
                            }
                            pick(choice);
                            return true;
                        }
                    case "more":
                        Require(Item(rest, out _).More, "That line is not a list with more rows.")();
                        return true;
                    case "refresh":
                        Require(Item(rest, out _).Refresh, "That line cannot be refreshed.")();
                        return true;
                    case "back":
                        Back();
                        return true;
                    case "menu":
                        ToggleMenu();
                        return true;
                    case "scan":
                        Report("barcode", DeviceInput.PresentBarcode(RequireText(rest, "scan <barcode>")));
                        return true;
                    case "rfid":
                        Report("RFID tag", DeviceInput.PresentRfidTag(RequireText(rest, "rfid <epc>")));
                        return true;
                    case "nfc":
                        PresentNfc(rest);
                        return true;
                    case "wedge":
                        Wedge(RequireText(rest, "wedge <text>"));
                        return true;
                    case "photo":
                        var path = Path.GetFullPath(RequireText(rest, "photo <file>"));
                        if (!File.Exists(path)) throw new ScreenException($"No file {path}.");
                        if (!DeviceInput.PresentPhoto(path)) throw new ScreenException("The camera is not open.");
                        return true;
                    case "open":
                        var intent = new Intent(Intent.ActionView);
                        intent.SetData(global::Android.Net.Uri.Parse(RequireText(rest, "open <uri>")));
                        new global::Android.App.Instrumentation().CallActivityOnNewIntent(_activity, intent);
                        return true;
                    case "help":
                    case "?":
                        Console.WriteLine(Help);
                        return false;
                    case "quit":
                    case "exit":
                        _activity.FinishAffinity();
                        return true;
                    default:
                        throw new ScreenException($"Unknown command '{verb}'. Type help.");
                }
            }
            catch (ScreenException e)
            {
                Console.WriteLine("   ! " + e.Message);
                return false;
            }
            catch (FormatException e)
            {
                Console.WriteLine("   ! " + e.Message);
                return false;
            }
        }

        private ScreenItem Item(string rest, out string text)
        {
            var space = rest.IndexOf(' ');
            var number = space < 0 ? rest : rest.Substring(0, space);
            text = space < 0 ? string.Empty : rest.Substring(space + 1);
            if (!int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) || n < 1 || n > _items.Count)
            {
                throw new ScreenException(_items.Count == 0 ? "Nothing on screen to act on." : $"Give a line number from 1 to {_items.Count}.");
            }
            return _items[n - 1];
        }

        private static T Require<T>(T action, string message) where T : class => action ?? throw new ScreenException(message);

        private static string RequireText(string text, string usage) => text.Length > 0 ? text : throw new ScreenException("Usage: " + usage);

        private static void Report(string what, bool taken)
        {
            if (!taken) Console.WriteLine($"   (nothing on the device is reading the {what} now)");
        }

        /// <summary>
        /// The back key: it answers the topmost dialog (a system dialog or an alert is cancelled), closes the camera or
        /// the top popup, then goes to the activity (the pages' back handling, and the app closes at its first page).
        /// </summary>
        private void Back()
        {
            var dialog = DeviceScreen.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                dialog.Answer(dialog.Buttons.Count - 1);
                return;
            }
            if (_alerts.Count > 0)
            {
                var alert = _alerts[_alerts.Count - 1];
                switch (alert)
                {
                    case Internals.AlertArguments args: CloseAlert(args, () => args.SetResult(false)); break;
                    case Internals.ActionSheetArguments sheet: CloseAlert(sheet, () => sheet.SetResult(null)); break;
                    case Internals.PromptArguments prompt: CloseAlert(prompt, () => prompt.SetResult(null)); break;
                }
                return;
            }
            if (DeviceInput.CloseCamera()) return;
            var popup = Popups().LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed()) PopPopup();
                return;
            }
            _activity.OnBackPressed();
        }

        /// <summary>The pages' own back handling (flyout first, then modal pages and navigation); false at the first page.</summary>
        public bool SendBackButtonPressed()
        {
            var root = _application.MainPage;
            if (root == null) return false;
            if (root is FlyoutPage flyout && flyout.IsPresented && flyout.FlyoutLayoutBehavior != FlyoutLayoutBehavior.Split)
            {
                flyout.IsPresented = false;
                return true;
            }
            if (root is Shell shell && shell.FlyoutIsPresented)
            {
                shell.FlyoutIsPresented = false;
                return true;
            }
            var modal = root.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) root.Navigation.PopModalAsync();
                return true;
            }
            return root.SendBackButtonPressed();
        }

        private void ToggleMenu()
        {
            switch (_application.MainPage)
            {
                case FlyoutPage flyout:
                    flyout.IsPresented = !flyout.IsPresented;
                    break;
                case Shell shell:
                    shell.FlyoutIsPresented = !shell.FlyoutIsPresented;
                    break;
                default:
                    throw new ScreenException("This screen has no menu.");
            }
        }

        private static void PresentNfc(string rest)
        {
            var text = RequireText(rest, "nfc <hex id> [text]");
            var space = text.IndexOf(' ');
            var hex = (space < 0 ? text : text.Substring(0, space)).Replace(":", string.Empty).Replace("-", string.Empty);
            if (hex.Length == 0 || hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit)) throw new ScreenException("The tag id is hex bytes, e.g. 04A1B2C3D4.");
            var id = Convert.FromHexString(hex);
            Report("NFC tag", DeviceInput.PresentNfcTag(id, space < 0 ? null : text.Substring(space + 1)));
        }

        /// <summary>A keyboard wedge types the text and Enter into the focused field.</summary>
        private void Wedge(string text)
        {
            switch (_focused)
            {
                case Editor editor:
                    editor.Text = (editor.Text ?? string.Empty) + text + "\n";
                    break;
                case Entry entry:
                    entry.Text = (entry.Text ?? string.Empty) + text;
                    entry.SendCompleted();
                    break;
                case SearchBar search:
                    search.Text = (search.Text ?? string.Empty) + text;
                    search.OnSearchButtonPressed();
                    break;
                default:
                    throw new ScreenException("No text field has the focus, so the typed text goes nowhere.");
            }
        }

        private void Submit(InputView input)
        {
            if (!input.IsEnabled) throw new ScreenException("The field is disabled.");
            input.Focus();
            switch (input)
            {
                case Entry entry:
                    entry.SendCompleted();
                    break;
                case SearchBar search:
                    search.OnSearchButtonPressed();
                    break;
                case Editor editor:
                    // Enter adds a line to an editor; it completes when it loses the focus.
                    editor.Text = (editor.Text ?? string.Empty) + "\n";
                    break;
            }
        }

        private static void Click(VisualElement button)
        {
            if (!button.IsEnabled) throw new ScreenException("The button is disabled.");
            var controller = (IButtonController)button;
            controller.SendPressed();
            controller.SendReleased();
            controller.SendClicked();
        }

        /// <summary>What tapping the view does through its gesture recognizers, or null when it has none.</summary>
        private static Action TapAction(View view)
        {
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            var clicks = view.GestureRecognizers.OfType<ClickGestureRecognizer>().ToList();
            if (taps.Count == 0 && clicks.Count == 0) return null;
            return () =>
            {
                if (!view.IsEnabled) throw new ScreenException("That is disabled.");
                foreach (var tap in taps) tap.SendTapped(view);
                foreach (var click in clicks) click.SendClicked(view, ButtonsMask.Primary);
            };
        }

        private static int FindOption(IReadOnlyList<string> options, string value)
        {
            int index = options.ToList().FindIndex(o => string.Equals(o, value, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) && n >= 1 && n <= options.Count) index = n - 1;
            if (index < 0) index = options.ToList().FindIndex(o => o != null && o.StartsWith(value, StringComparison.OrdinalIgnoreCase));
            if (index < 0) throw new ScreenException($"No item '{value}'. Items: {string.Join(", ", options)}");
            return index;
        }
    }
}
