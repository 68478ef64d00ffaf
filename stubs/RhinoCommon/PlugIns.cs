// Stand-in for Rhino (RhinoCommon): plug-ins, the licence server (which refuses every request),
// the document archive and the archivable dictionary.
using System;
using System.Collections.Generic;
using System.IO;
using Rhino.Collections;
using Rhino.FileIO;

namespace Rhino.PlugIns
{
    public enum LoadReturnCode { Success, ErrorShowDialog, ErrorNoDialog }
    public enum ValidateResult { Success, ErrorShowMessage, ErrorHideMessage }

    [Flags]
    public enum LicenseCapabilities { NoCapabilities = 0, CanBeEvaluated = 1, SupportsRhinoAccounts = 2, SupportsStandalone = 4 }

    public class LicenseStatus
    {
        public bool CloudZooLeaseIsValid { get; set; }
    }

    public class LicenseData { }

    public class Lease
    {
        public string LeaseId { get; set; }
        public string ProductId { get; set; }
        public string ProductEdition { get; set; }
    }

    public class LicenseLeaseChangedEventArgs : EventArgs
    {
        public Lease Lease { get; set; }
    }

    public delegate ValidateResult ValidateProductKeyDelegate(string productKey, out LicenseData licenseData);
    public delegate void OnLeaseChangedDelegate(LicenseLeaseChangedEventArgs args, out System.Drawing.Icon icon);

    // A plug-in registers itself when constructed (a new instance replaces an older one of the
    // same type), so that writing and opening documents reach it.
    public abstract class PlugIn
    {
        internal static readonly List<PlugIn> Loaded = new List<PlugIn>();

        protected PlugIn()
        {
            Loaded.RemoveAll(p => p.GetType() == GetType());
            Loaded.Add(this);
        }

        // The host's call when it loads the plug-in.
        public LoadReturnCode Load(ref string errorMessage) => OnLoad(ref errorMessage);
        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
        protected virtual bool ShouldCallWriteDocument(FileWriteOptions options) => false;
        protected virtual void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options) { }
        protected virtual void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) { }

        // The licence server's stand-in refuses every request: no licence, no lease, and neither
        // delegate is called.
        protected bool GetLicense(LicenseCapabilities capabilities, string textMask,
            ValidateProductKeyDelegate validateProductKeyDelegate, OnLeaseChangedDelegate leaseChangedDelegate) => false;

        internal bool CallShouldWrite(FileWriteOptions options) => ShouldCallWriteDocument(options);
        internal void CallWrite(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options) => WriteDocument(doc, archive, options);
        internal void CallRead(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) => ReadDocument(doc, archive, options);
    }
}

namespace Rhino.FileIO
{
    public class FileWriteOptions { }
    public class FileReadOptions { }

    // One plug-in's part of a document file: its chunk versions and dictionaries, in order.
    public class BinaryArchiveWriter
    {
        internal readonly List<object> items = new List<object>();
        internal BinaryArchiveWriter() { }
        public void Write3dmChunkVersion(int major, int minor) => items.Add(new[] { major, minor });
        public void WriteDictionary(ArchivableDictionary dictionary) => items.Add(dictionary);
    }

    public class BinaryArchiveReader
    {
        readonly Queue<object> items;
        internal BinaryArchiveReader(IEnumerable<object> items) { this.items = new Queue<object>(items); }
        public void Read3dmChunkVersion(out int major, out int minor)
        {
            var v = Next<int[]>();
            major = v[0]; minor = v[1];
        }
        public ArchivableDictionary ReadDictionary() => Next<ArchivableDictionary>();
        T Next<T>()
        {
            if (items.Count == 0 || !(items.Peek() is T)) throw new IOException("The archive holds no " + typeof(T).Name + " here.");
            return (T)items.Dequeue();
        }
    }
}

namespace Rhino.Collections
{
    [Serializable]
    public class ArchivableDictionary
    {
        readonly Dictionary<string, object> items = new Dictionary<string, object>();
        /// <summary>
        /// The version and name are ignored in this stub, while Rhino's dictionary keeps them as
        /// its Version and Name.
        /// </summary>
        public ArchivableDictionary(int version, string name) { }
        public bool Set(string key, object value) { items[key] = value; return true; }
        public bool ContainsKey(string key) => items.ContainsKey(key);
        public object this[string key] => items[key];
        public byte[] GetBytes(string key) => (byte[])items[key];
        public double GetDouble(string key) => Convert.ToDouble(items[key]);
        public int GetInteger(string key) => Convert.ToInt32(items[key]);
        public bool GetBool(string key) => Convert.ToBoolean(items[key]);
        public Guid GetGuid(string key) => (Guid)items[key];
        public void Clear() => items.Clear();
    }
}
