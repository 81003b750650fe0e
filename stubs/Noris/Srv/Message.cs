// Stand-in of the ERP platform (Helios Green / Noris), not the real one: messages and transactions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Noris.Srv
{
    /// <summary>Text helpers.</summary>
    public static partial class cString
    {
        public static string MakeString(IEnumerable<int> values, string separator) => string.Join(separator, values);
    }

    public class NrsException : Exception
    {
        public NrsException(string message) : base(message) { }
    }

    /// <summary>Messages gathered to be shown together.</summary>
    public class MessageContainer : List<string>
    {
        public void Add(string textOrCode, params object[] args) => base.Add(Message.Text(textOrCode, args));
        public override string ToString() => string.Join("\n", this.Select(m => m.TrimEnd()));
    }

    /// <summary>Messages for the user: Error and StopProcess throw; Info and Warning are collected and shown.</summary>
    public static class Message
    {
        /// <summary>Every message shown since the start, as "KIND: text".</summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>Where the client shows them.</summary>
        public static TextWriter Output = Console.Out;

        /// <summary>A message code of the registration gets its text; %0…%n take the arguments.</summary>
        public static string Text(string textOrCode, params object[] args)
        {
            string text = Repository.MessageText(textOrCode) ?? textOrCode;
            return Regex.Replace(text, @"%(\d+)", m =>
            {
                int i = int.Parse(m.Groups[1].Value);
                return args != null && i < args.Length ? Convert.ToString(args[i]) : m.Value;
            });
        }

        static string _Context(int cls, int rec)
        {
            if (rec == 0) return "";
            string r = Repository.Class(cls)?.Subject == true ? SqlSelect.GetReference(rec) : "";
            return "[" + (string.IsNullOrEmpty(r) ? rec.ToString() : r) + "] ";
        }

        /// <summary>Shows the error; the caller throws what it returns.</summary>
        internal static NrsException Fail(string text)
        {
            Show("CHYBA", text);
            return new NrsException(text);
        }

        internal static void Show(string kind, string text)
        {
            Log.Add(kind + ": " + text);
            Output?.WriteLine(kind + ": " + text);
        }

        public static void Error(string textOrCode, params object[] args)
        {
            string text = Text(textOrCode, args);
            Show("CHYBA", text);
            throw new NrsException(text);
        }

        public static void ErrorWithContext(int classNumber, int folderNumber, int recordNumber, string textOrCode, params object[] args)
        {
            string text = _Context(classNumber, recordNumber) + Text(textOrCode, args);
            Show("CHYBA", text);
            throw new NrsException(text);
        }

        public static void Error(MessageContainer mc) => Error(mc.ToString());
        public static void ErrorWithContext(int classNumber, int folderNumber, int recordNumber, MessageContainer mc) => ErrorWithContext(classNumber, folderNumber, recordNumber, mc.ToString());
        public static void InfoWithContext(int classNumber, int folderNumber, int recordNumber, string textOrCode, params object[] args) => Show("INFO", _Context(classNumber, recordNumber) + Text(textOrCode, args));
        public static void InfoWithContext(int classNumber, int folderNumber, int recordNumber, MessageContainer mc) => InfoWithContext(classNumber, folderNumber, recordNumber, mc.ToString());
        public static void WarningWithContext(int classNumber, int folderNumber, int recordNumber, string textOrCode, params object[] args) => Show("VAROVÁNÍ", _Context(classNumber, recordNumber) + Text(textOrCode, args));
        public static MessageContainer GetContainer() => new MessageContainer();
        public static string GetMessage(string code, params object[] args) => Text(code, args);
        public static string GetMenuMessage(string code) => Text(code);
        public static void Info(string textOrCode, params object[] args) => Show("INFO", Text(textOrCode, args));
        public static void Warning(string textOrCode, params object[] args) => Show("VAROVÁNÍ", Text(textOrCode, args));

        /// <summary>Ends the running process without a message.</summary>
        public static void StopProcess() => throw new NrsException("");
    }

    /// <summary>The database transaction: nested Begin/End pairs are savepoints.</summary>
    public class DbTransaction
    {
        public static DbTransaction Current { get; private set; } = new DbTransaction();
        readonly Stack<bool> _complete = new Stack<bool>();

        internal static void Reset() => Current = new DbTransaction();

        public bool IsNested => _complete.Count > 1;
        public static bool IsTransaction => Current._complete.Count > 0;

        public void Begin()
        {
            Db.ExecuteRaw("SAVEPOINT sp" + _complete.Count);
            _complete.Push(false);
        }

        public void SetComplete()
        {
            if (_complete.Count > 0) { _complete.Pop(); _complete.Push(true); }
        }

        public void End()
        {
            if (_complete.Count == 0) return;
            bool ok = _complete.Pop();
            string sp = "sp" + _complete.Count;
            if (!ok) Db.ExecuteRaw("ROLLBACK TO " + sp);
            Db.ExecuteRaw("RELEASE " + sp);
        }
    }
}
