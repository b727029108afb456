// Заглушка клиента SmartFox (Sfs2X): сообщение - одна строка JSON {"cmd", "params"} по TCP;
// события копятся в очереди и отдаются слушателям только в ProcessEvents.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using Sfs2X.Entities.Data;

namespace Sfs2X
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public string type;
        public Dictionary<string, object> Params = new Dictionary<string, object>();
    }

    public static class SFSEvent
    {
        public const string CONNECTION = "connection";
        public const string EXTENSION_RESPONSE = "extensionResponse";
    }

    public class ExtensionRequest
    {
        public string cmd;
        public SFSObject data;

        public ExtensionRequest(string cmd, SFSObject data)
        {
            this.cmd = cmd;
            this.data = data;
        }
    }

    public class SmartFox
    {
        Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
        ConcurrentQueue<BaseEvent> events = new ConcurrentQueue<BaseEvent>();
        StreamWriter writer;

        public void AddEventListener(string type, EventListenerDelegate listener)
        {
            // Replaces any listener already registered for the type, so only the last one runs;
            // the Sfs2X client keeps every added listener and calls each.
            listeners[type] = listener;
        }

        public void Connect(string host, int port)
        {
            BaseEvent evt = new BaseEvent { type = SFSEvent.CONNECTION };
            try
            {
                // Connects synchronously inside the call, while the Sfs2X client connects in the
                // background; both report through the CONNECTION event.
                NetworkStream stream = new TcpClient(host, port).GetStream();
                writer = new StreamWriter(stream) { AutoFlush = true };
                new Thread(() => Read(new StreamReader(stream))) { IsBackground = true }.Start();
                evt.Params["success"] = true;
            }
            catch (SocketException)
            {
                evt.Params["success"] = false;
            }
            events.Enqueue(evt);
        }

        void Read(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JsonNode message = JsonNode.Parse(line);
                    BaseEvent evt = new BaseEvent { type = SFSEvent.EXTENSION_RESPONSE };
                    evt.Params["cmd"] = (string)message["cmd"];
                    evt.Params["params"] = new SFSObject { data = message["params"].AsObject() };
                    events.Enqueue(evt);
                }
            }
            catch (IOException)
            {
            }
        }

        public void Send(ExtensionRequest request)
        {
            writer.WriteLine("{\"cmd\":\"" + request.cmd + "\",\"params\":" + request.data.ToJson() + "}");
        }

        // только то, что пришло до вызова: ответы на отправленное сейчас ждут следующего кадра
        public void ProcessEvents()
        {
            for (int n = events.Count; n > 0 && events.TryDequeue(out BaseEvent evt); n--)
            {
                if (listeners.TryGetValue(evt.type, out EventListenerDelegate listener)) listener(evt);
            }
        }
    }
}

namespace Sfs2X.Entities.Data
{
    public class SFSObject
    {
        public JsonObject data = new JsonObject();

        public static SFSObject NewInstance()
        {
            return new SFSObject();
        }

        public string ToJson()
        {
            return data.ToJsonString();
        }

        public string[] GetKeys()
        {
            return data.Select(p => p.Key).ToArray();
        }

        public void PutInt(string key, int value) { data[key] = value; }
        public void PutUtfString(string key, string value) { data[key] = value; }
        public void PutByteArray(string key, byte[] value) { data[key] = Convert.ToBase64String(value); }

        public bool GetBool(string key) { return Get<bool>(key); }
        public string GetUtfString(string key) { return Get<string>(key); }

        T Get<T>(string key)
        {
            return data[key] is JsonNode value ? value.GetValue<T>() : default;
        }
    }
}
