// Заглушка игрового сервера SmartFox: пользователи в памяти, сообщение - одна строка JSON {"cmd", "params"},
// одна строка лога на запрос. Запуск: FoxServer ПОРТ (слушает только 127.0.0.1).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

public class User
{
    public string login;
    public string pass;
    public string name;
    public byte[] photo;
    public bool guest;
    public Dictionary<string, string> prefs = new Dictionary<string, string>();
    public int score;
}

public class Server
{
    public Dictionary<string, User> users = new Dictionary<string, User>();
    public List<string> log = new List<string>();
    public int port;
    public string champ = "Кубок недели";
    public string ligas = "Бронза,Серебро,Золото";
    TcpListener listener;
    int guests;

    public static void Main(string[] args)
    {
        Server server = new Server(int.Parse(args[0]));
        Console.WriteLine("FoxServer on 127.0.0.1:" + server.port);
        Thread.Sleep(Timeout.Infinite);
    }

    public Server(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client.GetStream())) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    void Serve(NetworkStream stream)
    {
        StreamReader reader = new StreamReader(stream);
        StreamWriter writer = new StreamWriter(stream) { AutoFlush = true };
        User user = null;
        try
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                JsonNode message = JsonNode.Parse(line);
                lock (this)
                {
                    user = Answer((string)message["cmd"], message["params"], user, (cmd, data) => writer.WriteLine(new JsonObject { ["cmd"] = cmd, ["params"] = data }.ToJsonString()));
                }
            }
        }
        catch (IOException)
        {
        }
    }

    // отвечает на запрос и возвращает пользователя соединения
    User Answer(string cmd, JsonNode p, User user, Action<string, JsonObject> send)
    {
        switch (cmd)
        {
            case "reg":
                string login = (string)p["login"];
                if (users.ContainsKey(login))
                {
                    send("login", new JsonObject { ["islogin"] = false, ["error"] = "1" });
                    break;
                }
                user = new User { login = login, pass = (string)p["pass"], name = (string)p["name"], photo = Convert.FromBase64String((string)p["photo"]), guest = login == string.Empty };
                if (user.guest) user.login = "guest" + ++guests;//гостю сервер дает свой логин
                users[user.login] = user;
                send("login", new JsonObject { ["islogin"] = true, ["new"] = true, ["login"] = user.login, ["pass"] = user.pass });
                break;
            case "login":
                users.TryGetValue((string)p["login"], out User found);
                if (found == null) send("login", new JsonObject { ["islogin"] = false, ["error"] = "3" });
                else if (found.pass != (string)p["pass"]) send("login", new JsonObject { ["islogin"] = false, ["error"] = found.guest ? "2" : "1" });
                else
                {
                    user = found;
                    send("login", new JsonObject { ["islogin"] = true, ["new"] = false, ["login"] = user.login });
                }
                break;
            case "logout":
                user = null;
                break;
            case "me":
                send("me", new JsonObject { ["login"] = user.login, ["name"] = user.name });
                send("datasave", new JsonObject { ["score"] = user.score });
                break;
            case "setpref":
                user.prefs[(string)p["key"]] = (string)p["value"];
                send("setpref", new JsonObject { ["key"] = (string)p["key"] });
                break;
            case "getpref":
                JsonObject pairs = new JsonObject();
                foreach (KeyValuePair<string, string> pref in user.prefs)
                {
                    pairs[pref.Key] = pref.Value;
                }
                send("getpref", pairs);
                break;
            case "scorechamp":
                send("scorechamp", new JsonObject { ["type"] = (int)p["type"], ["score"] = user.score });
                break;
            case "currentchamp":
                send("currentchamp", new JsonObject { ["name"] = champ });
                break;
            case "ligas":
                send("ligas", new JsonObject { ["ligas"] = ligas });
                break;
        }
        string entry = cmd + " " + (user == null ? "-" : user.login);
        log.Add(entry);
        Console.WriteLine(entry);
        return user;
    }
}
