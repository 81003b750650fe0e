// Stand-in of the ERP platform (Helios Green / Noris), not the real one: the repository, i.e. the
// module's registration read from the database (tables tridy, poradace, vztahy, funkce, hlasky of db/).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Noris.Srv
{
    public class ClassInfo
    {
        public int Number;
        public string Name, Table, InstanceType, EntriesTable;
        public bool Subject;
    }

    public class RelationInfo
    {
        public int Number, FromClass, ToClass;
        public string Column, Name;
    }

    public class FunctionInfo
    {
        public int Number, ClassNumber;
        public string Action, Name, Type, Parameters;
    }

    public static class Repository
    {
        /// <summary>The assembly that holds the registered module types.</summary>
        public static string ModuleAssembly = "Noris.Cyvelin.Synebex";

        static Dictionary<int, ClassInfo> _classes = new();
        static List<RelationInfo> _relations = new();
        static List<FunctionInfo> _functions = new();
        static Dictionary<string, string> _messages = new();
        static List<(int Folder, int Class)> _folders = new();
        static List<(string Kind, int Number, string Type)> _extenders = new();

        internal static void Load()
        {
            _classes = Db.Query("select cislo_tridy, nazev, tabulka, subjektova, instance, polozky from lcs.tridy").Rows.Cast<DataRow>()
                .ToDictionary(r => (int)r[0], r => new ClassInfo { Number = (int)r[0], Name = r[1] as string, Table = r[2] as string, Subject = "A".Equals(r[3]), InstanceType = r[4] as string, EntriesTable = r[5] as string });
            _relations = Db.Query("select cislo_vztahu, nazev, trida_z, trida_do, sloupec from lcs.vztahy").Rows.Cast<DataRow>()
                .Select(r => new RelationInfo { Number = (int)r[0], Name = r[1] as string, FromClass = r[2] as int? ?? 0, ToClass = r[3] as int? ?? 0, Column = r[4] as string }).ToList();
            _functions = Db.Query("select cislo_funkce, cislo_tridy, akce, nazev, typ, parametry from lcs.funkce").Rows.Cast<DataRow>()
                .Select(r => new FunctionInfo { Number = (int)r[0], ClassNumber = (int)r[1], Action = r[2] as string, Name = r[3] as string, Type = r[4] as string, Parameters = r[5] as string }).ToList();
            _messages = Db.Query("select kod, text from lcs.hlasky").Rows.Cast<DataRow>().ToDictionary(r => (string)r[0], r => (string)r[1]);
            _extenders = Db.Query("select druh, cislo, typ from lcs.rozsireni").Rows.Cast<DataRow>().Select(r => ((string)r[0], (int)r[1], (string)r[2])).ToList();
            _folders = Db.Query("select cislo_poradace, cislo_tridy from lcs.poradace").Rows.Cast<DataRow>().Select(r => ((int)r[0], (int)r[1])).ToList();
        }

        public static ClassInfo Class(int number) => _classes.TryGetValue(number, out var c) ? c : null;


        public static int FirstFolder(int classNumber) => _folders.Where(f => f.Class == classNumber).Select(f => f.Folder).DefaultIfEmpty(0).Min();

        /// <summary>The static relation of a class that is held in one of its columns.</summary>
        public static RelationInfo Relation(int classNumber, string column) =>
            _relations.FirstOrDefault(r => r.FromClass == classNumber && string.Equals(r.Column, column, StringComparison.OrdinalIgnoreCase));

        public static RelationInfo RelationByNumber(int number) => _relations.FirstOrDefault(r => r.Number == number);

        public static FunctionInfo Function(int classNumber, string action) =>
            _functions.FirstOrDefault(f => f.ClassNumber == classNumber && string.Equals(f.Action, action, StringComparison.OrdinalIgnoreCase));

        /// <summary>New objects of the extenders registered for a class ('T'), a function ('F') or a class's print ('P').</summary>
        public static IEnumerable<object> Extenders(char kind, int number) =>
            _extenders.Where(e => e.Kind == kind.ToString() && e.Number == number).Select(e => Activator.CreateInstance(ResolveType(e.Type), true)).ToList();

        public static FunctionInfo Function(int number) => _functions.FirstOrDefault(f => f.Number == number);

        public static string MessageText(string code) => code != null && _messages.TryGetValue(code, out var t) ? t : null;

        /// <summary>A registered type name of the module (or of the stand-in) resolved to a type.</summary>
        public static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return Type.GetType(name) ?? Type.GetType(name + ", " + ModuleAssembly)
                ?? throw Message.Fail("Typ " + name + " není k dispozici.");
        }
    }
}

namespace Noris.Repo
{
    public class Classes
    {
        public enum AttributeTypes { Master, Value, Text, Puvodni }
        public static int GetClassFirstFolder(int classNumber) => Noris.Srv.Repository.FirstFolder(classNumber);
        public static bool IsSubject(int classNumber) => Noris.Srv.Repository.Class(classNumber)?.Subject == true;
        public static string GetName(int classNumber) => Noris.Srv.Repository.Class(classNumber)?.Name ?? classNumber.ToString();
        public static string GetMasterTable(int classNumber) => "lcs." + Noris.Srv.Repository.Class(classNumber)?.Table;
        public static string GetEntriesTable(int classNumber) => "lcs." + Noris.Srv.Repository.Class(classNumber)?.EntriesTable;
        /// <summary>The folder of the class's form templates.</summary>
        public static string GetPathForms(int classNumber) => "/forms/" + classNumber;
    }

    /// <summary>Attribute labels: the column's name.</summary>
    public static class Attributes
    {
        public static string GetName(int classNumber, string column) => column.Substring(column.LastIndexOf('.') + 1);
    }

    public static class Relations
    {
        public static bool Exists(int relationNumber) => Noris.Srv.Repository.RelationByNumber(relationNumber) != null;
        static Noris.Srv.RelationInfo _Relation(int classNumber, string column) => Noris.Srv.Repository.Relation(classNumber, column.Substring(column.LastIndexOf('.') + 1));
        public static bool IsRelationColumn(int classNumber, string column) => _Relation(classNumber, column) != null;
        /// <summary>The relation's name, else the column's.</summary>
        public static string GetName(int classNumber, string column) => _Relation(classNumber, column)?.Name ?? Attributes.GetName(classNumber, column);
    }

    /// <summary>Edit styles: codes and their texts (lcs.editstyly of the registration).</summary>
    public static class EditStyles
    {
        public static string GetDisplayValue(string editStyle, string code) =>
            Noris.Srv.SqlSelect.GetString("select text from lcs.editstyly where nazev=" + Noris.Srv.Format.ToSql(editStyle) + " and kod=" + Noris.Srv.Format.ToSql(code), code);
        public static string GetCode(string editStyle, string text) =>
            Noris.Srv.SqlSelect.GetString("select kod from lcs.editstyly where nazev=" + Noris.Srv.Format.ToSql(editStyle) + " and text=" + Noris.Srv.Format.ToSql(text));
    }
}
