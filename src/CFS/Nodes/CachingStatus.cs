using System;
using System.Security.AccessControl;
using System.Security.Principal;
using CFS.Nodes.Snapshots;
using HLCommunicators;
using IBardCommon.Encryption;
using IBardCommon.Logging;
using IBardCommon.Logging.Messages;
using IBardCommon.Paths;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure.FunctionalSubsystems.Crypt;
using IBardCoreStructure.HighLevelLogic;
using IBardCoreStructure.RemoteCommunication;
using IBardCoreStructure.RemoteCommunication.Commands;
using IBardCoreStructure.RemoteCommunication.Serializers;
using Language;
using Language.Native;
using HLRemoteCommands;
using IBardCoreStructure.RemoteCommunication.Messaging;
using IBardCommon.PlatformResourceManagement;
using IBardCommon.PlatformLoggingFramework;

namespace CFS.Nodes
{
    /// <summary>
    /// State of a cached entry compared with the remote copy, with Obsolete and NotObsolete
    /// reported as separate outcomes next to Valid.
    /// </summary>
    public enum CachingStatus
    {
        Valid,
        Obsolete,
        NotObsolete
    }
}
