/*
 * A window that fetches a product list over HTTP when it loads and hands the bytes to the
 * SolraRioPlus, ending the dialog with the outcome. The Cancel button cancels the same token that
 * the request uses.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Windows;

namespace torsaTix.SolraRio.Win
{
    /// <summary>
    /// Downloads a SolraRio product list from the given address (with the signed-in credentials) into the
    /// SolraRioPlus; closes with true once the list is read, false on failure or cancel.
    /// </summary>
    public partial class SolraRioProgressWindows : Window
    {
        readonly string _url;
        readonly SolraRioPlus _plus;
        readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public SolraRioProgressWindows(string url, SolraRioPlus plus)
        {
            _url = url;
            _plus = plus;
            InitializeComponent();
            StatusText.Text = url;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // A Basic header is built from the sign-in window's static name and password,
                    // and is sent only when a password is set.
                    if (!string.IsNullOrEmpty(SolraRioSigninWindow.Password))
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                            Convert.ToBase64String(Encoding.UTF8.GetBytes(SolraRioSigninWindow.UserName + ":" + SolraRioSigninWindow.Password)));
                    var data = await client.GetByteArrayAsync(_url, _cts.Token);
                    // The whole body is buffered before parsing, and an error thrown by
                    // ReadProductListStream lands in the general catch.
                    _plus.ReadProductListStream(new MemoryStream(data));
                }
                // Checked before setting DialogResult, so a window already closed during the
                // download is left as it is.
                if (IsVisible) DialogResult = true;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                if (!IsVisible) return;
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                DialogResult = false;
            }
        }

        /// <summary>
        /// Cancelling makes the pending GetByteArrayAsync throw OperationCanceledException, which
        /// the load handler catches without showing a message.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e) => _cts.Cancel();
    }
}
