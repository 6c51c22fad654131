/*
 * Sets up the WPF application at startup. The constructor registers the Syncfusion license, and
 * OnStartup then runs a fixed sequence: it registers feature flags backed by user settings, adds
 * two more flags only for qualifying users or machines, fills application resources, records the
 * first command-line argument, configures Serilog and hooks the global exception events, and
 * finally awaits SciChart license loading. Static helpers read typed values out of application
 * resources. All exception paths funnel into HandleExceptionGlobal, which logs to the file and
 * reports to App Center Crashes.
 */
using Notification.Wpf;
using Serilog;
using SciChart.Charting.Visuals;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

#nullable enable

namespace Welveza.Oso;

public partial class App : Application
{
    public const string StartupFilenamePropertyName = "StartupFilename";
    public const string SyncFusionLicense = "<SYNCFUSION_LICENSE_KEY>";
    public const string SciChartLicense = "<SCICHART_LICENSE_KEY>";
    public const string DisplayKilodaltonsKey = "DisplayKilodaltons";

    /// <summary>
    /// One static notification manager is shared by every update notification this class shows.
    /// </summary>
    private static INotificationManager _notificationManager = new NotificationManager();

    public App()
    {
        // The constructor runs before OnStartup, so the license is registered before any startup
        // work begins.
        Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense(SyncFusionLicense);
    }

    /// <summary>
    /// FeatureManager.Register must run before AddFeature so each flag's initial value is read
    /// from, or created in, the user settings. The default passed to AddFeature only applies when
    /// no stored value exists yet.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        // Using app.config settings to persist Feature settings.
        FeatureManager.Register(this, Welveza.Oso.Properties.Settings.Default);
        FeatureManager.AddFeature(DisplayKilodaltonsKey, "Convert and display all masses in kDa.", true);

        // When this is false, the two flags are never added, and FeatureManager.IsEnabled reports
        // false for them because the lookup finds nothing.
        if (AreFeaturesAvailable())
        {
            FeatureManager.AddFeature("Deconvolution", "Allows use of Xtract and THRASH on spectrum.", false);
            FeatureManager.AddFeature("OnTheFly", "Adds ability to watch a folder and create spectrum on the fly.", false);
        }

        SetIsInternal();
        HandleStartupFile(e.Args);
        SetupLogger();
        SetupGlobalErrorHandlers();

        base.OnStartup(e);

        // Loads licenses for SciChart libraries
        await SciChart2DInitializer.LoadLibrariesAndLicenseAsync(SciChartLicense);
    }

    private bool AreFeaturesAvailable()
    {
        // Either of two specific account names qualifies. Any other user qualifies only when the
        // machine's DNS domain name matches.
        if (Environment.UserName == "user001" || Environment.UserName == "user002")
        {
            return true;
        }

        return IPGlobalProperties.GetIPGlobalProperties().DomainName == "internal.example";
    }

    private void SetIsInternal()
    {
        // GetIsInternal casts this resource to bool, so it has to be set here before anything
        // calls that helper.
        Current.Resources["IsInternal"] = false;
        Current.Resources["ApplicationName"] = "STORIboard";
    }

    private void HandleStartupFile(string[] args)
    {
        // Only the first argument is kept. With no arguments, the property is never created.
        if (args.Length > 0)
        {
            Properties[StartupFilenamePropertyName] = args[0];
        }
    }

    public static Color GetColor(string name)
    {
        // The resource is turned into a string and parsed, so it may hold a Color or a text form
        // such as "#FF0000" or "Red".
        return (Color)ColorConverter.ConvertFromString(Current.Resources[name].ToString());
    }

    public static bool GetIsInternal()
    {
        return (bool)Current.Resources["IsInternal"];
    }

    public static int GetMaximumPossibleCharge()
    {
        // The cast requires the resource to hold a boxed int.
        return (int)Current.Resources["MaximumPossibleCharge"];
    }

    private static void SetupLogger()
    {
        // Every level from Verbose upward is written. shared: true lets more than one process
        // append to the same log file.
        Serilog.Log.Logger = new Serilog.LoggerConfiguration().Enrich.FromLogContext()
        .WriteTo.File(UtilityService.GetLogFilePath(), Serilog.Events.LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", shared: true)
        .CreateLogger();
    }

    private void SetupGlobalErrorHandlers()
    {
        AppDomain.CurrentDomain.UnhandledException += (object sender, System.UnhandledExceptionEventArgs args) =>
        {
            // ExceptionObject is typed as object; a non-Exception value is replaced by an
            // InvalidCastException instead of being logged.
            HandleExceptionGlobal(args.ExceptionObject as Exception ?? throw new InvalidCastException(), "UnhandledException");
        };

        TaskScheduler.UnobservedTaskException += (object? sender, UnobservedTaskExceptionEventArgs args) =>
        {
            // Marking the exception observed keeps it from being escalated after it is logged.
            args.SetObserved();
            HandleExceptionGlobal(args.Exception, "UnobservedTaskException");
        };

        Current.DispatcherUnhandledException += (object sender, DispatcherUnhandledExceptionEventArgs args) =>
        {
            // Setting Handled keeps the application running after an exception on the UI thread.
            args.Handled = true;
            HandleExceptionGlobal(args.Exception, "DispatcherUnhandledException");
        };
    }

    private void HandleExceptionGlobal(Exception ex, string message)
    {
        // HandleException defaults message to null, which ends up here, so the exception's own
        // message is logged instead.
        if (message == null)
        {
            message = ex.Message;
        }

        Serilog.Log.Error(ex, message);

        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
    }

    internal static void HandleException(Exception ex, string message = null!)
    {
        // When Current is not an App, the exception is neither logged nor reported.
        if (Current is App app)
        {
            app.HandleExceptionGlobal(ex, message);
        }
    }

    internal void ShowUpdateNotification(string version)
    {
        var appName = Current.Resources["ApplicationName"] as string;
        // Without an ApplicationName resource, no notification is shown at all.
        if (appName == null)
        {
            return;
        }

        var downloadLink =
                $"https://downloads.example/{appName}.{version}.msi";

        // The toast stays in "WindowArea" for 10 seconds, and clicking it opens the installer
        // download in a browser. For an app named X and version "2.1.0", the file is X.2.1.0.msi.
        _notificationManager.Show("Update Available", $"Click to download v{version} of {appName}",
            NotificationType.Information, "WindowArea", new TimeSpan(0, 0, 10), () =>
            {
                Welveza.Windows.WindowsUtility.LaunchWebBrowser(downloadLink);
            });
    }

    public static UtilityService GetUtilityService()
    {
        return UtilityService.Service;
    }
}
