using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Piškvorky_client
{
    /// <summary>
    /// Interakční logika pro MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        char playerChar;

        string username;
        string opponentUsername;

        readonly Dispatcher dispatcher;
        TcpClient client;
        NetworkStream stream;
        GameWindow gameWindow;

        public MainWindow()
        {
            InitializeComponent();

            client = new TcpClient();

            // Probes the server for up to 4000 ms; this client is not the one used for the match.
            bool connected;
            try
            {
                connected = client.ConnectAsync(Properties.Settings.Default.ServerAddress, 22500).Wait(4000);
            }
            // A refused connection counts as not connected.
            catch (AggregateException)
            {
                connected = false;
            }

            if (!connected)
            {
                client.Dispose();

                MessageBox.Show(
                    $"Failed to connect to the server. \n" +
                    $"If you have no problems with your internet connection the error could be on our side. \n" +
                    $"Try again later or contact us on support@tictactoe.example",
                    "Error connecting to the server!", MessageBoxButton.OK, MessageBoxImage.Error);

                // Close is only queued, so it runs after the window is shown; the constructor keeps
                // running and still sets the dispatcher.
                Dispatcher.BeginInvoke(new Action(Close));
            }

            tbUsername.Focus();
            // Captured on the UI thread so the login thread can marshal UI changes back.
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Check if username is valid and start login thread.
        /// </summary>
        private void Login()
        {
            username = tbUsername.Text;

            // The name must have at least 4 characters; a shorter one shows a warning and sends
            // nothing.
            if (username.Length >= 4)
            {
                // create new  thread and start it
                Thread loginThread = new Thread(ProcessLogin);
                // Runs on its own thread because the socket reads below block until the server
                // answers.
                loginThread.Start();
            }
            else if (username.Length < 4)
            {
                textWarning.Text = "Username cannot be shorter than 4 characters.";
                textWarning.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens a new connection that lasts the whole match and replaces the probe client in the
        /// field.
        /// </summary>
        private void ProcessLogin()
        {
            try
            {
                // open persistent connection with server for the whole match
                client = new TcpClient(Properties.Settings.Default.ServerAddress, 22500);
                stream = client.GetStream();

                // send login request
                Buffer buffer = new Buffer(username);
                stream.Write(buffer.bytes, 0, buffer.bytes.Length);

                // server response
                byte[] response = new byte[2];
                // Reads only the 2-byte login reply, so the game-start message stays in the stream for
                // GetResponse. No bytes means the server closed the connection.
                if (stream.Read(response, 0, 2) == 0)
                {
                    throw new IOException("The server closed the connection.");
                }

                buffer = new Buffer(response);

                // server ask us to wait
                if (buffer.wait)
                {
                    // hide unnecessary widgets and show "waiting for opponentUsername"
                    dispatcher.Invoke(() =>
                    {
                        textNotice.Visibility = Visibility.Collapsed;
                        textUsername.Visibility = Visibility.Collapsed;
                        tbUsername.Visibility = Visibility.Collapsed;
                        textWarning.Visibility = Visibility.Collapsed;
                        btnLogin.Visibility = Visibility.Collapsed;

                        textWaiting.Visibility = Visibility.Visible;
                    });

                    // wait for opponent
                    GetResponse(stream);

                    // start game after getting info about opponent
                    dispatcher.Invoke(() =>
                    {
                        // playerChar is set by GetResponse before this runs; X moves first.
                        gameWindow = new GameWindow(username, opponentUsername, playerChar, stream, GetCenterScreenLocation(), playerChar == '╳', this);
                        gameWindow.Show();
                        Hide();
                    });
                }
                // server says username is taken
                else if (buffer.usernameTaken)
                {
                    // tell user the username is taken
                    dispatcher.Invoke(() =>
                    {
                        textWarning.Text = "Username taken.";
                        textWarning.Visibility = Visibility.Visible;
                    });
                }
            }
            // A refused or dropped connection is shown instead of ending the app.
            catch (Exception e) when (e is SocketException || e is IOException)
            {
                dispatcher.Invoke(() =>
                {
                    textWarning.Text = "Connection to the server failed.";
                    textWarning.Visibility = Visibility.Visible;
                });
            }
        }

        // wait for response with first move data
        private void GetResponse(NetworkStream stream)
        {
            // 64 bytes caps the opponent name at 62 UTF-8 bytes; unused bytes stay zero and are
            // trimmed below.
            byte[] responseBuffer = new byte[64];
            if (stream.Read(responseBuffer, 0, responseBuffer.Length) == 0)
            {
                throw new IOException("The server closed the connection.");
            }

            // waiting
            if (responseBuffer[0] == 3)
            {
                // send
                stream.Write(responseBuffer, 0, 1);

                // continue
                GetResponse(stream);

                return;
            }
            // waiting for opponent
            else if (responseBuffer[0] == 255 && responseBuffer[1] == 3)
            {
                GetResponse(stream);
                return;
            }
            // player and opponent username
            else if (responseBuffer[0] == 0)
            {
                if (responseBuffer[1] == 1)
                {
                    playerChar = '╳';
                }
                else if (responseBuffer[1] == 0)
                {
                    playerChar = '〇';
                }

                opponentUsername = System.Text.Encoding.UTF8.GetString(responseBuffer, 2, responseBuffer.Length - 2);
                opponentUsername = opponentUsername.Trim('\0');
            }
        }

        private Point GetCenterScreenLocation()
        {
            // The screen point at the centre of this window, so GameWindow can open on the same
            // spot.
            return new Point(Left + Width / 2, Top + Height / 2);
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            Login();
        }

        private void tbUsername_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Login();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // client may already be disposed if the probe failed; Close and Dispose are then
            // called again.
            client.Close();
            client.Dispose();
        }
    }
}
