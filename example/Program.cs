// The start: does the ERP's part. It opens a database file (a new one gets the schema and the
// registration of db/) and, as a user of the ERP would, runs a function over records or opens a
// record form and takes the form's commands from the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Noris.Clients;
using Noris.Srv;

/// <summary>
/// Reads the command line as the database file, then option pairs, then a command with its
/// arguments, and dispatches to a function run, a record form or a print. Message.Output and
/// Client.Input are pointed at the given writer and reader before anything runs, so all messages
/// and form commands use them rather than the console directly. The exit code is 2 for a malformed
/// command line, 1 for any exception thrown after the database opens, and 0 otherwise. The database
/// is closed in every case once it has been opened.
/// </summary>
public static class Start
{
    const string Usage =
        "synebex <databáze> [--user <číslo>] [--period <rok-měsíc>] <příkaz>\n" +
        "  run <třída> <akce> <záznamy|-> [folder=<pořadač>] [parametr=hodnota …]\n" +
        "  form <třída> <záznam|new> [folder=<pořadač>]   (příkazy okna ze vstupu:)\n" + PageForm.Help + "\n" +
        "  print <třída> <záznamy>";

    public static int Main(string[] args) => Run(args, Console.In, Console.Out);

    public static int Run(string[] args, TextReader input, TextWriter output)
    {
        Message.Output = output;
        Client.Input = input;
        // Options start after the database file. Each option consumes the next argument as its
        // value, and scanning stops at the first argument not starting with "--". For example,
        // "a.db --user 5 run 10 …" leaves i = 3, pointing at "run".
        int i = 1;
        gCache.UserNumber = 1;
        for (; i + 1 < args.Length && args[i].StartsWith("--"); i += 2)
            if (args[i] == "--user") gCache.UserNumber = int.Parse(args[i + 1]);
            else if (args[i] == "--period") Noris.LCS.HumanResources.Globals.PaymentPeriod = DateTime.Parse(args[i + 1] + "-01");
        // Every command needs its name, a class and one more argument.
        if (args.Length < i + 3) { output.WriteLine(Usage); return 2; }
        Db.Open(args[0]);
        try
        {
            int cls = int.Parse(args[i + 1]);
            // Named arguments follow the positional ones: form and print take a class and records
            // (i+3), while run also takes an action (i+4). Only the first '=' splits an argument,
            // so a missing '=' gives an empty value. A repeated name makes ToDictionary throw,
            // which the catch turns into exit code 1.
            var named = args.Skip(args[i] == "form" || args[i] == "print" ? i + 3 : i + 4).Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a.Length > 1 ? a[1] : "");
            // Removing folder keeps it out of the run command's dialog answers.
            int folder = named.Remove("folder", out var f) ? int.Parse(f) : Repository.FirstFolder(cls);
            switch (args[i])
            {
                case "run":
                    var c = NrsCowley.GetCowley(cls, args[i + 2], folder);
                    // "-" means an empty set of records. Otherwise the argument is a
                    // comma-separated list of record numbers.
                    c.Initialize(new Int32Array(args[i + 3] == "-" ? new int[0] : args[i + 3].Split(',').Select(int.Parse)), null);
                    // A literal \n typed on the command line becomes a CRLF line break in the
                    // answer.
                    foreach (var a in named) c.DialogAnswers[a.Key] = a.Value.Replace("\\n", "\r\n");
                    c.RunDialog();
                    if (c.ResultSet.Count > 0) output.WriteLine("Výsledek: " + string.Join(",", c.ResultSet));
                    if (c.OutputParams != null)
                        foreach (System.Data.DataRow r in c.OutputParams.Rows) output.WriteLine("Výstup: " + string.Join(" | ", r.ItemArray));
                    break;
                case "form":
                    // "new" is passed as record number 0.
                    new PageForm(NrsInstance.GetInstance(cls, folder)).Open(args[i + 2] == "new" ? 0 : int.Parse(args[i + 2]), true);
                    break;
                case "print":
                    var printed = new PrintRecordArgs { RecordNumbers = new Int32Array(args[i + 2].Split(',').Select(int.Parse)) };
                    // Each 'P' extender may renumber the shared args; the resulting numbers are
                    // then printed.
                    foreach (var feature in Repository.Extenders('P', cls)) ((NrsPrintRecordFeature)feature).SetPrintNumber(printed);
                    output.WriteLine("Vytištěno: " + string.Join(",", printed.RecordNumbers));
                    break;
                default: output.WriteLine(Usage); return 2;
            }
            return 0;
        }
        catch (Exception ex)   // the ERP shows any error of a function or a form as an error
        {
            // An error is not printed twice when the same line is already the last entry in
            // Message.Log.
            if (ex.Message != "" && Message.Log.LastOrDefault() != "CHYBA: " + ex.Message) output.WriteLine("CHYBA: " + ex.Message);
            return 1;
        }
        finally { Db.Close(); }
    }
}
