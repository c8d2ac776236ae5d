// Stands in for a MongoDB server: speaks just enough of the MongoDB wire protocol for what
// MongoDB.Driver 2.30 sends for MongoClient, GetDatabase, GetCollection and InsertOne: the isMaster
// handshake (legacy OP_QUERY) on each connection, the monitor's hello heartbeats and insert with its
// "documents" sequence (OP_MSG); any other command gets CommandNotFound. Inserted documents are kept
// in memory per database and collection, and each is printed to stdout as one line:
// "<database>.<collection> <json>".
// Usage: mono MongoServer.exe <port>   (listens on 127.0.0.1 only)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

namespace MongoServer
{
    class Program
    {
        const int OP_REPLY = 1, OP_QUERY = 2004, OP_MSG = 2013;
        static readonly Dictionary<string, List<BsonDocument>> Store = new Dictionary<string, List<BsonDocument>>();
        static readonly JsonWriterSettings Json = new JsonWriterSettings { OutputMode = JsonOutputMode.RelaxedExtendedJson };
        static int _requestId;

        static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    var reader = new BinaryReader(stream);
                    while (true)
                    {
                        int length = reader.ReadInt32();
                        int requestId = reader.ReadInt32();
                        reader.ReadInt32(); // responseTo
                        int opCode = reader.ReadInt32();
                        var body = new BinaryReader(new MemoryStream(reader.ReadBytes(length - 16)));
                        if (opCode == OP_QUERY)
                        {
                            body.ReadInt32(); // flags
                            string collection = ReadCString(body);
                            body.ReadInt32(); // numberToSkip
                            body.ReadInt32(); // numberToReturn
                            BsonDocument reply = Command(collection.Split('.')[0], ReadDocument(body), null);
                            byte[] doc = reply.ToBson();
                            Send(stream, requestId, OP_REPLY, w => { w.Write(0); w.Write(0L); w.Write(0); w.Write(1); w.Write(doc); });
                        }
                        else if (opCode == OP_MSG)
                        {
                            uint flags = body.ReadUInt32();
                            long end = body.BaseStream.Length - ((flags & 1) != 0 ? 4 : 0);
                            BsonDocument command = null;
                            var sequence = new List<BsonDocument>();
                            while (body.BaseStream.Position < end)
                            {
                                if (body.ReadByte() == 0)
                                    command = ReadDocument(body);
                                else
                                {
                                    long sectionEnd = body.BaseStream.Position + body.ReadInt32();
                                    ReadCString(body); // identifier ("documents" for insert)
                                    while (body.BaseStream.Position < sectionEnd)
                                        sequence.Add(ReadDocument(body));
                                }
                            }
                            BsonDocument reply = Command(command["$db"].AsString, command, sequence);
                            if ((flags & 2) != 0) continue; // moreToCome: no reply wanted
                            byte[] doc = reply.ToBson();
                            Send(stream, requestId, OP_MSG, w => { w.Write(0); w.Write((byte)0); w.Write(doc); });
                        }
                        else
                            return;
                    }
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
        }

        static BsonDocument Command(string database, BsonDocument command, List<BsonDocument> sequence)
        {
            string name = command.GetElement(0).Name;
            switch (name.ToLowerInvariant())
            {
                case "ismaster":
                case "hello":
                    // connectionId is always 1 here, while a MongoDB server gives each connection
                    // its own number.
                    return new BsonDocument
                    {
                        { name == "hello" ? "isWritablePrimary" : "ismaster", true },
                        { "helloOk", true },
                        { "maxBsonObjectSize", 16 * 1024 * 1024 },
                        { "maxMessageSizeBytes", 48000000 },
                        { "maxWriteBatchSize", 100000 },
                        { "localTime", DateTime.UtcNow },
                        { "logicalSessionTimeoutMinutes", 30 },
                        { "connectionId", 1 },
                        { "minWireVersion", 0 },
                        { "maxWireVersion", 17 },
                        { "ok", 1.0 }
                    };
                // Nothing enforces a unique _id here: a duplicate is stored again and a missing
                // _id is not added, whereas a MongoDB server rejects the duplicate (error 11000)
                // and adds the _id.
                case "insert":
                    string key = database + "." + command[0].AsString;
                    lock (Store)
                    {
                        if (!Store.ContainsKey(key)) Store[key] = new List<BsonDocument>();
                        // Only the OP_MSG document sequence is stored, and a documents array
                        // inside the command itself is ignored, while a MongoDB server accepts
                        // either form.
                        foreach (BsonDocument d in sequence)
                        {
                            Store[key].Add(d);
                            Console.WriteLine(key + " " + d.ToJson(Json));
                        }
                        Console.Out.Flush();
                    }
                    return new BsonDocument { { "n", sequence.Count }, { "ok", 1.0 } };
                default:
                    return new BsonDocument { { "ok", 0.0 }, { "errmsg", "no such command: '" + name + "'" }, { "code", 59 }, { "codeName", "CommandNotFound" } };
            }
        }

        static void Send(Stream stream, int responseTo, int opCode, Action<BinaryWriter> body)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0); w.Write(Interlocked.Increment(ref _requestId)); w.Write(responseTo); w.Write(opCode);
            body(w);
            w.Flush();
            ms.Position = 0;
            w.Write((int)ms.Length);
            w.Flush();
            byte[] bytes = ms.ToArray();
            stream.Write(bytes, 0, bytes.Length);
        }

        static string ReadCString(BinaryReader r)
        {
            var bytes = new List<byte>();
            byte b;
            while ((b = r.ReadByte()) != 0) bytes.Add(b);
            return System.Text.Encoding.UTF8.GetString(bytes.ToArray());
        }

        static BsonDocument ReadDocument(BinaryReader r)
        {
            int size = r.ReadInt32();
            r.BaseStream.Position -= 4;
            return BsonSerializer.Deserialize<BsonDocument>(r.ReadBytes(size));
        }
    }
}
