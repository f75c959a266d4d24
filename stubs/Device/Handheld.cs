// Stand-in for the handheld device: the host's part of Android that runs the app. It starts the
// activity marked MainLauncher = true, drives the activity lifecycle, keeps the one UI thread (the
// main Looper) and plays the part of the Xamarin.Forms renderers: it tracks the top page and sends
// Appearing and Disappearing as pages come and go, gives focus, shows alerts and action sheets until
// they are answered, and reads the screen from the Xamarin.Forms element tree.
//
// As a program:  mono Device.exe DEVICEFOLDER
//   reads one command a line from standard input and prints the screen after each.
// As a library:  using (Handheld device = Handheld.Start(folder)) { string screen = device.Do("tap OK"); }
//   Each device runs in an AppDomain of its own, so every device starts a fresh app.
// The device folder is the app's files folder (Config.xml, WMDMLog.txt, profiles, offline data).
//
// Commands:
//   tap TEXT          a button, toolbar item, tile, list or side-menu item, a label or image with a
//                     tap gesture, a switch by its label, an overlay window; a grid row by any of its
//                     cells (a tap on the selected row is a double tap); a grid column header (a long
//                     press: its menu)
//   fill NAME = TEXT  an entry or editor found by its placeholder, else by the label before it: sets
//                     the text, focuses it and completes it; a search bar likewise: sets the text and
//                     submits it (focus, search, unfocus); a picker or date picker likewise: selects
//   key NAME          a hardware key by its Android Keycode name (Enter, DpadDown, Back, F1, ...)
//   type TEXT         each character as a key through the activity (the keyboard wedge)
//   intent TEXT       a scanner broadcast with the configured action, category and extra = TEXT
//   camera TEXT       the open camera scanner page reads TEXT
//   draw X,Y X,Y ...  one pen stroke through those points on the open signature pad
//   answer TEXT       the button TEXT of the open alert or action sheet
//   menu              opens the side menu
//   back              Android Back (an open alert takes it first)
//   pause, resume     the activity lifecycle
//   wait MS           lets MS milliseconds pass
//   allow             the user allows the app to draw over other apps (the system setting)
//   quit              pauses and destroys the activity; the device ends
// A command that cannot be done prints one line saying why instead of the screen.
//
// The screen, printed after each command:
//   == TITLE                 the title of the top page (a modal first); "== (home screen)" when no
//                            activity runs
//   {text}                   a toolbar item
//   then each visible element in visual-tree order, the open side menu's items first:
//   text                     a label
//   [placeholder: text]      an entry, editor or search bar (a password entry shows asterisks)
//   (text)                   a button
//   <on> / <off>             a switch, on its label's line (the label before it, else after it)
//   (name)                   an image with a tap gesture: its file name, or "image"
//   [title: item]            a picker and its selected item; a date picker shows [date]
//   - text                   a list item, tile or side-menu item: the labels of its cell, then
//                            the <on> / <off> of a switch in it (a tap toggles that switch)
//   | caption | caption |    a grid: its visible columns, then one line per row, the selected row
//   > | cell | cell |        starting with ">"
//   (overlay)                a visible window the app added over other apps (the scan button)
//   ! title: message [ok] [cancel]   an open alert or action sheet with its buttons, last
using System;
using System.IO;

namespace Device
{
    public sealed class Handheld : IDisposable
    {
        private readonly AppDomain _domain;
        private readonly DeviceHost _host;

        private Handheld(AppDomain domain, DeviceHost host)
        {
            _domain = domain;
            _host = host;
        }

        /// <summary>
        /// Switches a new device on with the given files folder (created if missing) and runs the
        /// app until its first screen is idle.
        /// </summary>
        public static Handheld Start(string filesDir)
        {
            // CodeBase, not Location: a test runner may run a shadow copy without the other assemblies.
            string folder = Path.GetDirectoryName(new Uri(typeof(Handheld).Assembly.CodeBase).LocalPath);
            var setup = new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, "Device.exe.config") };
            AppDomain domain = AppDomain.CreateDomain("Handheld", null, setup);
            var host = (DeviceHost)domain.CreateInstanceAndUnwrap(typeof(DeviceHost).Assembly.FullName, typeof(DeviceHost).FullName);
            host.Start(Path.GetFullPath(filesDir));
            return new Handheld(domain, host);
        }

        /// <summary>
        /// The screen as printed after the last command.
        /// </summary>
        public string Screen
        {
            get { return _host.Screen; }
        }

        public bool HasQuit
        {
            get { return _host.HasQuit; }
        }

        /// <summary>
        /// The text the app put on the clipboard.
        /// </summary>
        public string ClipboardText
        {
            get { return _host.ClipboardText(); }
        }

        /// <summary>
        /// The intents the app started for other apps (a viewer, an installer, a settings screen).
        /// </summary>
        public string[] StartedIntents
        {
            get { return _host.StartedIntents(); }
        }

        /// <summary>
        /// Runs one command and returns the screen, or one line saying why it could not be done.
        /// </summary>
        public string Do(string command)
        {
            return _host.Do(command);
        }

        /// <summary>
        /// The user allows the app to draw over other apps in the system settings and comes back.
        /// </summary>
        public string GrantOverlayPermission()
        {
            return _host.GrantOverlayPermission();
        }

        public void Dispose()
        {
            _host.Stop();
            try
            {
                AppDomain.Unload(_domain);
            }
            catch (CannotUnloadAppDomainException e)
            {
                Console.Error.WriteLine("device: " + e.Message);
            }
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Device.exe DEVICEFOLDER   (then one command a line on standard input)");
                return 2;
            }

            using (Handheld device = Handheld.Start(args[0]))
            {
                Console.WriteLine(device.Screen);
                string line;
                while (!device.HasQuit && (line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                    {
                        Console.WriteLine(device.Do(line));
                    }
                }
            }
            return 0;
        }
    }
}
