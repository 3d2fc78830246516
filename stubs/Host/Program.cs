// The start of the phone's stand-in: plays the phone the app runs on, as the phone build of each
// model did, with the servers the app talks to on this machine.
using System;
using System.IO;
using System.Threading;
using Acr.UserDialogs;
using Plugin.Permissions.Abstractions;
using Plugin.Toasts;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MagnuM.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            EAlarmSystemModel model;
            AppConfig._DefaultSystemModel = args.Length > 0 && Enum.TryParse(args[0], true, out model) ? model : EAlarmSystemModel.MM350;

            StartServer("ALARM_SERVER", () =>
            {
                var deviceFile = Environment.GetEnvironmentVariable("ALARM_DEVICE") ?? Path.Combine(AppContext.BaseDirectory, "alarm-device.json");
                new AlarmServer(AlarmDevice.Load(deviceFile)).Start();
            });

            StartServer("NAVI_SERVER", () =>
            {
                new NaviServer(NaviTracker.Load(Path.Combine(AppContext.BaseDirectory, "navi-tracker.json"))).Start();
            });

            var platform = new PhonePlatform();
            Device.PlatformServices = platform;
            Device.Info = new PhoneDeviceInfo();

            var exitCode = 0;
            var screen = new Screen(Console.Out, platform.Quit);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new PhoneResources());
            DependencyService.RegisterSingleton<IToastNotificator>(new PhoneToasts(screen));
            DependencyService.RegisterSingleton<IPermissions>(new PhonePermissions());
            UserDialogs.Instance = new PhoneDialogs(screen);

            platform.Idle = screen.Refresh;
            platform.Post(() =>
            {
                MessagingCenter.Subscribe<object>(screen, "ButtonHome", sender => platform.Quit());
                var app = new App();
                // Only SendStart is sent here, while on Android the activity also sends SendSleep
                // and SendResume as the app leaves the screen and comes back.
                app.SendStart();
            });

            var input = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    var command = line;
                    platform.Post(() => { screen.Refresh(); screen.Execute(command); });
                }
                platform.Quit();
            }) { IsBackground = true };
            input.Start();

            try
            {
                platform.Run();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("CRASH " + ex);
                exitCode = 1;
            }
            return exitCode;
        }

        /// <summary>
        /// Starts a server's stand-in unless its variable says "off", as when that server is down.
        /// </summary>
        private static void StartServer(string variable, Action start)
        {
            if (Environment.GetEnvironmentVariable(variable) == "off")
                return;
            try
            {
                start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(variable + " stand-in not started: " + ex.Message);
            }
        }
    }
}
