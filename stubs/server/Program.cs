// Stand-in for the game server, which is not part of this project: a plain replacement, read from
// the client's code, that logs players in, pairs them, passes their moves on and ends their games.
// Start it with `dotnet run --project stubs/server`; it listens on 127.0.0.1:22500.
using System.Net;
using System.Net.Sockets;
using Buffer = Piškvorky_client.Buffer;

var names = new HashSet<string>();
Player? waiting = null;

var listener = new TcpListener(IPAddress.Loopback, 22500);
listener.Start();
Console.WriteLine("Stand-in game server listening on 127.0.0.1:22500");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)).Start();
}

// Each connection on its own thread: login, then the player's moves until it disconnects.
void Serve(TcpClient client)
{
    using var _ = client;
    var stream = client.GetStream();
    var bytes = new byte[64];
    int read;
    try { read = stream.Read(bytes, 0, bytes.Length); }
    catch (IOException) { return; }
    // The client's probe sends nothing and sits here until it closes.
    if (read < 2) return;
    var login = new Buffer(bytes[..read]);
    if (!login.loginRequest) return;

    var me = new Player(login.username, stream);
    lock (names)
    {
        if (!names.Add(me.Name))
        {
            me.Send([255, 2]);
            Console.WriteLine($"login \"{me.Name}\": name taken");
            return;
        }
        me.Send([255, 1]);
        Console.WriteLine($"login \"{me.Name}\": waiting");
        if (waiting == null)
        {
            waiting = me;
        }
        else
        {
            new Game(waiting, me);
            waiting = null;
        }
    }

    var move = new byte[4];
    try
    {
        while (true)
        {
            stream.ReadExactly(move);
            me.Game?.Place(me, move);
        }
    }
    catch (Exception e) when (e is IOException or EndOfStreamException) { }

    lock (names)
    {
        names.Remove(me.Name);
        if (waiting == me) waiting = null;
    }
    me.Game?.Leave(me);
    Console.WriteLine($"\"{me.Name}\" disconnected");
}

class Player(string name, NetworkStream stream)
{
    public string Name { get; } = name;
    public Game? Game { get; set; }

    public void Send(byte[] bytes)
    {
        try { stream.Write(bytes); }
        catch (IOException) { }
    }
}

class Game
{
    readonly Player x, o;
    // 0 empty, 1 X, 2 O; indexed [x, y] as the place message gives them.
    readonly byte[,] board = new byte[3, 3];
    int marks;
    bool ended;

    // The player who came first is X and moves first.
    public Game(Player x, Player o)
    {
        this.x = x;
        this.o = o;
        x.Game = o.Game = this;
        x.Send(new Buffer(o.Name, true).bytes);
        o.Send(new Buffer(x.Name, false).bytes);
        Console.WriteLine($"game start: X \"{x.Name}\", O \"{o.Name}\"");
    }

    public void Place(Player from, byte[] move)
    {
        lock (this)
        {
            if (ended) return;
            bool isX = from == x;
            board[move[2], move[3]] = (byte)(isX ? 1 : 2);
            marks++;
            (isX ? o : x).Send(move);
            Console.WriteLine($"move: \"{from.Name}\" ({(isX ? 'X' : 'O')}) at {move[2]},{move[3]}");

            if (Won((byte)(isX ? 1 : 2))) End(1, isX, $"won by {(isX ? 'X' : 'O')}");
            else if (marks == 9) End(2, isX, "draw");
        }
    }

    public void Leave(Player from)
    {
        lock (this)
        {
            if (!ended) End(3, from == x, $"\"{from.Name}\" left");
        }
    }

    void End(byte matchState, bool isPlayerX, string how)
    {
        ended = true;
        var bytes = new Buffer(matchState, isPlayerX).bytes;
        x.Send(bytes);
        o.Send(bytes);
        Console.WriteLine($"game end: {how}");
    }

    bool Won(byte mark)
    {
        for (int i = 0; i < 3; i++)
        {
            if (board[i, 0] == mark && board[i, 1] == mark && board[i, 2] == mark) return true;
            if (board[0, i] == mark && board[1, i] == mark && board[2, i] == mark) return true;
        }
        return board[1, 1] == mark
            && (board[0, 0] == mark && board[2, 2] == mark || board[2, 0] == mark && board[0, 2] == mark);
    }
}
