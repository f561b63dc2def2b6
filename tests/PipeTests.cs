/*
 * Drives the program's named-pipe command server from the client side, as another program would.
 * Each test gets a new instance of the class, so it has a fresh database and a PipeManager on its
 * own pipe name. Every message is framed as a four-byte length followed by the payload. A request
 * is an XML-serialized CmdList holding one Cmd. A reply is UTF-8 text: either a bare value such as
 * "True", or a JSON CmdResponse whose RespData is JSON again. The tests cover the directory and
 * contact commands, how unknown and malformed requests are answered, whether a later client can
 * still connect, and a log write that cannot reach its file at once.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PhonebookServer.DataAPI;
using PhonebookServer.DataAPI.NamedPipesInterface;
using PhonebookServer.Log;
using PhonebookServer.NamedPipes.CommPipe;
using PhonebookServer.NamedPipes.InterProcessComm;
using Xunit;

namespace PhonebookServer.Tests
{
    /// <summary>
    /// Joining the Database collection keeps these tests from running alongside the other database
    /// tests, and shares the LogServerStopper fixture with them.
    /// </summary>
    [Collection("Database")]
    public class PipeTests
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each test instance listens on a
        /// pipe name no other instance uses.
        /// </summary>
        private readonly string pipeName = "phonebook-test-" + Guid.NewGuid().ToString("N");

        public PipeTests()
        {
            // Rebuilding the database before every test means that no directory or contact left by
            // an earlier test is counted here.
            TestDatabase.Create();
            // As MainWindow.CmdRun opens it.
            IChannelManager cm = new PipeManager(pipeName);
            // Every test connects only after this call, and Connect waits at most ten seconds for
            // the server end.
            cm.Initialize();
        }

        private NamedPipeClientStream Connect()
        {
            // The server name "." means the local machine.
            NamedPipeClientStream pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            // If no server instance becomes free within 10000 ms, Connect throws a
            // TimeoutException and the test fails.
            pipe.Connect(10000);
            return pipe;
        }

        private static void Send(Stream pipe, byte[] message)
        {
            // BitConverter writes the int in the machine's byte order, which Receive reads back
            // with ToInt32. For example, a 300-byte message on x86 is prefixed with 2C 01 00 00.
            pipe.Write(BitConverter.GetBytes(message.Length), 0, 4);
            pipe.Write(message, 0, message.Length);
            // Flushing pushes both the prefix and the payload out, so the server can read a whole
            // message before the test waits for a reply.
            pipe.Flush();
        }

        /// <summary>
        /// The next reply, or null when the server has closed the pipe.
        /// </summary>
        private static string Receive(Stream pipe)
        {
            byte[] length = new byte[4];
            // A read of fewer than four bytes is taken as "no reply". This includes the 0 returned
            // when the server has closed the pipe, and the malformed-request test depends on it.
            if (pipe.Read(length, 0, 4) < 4)
                return null;
            // The prefix sizes the buffer. A reply of "True" comes with prefix 4 and fills a
            // four-byte array.
            byte[] reply = new byte[BitConverter.ToInt32(length, 0)];
            // A pipe Read may return fewer bytes than asked for, so the loop keeps reading until
            // the buffer is full.
            for (int read = 0; read < reply.Length; )
                read += pipe.Read(reply, read, reply.Length - read);
            return Encoding.UTF8.GetString(reply);
        }

        /// <summary>
        /// Wraps one call in a CmdList, with the class name, method name and arguments kept as
        /// their runtime types. It then sends the list framed and returns the reply as text.
        /// </summary>
        private static string Ask(Stream pipe, string className, string method, params object[] args)
        {
            CmdList list = new CmdList();
            list.Add(new Cmd { ClassName = className, MethodName = method, Params = args.ToList() });
            using (MemoryStream ms = new MemoryStream())
            {
                // UTF8Encoding(false) writes no byte-order mark. The inner using disposes the
                // writer before ToArray, so all buffered XML has reached the MemoryStream when it
                // is sent.
                using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                    new XmlSerializer(typeof(CmdList)).Serialize(writer, list);
                Send(pipe, ms.ToArray());
            }
            return Receive(pipe);
        }

        /// <summary>
        /// RespData of a CmdResponse with status 200.
        /// </summary>
        private static JToken Data(string reply)
        {
            // Only data-carrying replies come as a CmdResponse. Its RespData is a JSON string of
            // its own, so it is parsed a second time below.
            CmdResponse response = JsonConvert.DeserializeObject<CmdResponse>(reply);
            Assert.Equal(200, response.StatusCode);
            return JToken.Parse(response.RespData);
        }

        [Fact]
        public void AnotherProgramManagesDirectoriesAndContactsThroughThePipe()
        {
            // These are the class names under which the server dispatches directory and contact
            // commands.
            const string dirs = "SylaraIPPhoneDirectoryHandler", entries = "DirectoryEntryHandler";
            using (NamedPipeClientStream pipe = Connect())
            {
                // CheckOnline answers the bare text "True" rather than a CmdResponse.
                Assert.Equal("True", Ask(pipe, "Power", "CheckOnline"));

                // Parent id 0 makes Sales a top-level directory.
                Assert.Equal("True", Ask(pipe, dirs, "AddDirectory", 0, "Sales"));
                // The second argument is the parent id. RespData holds Item1, the count, and
                // Item2, the directories. Under the root there is only Sales, so Single takes its
                // Id.
                int sales = (int)Data(Ask(pipe, dirs, "GetDirectoriesByPage", 0, 0))["Item2"].Single()["Id"];
                Assert.Equal("True", Ask(pipe, dirs, "AddDirectory", sales, "East"));
                // Adding a prompt that already exists answers "False" and adds nothing.
                Assert.Equal("False", Ask(pipe, dirs, "AddDirectory", sales, "East"));
                JToken subs = Data(Ask(pipe, dirs, "GetDirectoriesByPage", 0, sales));
                Assert.Equal(1, (int)subs["Item1"]);
                int east = (int)subs["Item2"].Single()["Id"];
                Assert.Equal("True", Ask(pipe, dirs, "AddDirectory", east, "North"));
                // The count covers every depth below the directory. Sales has East and, under
                // East, North, which gives 2. East has only North, which gives 1.
                Assert.Equal("2", Ask(pipe, dirs, "CountSubDirectories", sales));
                Assert.Equal("1", Ask(pipe, dirs, "CountSubDirectories", east));

                // All contacts travel as one string argument: a JSON array of DirectoryEntry, each
                // carrying its directory in Did.
                string json = JsonConvert.SerializeObject(new[]
                {
                    new DirectoryEntry { Did = east, Name = "Eve", Telephone = "301", Ring = 1 },
                    new DirectoryEntry { Did = east, Name = "Evan", Telephone = "302", Ring = 1 },
                });
                Assert.Equal("True", Ask(pipe, entries, "AddDirectories", json));
                // Contact pages use "count" and "list", not Item1 and Item2.
                JToken page = Data(Ask(pipe, entries, "GetDirectoriesByPage", 0, east));
                Assert.Equal(2, (int)page["count"]);
                // The ids the database gave the contacts are read back here, because the update
                // and remove commands below need them.
                DirectoryEntry eve = page["list"].ToObject<DirectoryEntry[]>().Single(c => c.Name == "Eve");
                DirectoryEntry evan = page["list"].ToObject<DirectoryEntry[]>().Single(c => c.Name == "Evan");

                eve.Telephone = "303";
                Assert.Equal("True", Ask(pipe, entries, "UpdateDirectories", JsonConvert.SerializeObject(new[] { eve })));
                // RemoveDirectories takes its ids as a string, here just one.
                Assert.Equal("True", Ask(pipe, entries, "RemoveDirectories", evan.Id.ToString()));
                page = Data(Ask(pipe, entries, "GetDirectoriesByPage", 0, east));
                Assert.Equal(1, (int)page["count"]);
                Assert.Equal("303", (string)page["list"].Single()["Telephone"]);
                // Eve sits in East, not in Sales itself, yet counting for Sales gives 1, so the
                // count takes in subdirectories.
                Assert.Equal("1", Ask(pipe, entries, "CountAllContacts", sales));

                Assert.Equal("True", Ask(pipe, dirs, "UpdateDirectory", east, "West"));
                Assert.Equal("West", (string)Data(Ask(pipe, dirs, "GetDirectoriesByPage", 0, sales))["Item2"].Single()["Prompt"]);
                // Removing Sales takes East and North with it. With nothing left under the root,
                // the same page request then answers status 500 instead of 200.
                Assert.Equal("True", Ask(pipe, dirs, "RemoveDirectories", sales.ToString()));
                Assert.Equal(500, JsonConvert.DeserializeObject<CmdResponse>(Ask(pipe, dirs, "GetDirectoriesByPage", 0, 0)).StatusCode);
            }

            // A client that connects after the first pipe is disposed is still served.
            using (NamedPipeClientStream second = Connect())
                Assert.Equal("True", Ask(second, "Power", "CheckOnline"));
        }

        [Fact]
        public void UnknownCommandsGet200AndAMalformedRequestEndsOnlyItsClient()
        {
            using (NamedPipeClientStream pipe = Connect())
            {
                // An unknown class and method are answered with the bare "200", not with an error.
                Assert.Equal("200", Ask(pipe, "Registry", "Delete"));
                // The root has no contacts of its own here, and the answer is a CmdResponse with
                // status 500. The status is read from the raw JSON.
                Assert.Equal("500", (string)JObject.Parse(Ask(pipe, "DirectoryEntryHandler", "GetDirectoriesByPage", 0, 0))["StatusCode"]);
                // The message is framed correctly, but its payload is not CmdList XML.
                Send(pipe, Encoding.UTF8.GetBytes("not a command list"));
                // Instead of replying, the server closes this client's pipe, so Receive sees the
                // stream end and returns null.
                Assert.Null(Receive(pipe));
            }

            // Only the bad client was dropped: the next connection is still answered.
            using (NamedPipeClientStream next = Connect())
                Assert.Equal("True", Ask(next, "Power", "CheckOnline"));
        }

        [Fact]
        public void ALogLineThatCannotBeWrittenAtOnceIsLeftToTheQueue()
        {
            // This is the file that a Trace for the "Locked" category writes to on today's date.
            string file = Logger.RootDir + "/" + Logger.GetCurrentDate() + "-Locked.txt";
            try
            {
                // FileShare.None keeps every other opener out while Trace runs, so the line cannot
                // be written then. The test passes as long as Trace returns without throwing.
                using (new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
                    Logger.Trace("Locked", "written later", LogType.INFO, true);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
