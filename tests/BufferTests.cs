/*
 * Round-trips each wire message through Buffer: a value constructor builds the bytes a sender
 * writes, and the byte-array constructor parses them into the fields the client reads.
 */
using Xunit;

namespace Piškvorky_client.Tests
{
    // One test a message of the wire protocol: made as the sender makes it, read as the client reads it.
    public class BufferTests
    {
        [Fact]
        public void LoginRequestCarriesUtf8Name()
        {
            // The name holds a non-ASCII letter, so reading it back checks a multi-byte encoding.
            var sent = new Buffer("Žofie");

            var read = new Buffer(sent.bytes);

            // Byte 255 then 0 tags a login request.
            Assert.Equal(new byte[] { 255, 0 }, sent.bytes[..2]);
            Assert.True(read.loginRequest);
            Assert.Equal("Žofie", read.username);
        }

        [Theory]
        [InlineData(1, true, false)]
        [InlineData(2, false, true)]
        public void LoginReplySaysWaitOrTaken(byte reply, bool wait, bool taken)
        {
            // Each case checks both flags, so exactly one is set per reply.
            var read = new Buffer(new byte[] { 255, reply });

            Assert.Equal(wait, read.wait);
            Assert.Equal(taken, read.usernameTaken);
        }

        [Theory]
        [InlineData(true, 'X')]
        [InlineData(false, 'O')]
        public void GameStartPaddedTo64GivesSideAndOpponent(bool isPlayerX, char player)
        {
            var sent = new Buffer("Žofie", isPlayerX);
            // The zero padding to 64 bytes means parsing must end the name at its own length.
            var received = new byte[64];
            sent.bytes.CopyTo(received, 0);

            var read = new Buffer(received);

            Assert.Equal(player, read.player);
            Assert.Equal("Žofie", read.opponentUsername);
        }

        [Fact]
        public void PlaceGivesPlayerAndPosition()
        {
            // False here gives O, at x 2 and y 0.
            var read = new Buffer(new Buffer(false, 2, 0).bytes);

            Assert.False(read.gameEnded);
            Assert.Equal('O', read.player);
            Assert.Equal(2, read.placedPosX);
            Assert.Equal(0, read.placedPosY);
        }

        [Fact]
        public void GameEndGivesStateAndWinner()
        {
            var sent = new Buffer(1, true);

            var read = new Buffer(sent.bytes);

            // Three bytes: tag 2, match state 1, then 1 for the X side.
            Assert.Equal(new byte[] { 2, 1, 1 }, sent.bytes);
            Assert.True(read.gameEnded);
            Assert.Equal('X', read.player);
        }
    }
}
