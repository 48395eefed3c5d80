/*
 * Encodes and decodes the byte messages exchanged with the game server; the first byte picks the
 * kind: 255 login replies, 0 game start, 1 a placed mark, 2 game end. The byte-array constructor
 * reads an incoming message into the public fields. Each other constructor only fills bytes with
 * an outgoing message. An unknown first byte leaves every field at its default.
 */
using System.Linq;
using System.Text;

namespace Piškvorky_client
{
    public class Buffer
    {
        public byte[] bytes;

        public readonly bool loginRequest;
        public readonly char player;
        public string username;
        public string opponentUsername;
        public bool wait;
        public bool usernameTaken;

        public readonly byte placedPosX;
        public readonly byte placedPosY;

        public readonly bool gameEnded;

        /// <summary>
        /// The array must hold every byte its kind reads: two for kinds 255 and 0, four for a
        /// placement, three for game end. A shorter array throws.
        /// </summary>
        public Buffer(byte[] bytes)
        {
            this.bytes = bytes;

            // login request
            if (bytes[0] == 255)
            {
                // server asking for login
                if (bytes[1] == 0)
                {
                    loginRequest = true;

                    username = Encoding.UTF8.GetString(bytes, 2, bytes.Length - 2);
                }
                // waiting for opponent
                else if (bytes[1] == 1)
                {
                    wait = true;
                }
                // username taken
                else if (bytes[1] == 2)
                {
                    usernameTaken = true;
                }
            }
            // first move
            else if (bytes[0] == 0)
            {
                // Any player byte other than 1 yields 'O'.
                player = bytes[1] == 1 ? 'X' : 'O';

                opponentUsername = Encoding.UTF8.GetString(bytes, 2, bytes.Length - 2);
                // Strips zero bytes left after the name, as when a larger receive buffer was only
                // partly filled.
                opponentUsername = opponentUsername.Trim('\0');
            }
            // place
            else if (bytes[0] == 1)
            {
                gameEnded = false;

                player = bytes[1] == 1 ? 'X' : 'O';

                placedPosX = bytes[2];
                placedPosY = bytes[3];
            }
            // game ended
            else if (bytes[0] == 2)
            {
                gameEnded = true;

                // Byte 1, the match state, is not kept here; only byte 2 selects the player.
                player = bytes[2] == 1 ? 'X' : 'O';
            }
        }

        // login
        public Buffer(string username)
        {
            bytes = new byte[] { 255, 0 };
            // For "abcd" this yields 255, 0, 97, 98, 99, 100.
            bytes = bytes.Concat(Encoding.UTF8.GetBytes(username)).ToArray();
        }

        // first move / game start
        public Buffer(string opponentUsername, bool isPlayerX)
        {
            bytes = new byte[2];

            bytes[0] = 0;
            // ToByte maps true to 1 and false to 0, the values the decoder tests for.
            bytes[1] = System.Convert.ToByte(isPlayerX);

            bytes = bytes.Concat(Encoding.UTF8.GetBytes(opponentUsername)).ToArray();
        }

        // place
        public Buffer(bool isPlayerX, byte placedPosX, byte placedPosY)
        {
            bytes = new byte[4];

            // message ID
            bytes[0] = 1;

            // player and position
            bytes[1] = System.Convert.ToByte(isPlayerX);
            bytes[2] = placedPosX;
            bytes[3] = placedPosY;
        }

        // game end
        public Buffer(byte matchState, bool isPlayerX)
        {
            bytes = new byte[3];

            // message ID
            bytes[0] = 2;

            // matchstate, 1-won, 2-draw, 3-opponent left
            bytes[1] = matchState;

            // which player (if won)
            bytes[2] = System.Convert.ToByte(isPlayerX);
        }
    }
}
