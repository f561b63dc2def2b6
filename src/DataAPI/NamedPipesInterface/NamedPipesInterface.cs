/*
 * Turns an XML text message into a list of commands and runs each one by reflection. CmdList.Read
 * deserializes the UTF-8 bytes of the string into Cmd objects with one shared serializer.
 * CmdRelayer.CmdReceive walks the commands in order and creates an instance for one of three fixed
 * class names. It looks up the public method named by the command, invokes it with the command's
 * Params, and returns the ToString of the first non-null result. When no command yields a value,
 * it returns "200".
 */
using PhonebookServer.Handler;
using PhonebookServer.Log;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace PhonebookServer.DataAPI.NamedPipesInterface
{
    [Serializable]
    public class Cmd
    {
        public string ClassName { get; set; }

        public string MethodName { get; set; }

        /// <summary>
        /// Handed to the invoked method either spread over its arguments or passed whole as one
        /// argument, depending on the method's signature in CmdReceive.
        /// </summary>
        public List<Object> Params { get; set; }

        public Cmd()
        {

        }
    }

    [Serializable]
    public class CmdList : BindingList<Cmd>
    {
        /// <summary>
        /// Built once for the type and reused by every Read call.
        /// </summary>
        private static XmlSerializer serializer = new XmlSerializer(typeof(CmdList));

        public static CmdList Read(string stream)
        {
            CmdList cmdList = null;

            // A null message yields null, which CmdReceive treats as no commands and answers with
            // "200".
            if (stream != null)
            {
                using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(stream)))
                {
                    cmdList = (CmdList)serializer.Deserialize(ms);
                }
            }

            return cmdList;
        }
    }

    [Serializable]
    public class CmdResponse
    {
        public int StatusCode { get; set; }

        public string RespData { get; set; }

        public CmdResponse()
        {

        }
    }

    /// <summary>
    /// 命令传递类
    /// 接收命令并返回数据
    /// </summary>
    public class CmdRelayer
    {
        /// <summary>
        /// 收到命令
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string CmdReceive(string message)
        {
            Logger.Trace("CmdLog", "CmdReceive message=" + message, LogType.DEBUG);
            CmdList cmdList = CmdList.Read(message);
            if (cmdList != null)
            {
                foreach (Cmd cmd in cmdList)
                {
                    // A command without a class or method name is skipped rather than treated as
                    // an error.
                    if (cmd.ClassName == null || cmd.MethodName == null)
                    {
                        continue;
                    }

                    Object obj = null;

                    Logger.Trace("CmdLog", "CmdReceive class name=" + cmd.ClassName + ", method=" + cmd.MethodName, LogType.DEBUG);
                    // Only these three names produce an instance; any other name leaves obj null,
                    // so the command is skipped.
                    switch (cmd.ClassName)
                    {
                        case "Power":
                            obj = new Power();
                            break;
                        case "DirectoryEntryHandler":
                            obj = new DirectoryEntryHandler();
                            break;
                        case "SylaraIPPhoneDirectoryHandler":
                            obj = new SylaraIPPhoneDirectoryHandler();
                            break;
                    }

                    if (obj != null)
                    {
                        Object response = null;

                        // GetMethod with a name alone finds public methods only, and throws
                        // AmbiguousMatchException when several overloads share the name.
                        MethodInfo m = obj.GetType().GetMethod(cmd.MethodName);
                        if (m != null)
                        {
                            Object[] parameters = null;
                            // With no params, parameters stays null, which Invoke accepts for a
                            // method with no arguments.
                            if (cmd.Params != null && cmd.Params.Count > 0)
                            {
                                parameters = cmd.Params.ToArray();
                                ParameterInfo[] pInfos = m.GetParameters();
                                //方法参数是List<object>参数不能用可变参数，要作为单个参数
                                if (pInfos != null && pInfos.Length == 1)
                                {
                                    // A method whose single parameter is generic gets the whole
                                    // Params list as that one argument. For example, three items
                                    // and a List parameter give Invoke one argument, not three.
                                    Type t = pInfos[0].ParameterType;
                                    if (t.IsGenericType)
                                        parameters = new object[] { cmd.Params };
                                }

                            }
                            response = m.Invoke(obj, parameters);
                        }

                        // The first command returning a non-null value ends the loop, so later
                        // commands in the list are not run. Void methods return null, so
                        // processing continues past them.
                        if (response != null)
                        {
                            Logger.Trace("CmdLog", "CmdReceive response=" + response.ToString(), LogType.DEBUG);
                            return response.ToString();
                        }
                    }
                }
            }
            Logger.Trace("CmdLog", "CmdReceive response=200", LogType.DEBUG);
            // Also returned for an empty or unreadable list and when every command was skipped or
            // returned null.
            return "200";
        }
    }
}
