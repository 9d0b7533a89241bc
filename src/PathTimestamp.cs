/*
 * Pairs a remote path with a date in two public mutable fields.
 */
using System;
using IBardCommon.Paths;

sealed class PathTimestamp
{
    public IBardVisualRemotePath path;
    public DateTime date;
}
