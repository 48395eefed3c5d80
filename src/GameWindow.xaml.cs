using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Piškvorky_client
{
    /// <summary>
    /// Interakční logika pro GameWindow.xaml
    /// </summary>
    public partial class GameWindow : Window
    {
        readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        NetworkStream stream;
        char playerChar;
        bool myTurn;
        Buffer buffer;
        System.Timers.Timer timer;
        MainWindow mainWindow;

        /// <summary>
        /// Indexed [x, y]: x is the column, y the row, the same order as the bytes sent and
        /// received.
        /// </summary>
        TextBlock[,] textBlocks = new TextBlock[3, 3];

        readonly string username;
        readonly string opponentUsername;

        bool gameEnded = false;

        public GameWindow(string username, string opponentUsername, char playerChar, NetworkStream stream, Point startupLocation, bool firstMove, MainWindow mainWindow)
        {
            InitializeComponent();

            this.stream = stream;
            this.username = username;
            this.opponentUsername = opponentUsername;
            this.mainWindow = mainWindow;

            // spawn centered on the same location as main window
            Left = startupLocation.X - Width / 2;
            // Turns the centre point into a top-left corner using this window's own size.
            Top = startupLocation.Y - Height / 2;

            // store user info
            this.playerChar = playerChar;

            // display user info
            tbUsername.Text = username;
            tbOpponentUsername.Text = opponentUsername;

            // setup some stuff
            myTurn = firstMove;

            // store TextBlocks in an array for easier access
            textBlocks[0, 0] = tbTopLeft;
            textBlocks[1, 0] = tbTopMid;
            textBlocks[2, 0] = tbTopRight;

            textBlocks[0, 1] = tbMidLeft;
            textBlocks[1, 1] = tbMidMid;
            textBlocks[2, 1] = tbMidRight;

            textBlocks[0, 2] = tbBottomLeft;
            textBlocks[1, 2] = tbBottomMid;
            textBlocks[2, 2] = tbBottomRight;

            // timer is for constantly listening from server
            timer = new System.Timers.Timer(200);
            // One tick at a time: each tick starts the next once its read is handled, so no two
            // reads share the stream.
            timer.AutoReset = false;
            timer.Elapsed += CheckForOpponentTurn;
            timer.Start();
        }

        // listens for the opponent's move or the end of the game
        private void CheckForOpponentTurn(object sender, System.Timers.ElapsedEventArgs e)
        {
            byte[] bytes = new byte[4];

            try
            {
                // Read errors are swallowed; bytes then stay zero, and an ID of 0 matches no
                // branch.
                stream.Read(bytes, 0, 4);
            }
            catch { }

            // place
            if (bytes[0] == 1)
            {
                dispatcher.Invoke(() =>
                {
                    // bytes[2] is x and bytes[3] is y, matching the sender's layout; the mark
                    // symbol comes from bytes[1].
                    textBlocks[bytes[2], bytes[3]].Text = (bytes[1] == 1 ? "╳" : "〇");

                    // I can play!
                    myTurn = true;
                });
            }
            // game ended
            else if (bytes[0] == 2)
            {
                gameEnded = true;

                // For end states it does not recognise, the message stays empty.
                string message = "";

                // game ended with someone winning
                if (bytes[1] == 1)
                {
                    message = "Game was won by ";

                    if (bytes[2] == 1)
                    {
                        if (playerChar == '╳')
                        {
                            message += "you. (player X)";
                        }
                        else if (playerChar == '〇')
                        {
                            message += $"\"{opponentUsername}\". (player X)";
                        }
                    }
                    else if (bytes[2] == 0)
                    {
                        if (playerChar == '〇')
                        {
                            message += "you. (player O)";
                        }
                        else if (playerChar == '╳')
                        {
                            message += $"\"{opponentUsername}\". (player O)";
                        }
                    }
                }
                // game ended in a draw
                else if (bytes[1] == 2)
                {
                    message = "Game ended with a draw.";
                }
                // opponent left the game
                else if (bytes[1] == 3)
                {
                    message = $"Player \"{opponentUsername}\" left.";
                }

                // Stops polling before the dialog so no further reads hit the stream.
                timer.Close();
                timer.Dispose();

                dispatcher.Invoke(() =>
                {
                    MessageBox.Show(message, "Game ended!", MessageBoxButton.OK, MessageBoxImage.Warning);

                    // Closes the hidden login window and opens a fresh one, which connects again.
                    mainWindow.Close();

                    var window = new MainWindow();
                    window.Show();

                    // Closes only this window: the kill in Window_Closed would end the fresh one too.
                    Closed -= Window_Closed;
                    Close();
                });
            }

            if (!gameEnded)
            {
                timer.Start();
            }
        }

        private void sqMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (myTurn && e.LeftButton == MouseButtonState.Pressed && gameEnded == false)
            {
                // e.Source is the Border, because the inner TextBlock has hit testing turned off.
                TextBlock sqTextBlock = (TextBlock)((Border)e.Source).Child;

                // Only empty squares can be taken; clicking a filled one keeps the turn.
                if (sqTextBlock.Text == "")
                {
                    // display the placement
                    sqTextBlock.Text = playerChar.ToString();

                    // send data to server
                    for (int x = 0; x <= textBlocks.GetUpperBound(0); x++)
                    {
                        for (int y = 0; y <= textBlocks.GetUpperBound(1); y++)
                        {
                            if (textBlocks[x, y] == sqTextBlock)
                            {
                                buffer = new Buffer(playerChar == '╳', (byte)x, (byte)y);

                                // Sends exactly 4 bytes, one for each cell found; only the clicked
                                // cell matches.
                                stream.Write(buffer.bytes, 0, 4);
                            }
                        }
                    }

                    // this also means it's not my turn anymore and have to wait for the opponent to move
                    myTurn = false;
                }
            }
            // dear user. it's not your turn. one more error showing that it's not your turn that's enough. if you'd keep clicking you would probably choke yourself to a death.
            else
            {
                // Also shown after the game has ended, not only when waiting for a turn.
                MessageBox.Show("Wait for opponent. It is not your turn.", "Not your turn!", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void WindowResized(object sender, SizeChangedEventArgs e)
        {
            // Keeps the board square. The 500 and 100 margins leave room for the name columns and
            // the rows around it. At 800×400 both give 300. When the two are equal, the size stays
            // as it was.
            if (e.NewSize.Width - 500 > e.NewSize.Height - 100)
            {
                boardRow.Height = boardColumn.Width = new GridLength(e.NewSize.Height - 100);
            }
            else if (e.NewSize.Width - 500 < e.NewSize.Height - 100)
            {
                boardColumn.Width = boardRow.Height = new GridLength(e.NewSize.Width - 500);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the stream makes a pending Read in a timer tick fail, which the catch
            // absorbs.
            stream.Close();

            // Ends this process, so the app quits with the game window; other copies keep running.
            Process.GetCurrentProcess().Kill();
        }
    }
}
