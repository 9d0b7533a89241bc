/*
 * Three-value status for cached elements, Valid, Obsolete or NotObsolete; the enum holds no logic,
 * so each value's meaning lies with its users.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using CFS.Nodes.Snapshots;
using IBardCommon.Paths;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.FunctionalSubsystems.Crypt;
using IBardCoreStructure.HighLevelLogic;
using IBardCoreStructure.RemoteCommunication;
using Language;

namespace CFS.Nodes
{
    public enum CachingStatus
    {
        Valid,
        Obsolete,
        NotObsolete
    }
}
