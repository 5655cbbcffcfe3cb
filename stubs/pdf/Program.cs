// Stand-in for the contract PDF tool, which can't be had here: pdf "<person json>" "<template>" "<contract json>".
// In the template, each field name of both JSON objects written in capitals is replaced by its value; the
// contract is written as a text file named after the person in the current folder, and its path printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: pdf <person json> <template> <contract json>");
            return 1;
        }
        Dictionary<string, string> fields = new Dictionary<string, string>();
        foreach (string json in new[] { args[0], args[2] })
            foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(json)).RootElement.EnumerateObject())
                fields[p.Name.ToUpperInvariant()] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.ToString();

        string template = File.ReadAllText(args[1].Replace('\\', Path.DirectorySeparatorChar));
        string contract = Regex.Replace(template, @"\b[A-Z]+\b", m => fields.TryGetValue(m.Value, out string v) ? v : m.Value);

        string name = string.Join("_", new[] { "contrat", fields.GetValueOrDefault("FIRSTNAME"), fields.GetValueOrDefault("LASTNAME") }.Where(s => !string.IsNullOrEmpty(s)));
        string path = Path.GetFullPath(name + ".txt");
        File.WriteAllText(path, contract);
        Console.WriteLine(path);
        return 0;
    }
}
