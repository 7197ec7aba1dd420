// Stands in for the IDS peak SDK's GenICam node map (peak.core.nodes): typed nodes with ranges, a selector for
// selector-dependent features (Gain by GainSelector), transport-layer locking, and GenApi persistence files (.cset).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using peak.core;

namespace peak.core.nodes
{
    public enum NodeAccessStatus
    {
        NotImplemented,
        NotAvailable,
        WriteOnly,
        ReadOnly,
        ReadWrite
    }

    public abstract class Node
    {
        internal string Name;
        internal NodeMap Map;
        internal bool ReadOnly;
        internal bool LockedWhileStreaming;
        internal bool Volatile;

        public NodeAccessStatus AccessStatus()
        {
            // Only ReadOnly or ReadWrite is reported in this stub. A node locked while
            // TLParamsLocked is 1 still reports ReadWrite and fails only on write, whereas in
            // GenICam such a node becomes read-only.
            return ReadOnly ? NodeAccessStatus.ReadOnly : NodeAccessStatus.ReadWrite;
        }

        internal virtual bool Persisted
        {
            get { return !ReadOnly && !Volatile; }
        }

        internal abstract string Text { get; set; }

        protected void CheckWritable()
        {
            if (ReadOnly)
            {
                throw new InvalidOperationException(Name + " is read-only");
            }
            if (LockedWhileStreaming && Map.FindNode<IntegerNode>("TLParamsLocked").Value() == 1)
            {
                throw new InvalidOperationException(Name + " is locked while TLParamsLocked is 1");
            }
        }
    }

    public class IntegerNode : Node
    {
        private long value;
        internal long Min;
        internal long Max;
        internal Func<long> Computed;

        public long Value()
        {
            return Computed != null ? Computed() : value;
        }

        public long Minimum()
        {
            return Min;
        }

        public long Maximum()
        {
            return Max;
        }

        public void SetValue(long newValue)
        {
            CheckWritable();
            // Only the range is checked here. A GenICam integer node also rejects values that are
            // not on its increment, and these nodes have no increment.
            if (newValue < Min || newValue > Max)
            {
                throw new ArgumentOutOfRangeException(Name, newValue, "outside " + Min + ".." + Max);
            }
            value = newValue;
        }

        internal override string Text
        {
            get { return Value().ToString(CultureInfo.InvariantCulture); }
            set { SetValue(long.Parse(value, CultureInfo.InvariantCulture)); }
        }
    }

    public class FloatNode : Node
    {
        private readonly Dictionary<string, double> values = new Dictionary<string, double>();
        internal double Min;
        internal double Max;
        internal double Default;
        internal EnumerationNode Selector;

        private string Key
        {
            get { return Selector == null ? "" : Selector.CurrentEntry().SymbolicValue(); }
        }

        public double Value()
        {
            double current;
            return values.TryGetValue(Key, out current) ? current : Default;
        }

        internal double ValueAt(string key)
        {
            double current;
            return values.TryGetValue(key, out current) ? current : Default;
        }

        public double Minimum()
        {
            return Min;
        }

        public double Maximum()
        {
            return Max;
        }

        public void SetValue(double newValue)
        {
            CheckWritable();
            if (newValue < Min || newValue > Max)
            {
                throw new ArgumentOutOfRangeException(Name, newValue, "outside " + Min + ".." + Max);
            }
            values[Key] = newValue;
        }

        internal override string Text
        {
            get { return Value().ToString("R", CultureInfo.InvariantCulture); }
            set { SetValue(double.Parse(value, CultureInfo.InvariantCulture)); }
        }
    }

    public class BooleanNode : Node
    {
        private bool value;

        public bool Value()
        {
            return value;
        }

        public void SetValue(bool newValue)
        {
            CheckWritable();
            value = newValue;
        }

        internal override string Text
        {
            get { return value ? "1" : "0"; }
            set { SetValue(value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public class EnumerationEntryNode : Node
    {
        public string SymbolicValue()
        {
            return Name;
        }

        internal override bool Persisted
        {
            get { return false; }
        }

        internal override string Text
        {
            get { return Name; }
            set { }
        }
    }

    public class EnumerationNode : Node
    {
        private readonly List<EnumerationEntryNode> entries = new List<EnumerationEntryNode>();
        private EnumerationEntryNode current;

        internal EnumerationNode(params string[] symbols)
        {
            foreach (var symbol in symbols)
            {
                entries.Add(new EnumerationEntryNode { Name = symbol });
            }
            current = entries[0];
        }

        public EnumerationEntryNode CurrentEntry()
        {
            return current;
        }

        public IList<EnumerationEntryNode> Entries()
        {
            return entries.AsReadOnly();
        }

        public void SetCurrentEntry(string symbol)
        {
            CheckWritable();
            var entry = entries.FirstOrDefault(e => e.Name == symbol);
            if (entry == null)
            {
                throw new ArgumentException(symbol + " is no entry of " + Name);
            }
            current = entry;
        }

        internal override string Text
        {
            get { return current.Name; }
            set { SetCurrentEntry(value); }
        }
    }

    public class CommandNode : Node
    {
        internal Action Action;

        public void Execute()
        {
            Action();
        }

        /// <summary>
        /// Empty in this stub because Execute runs the command synchronously to completion; the
        /// real call waits until the camera reports the command as done.
        /// </summary>
        public void WaitUntilDone()
        {
        }

        internal override bool Persisted
        {
            get { return false; }
        }

        internal override string Text
        {
            get { return ""; }
            set { }
        }
    }

    public class NodeMap
    {
        private readonly List<Node> nodes = new List<Node>();

        internal T Add<T>(string name, T node) where T : Node
        {
            node.Name = name;
            node.Map = this;
            nodes.Add(node);
            return node;
        }

        public bool HasNode(string name)
        {
            return nodes.Any(n => n.Name == name);
        }

        public T FindNode<T>(string name) where T : Node
        {
            var node = nodes.FirstOrDefault(n => n.Name == name) as T;
            if (node == null)
            {
                throw new KeyNotFoundException("No " + typeof(T).Name + " named " + name);
            }
            return node;
        }

        /// <summary>Feature/value pairs in GenApi persistence order; selector-dependent values follow each selector entry.</summary>
        internal List<KeyValuePair<string, string>> Snapshot()
        {
            var lines = new List<KeyValuePair<string, string>>();
            foreach (var node in nodes.Where(n => n.Persisted))
            {
                var selected = node as FloatNode;
                if (selected != null && selected.Selector != null)
                {
                    var selector = selected.Selector;
                    var was = selector.CurrentEntry().SymbolicValue();
                    foreach (var entry in selector.Entries())
                    {
                        selector.SetCurrentEntry(entry.SymbolicValue());
                        lines.Add(new KeyValuePair<string, string>(selector.Name, entry.SymbolicValue()));
                        lines.Add(new KeyValuePair<string, string>(node.Name, node.Text));
                    }
                    selector.SetCurrentEntry(was);
                    lines.Add(new KeyValuePair<string, string>(selector.Name, was));
                }
                else
                {
                    lines.Add(new KeyValuePair<string, string>(node.Name, node.Text));
                }
            }
            return lines;
        }

        internal void Apply(IEnumerable<KeyValuePair<string, string>> lines)
        {
            foreach (var line in lines)
            {
                var node = nodes.FirstOrDefault(n => n.Name == line.Key && n.Persisted);
                if (node != null)
                {
                    node.Text = line.Value;
                }
            }
        }

        public void LoadFromFile(string filePath)
        {
            var lines = new List<KeyValuePair<string, string>>();
            foreach (var raw in File.ReadAllLines(filePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                var parts = line.Split(new[] { '\t', ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                lines.Add(new KeyValuePair<string, string>(parts[0], parts.Length > 1 ? parts[1].Trim() : ""));
            }
            Apply(lines);
        }

        public void StoreToFile(string filePath)
        {
            var text = new List<string> { "# GenApi persistence file (version 3.1.0)" };
            text.AddRange(Snapshot().Select(l => l.Key + "\t" + l.Value));
            File.WriteAllLines(filePath, text);
        }
    }
}
