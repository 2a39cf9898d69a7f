// Stand-in for the Realm .NET library (not served by any registry), written from the app's callers:
// the database file. Realm keeps its objects in the file at the database path, so they outlive the
// process; the store writes its tables there after each commit and reads them back when the path is
// first opened in a process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Realms
{
    internal static class DatabaseFile
    {
        /// <summary>Writes every stored object's values, by model type, to the file.</summary>
        public static void Save(string path, Dictionary<Type, Table> tables)
        {
            var data = tables.Where(t => t.Value.Rows.Count > 0).ToDictionary(
                t => t.Key.AssemblyQualifiedName,
                t => t.Value.Rows.Select(r => r.Schema.ReadValues(r)).ToList());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(data));
            File.Move(path + ".tmp", path, true);
        }

        /// <summary>Puts the objects stored in the file, if there is one, into the store's tables.</summary>
        public static void Load(string path, Store store, Func<Type, Table> table)
        {
            if (!File.Exists(path))
            {
                return;
            }
            var data = JsonSerializer.Deserialize<Dictionary<string, List<Dictionary<string, JsonElement>>>>(File.ReadAllText(path));
            foreach (var entry in data)
            {
                var type = Type.GetType(entry.Key, false);
                if (type == null)
                {
                    continue;
                }
                var schema = ObjectSchema.For(type);
                foreach (var stored in entry.Value)
                {
                    var values = schema.Properties.ToDictionary(p => p.Name, p => stored.TryGetValue(p.Name, out var value)
                        ? value.Deserialize(p.PropertyType)
                        : p.PropertyType.IsValueType && Nullable.GetUnderlyingType(p.PropertyType) == null ? Activator.CreateInstance(p.PropertyType) : null);
                    var instance = schema.IsWoven ? schema.Helper.CreateInstance() : (RealmObjectBase)Activator.CreateInstance(type, true);
                    if (!schema.IsWoven)
                    {
                        foreach (var property in schema.Properties)
                        {
                            property.SetValue(instance, values[property.Name]);
                        }
                    }
                    bool hasKey = schema.PrimaryKey != null;
                    var row = new Row(store, schema, hasKey, hasKey ? values[schema.PrimaryKey.Name] : null, instance, schema.IsWoven ? values : null);
                    row.Bind(instance);
                    table(type).Insert(row);
                }
            }
        }
    }
}
