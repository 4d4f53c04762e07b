/*
 * Names the Sys pipe's commands and the message each JSON line carries, with ContentType giving
 * the type of Content.
 */
using System;

namespace MIRIVO.Cross.Sys
{
    public enum Command { ToSysChangeElp, SetPartialDisplay, IsElpSupport, IsElpSupportResult }

    public class CommandEventArgs : EventArgs
    {
        public Command Command;
        public Type ContentType;
        public object Content;
    }
}
