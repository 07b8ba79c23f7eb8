/*
 * Modal dialog for editing a login id and secret. The caller passes the current values in, and
 * reads LoginId and Secret back only after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Input;

namespace DealerCodeWpf;

public partial class CredentialsWindow : Window
{
    public string LoginId { get; private set; } = "";
    public string Secret { get; private set; } = "";

    public CredentialsWindow(string id, string secret)
    {
        InitializeComponent();
        IdBox.Text = id ?? "";
        SecretBox.Password = secret ?? "";
        // Focus starts on the id box when it is empty, and otherwise on the secret box.
        Loaded += (_, _) => { if (IdBox.Text.Length == 0) IdBox.Focus(); else SecretBox.Focus(); };
    }

    private void Header_Drag(object s, MouseButtonEventArgs e)
    {
        if (e.ButtonState == MouseButtonState.Pressed) DragMove();
    }

    private void Close_Click(object s, RoutedEventArgs e) => DialogResult = false;
    private void Cancel_Click(object s, RoutedEventArgs e) => DialogResult = false;

    private void Ok_Click(object s, RoutedEventArgs e)
    {
        string id = (IdBox.Text ?? "").Trim();
        // Every space is removed from the secret, so "ab cd" becomes "abcd"; the id is only
        // trimmed.
        string secret = (SecretBox.Password ?? "").Trim().Replace(" ", "");
        if (id.Length == 0 || secret.Length == 0)
        {
            StatusText.Text = "Enter both a login id and a secret.";
            return;
        }
        LoginId = id;
        Secret = secret;
        DialogResult = true;
    }
}
