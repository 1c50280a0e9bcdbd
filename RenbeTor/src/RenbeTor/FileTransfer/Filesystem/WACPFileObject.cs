/*
 * Represents an entry in a WACP device's file system and carries out renames and deletes by
 * sending file-system commands addressed by the entry's backslash-joined path. GetPath walks the
 * Parent chain up to the root, so both commands depend on every ancestor's current name. A rename
 * is sent to the device first and copied into the cached descriptor only after the device
 * acknowledges it.
 */
using System;
using System.Collections.Generic;
using CFileSysFamily;
using CFileSysFamily.FmFILESYS;

namespace RenbeTor.FileTransfer.Filesystem
{
    public abstract class WACPFileObject : IFileObject
    {
        private readonly IFolder parent;
        protected internal readonly CFileSysDFileDesc FileInfo;
        protected internal readonly global::RenbeTor.IO.WACP.Device Device;

        /// <summary>
        /// Returns early when the name is unchanged, so no command is sent. The request addresses
        /// the entry by its current path and carries the new name in a selector.
        /// </summary>
        protected internal virtual void SetName(string value)
        {
            if (Name == value)
                return;

            var req = new CFileSysDExtStd();
            req.PathName = string.Join("\\", GetPath());
            req.Container = new RenbeTor.IO.WACP.DMOIB[]
            {
                new CFileSysPSelector { PathName = value },
            };
            var res = Transfer.WACPRequestRetryable(Device,
                (RenbeTor.IO.WACP.WACPClassId)WACPMessages.FILESYS_Command_RENAME, req);

            // The cached name is updated only after an acknowledgement, so a failed rename leaves
            // local state matching the device.
            if (res.Type != RenbeTor.IO.WACP.Device.RequestResult.ResponseType.Ack)
                throw new System.IO.IOException("Unable to rename object.");

            FileInfo.FileName = value;
        }
        /// <summary>
        /// Sets no parent, so GetPath treats this entry as the root.
        /// </summary>
        protected internal WACPFileObject(RenbeTor.IO.WACP.Device device, string name)
        {
            this.FileInfo = new CFileSysDFileDesc();
            FileInfo.FileName = name;
            this.Device = device;
        }

        protected internal WACPFileObject(CFileSysDFileDesc fileInfo, IFolder parent,
            RenbeTor.IO.WACP.Device device)
        {
            this.FileInfo = fileInfo;
            this.parent = parent;
            this.Device = device;
        }

        public string Name
        {
            get
            {
                return FileInfo.FileName;
            }
            set
            {
                SetName(value);
            }
        }
        public DateTime DateTime
        {
            get
            {
                return FileInfo.DateTime;
            }
        }
        public string[] Attributes
        {
            get
            {
                // Splits the enum's text form on ", ", so combined flags such as "A, B" become
                // separate entries.
                return FileInfo.Attributes.ToString().Split(new[] { ", " },
                    StringSplitOptions.None);
            }
        }
        public int StorageMedium
        {
            get
            {
                return (int)FileInfo.StorageMedium;
            }
        }

        public virtual void Delete()
        {
            var req = new CFileSysPSelector { PathName = string.Join("\\", GetPath()) };
            var res = Transfer.WACPRequestRetryable(Device,
                (RenbeTor.IO.WACP.WACPClassId)WACPMessages.FILESYS_Command_DELETE, req);

            // Any result other than an ACK, after retries, is reported as a failure.
            if (res.Type != global::RenbeTor.IO.WACP.Device.RequestResult.ResponseType.Ack)
                throw new InvalidOperationException("Unable to delete " + req.PathName + ".");
        }
        public IFolder Parent
        {
            get { return parent; }
        }
        /// <summary>
        /// For root R, folder Docs and file a.txt, the parts are ["R","Docs","a.txt"] and then
        /// become ["","Docs","a.txt"], which join to "\Docs\a.txt". An entry with no parent yields
        /// [""], which joins to an empty path.
        /// </summary>
        public string[] GetPath()
        {
            var parts = new List<string> { Name };

            var parent = this.parent;
            // Each ancestor is inserted at the front, so the list ends up ordered from the root
            // down to this entry.
            while (parent != null)
            {
                parts.Insert(0, parent.Name);
                parent = parent.Parent;
            }

            // manually fix the root node so the name is blank.
            parts[0] = "";

            return parts.ToArray();
        }
    }
}
