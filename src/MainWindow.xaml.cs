/*
 * Shows the login id joined to a code from TokenCode.Code, recomputed on a half-second timer from
 * the local clock plus an offset taken from the server's Date header. Credentials come from a
 * key=value file under the user's application data folder, or from CredentialsWindow, which saves
 * them back. Tick redraws everything and starts a fresh Sync every 1200 ticks. Copy puts the
 * current value on the clipboard and makes Tick show a confirmation.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace DealerCodeWpf;

public partial class MainWindow : Window
{
    static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    const string HealthUrl = "https://codeportal.example/health";
    const string LoginUrl = "https://codeportal.example/admin";
    /// <summary>
    /// Seconds added to local UTC time to match the server; it starts at 0 and keeps its last value
    /// when a sync fails.
    /// </summary>
    double _offset;
    bool _synced;
    int _copyTicks;
    readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
    int _resyncTicks = 1200; // re-sync ~every 10 min
    string _id = "";          // loginId
    string _secret = "";       // HMAC secret

    public MainWindow()
    {
        InitializeComponent();
        _timer.Tick += (s, e) => Tick();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        LoadCfg();
        // ShowDialog is modal, so the timer only starts once the dialog has closed.
        if (_id.Length == 0 || _secret.Length == 0) EditCredentials();
        _timer.Start();
        await Sync();
        Tick();
    }

    static string CfgPath()
    {
        string dir = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "codeportal");
        Directory.CreateDirectory(dir);
        return System.IO.Path.Combine(dir, "dealer.cfg");
    }

    private void LoadCfg()
    {
        try
        {
            if (!File.Exists(CfgPath())) return;
            foreach (string line in File.ReadAllLines(CfgPath()))
            {
                // The line is split at the first '=', so a value may itself contain '='. Lines
                // without one and unknown keys are skipped, and a repeated key keeps its last
                // value.
                int i = line.IndexOf('=');
                if (i < 0) continue;
                string k = line.Substring(0, i).Trim();
                string v = line.Substring(i + 1).Trim();
                if (k == "id") _id = v;
                else if (k == "secret") _secret = v.Replace(" ", "");
            }
        }
        catch { }
    }

    private void SaveCfg()
    {
        try { File.WriteAllText(CfgPath(), "id=" + _id + "\r\nsecret=" + _secret + "\r\n"); } catch { }
    }

    private void EditCreds_Click(object s, RoutedEventArgs e) => EditCredentials();

    private void Exit_Click(object s, RoutedEventArgs e) => Close();

    private void OpenLogin_Click(object s, RoutedEventArgs e)
    {
        try { Process.Start(new ProcessStartInfo(LoginUrl) { UseShellExecute = true }); } catch { }
    }

    private async void EditCredentials()
    {
        var w = new CredentialsWindow(_id, _secret) { Owner = this };
        if (w.ShowDialog() == true)
        {
            _id = w.LoginId;
            _secret = w.Secret;
            SaveCfg();
            await Sync();
            Tick();
        }
    }

    // Sync clock via the Date header of the server's /health endpoint.
    private async Task Sync()
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(6) };
            using var req = new HttpRequestMessage(HttpMethod.Head, HealthUrl);
            using var res = await http.SendAsync(req);
            if (res.Headers.Date.HasValue)
            {
                // With the header at 100 s and the local clock at 98.5 s, _offset becomes 1.5; the
                // Date header only carries whole seconds.
                double server = (res.Headers.Date.Value.UtcDateTime - Epoch).TotalSeconds;
                double local = (DateTime.UtcNow - Epoch).TotalSeconds;
                _offset = server - local; _synced = true;
            }
            else _synced = false;
        }
        catch { _synced = false; }
        // Resetting here also pushes back the timer-driven resync after every manual sync.
        _resyncTicks = 1200;
    }

    private double NowUnix() => (DateTime.UtcNow - Epoch).TotalSeconds + _offset;

    private void Tick()
    {
        // Direct calls to Tick also count toward the resync. The Sync task is not awaited, so the
        // display keeps updating while it runs.
        if (--_resyncTicks <= 0) { _resyncTicks = 1200; _ = Sync(); }
        if (_id.Length == 0 || _secret.Length == 0)
        {
            UserText.Text = "No user configured";
            TokenText.Text = "—";
            InfoText.Text = "Account ▸ Update user info…";
            Countdown.Value = 0; CopyBtn.IsEnabled = false;
            return;
        }
        long secs = (long)NowUnix();
        // For secs = 1000, 1000 % 30 = 10, so left = 20; left always falls between 1 and 30.
        int left = 30 - (int)(secs % 30);           // seconds until next code
        UserText.Text = _id;
        TokenText.Text = _id + ":" + TokenCode.Code(_secret, secs);
        Countdown.Value = left;                     // fills down to the next change
        CopyBtn.IsEnabled = true;
        if (_copyTicks > 0) { _copyTicks--; InfoText.Text = "Copied to clipboard ✓"; }
        else InfoText.Text = (_synced ? "server time" : "local time (sync failed)") + " · valid " + left + "s";
    }

    private string TokenValue() =>
        (_id.Length == 0 || _secret.Length == 0) ? null : _id + ":" + TokenCode.Code(_secret, (long)NowUnix());

    private void Copy_Click(object s, RoutedEventArgs e)
    {
        string t = TokenValue();
        if (t == null) return;
        // The immediate Tick plus the next four timer ticks show the confirmation, about two
        // seconds in all, before the status line returns; clipboard failures are ignored.
        try { Clipboard.SetText(t); _copyTicks = 5; Tick(); } catch { }
    }
}
