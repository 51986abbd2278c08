// Stand-in for DotRas: a phonebook file and its entries, kept in step with rasapi32.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace DotRas
{
    /// <summary>
    /// A collection that can be filled without side effects while _initializing is set.
    /// </summary>
    public partial class RasCollection<TItem> : Collection<TItem>
    {
        private bool _initializing;

        internal bool Initializing
        {
            get { return _initializing; }
            set { _initializing = value; }
        }
    }

    public class RasOwnedCollection<TOwner, TItem> : RasCollection<TItem>
    {
        internal RasOwnedCollection(TOwner owner)
        {
            Owner = owner;
        }

        protected TOwner Owner { get; private set; }
    }

    /// <summary>
    /// Adding an entry writes it to the phonebook, removing one deletes it there.
    /// </summary>
    public class RasEntryCollection : RasOwnedCollection<RasPhoneBook, RasEntry>
    {
        internal RasEntryCollection(RasPhoneBook owner) : base(owner)
        {
        }

        protected override void InsertItem(int index, RasEntry item)
        {
            if (!Initializing)
                Owner.Write(item);
            item.Owner = Owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            if (!Initializing)
                NativeMethods.Check(NativeMethods.RasDeleteEntry(Owner.Path, this[index].Name));
            this[index].Owner = null;
            base.RemoveItem(index);
        }
    }

    public class RasPhoneBook : IDisposable
    {
        public RasPhoneBook()
        {
            Entries = new RasEntryCollection(this);
        }

        internal string Path { get; private set; }

        public RasEntryCollection Entries { get; private set; }

        /// <summary>
        /// Reads every entry of the phonebook file at path.
        /// </summary>
        public void Open(string path)
        {
            Path = path;
            Entries.Initializing = true;
            try
            {
                Entries.Clear();
                foreach (string name in GetEntryNames())
                    Entries.Add(Read(name));
            }
            finally
            {
                Entries.Initializing = false;
            }
        }

        private string[] GetEntryNames()
        {
            int size = Marshal.SizeOf(typeof(NativeMethods.RASENTRYNAME));
            int cb = size, count = 0;
            var names = new NativeMethods.RASENTRYNAME[1];
            names[0].size = size;
            int result = NativeMethods.RasEnumEntries(IntPtr.Zero, Path, names, ref cb, ref count);
            if (result == NativeMethods.ERROR_BUFFER_TOO_SMALL)
            {
                names = new NativeMethods.RASENTRYNAME[cb / size];
                names[0].size = size;
                result = NativeMethods.RasEnumEntries(IntPtr.Zero, Path, names, ref cb, ref count);
            }
            NativeMethods.Check(result);
            return names.Take(count).Select(n => n.name).ToArray();
        }

        private RasEntry Read(string name)
        {
            int size = 0;
            NativeMethods.RasGetEntryProperties(Path, name, IntPtr.Zero, ref size, IntPtr.Zero, IntPtr.Zero);
            int structSize = Marshal.SizeOf(typeof(NativeMethods.RASENTRY));
            size = Math.Max(size, structSize);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.WriteInt32(buffer, structSize);
                NativeMethods.Check(NativeMethods.RasGetEntryProperties(Path, name, buffer, ref size, IntPtr.Zero, IntPtr.Zero));
                return RasEntry.FromNative(name, (NativeMethods.RASENTRY)Marshal.PtrToStructure(buffer, typeof(NativeMethods.RASENTRY)));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        internal void Write(RasEntry entry)
        {
            NativeMethods.RASENTRY native = entry.ToNative();
            IntPtr buffer = Marshal.AllocHGlobal(native.size);
            try
            {
                Marshal.StructureToPtr(native, buffer, false);
                NativeMethods.Check(NativeMethods.RasSetEntryProperties(Path, entry.Name, buffer, native.size, IntPtr.Zero, 0));
            }
            finally
            {
                Marshal.DestroyStructure(buffer, typeof(NativeMethods.RASENTRY));
                Marshal.FreeHGlobal(buffer);
            }
        }

        public void Dispose()
        {
            Entries.Initializing = true;
            Entries.Clear();
            Entries.Initializing = false;
        }
    }
}
